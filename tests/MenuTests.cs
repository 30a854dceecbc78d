using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    // J2 scenario intro: cutscene, tutorial, ride into traffic, busted, then the menu; the intro is not shown again.
    [Fact]
    public void ScenarioIntroEndsInAnArrestAndTheMenu()
    {
        Sim.Boot();
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "scenario", 3f));
        Assert.True(Host.RunUntil(() => TutorialController.isOpen, 10f));
        Assert.Equal(0f, Time.timeScale);
        TutorialController.closeActiveTutorial();
        Host.SetKey(KeyCode.UpArrow, true);
        GameObject busted = Sim.Find<ScenarioController>().busted;
        bool arrested = Host.RunUntil(() => busted.activeSelf, 60f);
        Host.SetKey(KeyCode.UpArrow, false);
        Assert.True(arrested, "no traffic hit: bike at z " + ScenarioController.carController.carTransform.position.z);
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "mainmenu", 10f));
        Sim.NoErrors();
        Host.ReloadPlayerPrefs();
        Assert.False(DataController.shouldDisplayScenarioVideo);
    }

    // J3 menu bike showcase: the selected bike rides in with its rider; picking another bike swaps it.
    [Fact]
    public void MenuShowsTheSelectedBikeAndSwapsItWhenTheCarChanges()
    {
        Sim.Menu();
        CarController bike = Bikes().Single();
        Assert.Equal(DataController.instance.lastSelectedCarModel, bike.model);
        Assert.Single(bike.GetComponentsInChildren<RiderController>());
        Assert.True(Vector3.Distance(bike.carTransform.localPosition, new Vector3(2.52f, 0.02f, 8.17f)) < 0.5f);

        DataController.instance.lastSelectedCarModel = "ducati_monster_1200";
        Host.Run(0.5f);
        Assert.Equal("ducati_monster_1200", Bikes().Single().model);
        Assert.Equal("ducati_monster_1200", ApplicationController.playerCar);
        Sim.NoErrors();
    }

    static CarController[] Bikes()
    {
        return Host.sceneObjects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<CarController>()).Where(c => c != null).ToArray();
    }

    // J4 map, mode and weather; buying a weather with too few coins (store offer) and with enough (kept after a restart).
    [Fact]
    public void ChoosingMapModeAndWeatherAndBuyingAWeather()
    {
        Sim.Menu();
        MenuController.instance.buttonPlayClicked();
        MapController map = MapController.instance;
        map.mapToggles[1].isOn = true;
        map.policeToggle.isOn = true;
        Toggle evening = map.weathersContainer.transform.Find("Evening").GetComponent<Toggle>();
        evening.isOn = true;
        Assert.Equal(LevelType.Desert, DataController.instance.selectedLevel);
        Assert.Equal(GameType.Police, DataController.instance.selectedGameType);
        Assert.Equal(GameType.Police, ApplicationController.currentGameType);
        Assert.Equal(WeatherType.Evening, ApplicationController.currentWeatherType);
        Assert.True(map.weatherBuyButton.activeSelf);

        map.buttonBuyWeather();
        Assert.True(PopupController.instance.container.activeSelf);
        Assert.Equal(0, DataController.instance.coins);
        PopupController.instance.buttonClicked(1);
        Assert.True(StoreController.instance.container.activeSelf);
        StoreController.instance.hide();

        DataController.instance.addCoins(5000, CoinTransactionType.DAILYBONUS);
        map.buttonBuyWeather();
        Host.Step();
        Assert.Equal("3,000", SharedMenusController.instance.coinLabel.text);
        Assert.True(map.weatherNextButton.activeSelf);

        Host.ReloadPlayerPrefs();
        Assert.Equal(3000, DataController.instance.coins);
        Assert.True(DataController.instance.isWeatherUnlockedForLevel(LevelType.Desert, WeatherType.Evening));
        Assert.Equal(WeatherType.Evening, DataController.instance.getSelectedWeatherForLevel(LevelType.Desert));
        Host.LoadScene("mainmenu");
        Host.Run(1f);
        MenuController.instance.buttonPlayClicked();
        Assert.True(MapController.instance.mapToggles[1].isOn);
        Assert.False(MapController.instance.weathersContainer.transform.Find("Evening/lock").gameObject.activeSelf);
        Sim.NoErrors();
    }

    // J5 starting a game from the menu: a plain game, then a map race.
    [Fact]
    public void MenuStartsAPlainGameAndAMapRace()
    {
        Sim.Menu();
        MenuController.instance.buttonPlayClicked();
        MapController.instance.gotoGame();
        Assert.True(LoadingController.isOpen);
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "game", 3f));
        Assert.Equal(GameType.Missions, ApplicationController.currentGameType);

        Host.LoadScene("mainmenu");
        Host.Run(1f);
        MenuController.instance.buttonPlayClicked();
        MapController map = MapController.instance;
        map.racesToggle.isOn = true;
        map.levels[0].racePoints.transform.Find("0").GetComponent<Toggle>().isOn = true;
        Assert.True(map.raceButton.activeSelf);
        map.gotoRace();
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "game", 5f));
        Assert.Equal(GameType.Racing, ApplicationController.currentGameType);
        Assert.Same(RacingController.instance.maps[0].races[0], RacingController.instance.currentRace);
        Assert.NotNull(Sim.Find<GameController>());
        Host.Run(1f);
        Sim.NoErrors();
    }

    // J21 daily bonus and daily race: claims on two days in a row give day 1's then day 2's reward; the daily race is that day's race.
    [Fact]
    public void DailyBonusStreakAndTheDaysRace()
    {
        UnbiasedTime.offset = TimeSpan.Zero;
        try {
            Sim.Menu();
            Assert.True(DailyBonusController.isOpen);
            int day1 = HighlightedDay(), coins = DataController.instance.coins;
            DailyBonusController.instance.claimBonus();
            Assert.False(DailyBonusController.isOpen);
            Assert.Equal(DailyBonusController.instance.dailyBonuses[day1].coins, DataController.instance.coins - coins);

            UnbiasedTime.offset = TimeSpan.FromDays(1);
            Host.LoadScene("mainmenu");
            Host.Run(1f);
            Assert.True(DailyBonusController.isOpen);
            Assert.Equal(day1 + 1, HighlightedDay());
            coins = DataController.instance.coins;
            MapController.instance.gotoDailyRace();
            Assert.Equal(DailyBonusController.instance.dailyBonuses[day1 + 1].coins, DataController.instance.coins - coins);
            Assert.Equal(RacingType.DailyRacing, RacingController.instance.currentRacingType);
            Assert.Same(RacingController.instance.dailyRaces[1], RacingController.instance.currentRace);
            Assert.Equal(WeatherType.Evening, ApplicationController.currentWeatherType);
            Assert.True(Host.RunUntil(() => Application.loadedLevelName == "game", 5f));
            Sim.NoErrors();
        } finally {
            UnbiasedTime.offset = TimeSpan.Zero;
        }
    }

    static int HighlightedDay()
    {
        return DailyBonusController.instance.dailyBonuses.FindIndex(d => d.selection.activeSelf);
    }

    // J22 starter pack refused by billing: nothing is given and an error popup shows.
    [Fact]
    public void StarterPackPurchaseRefusedByBillingChangesNothing()
    {
        Sim.Menu();
        StarterPackController.display();
        Host.Run(0.5f);
        Assert.True(StarterPackController.isOpen);
        int coins = DataController.instance.coins, tickets = DataController.instance.tickets;
        StarterPackController.instance.buttonBuyClicked();
        Host.Step();
        Assert.Equal(coins, DataController.instance.coins);
        Assert.Equal(tickets, DataController.instance.tickets);
        Assert.False(DataController.instance.isCarPurchased("ducati_monster_1200"));
        Assert.NotEqual("ducati_monster_1200", DataController.instance.lastSelectedCarModel);
        Assert.True(PopupController.instance.container.activeSelf);
        Assert.Equal(I2.Loc.ScriptLocalization.error, PopupController.instance.title.text);
        Assert.False(LoadingController.isOpen);
        Sim.NoErrors();
    }

    // J23 customizable mode: try the locked mode, set it up through its widgets, start; the game over then offers to buy it.
    [Fact]
    public void CustomizableModeSetupIsSavedAndStartsTheGame()
    {
        Sim.Menu();
        MenuController.instance.buttonPlayClicked();
        MapController.instance.customizableToggle.isOn = true;
        Assert.True(MapController.instance.customizableTryButton.activeInHierarchy);
        MapController.instance.tryCustomizableMode();
        CustomizeUIController c = CustomizeUIController.instance;
        Assert.True(CustomizeUIController.isOpen);
        c.trafficRateSlider.value = 0.8f;
        for (int i = 0; i < 3; i++) c.policeRateNumerator.increaseClicked();
        c.weatherRain.isOn = true;
        Assert.Equal("1.2c", c.prizeText.text);
        c.buttonStartClicked();
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "game", 3f));

        Host.ReloadPlayerPrefs();
        DataController d = DataController.instance;
        Assert.Equal(GameType.Customizable, d.selectedGameType);
        Assert.Equal(0.8f, d.customizableModeTrafficRate, 3);
        Assert.Equal(0.3f, d.customizableModePoliceRate, 3);
        Assert.Equal("rain", d.customizableModeWeatherMode);
        Assert.True(d.customizableModeTried);
        RaceData race = RacingController.instance.customizedRace;
        Assert.Same(race, RacingController.instance.currentRace);
        Assert.True(race.rain);
        Assert.Equal(0.3f, race.policeRate, 3);

        Host.Run(0.5f);
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
        Assert.True(GameController.customizedGame);
        GameController.instance.displayGameOver();
        Assert.True(GameController.instance.gameOverController.buyButton.activeSelf);
        Sim.NoErrors();
    }
}
