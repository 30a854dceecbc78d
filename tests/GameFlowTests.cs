/*
 * Drives whole play sessions through the simulated host and checks what the screens show and what
 * is saved. The static Play helper starts a mode through Sim.Game and then holds the up arrow.
 * Race picks the map and race inside the setup callback. Spread and MoveTo move cars along z, and
 * EndRun crashes, declines the offer and waits for game over. Each test advances simulated time
 * with Host.Run, Host.Step or Host.RunUntil, and asserts on static controller state and on label
 * text. Several tests reload saved preferences to prove that a value was persisted, and each test
 * ends with Sim.NoErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarnodorTools;
using UnityEngine;
using Xunit;

// Starts a game as the map screen does (mode saved in DataController), tutorials already seen, gas held.
static class Play
{
    /// <summary>
    /// The before callback goes straight to Sim.Game. The up arrow is set only after Sim.Game
    /// returns, and nothing here releases it, so the gas stays on for the rest of the test.
    /// </summary>
    public static void Game(GameType type, Action before = null)
    {
        Sim.Game(type, before);
        Host.SetKey(KeyCode.UpArrow, true);
    }

    public static void Race(int map, int race, Action before = null)
    {
        // The racing type, map and race id are set first, then the caller's own before runs, so a
        // caller's setup sees the chosen race and can change it.
        Game(GameType.Racing, () => {
            RacingController.instance.currentRacingType = RacingType.NormalRacing;
            RacingController.instance.setCurrentMap(map);
            RacingController.instance.currentMap.currentRaceId = race;
            if (before != null) before();
        });
    }

    // Places the race's AI racers at those z.
    public static void Spread(params float[] z)
    {
        RaceData race = RacingController.instance.currentRace;
        // The value z[i] goes to the i-th racer of the current race through that racer's AI
        // transform. Racers beyond z.Length keep their place, and the call needs no more z values
        // than the race has racers.
        for (int i = 0; i < z.Length; i++) MoveTo(RacingController.instance.getAiControllerForRacer(race.racers[i]).aiTransform, z[i]);
    }

    public static CarController Car { get { return GameController.carController; } }

    public static void MoveTo(Transform t, float z)
    {
        // Keeps x and y and replaces only z, the axis these tests measure progress along.
        t.position = new Vector3(t.position.x, t.position.y, z);
    }

    // A crash that the extra-life offer answers with a decline: the run ends.
    public static void EndRun()
    {
        GameController.instance.playerMadeCrash(CollisionType.BACK);
        // Decline is pressed only when the offer is open. Either way, 3.5 simulated seconds must
        // bring up the game-over screen, or the calling test fails here.
        if (ExtraLifeUIController.isOpen) ExtraLifeUIController.instance.buttonDeclineClicked();
        Host.Run(3.5f);
        Assert.True(GameOverController.isOpen);
    }
}

public class GameFlowTests
{
    static int Label(UnityEngine.UI.Text t)
    {
        // Turns a coin label into its number. For example, "+1,234C" loses its leading '+' and
        // trailing 'C', and AllowThousands reads "1,234" as 1234 under a culture whose group
        // separator is a comma. Any other leftover character makes int.Parse throw.
        return int.Parse(t.text.Trim('+', 'C'), System.Globalization.NumberStyles.AllowThousands);
    }

    // J14 crash, extra life and continue: the offer after a crash; a ticket continues the ride, declining or no ticket ends it.
    [Fact]
    public void ACrashOffersToContinueForATicketOrEndsTheRun()
    {
        // Two tickets let one continue be paid and still leave one to check after the reload.
        Play.Game(GameType.Missions, () => DataController.instance.tickets = 2);
        Host.Run(2f);
        GameController.instance.playerMadeCrash(CollisionType.BACK);
        Assert.True(ExtraLifeUIController.isOpen);
        ExtraLifeUIController.instance.buttonContinueClicked();
        // Four seconds after continuing, the ride must be under way again: the next two seconds
        // have to cover more than 10 units of z.
        Host.Run(4f);
        float z = Play.Car.getPosition().z;
        Host.Run(2f);
        Assert.True(Play.Car.getPosition().z > z + 10);
        Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
        Assert.False(GameOverController.isOpen);
        // Reloading proves that the spent ticket was saved and not only changed in memory: 2 − 1 =
        // 1.
        Host.ReloadPlayerPrefs();
        Assert.Equal(1, DataController.instance.tickets);

        // When decline is true, the run starts with one ticket and keeps it. When it is false, the
        // run starts with none, so Continue cannot pay, the run still ends, and the count stays 0.
        foreach (bool decline in new[] { true, false }) {
            Play.Game(GameType.Missions, () => DataController.instance.tickets = decline ? 1 : 0);
            // There is no run time before this crash, so the offer must also open at the very
            // start of a ride.
            GameController.instance.playerMadeCrash(CollisionType.LEFT);
            Assert.True(ExtraLifeUIController.isOpen);
            if (decline) ExtraLifeUIController.instance.buttonDeclineClicked();
            else ExtraLifeUIController.instance.buttonContinueClicked();
            Host.Run(2.5f);
            Assert.True(GameOverController.isOpen);
            Assert.Equal(decline ? 1 : 0, DataController.instance.tickets);
        }
        Sim.NoErrors();
    }

    // J15 pause (also on leaving the app), resume, restart, settings, leaderboards: the pause screen freezes the game, resume counts down, restart asks first.
    [Fact]
    public void PauseResumeRestartSettingsAndLeaderboards()
    {
        Play.Game(GameType.Missions);
        Host.Run(3f);
        InputController input = InputController.instance;
        input.pauseClicked();
        Assert.True(PauseController.isOpen);
        Assert.Equal(0f, Time.timeScale);
        float z = Play.Car.getPosition().z;
        // One second of frames at timeScale 0 must leave z unchanged, which shows that the car is
        // frozen.
        Host.Run(1f);
        Assert.Equal(z, Play.Car.getPosition().z);
        input.resumeClicked();
        Assert.False(PauseController.isOpen);
        // Resume does not restore play at once: within 5 s the status must become INGAME and
        // timeScale must become 1.
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME && Time.timeScale == 1, 5f));

        input.pauseClicked();
        input.restartClicked();
        Assert.True(PopupController.instance.container.activeSelf);
        Assert.Equal(I2.Loc.ScriptLocalization.areyousuretorestart, PopupController.instance.message.text);
        // The max speed is checked above 50 before confirming, so the later reading of 0 shows a
        // real reset.
        Assert.True(GameController.getFinalMaxSpeed() > 50);
        // Button 1 accepts the popup. Afterwards the pause screen is closed and distance and max
        // speed are back to zero.
        PopupController.instance.buttonClicked(1);
        Assert.False(PauseController.isOpen);
        Assert.True(Play.Car.getDistance() < 0.01f);
        Assert.Equal(0f, GameController.getFinalMaxSpeed());
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 5f));

        // Leaving the app mid-ride pauses it.
        Host.ApplicationPause(true);
        Assert.True(PauseController.isOpen);

        input.settingsClicked();
        Assert.True(SettingsController.isOpen);
        // Nothing in this test calls PGS.SignIn, so the sign-in must come from highScoresClicked
        // itself.
        input.highScoresClicked();
        Assert.True(PGS.IsSignedIn);
        Sim.NoErrors();
    }

    // J15 home, garage, next (issue 10.5: Next in a multiplayer game does not throw and goes to the map).
    [Fact]
    public void HomeGarageAndNextGoBackToTheirMenuScreens()
    {
        Play.Game(GameType.Missions);
        InputController.instance.homeClicked();
        Host.Run(0.5f);
        Assert.Equal("mainmenu", Application.loadedLevelName);
        Assert.Equal(MenuState.PLAYNOWSCREEN, MenuController.menuState);

        Play.Game(GameType.Missions);
        InputController.instance.garageClicked();
        Host.Run(0.5f);
        Assert.Equal("mainmenu", Application.loadedLevelName);
        Assert.True(GarageController.instance.container.activeSelf);
        Assert.True(GarageCameraController.instance.camera.enabled);
        Assert.False(Sim.Find<RoadCameraController>().currentCar.gameObject.activeSelf);

        Play.Game(GameType.Multiplayer, () => MultiplayerConnection.JoinRoom(0));
        InputController.instance.nextClicked();
        // NoErrors is also checked right after the click, so an exception thrown by nextClicked
        // itself fails the test before the scene load.
        Sim.NoErrors();
        Host.Run(0.5f);
        Assert.Equal("mainmenu", Application.loadedLevelName);
        Assert.Equal(MenuState.MODESELECT, MenuController.menuState);
        Assert.True(MapController.instance.containerGO.activeSelf);
        Sim.NoErrors();
    }

    // J16 game-over coins, XP and high scores (issue 10.2 "1,234C" labels; issue 10.6 distance leaderboard): the rows add
    // up to the coins paid; the level and its bar follow the XP.
    [Fact]
    public void GameOverPaysCoinsAndXPAndSavesTheHighScore()
    {
        Play.Game(GameType.Missions);
        // Signing in before the run makes the game over submit to the distance leaderboard checked
        // below.
        PGS.SignIn();
        Host.Run(8f);
        // Three forced near passes. The near-pass row must then show the count and 20 coins for
        // each pass.
        for (int i = 0; i < 3; i++) GameController.playerMadeNearPass(1f);
        // This score fixes the score row: 99999 × 0.01 = 999.99, cut by the int cast to 999, hence
        // "999C". It is also the high score expected after the reload.
        GameController.selfScore = 99999;
        Play.EndRun();
        GameOverController g = GameOverController.instance;
        int total = (int)(GameController.getFinalScore() * 0.01f) + GameController.getFinalTotalCoins();
        // With 999 from the score alone, a total of at least 1000 guarantees a thousands comma,
        // which the pattern check below requires.
        Assert.True(total >= 1000);
        Assert.Equal("999C", g.scoreCoinsLabel.text);
        int passes = GameController.getFinalNearPass();
        Assert.True(passes >= 3);
        Assert.Equal(passes.ToString(), g.nearpassPointsLabel.text);
        Assert.Equal("+" + passes * 20 + "C", g.nearpassCoinsLabel.text);
        // Each row label is parsed with Label; their sum must equal the total, so no row is
        // missing or counted twice.
        int rows = Label(g.scoreCoinsLabel) + Label(g.distanceCoinsLabel) + Label(g.nearpassCoinsLabel) + Label(g.highspeedCoinsLabel)
                 + Label(g.frontliftCoinsLabel) + Label(g.eliminateCoinsLabel);
        Assert.Equal(rows, total);
        // N0 adds group separators and drops decimals, e.g. 1234 gives "1,234C" under a comma
        // culture.
        Assert.Equal(total.ToString("N0") + "C", g.totalCoinsLabel.text);
        Assert.Matches(@"^\d{1,3}(,\d{3})+C$", g.totalCoinsLabel.text);
        // The run's 3329 XP must show level 3, with the bar at 329 of 3000: 329 / 3000 ≈ 0.110 to
        // three decimals.
        Assert.Equal("+3329X", g.levelXPLabel.text);
        Assert.Equal("3", g.levelLabel.text);
        Assert.Equal(329f / 3000, g.levelBar.fillAmount, 3);
        // The distance leaderboard holds the distance × 100, cut to a long, e.g. 1234.567 becomes
        // 123456.
        Assert.Equal((long)(GameController.getFinalDistance() * 100), PGS.Scores["YOUR_LEADERBOARD_ID_DISTANCE"]);
        Assert.True(PGS.Scores["YOUR_LEADERBOARD_ID_DISTANCE"] > 0);
        Host.ReloadPlayerPrefs();
        // After the reload, the saved coins equal this run's total, so nothing else was paid in or
        // out.
        Assert.Equal(total, DataController.instance.coins);
        Assert.Equal(3329, DataController.instance.playerXP);
        Assert.Equal(99999, DataController.instance.highscore);
        Sim.NoErrors();
    }

    // J17 achievements (issue 8): a signed-in player's game over submits the run's scores and unlocks its achievements.
    [Fact]
    public void GameOverSubmitsScoresAndUnlocksAchievements()
    {
        Play.Game(GameType.Missions);
        PGS.SignIn();
        Host.Run(3f);
        // The score leaderboard must receive this value unchanged, and the speed board must
        // receive the max speed cut to a long.
        GameController.selfScore = 60000;
        Play.EndRun();
        Assert.Equal(60000, PGS.Scores["YOUR_LEADERBOARD_ID_SCORE"]);
        Assert.Equal((long)GameController.getFinalMaxSpeed(), PGS.Scores["YOUR_LEADERBOARD_ID_SPEED"]);
        Assert.Contains("YOUR_ACHIEVEMENT_ID_SPENDY", PGS.Achievements);
        Assert.Contains("YOUR_ACHIEVEMENT_ID_MILLIONAIRE", PGS.Achievements);
        Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_100K", PGS.Achievements);
        Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_DISTANCE_GOOD", PGS.Achievements);
        Sim.NoErrors();
    }

    // J18 racing mode to a win: the player crosses the finish first; wins + 1, the next race opens, the prize is paid.
    [Fact]
    public void AMapRaceWonAndLost()
    {
        Play.Race(0, 0);
        Host.Run(2f);
        // The two AI racers are placed at 1000 and 900, and the player jumps ahead of both to
        // 2100; within 1.5 s the player must be the winner.
        Play.Spread(1000, 900);
        Play.MoveTo(Play.Car.transform, 2100);
        Host.Run(1.5f);
        RacingUIController r = RacingUIController.instance;
        Assert.True(RacingUIController.isWin);
        Assert.True(r.winnerLabel.activeSelf);
        r.buttonContinueClicked();
        Host.Run(2f);
        Assert.True(GameOverController.isOpen);
        Host.ReloadPlayerPrefs();
        Assert.Equal(1, DataController.instance.wins);
        // The value lastRaceId going from 0 to 1 means the next race opened, and at least 500
        // coins is the prize.
        Assert.Equal(1, RacingController.instance.currentMap.lastRaceId);
        Assert.True(DataController.instance.coins >= 500);

        // A racer reaches the finish before the player: lost, no progress.
        Play.Race(0, 0);
        Host.Run(2f);
        Play.Spread(2200, 900);
        // The Step puts a frame between the two moves, so the racer at 2200 is processed before
        // the player reaches 2050.
        Host.Step();
        Play.MoveTo(Play.Car.transform, 2050);
        Host.Run(1.5f);
        Assert.False(RacingUIController.isWin);
        // The new race made a new UI controller, so the earlier reference r no longer points to
        // the current one.
        Assert.True(r != RacingUIController.instance && RacingUIController.instance.loserLabel.activeSelf);
        Host.ReloadPlayerPrefs();
        // The value is back to 0 rather than 1: the first race's win does not carry into this
        // second game, and the loss adds none.
        Assert.Equal(0, DataController.instance.wins);
        Assert.Equal(0, RacingController.instance.currentMap.lastRaceId);
        Sim.NoErrors();
    }

    // J19 police mode: a police car left 150 behind is reused and counted; the police HUD shows distance and count.
    [Fact]
    public void APoliceCarLeftBehindIsEliminatedAndShownOnTheHud()
    {
        Play.Game(GameType.Police);
        TrafficController traffic = TrafficController.instance;
        // The query runs again on each call because the police car may appear only after some
        // time; RunUntil waits up to 30 s for it.
        Func<AIController> police = () => traffic.activeAI.FirstOrDefault(a => a.type == AIType.POLICE);
        Assert.True(Host.RunUntil(() => police() != null, 30f));
        AIController cop = police();
        PoliceUIController hud = Sim.Find<PoliceUIController>();
        Assert.True(hud.container.activeSelf);
        Play.MoveTo(cop.aiTransform, Play.Car.getPosition().z - 40);
        Host.Step();
        // Forty units behind must read 35 to 45, which allows for the player's car moving during
        // the Step.
        Assert.InRange(int.Parse(hud.distanceLabel.text), 35, 45);
        Assert.Equal("1", hud.level1Label.text);
        Assert.Equal("0", hud.eliminatedLabel.text);

        // At 160 units behind the car is past the 150 limit. Two Steps let the game retire it to
        // usablePoliceAI and count it, and let the HUD update.
        Play.MoveTo(cop.aiTransform, Play.Car.getPosition().z - 160);
        Host.Step();
        Host.Step();
        Assert.DoesNotContain(cop, traffic.activeAI);
        Assert.Contains(cop, traffic.usablePoliceAI);
        Assert.Equal(1, GameController.eliminatedPolice);
        Assert.Equal("1", hud.eliminatedLabel.text);
        Assert.Equal("100", hud.distanceLabel.text);
        Sim.NoErrors();
    }

    // J20 multiplayer replay and rematch (issue 9): the saved game is the next opponent, its crash and finish replayed; an
    // opponent that finished first wins; a rematch without coins offers the store.
    [Fact]
    public void ASavedMultiplayerGameIsReplayedAndARematchWithoutCoinsOffersTheStore()
    {
        Play.Game(GameType.Multiplayer, () => MultiplayerConnection.JoinRoom(0));
        Host.Run(3f);
        GameController.instance.playerMadeCrash(CollisionType.BACK);
        // Adds a crash against the first multiplayer traffic AI to the recording. That event has
        // DataType 1, and its time becomes crashAt below.
        GameController.instance.recordCrash(CollisionType.BACK, GameController.instance.multiplayerTrafficController.aiControllers[0], true);
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.GAMEOVER, 120f));
        // The track and crash time are copied now, because the next game records into the same
        // static data.
        List<float> track = new List<float>(GameController.multiplayerDataCar);
        float crashAt = GameController.multiplayerDataEvents.First(e => e.DataType == 1).Time;

        Assert.True(MultiplayerConnection.JoinRoom(0));
        Host.LoadScene("game");
        Host.Step();
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
        CarController opponent = GameController.opponentController;
        Host.Run(2f);
        float t = GameController.gameTime;
        // The track holds five floats per sample: time at 5k, z at 5k+2 and score at 5k+4. The
        // code takes the last sample at or before t whose time does not drop below the previous
        // one. For example, with times 0, 1, 2, 3 and t = 2.4, k = 2. The z value is track[12],
        // and the score must lie between track[14] and the next sample's track[19], so a later
        // sample must exist.
        int i = Enumerable.Range(0, track.Count / 5).Last(k => track[5 * k] <= t && (k == 0 || track[5 * k] >= track[5 * k - 5]));
        Assert.InRange(opponent.getPosition().z, track[5 * i + 2] - 5, track[5 * i + 2] + 10);
        Assert.InRange(GameController.opponentScore, track[5 * i + 4], track[5 * i + 9]);
        // The replayed crash must happen within crashAt + 1 seconds of run time.
        Assert.True(Host.RunUntil(() => opponent.carStatus == CarStatus.CRASHED, crashAt + 1));
        // This player brakes until the opponent's recorded finish (issue 16.6: a lost race shows second place).
        Host.SetKey(KeyCode.DownArrow, true);
        Assert.True(Host.RunUntil(() => GameController.multiplayerOpponentFinishTime > 0, 120f));
        Host.SetKey(KeyCode.DownArrow, false);
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.GAMEOVER, 120f));
        Assert.True(GameController.instance.multiplayerUIController.secondGO.activeSelf);
        Assert.False(GameController.instance.multiplayerUIController.firstGO.activeSelf);
        // Issue 16.5: the replayed crash did not stop this player's recording.
        Assert.Contains(GameController.multiplayerDataEvents, e => e.DataType == 3);

        // The run left fewer coins than the room's bet, so restart must refuse and offer the
        // store.
        Assert.True(DataController.instance.coins < MultiplayerConnection.SelectedRoomType.Bet);
        InputController.instance.restartClicked();
        Assert.Equal(I2.Loc.ScriptLocalization.notenoughcoinsforroom, PopupController.instance.message.text);
        // Accepting the popup leads to the main menu with the store open.
        PopupController.instance.buttonClicked(1);
        Host.Run(0.5f);
        Assert.Equal("mainmenu", Application.loadedLevelName);
        Assert.True(StoreController.instance.container.activeSelf);
        Sim.NoErrors();
    }
}
