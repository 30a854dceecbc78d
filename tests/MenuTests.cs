/*
 * Runs the game's menu flows end to end on a simulated host and checks what players would see and
 * what gets saved. Each xunit Fact starts from Sim.Boot or Sim.Menu and calls controller handlers
 * or sets widget values directly. Some tests also feed keys, touches or pointer events. Time moves
 * forward through Host.Step, Host.Run and Host.RunUntil, and assertions read controller state and
 * what DataController holds after Host.ReloadPlayerPrefs. Static helpers pick out the active
 * bikes, the highlighted bonus day and the lit carousel page, and script drags and pinches.
 * UnbiasedTime.offset and the IAB purchase switch are reset in finally blocks, so a failing assert
 * cannot leave them set for later tests.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using I2.Loc;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Setting a Toggle's isOn or a Slider's value runs its onValueChanged listeners, so these tests
/// reach the same handlers a tap would without needing a raycast.
/// </summary>
public class MenuTests
{
    // J2 scenario intro: cutscene, tutorial, ride into traffic, busted, a fade to black, then the menu; the intro is not
    // shown again.
    [Fact]
    public void ScenarioIntroEndsInAnArrestAndTheMenu()
    {
        Sim.Boot();
        // RunUntil's flag is asserted, so a tutorial that doesn't appear within 13 simulated
        // seconds fails here rather than at a later step.
        Assert.True(Host.RunUntil(() => Sim.Find<TutorialController>() != null && TutorialController.isOpen, 13f));
        // The open tutorial holds the game at time scale zero, so closing it next is what lets the
        // ride go on.
        Assert.Equal(0f, Time.timeScale);
        TutorialController.closeActiveTutorial();
        // A gamepad's Start during the intro does nothing (issue 16.3).
        Host.Run(0.5f);
        // Start is held for exactly one step and then released, giving a single-frame press, and
        // NoErrors confirms nothing was logged in response.
        Host.SetKey(KeyCode.JoystickButton9, true);
        Host.Step();
        Host.SetKey(KeyCode.JoystickButton9, false);
        Sim.NoErrors();
        // Up stays held through the whole wait so the bike keeps moving until the busted screen
        // appears.
        Host.SetKey(KeyCode.UpArrow, true);
        // The busted object is looked up once, so the wait predicate only reads activeSelf on each
        // step.
        GameObject busted = Sim.Find<ScenarioController>().busted;
        bool arrested = Host.RunUntil(() => busted.activeSelf, 60f);
        // The result is kept in a local and asserted only after release, so a timeout still lets
        // the key go up before the test fails.
        Host.SetKey(KeyCode.UpArrow, false);
        Assert.True(arrested, "no traffic hit: bike at z " + ScenarioController.carController.carTransform.position.z);
        Image black = Sim.Find<ScenarioController>().blackScreen;
        float alpha = 0;
        // Alpha is sampled on every step while the black screen still exists; Unity's null check
        // turns false once the scene load destroys it, so alpha keeps the last value seen before
        // the menu loaded, and 1 means the fade reached fully opaque.
        Assert.True(Host.RunUntil(() => { if (black != null) alpha = black.color.a; return Application.loadedLevelName == "mainmenu"; }, 10f));
        Assert.Equal(1f, alpha);
        Sim.NoErrors();
        // Reloading the prefs shows the intro flag was written to storage and not only changed in
        // memory.
        Host.ReloadPlayerPrefs();
        Assert.False(DataController.shouldDisplayScenarioVideo);
    }

    // J3 menu bike showcase: the selected bike rides in with its rider, rides off on Play and in again back home; picking
    // another bike swaps it.
    [Fact]
    public void MenuShowsTheSelectedBikeAndSwapsItWhenTheCarChanges()
    {
        Sim.Menu();
        CarController bike = Bikes().Single();
        Assert.Equal(DataController.instance.lastSelectedCarModel, bike.model);
        Assert.Single(bike.GetComponentsInChildren<RiderController>());
        // The showcase spot is matched within half a unit because the bike is still settling after
        // riding in.
        Assert.True(Vector3.Distance(bike.carTransform.localPosition, new Vector3(2.52f, 0.02f, 8.17f)) < 0.5f);
        MenuController.instance.buttonPlayClicked();
        Host.Run(1f);
        // Past z 12 means the bike has ridden forward off its spot at z 8.17.
        Assert.True(bike.carTransform.localPosition.z > 12f, "parked after Play");
        MapController.instance.buttonBackClicked();
        // One step after Back is enough to see z below zero, so the bike is placed behind the spot
        // at once and rides in from there.
        Host.Step();
        Assert.True(bike.carTransform.localPosition.z < 0f, "not riding in again");

        // The model field is written directly; half a second later the showcase has exactly one
        // bike, of the new model, and ApplicationController.playerCar has followed.
        DataController.instance.lastSelectedCarModel = "ducati_monster_1200";
        Host.Run(0.5f);
        Assert.Equal("ducati_monster_1200", Bikes().Single().model);
        Assert.Equal("ducati_monster_1200", ApplicationController.playerCar);
        Sim.NoErrors();
    }

    static CarController[] Bikes()
    {
        // Only objects active in the hierarchy count, so parked or disabled bikes are ignored, and
        // callers' Single() fails on zero or on two bikes.
        return Host.sceneObjects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<CarController>()).Where(c => c != null).ToArray();
    }

    // J4 map, mode and weather; buying a weather with too few coins (store offer) and with enough (kept after a reload).
    [Fact]
    public void ChoosingMapModeAndWeatherAndBuyingAWeather()
    {
        Sim.Menu();
        MenuController.instance.buttonPlayClicked();
        MapController map = MapController.instance;
        // Map toggle 1 is the Desert level, as the next asserts show; turning it on runs the map's
        // selection listener.
        map.mapToggles[1].isOn = true;
        map.policeToggle.isOn = true;
        Toggle evening = map.weathersContainer.transform.Find("Evening").GetComponent<Toggle>();
        evening.isOn = true;
        Assert.Equal(LevelType.Desert, DataController.instance.selectedLevel);
        Assert.Equal(GameType.Police, DataController.instance.selectedGameType);
        Assert.Equal(GameType.Police, ApplicationController.currentGameType);
        Assert.Equal(WeatherType.Evening, ApplicationController.currentWeatherType);
        // Evening is still locked for Desert on a fresh profile, so the buy button is shown
        // instead of the next button.
        Assert.True(map.weatherBuyButton.activeSelf);

        map.buttonBuyWeather();
        Assert.True(PopupController.instance.container.activeSelf);
        // With zero coins the purchase only opens a popup, and its button 1 leads to the coin
        // store.
        Assert.Equal(0, DataController.instance.coins);
        PopupController.instance.buttonClicked(1);
        Assert.True(StoreController.instance.container.activeSelf);
        StoreController.instance.hide();

        // Starting from zero, 5,000 coins minus the Evening price leaves the 3,000 checked below,
        // so the weather costs 2,000; the label is refreshed on the following step and uses a
        // thousands separator.
        DataController.instance.addCoins(5000, CoinTransactionType.DAILYBONUS);
        map.buttonBuyWeather();
        Host.Step();
        Assert.Equal("3,000", SharedMenusController.instance.coinLabel.text);
        Assert.True(map.weatherNextButton.activeSelf);

        Host.ReloadPlayerPrefs();
        Assert.Equal(3000, DataController.instance.coins);
        Assert.True(DataController.instance.isWeatherUnlockedForLevel(LevelType.Desert, WeatherType.Evening));
        Assert.Equal(WeatherType.Evening, DataController.instance.getSelectedWeatherForLevel(LevelType.Desert));
        // A fresh menu scene proves the map rebuilds its Desert selection and Evening's missing
        // lock from saved data alone.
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
        // With nothing chosen on the map, gotoGame shows the loading screen and starts the default
        // Missions game.
        MapController.instance.gotoGame();
        Assert.True(LoadingController.isOpen);
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "game", 3f));
        Assert.Equal(GameType.Missions, ApplicationController.currentGameType);

        Host.LoadScene("mainmenu");
        Host.Run(1f);
        MenuController.instance.buttonPlayClicked();
        MapController map = MapController.instance;
        map.racesToggle.isOn = true;
        // On a fresh profile the second race point shows the locked panel, while the first shows
        // the race button.
        map.levels[0].racePoints.transform.Find("1").GetComponent<Toggle>().isOn = true;
        Assert.True(map.raceLocked.activeSelf);
        map.levels[0].racePoints.transform.Find("0").GetComponent<Toggle>().isOn = true;
        Assert.True(map.raceButton.activeSelf);
        map.gotoRace();
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "game", 5f));
        Assert.Equal(GameType.Racing, ApplicationController.currentGameType);
        // Assert.Same checks that currentRace is the exact RaceData object from maps[0].races[0],
        // not an equal copy.
        Assert.Same(RacingController.instance.maps[0].races[0], RacingController.instance.currentRace);
        Assert.NotNull(Sim.Find<GameController>());
        Host.Run(1f);
        Sim.NoErrors();
    }

    // J21 daily bonus and daily race: claims on two days in a row give day 1's then day 2's reward; the daily race is that day's race.
    [Fact]
    public void DailyBonusStreakAndTheDaysRace()
    {
        // The offset shifts the clock the daily bonus reads; zero puts the first claim on day 0.
        UnbiasedTime.offset = TimeSpan.Zero;
        try {
            Sim.Menu();
            Assert.True(DailyBonusController.isOpen);
            // The reference coin count is taken before claiming, so the difference equals exactly
            // the reward credited.
            int day1 = HighlightedDay(), coins = DataController.instance.coins;
            Assert.Equal(0, day1);
            DailyBonusController.instance.claimBonus();
            Assert.False(DailyBonusController.isOpen);
            Assert.Equal(DailyBonusController.instance.dailyBonuses[day1].coins, DataController.instance.coins - coins);

            // Moving the clock forward exactly one day and reloading the menu makes it a
            // consecutive claim, which highlights the next reward.
            UnbiasedTime.offset = TimeSpan.FromDays(1);
            Host.LoadScene("mainmenu");
            Host.Run(1f);
            Assert.True(DailyBonusController.isOpen);
            Assert.Equal(day1 + 1, HighlightedDay());
            coins = DataController.instance.coins;
            // The bonus popup is still open, so starting the daily race from the map credits day
            // 2's reward, as the coin difference shows.
            MapController.instance.gotoDailyRace();
            Assert.Equal(DailyBonusController.instance.dailyBonuses[day1 + 1].coins, DataController.instance.coins - coins);
            Assert.Equal(RacingType.DailyRacing, RacingController.instance.currentRacingType);
            // Daily race index 1 matches the second day, and that race sets Evening weather.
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
        // FindIndex returns -1 when no day's selection is active, which fails any caller expecting
        // a real day.
        return DailyBonusController.instance.dailyBonuses.FindIndex(d => d.selection.activeSelf);
    }

    // J22 starter pack refused by billing: nothing is given and an error popup shows.
    [Fact]
    public void StarterPackPurchaseRefusedByBillingChangesNothing()
    {
        Sim.Menu();
        StarterPackController.display();
        // Half a second lets the pack finish opening before the buy button is pressed.
        Host.Run(0.5f);
        Assert.True(StarterPackController.isOpen);
        int coins = DataController.instance.coins, tickets = DataController.instance.tickets;
        StarterPackController.instance.buttonBuyClicked();
        // One step lets the refused purchase report back before the balances and popup are read.
        Host.Step();
        Assert.Equal(coins, DataController.instance.coins);
        Assert.Equal(tickets, DataController.instance.tickets);
        Assert.False(DataController.instance.isCarPurchased("ducati_monster_1200"));
        Assert.NotEqual("ducati_monster_1200", DataController.instance.lastSelectedCarModel);
        Assert.True(PopupController.instance.container.activeSelf);
        // The popup's title must equal the localized error string in the current language.
        Assert.Equal(I2.Loc.ScriptLocalization.error, PopupController.instance.title.text);
        Assert.False(LoadingController.isOpen);
        Sim.NoErrors();
    }

    // J22 starter pack paid (the billing stand-in's test switch): coins, tickets and the pack's bike, and the offer ends.
    [Fact]
    public void StarterPackPaidGivesItsContentsAndEndsTheOffer()
    {
        Sim.Menu();
        StarterPackController.display();
        Host.Run(0.5f);
        int coins = DataController.instance.coins, tickets = DataController.instance.tickets;
        // The purchase switch is turned off again in finally, even if buying throws, so it cannot
        // leak into other tests.
        GarnodorTools.IAB.testPurchaseSucceeds = true;
        try { StarterPackController.instance.buttonBuyClicked(); } finally { GarnodorTools.IAB.testPurchaseSucceeds = false; }
        Host.Step();
        Host.ReloadPlayerPrefs();
        // The pack adds exactly 10,000 coins and 10 tickets, counted against the balances read
        // before buying.
        Assert.Equal(coins + 10000, DataController.instance.coins);
        Assert.Equal(tickets + 10, DataController.instance.tickets);
        Assert.True(DataController.instance.isCarPurchased("ducati_monster_1200"));
        Assert.Equal("ducati_monster_1200", DataController.instance.lastSelectedCarModel);
        Assert.Equal(1, DataController.instance.installTimeStamp);
        Assert.False(StarterPackController.isOpen);
        Assert.False(PopupController.instance.container.activeSelf);
        Sim.NoErrors();
    }

    // J23 customizable mode bought on the map (billing's test switch): the mode unlocks and the map shows its settings.
    [Fact]
    public void CustomizableModeBoughtOnTheMapUnlocksIt()
    {
        Sim.Menu();
        MenuController.instance.buttonPlayClicked();
        MapController map = MapController.instance;
        map.customizableToggle.isOn = true;
        Assert.True(map.customizableContainer.activeSelf);
        GarnodorTools.IAB.testPurchaseSucceeds = true;
        // buyCustomizableMode is called on the store directly, while the map screen stays open on
        // the customizable tab.
        try { StoreController.buyCustomizableMode(); } finally { GarnodorTools.IAB.testPurchaseSucceeds = false; }
        Host.ReloadPlayerPrefs();
        Assert.False(DataController.instance.customizableModeLocked);
        // The customizable container is shown while the mode is locked and hidden once it is
        // unlocked.
        Assert.False(map.customizableContainer.activeSelf);
        Assert.Equal(GameType.Customizable, ApplicationController.currentGameType);
        Assert.Equal(GameType.Customizable, DataController.instance.selectedGameType);
        Sim.NoErrors();
    }

    // J23 customizable mode: the locked mode's Buy label, try it, set it up through its widgets, start; the game over then
    // offers to buy it.
    [Fact]
    public void CustomizableModeSetupIsSavedAndStartsTheGame()
    {
        Sim.Menu();
        MenuController.instance.buttonPlayClicked();
        MapController.instance.customizableToggle.isOn = true;
        Assert.True(MapController.instance.customizableTryButton.activeInHierarchy);
        // While the mode is locked, the price label shows the localized Buy text.
        Assert.Equal(ScriptLocalization.buy, MapController.instance.customizablePrice.text);
        MapController.instance.tryCustomizableMode();
        CustomizeUIController c = CustomizeUIController.instance;
        Assert.True(CustomizeUIController.isOpen);
        c.trafficRateSlider.value = 0.8f;
        // Three presses on the police numerator end at a saved police rate of 0.3.
        for (int i = 0; i < 3; i++) c.policeRateNumerator.increaseClicked();
        c.weatherRain.isOn = true;
        // With traffic 0.8, police 0.3 and rain, the prize label reads 1.2c.
        Assert.Equal("1.2c", c.prizeText.text);
        c.buttonStartClicked();
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "game", 3f));

        Host.ReloadPlayerPrefs();
        DataController d = DataController.instance;
        Assert.Equal(GameType.Customizable, d.selectedGameType);
        // The float asserts compare to 3 decimal places because slider and stepped values may not
        // round-trip exactly.
        Assert.Equal(0.8f, d.customizableModeTrafficRate, 3);
        Assert.Equal(0.3f, d.customizableModePoliceRate, 3);
        Assert.Equal("rain", d.customizableModeWeatherMode);
        Assert.True(d.customizableModeTried);
        RaceData race = RacingController.instance.customizedRace;
        Assert.Same(race, RacingController.instance.currentRace);
        Assert.True(race.rain);
        Assert.Equal(0.3f, race.policeRate, 3);

        Host.Run(0.5f);
        // Up to 20 seconds are allowed for the game scene to finish loading and reach INGAME.
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
        Assert.True(GameController.customizedGame);
        GameController.instance.displayGameOver();
        // Because the mode was only tried, not bought, the game over screen for a customized game
        // shows a buy button.
        Assert.True(GameController.instance.gameOverController.buyButton.activeSelf);
        Sim.NoErrors();
    }

    // J24 trainer: the map trainer types its lines one character at a time, Next skips or moves on, the last Next hides it for good.
    [Fact]
    public void MapTrainerTypesItsLinesAndIsShownOnce()
    {
        Sim.Menu();
        MenuController.instance.buttonPlayClicked();
        TrainerController t = TrainerController.instance;
        string line = ScriptLocalization.Get("training_4");
        // The wait ends once more than three characters are typed; StartsWith takes the expected
        // prefix first, so the shown text must be a prefix of the full line and still shorter than
        // it.
        Assert.True(Host.RunUntil(() => t.label.text.Length > 3, 3f));
        Assert.True(TrainerController.isOpen);
        Assert.StartsWith(t.label.text, line);
        Assert.True(t.label.text.Length < line.Length);
        Assert.True(Host.RunUntil(() => t.label.text == line, 5f));
        // The line is already complete, so this Next moves to training_5; after 0.1 s it is only
        // part typed, and the second Next completes it at once.
        t.buttonNextClicked();
        Host.Run(0.1f);
        t.buttonNextClicked();
        Assert.Equal(ScriptLocalization.Get("training_5"), t.label.text);
        // The same pattern again: the first press moves to training_6 and the second finishes
        // typing it.
        t.buttonNextClicked();
        t.buttonNextClicked();
        Assert.Equal(ScriptLocalization.Get("training_6"), t.label.text);
        t.buttonNextClicked();
        Host.Run(1f);
        Assert.False(TrainerController.isOpen);

        Host.ReloadPlayerPrefs();
        // The trainer-shown flag reads back false after a reload, so leaving and reopening the map
        // must not show it.
        Assert.False(DataController.instance.shouldDisplayTrainerForMap);
        MapController.instance.buttonBackClicked();
        MenuController.instance.buttonPlayClicked();
        Host.Run(1.5f);
        Assert.False(TrainerController.isOpen);
        Sim.NoErrors();
    }

    // J27 loading screen with race cards: the player's card and one card per opponent of the current race.
    [Fact]
    public void LoadingScreenShowsTheRaceCards()
    {
        Sim.Menu();
        RacingController rc = RacingController.instance;
        rc.currentRacingType = RacingType.NormalRacing;
        rc.setCurrentMap(0);
        // Race id 2 is the third race of map 0, which has three racers.
        rc.currentMap.currentRaceId = 2;
        LoadingController.display(true);
        LoadingController l = LoadingController.instance;
        Assert.True(l.racingContainer.activeSelf);
        Assert.Equal(DataController.instance.playerName, l.player.name.text);
        Assert.Equal(ApplicationController.getCarWithModel(ApplicationController.playerCar).currentPR.ToString(), l.player.pr.text);
        RaceData race = rc.currentRace;
        Assert.Equal(3, race.racers.Length);
        for (int i = 0; i < l.opponents.Length; i++) {
            // Opponent slots past the racer count are hidden; only the first three are filled.
            Assert.Equal(i < 3, l.opponents[i].container.activeSelf);
            if (i >= 3) continue;
            RacerData r = rc.getRacerDataFromName(race.racers[i]);
            Assert.Equal(r.avatar.name, l.opponents[i].name.text);
            // The shown PR adds the race difficulty scaled by 70 and rounded, so a difficulty of
            // 0.5 adds 35 to the vehicle's PR.
            Assert.Equal((r.vehiclePR + Mathf.RoundToInt(race.difficulty * 70f)).ToString(), l.opponents[i].pr.text);
        }
        // The prize label shows this race's prize of 800.
        Assert.Equal("800", l.prize.text);
        Sim.NoErrors();
    }

    // J29 garage camera: a one-finger drag orbits around the bike (pitch kept in 0..60), a pinch zooms within min..max distance.
    [Fact]
    public void GarageCameraOrbitsOnDragAndZoomsWithinLimits()
    {
        Sim.Menu();
        GarageCameraController gc = GarageCameraController.instance;
        float yaw = gc.transform.eulerAngles.y;
        // The same 30,-40 delta is applied on each of ten steps, enough to turn the camera more
        // than 20 degrees.
        Drag(new Touch { deltaPosition = new Vector2(30, -40) });
        Host.Run(1f);
        // DeltaAngle handles the wrap at 360, so a yaw going from 350 to 15 counts as a 25 degree
        // turn, not 335.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(yaw, gc.transform.eulerAngles.y)) > 20f);
        float pitch = gc.transform.eulerAngles.x;
        // Euler x is read in 0..360, so a pitch below the horizon would read near 360 and fail
        // this range.
        Assert.InRange(pitch, 0f, 60f);
        // The half-unit slack covers a camera that is still easing toward its target distance.
        Assert.InRange(Vector3.Distance(gc.transform.position, gc.target.position), gc.minDistance, gc.maxDistance + 0.5f);

        // Spreading the fingers from 100 to 900 pixels zooms in as far as it goes, clamped at
        // minDistance.
        Pinch(100, 900);
        Assert.Equal(gc.minDistance, gc.distance, 1);
        Pinch(900, 100);
        Assert.Equal(gc.maxDistance, gc.distance, 1);
        Assert.InRange(Vector3.Distance(gc.transform.position, gc.target.position), gc.maxDistance, gc.maxDistance + 0.5f);
        Sim.NoErrors();
    }

    // J29 garage screen (issue 18): a bought bike is selected, its nitro upgrade gives the next game's bike a larger tank; an
    // upgrade with too few coins offers the coin store and changes nothing.
    [Fact]
    public void GarageBuysSelectsAndUpgradesTheBikeTheNextGameRides()
    {
        Sim.Menu();
        DataController d = DataController.instance;
        // The bike and one nitro upgrade together use up exactly the 18,000 added, so the second
        // upgrade click finds zero coins and only opens the store popup.
        d.addCoins(18000, CoinTransactionType.DAILYBONUS);
        GarageController g = GarageController.instance;
        g.display();
        // Browsing forward, buying, back, selecting and forward again, then selecting again,
        // checks that select switches back to the bought bike.
        g.buttonBrowseClicked(1);
        g.buttonBuyClicked();
        g.buttonBrowseClicked(-1);
        g.buttonSelectClicked();
        g.buttonBrowseClicked(1);
        g.buttonSelectClicked();
        Assert.Equal("yamaha_yzf_r1", d.lastSelectedCarModel);
        g.buttonUpgradeClicked(4);
        g.buttonUpgradeClicked(4);
        Assert.True(PopupController.instance.container.activeSelf);
        Assert.Equal(0, d.coins);
        Assert.Equal(1, d.getNitroUpgradeLevelForCar("yamaha_yzf_r1"));
        // Stat slot 4 is nitro; after one upgrade it reads 2, matching the game's 2-second nitro
        // tank below.
        Assert.Equal("2", g.statValues[4].text);

        Host.LoadScene("game");
        Host.Step();
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
        Assert.Equal("yamaha_yzf_r1", GameController.carController.model);
        Assert.Equal(2f, GameController.nitroTotalTime);
        Sim.NoErrors();
    }

    static void Drag(Touch t)
    {
        // The touch is applied on each of ten steps so the orbit gets the delta every frame; an
        // empty call then lifts the finger.
        for (int i = 0; i < 10; i++) { Host.SetTouches(t); Host.Step(); }
        Host.SetTouches();
    }

    // Two fingers from distance `from` to `to` (pixels), then held until the zoom settles.
    static void Pinch(float from, float to)
    {
        // Eleven samples with i from 0 to 10 go from `from` to `to` inclusive, for example 100,
        // 180 and so on up to 900; the fingers sit symmetrically around x 640, so d = 100 puts
        // them at 590 and 690.
        for (int i = 0; i <= 10; i++) {
            float d = Mathf.Lerp(from, to, i / 10f);
            Host.SetTouches(new Touch { position = new Vector2(640 - d / 2, 360) }, new Touch { position = new Vector2(640 + d / 2, 360) });
            Host.Step();
        }
        // Two seconds of holding let the eased zoom reach its clamped distance before the fingers
        // lift.
        Host.Run(2f);
        Host.SetTouches();
    }

    // J30 level carousel: it opens on the selected level, GotoLevel and a drag both snap to a page and set its page toggle;
    // back from the map it turns to the level chosen there.
    [Fact]
    public void LevelCarouselSnapsToAPage()
    {
        Sim.Menu();
        // On a fresh profile the carousel opens on page 0; Winter is page 2, and a scale near 1
        // shows that page centred at full size.
        ScrollSnap snap = Sim.Find<ScrollSnap>();
        Assert.True(Page(snap, 0));
        snap.GotoLevel(LevelType.Winter);
        Host.Run(1f);
        Assert.True(Page(snap, 2));
        Assert.True(snap.transform.Find("Content/Winter").localScale.x > 0.99f);

        ScrollRect scroll = snap.GetComponent<ScrollRect>();
        // Both the ScrollRect and the snap get each event, because the handlers are called
        // directly rather than routed by an EventSystem; a -300 drag to the left lands on page 3.
        PointerEventData e = new PointerEventData(null) { delta = new Vector2(-300, 0) };
        scroll.OnBeginDrag(e); snap.OnBeginDrag(e);
        for (int i = 0; i < 3; i++) { scroll.OnDrag(e); snap.OnDrag(e); Host.Step(); }
        scroll.OnEndDrag(e); snap.OnEndDrag(e);
        Host.Run(1.5f);
        Assert.True(Page(snap, 3));
        MenuController.instance.buttonPlayClicked();
        // Picking map 1 on the map screen and going back turns the carousel to page 1.
        MapController.instance.mapToggles[1].isOn = true;
        MapController.instance.buttonBackClicked();
        Host.Run(1.5f);
        Assert.True(Page(snap, 1));
        Sim.NoErrors();
    }

    static bool Page(ScrollSnap snap, int page)
    {
        // The result is true only if the page's toggle is on and every other toggle is off; with
        // no pagination children it is true.
        for (int i = 0; i < snap.pagination.childCount; i++)
            if (snap.pagination.GetChild(i).GetComponent<Toggle>().isOn != (i == page)) return false;
        return true;
    }

    // Issue 6 startup queue: a first run shows the trainer, then the daily bonus, then the starter pack; a races forward opens the map's races once.
    [Fact]
    public void MenuStartupQueueAndForwardToRaces()
    {
        Sim.Boot();
        // Clearing the intro flag makes the menu load directly instead of replaying the scenario.
        DataController.shouldDisplayScenarioVideo = false;
        Host.LoadScene("mainmenu");
        Host.Run(1f);
        Assert.True(TrainerController.isOpen);
        Assert.False(DailyBonusController.isOpen);
        // At most 20 Next presses, so a trainer that never closes fails the next assert instead of
        // looping forever.
        for (int i = 0; i < 20 && TrainerController.isOpen; i++) { TrainerController.instance.buttonNextClicked(); Host.Run(0.3f); }
        Host.Run(0.5f);
        Assert.False(TrainerController.isOpen);
        Assert.True(DailyBonusController.isOpen);
        Assert.False(StarterPackController.isOpen);
        DailyBonusController.instance.buttonCloseClicked();
        Host.Run(0.5f);
        Assert.True(StarterPackController.isOpen);
        StarterPackController.instance.buttonCloseClicked();
        Host.Run(0.5f);
        Assert.False(StarterPackController.isOpen || DailyBonusController.isOpen || TrainerController.isOpen);

        // Loading the menu consumes the forward flag, opening the map on its races with the first
        // race point selected and the Play Now panel hidden.
        ApplicationController.shouldForwardToRaces = true;
        Host.LoadScene("mainmenu");
        Host.Run(1f);
        Assert.False(ApplicationController.shouldForwardToRaces);
        Assert.Equal(MenuState.MODESELECT, MenuController.menuState);
        Assert.False(MenuController.instance.playNowContainer.activeSelf);
        Assert.True(MapController.instance.raceInfoContainer.activeSelf);
        Assert.True(MapController.instance.levels[0].racePoints.transform.Find("0").GetComponent<Toggle>().isOn);
        Sim.NoErrors();
    }

    // Issue 6 popup: a press closes the popup first, then runs its action (which may open another popup), also at timeScale 0.
    [Fact]
    public void PopupButtonClosesThenRunsItsAction()
    {
        Sim.Menu();
        // Time scale zero checks that popup buttons work while the game is paused.
        Time.timeScale = 0;
        bool closedFirst = false;
        PopupController.display("first", "message");
        PopupController.addButton("no", null, PopupButtonColor.GRAY);
        // closedFirst records whether the container was already hidden when the yes action ran,
        // and that action opens a second popup.
        PopupController.addButton("yes", () => { closedFirst = !PopupController.instance.container.activeSelf; PopupController.display("second", ""); }, PopupButtonColor.YELLOW);
        PopupController p = PopupController.instance;
        // The two added buttons take slots 0 and 1, so slot 2 stays hidden.
        Assert.True(p.buttons[1].activeSelf && !p.buttons[2].activeSelf);
        Assert.Equal("yes", p.buttonLabels[1].text);
        p.buttonClicked(1);
        Assert.True(closedFirst);
        Assert.True(p.container.activeSelf);
        Assert.Equal("second", p.title.text);
        // Opening the second popup cleared the first popup's buttons, so slot 0 is hidden until a
        // new button is added.
        Assert.False(p.buttons[0].activeSelf);
        PopupController.addButton("ok", null, PopupButtonColor.GRAY);
        // A button with a null action only closes the popup.
        p.buttonClicked(0);
        Assert.False(p.container.activeSelf);
        Sim.NoErrors();
    }

    // Issue 6 settings: the screen's widgets write DataController (kept after a restart) and the menu sound follows.
    [Fact]
    public void SettingsWidgetsWriteTheSavedSettings()
    {
        Sim.Menu();
        SettingsController.display();
        SettingsController s = SettingsController.instance;
        // A fresh profile starts with the effects slider at full volume.
        Assert.Equal(1f, s.sfxSlider.value);
        s.sfxSlider.value = 0.3f;
        s.musicSlider.value = 0.4f;
        s.speedUnitToggle.isOn = false;
        // Camera toggles are matched by GameObject name against the enum name.
        s.cameraToggles.First(t => t.name == CameraMode.FRONT.ToString()).isOn = true;
        // The menu music volume follows the slider at once, without any save or step.
        Assert.Equal(0.4f, Sim.Find<MenuSoundController>().audioMusic.volume, 3);

        Host.ReloadPlayerPrefs();
        Assert.Equal(0.3f, DataController.instance.sfxVolume, 3);
        Assert.Equal(0.4f, DataController.instance.musicVolume, 3);
        Assert.False(DataController.instance.speedUnitKMH);
        Assert.Equal(CameraMode.FRONT, DataController.instance.cameraMode);
        s.hide();
        // Reopening the settings loads the saved 0.3 back into the slider.
        SettingsController.display();
        Assert.Equal(0.3f, s.sfxSlider.value, 3);
        Sim.NoErrors();
    }
}
