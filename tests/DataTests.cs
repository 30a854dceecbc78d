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

    // Issue 4 rules: the player level and progress follow XP.
    [Fact]
    public void PlayerLevelAndProgressFollowXP()
    {
        Sim.Boot();
        DataController d = DataController.instance;
        int[] xp = { 0, 999, 1000, 2999, 3000, 6000 }, level = { 1, 1, 2, 2, 3, 4 };
        for (int i = 0; i < xp.Length; i++) {
            d.playerXP = xp[i];
            Assert.Equal(level[i], d.playerLevel);
        }
        d.playerXP = 2000;
        Assert.Equal(0.5f, d.xpPercent, 3);
    }

    // Issue 5: winning the newest open race opens the next one (kept after a restart, shown unlocked on the map); each racing type picks its race.
    [Fact]
    public void WinningTheOpenRaceUnlocksTheNextAndEachRacingTypePicksItsRace()
    {
        Sim.Boot();
        RacingController rc = RacingController.instance;
        rc.setCurrentMap(0);
        rc.currentMap.currentRaceId = 0;
        rc.setToNextRace();
        rc.setToNextRace();
        Assert.Equal(1, rc.currentMap.lastRaceId);

        Sim.Start();
        Assert.NotSame(rc, RacingController.instance);
        Assert.Equal(1, RacingController.instance.maps[0].lastRaceId);
        DataController.shouldDisplayScenarioVideo = false;
        Host.LoadScene("mainmenu");
        Host.Run(1f);
        MenuController.instance.buttonPlayClicked();
        MapController map = MapController.instance;
        map.racesToggle.isOn = true;
        map.levels[0].racePoints.transform.Find("1").GetComponent<Toggle>().isOn = true;
        Assert.True(map.raceButton.activeSelf);
        map.levels[0].racePoints.transform.Find("2").GetComponent<Toggle>().isOn = true;
        Assert.True(map.raceLocked.activeSelf);

        rc = RacingController.instance;
        rc.currentRacingType = RacingType.NormalRacing;
        Assert.Same(rc.maps[0].races[2], rc.currentRace);
        rc.currentRacingType = RacingType.DailyRacing;
        rc.currentBonusDay = 3;
        Assert.Same(rc.dailyRaces[2], rc.currentRace);
        rc.currentRacingType = RacingType.Customized;
        rc.customizedRace = new RaceData();
        Assert.Same(rc.customizedRace, rc.currentRace);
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
