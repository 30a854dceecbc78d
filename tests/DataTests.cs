using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataTests
{
    // Issue 4 saved data: coins, a bike upgrade and a setting set in one run are there after a restart, and the menu shows the coins.
    [Fact]
    public void PlayerDataSurvivesARestart()
    {
        Sim.Boot();
        DataController d = DataController.instance;
        d.addCoins(1234, CoinTransactionType.DAILYBONUS);
        CarData car = ApplicationController.getCarWithModel(d.lastSelectedCarModel);
        car.increaseMaxSpeedUpgradeLevel();
        d.sfxVolume = 0.25f;

        Sim.Start();
        Assert.Equal(1234, DataController.instance.coins);
        Assert.Equal(1, ApplicationController.getCarWithModel(car.model).maxSpeedUpgradeLevel);
        Assert.Equal(0.25f, DataController.instance.sfxVolume, 3);
        DataController.shouldDisplayScenarioVideo = false;
        Host.LoadScene("mainmenu");
        Host.Run(0.5f);
        Assert.Equal("1,234", SharedMenusController.instance.coinLabel.text);
        Sim.NoErrors();
    }

    // Issue 10.3: a bought max-speed level gives the value the upgrade screen showed; fully upgraded it reaches the shown maximum.
    [Fact]
    public void BoughtMaxSpeedLevelGivesTheShownValue()
    {
        Sim.Boot();
        CarData car = ApplicationController.getCarWithModel(DataController.instance.lastSelectedCarModel);
        for (int i = 0; i < car.maxSpeedMaxUpgrades; i++) {
            float shown = car.nextUpgradedMaxSpeed;
            car.increaseMaxSpeedUpgradeLevel();
            Assert.Equal(shown, car.upgradedMaxSpeed, 3);
        }
        Assert.Equal(car.maxUpgradedMaxSpeed, car.upgradedMaxSpeed, 3);
    }
}
