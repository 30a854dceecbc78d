using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using UnityEngine;
using Xunit;

// Riding in the game scene: setup, level, countdown, controls, physics, traffic, scoring, nitro, front lift, camera, sound,
// screenshots and in-game tutorials.
public class RideTests
{
    // A custom game with the traffic rate at 0: the player's bike alone on the road (no crash into traffic while riding).
    static CarController Ride(Action setup = null)
    {
        return Sim.Game(GameType.Customizable, delegate {
            DataController.instance.customizableModeTrafficRate = 0f;
            if (setup != null) setup();
        });
    }

    static void Press(KeyCode key) { Host.SetKey(key, true); Host.Step(); Host.SetKey(key, false); Host.Step(); }

    // J5 starting a game: a plain game spawns the saved bike on the saved level and counts the play; a race puts its racers
    // on the grid and its finish line at the race distance; a custom game follows the custom settings.
    [Fact]
    public void GameSetupFollowsTheChosenModeCarAndLevel()
    {
        CarController car = Sim.Game(GameType.Missions, delegate {
            DataController.instance.lastSelectedCarModel = "kawasaki_ninja_zx10r";
            DataController.instance.selectedLevel = LevelType.City;
        });
        Assert.Equal("kawasaki_ninja_zx10r", car.model);
        Assert.StartsWith("City", LevelController.instance.name);
        Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
        Host.ReloadPlayerPrefs();
        Assert.Equal(1, DataController.playCount);
        Sim.NoErrors();

        RaceData race = null;
        car = Sim.Game(GameType.Racing, delegate {
            // The map screen sets these statics for a race (GameController takes them as they are).
            race = RacingController.instance.currentRace;
            ApplicationController.currentLevelType = LevelType.Travel;
            ApplicationController.currentWeatherType = race.weatherType;
            ApplicationController.currentLaneType = LaneType.Oneway;
        });
        string[] racers = race.racers.Select(r => RacingController.instance.getRacerDataFromName(r).vehicleName).ToArray();
        AIController[] grid = TrafficController.instance.activeAI.Where(a => racers.Contains(a.name)).ToArray();
        Assert.Equal(racers.Length, grid.Length);
        Assert.All(grid, a => Assert.InRange(a.transform.position.z - car.transform.position.z, -40f, 40f));
        GameObject finish = Host.sceneObjects.First(g => g.name.StartsWith("FinishLine"));
        Assert.True(Host.RunUntil(() => car.totalDistance > 0, 120f), "the bike never reached the end of the level");
        Assert.Equal(race.distance, car.totalDistance + finish.transform.position.z, 1);
        Sim.NoErrors();

        Sim.Game(GameType.Customizable, delegate {
            DataController.instance.customizableModeWeatherMode = "rain";
            DataController.instance.customizableModeTrafficRate = 0f;
            DataController.instance.selectedLaneType = LaneType.Twoway;
        });
        Host.Run(3f);
        Assert.True(GameController.customizedGame);
        Assert.Equal(GameType.Missions, ApplicationController.currentGameType);
        Assert.Equal(LaneType.Twoway, ApplicationController.currentLaneType);
        Assert.NotNull(Sim.Find<RainController>());
        Assert.Empty(TrafficController.instance.activeAI);
        Sim.NoErrors();
    }

    // J6 level tiles and weather effects: the tiles of one lap lie end to end along +Z from 0 to levelLength; Winter rain
    // (night) brings Effects/Rain, Winter snow brings Effects/Snow with snow drops on the camera.
    [Fact]
    public void LevelTilesChainAlongTheRoadAndWeatherAddsRainOrSnow()
    {
        Sim.Game(GameType.Missions, delegate {
            DataController.instance.selectedLevel = LevelType.Winter;
            DataController.instance.setSelectedWeatherForLevel(LevelType.Winter, WeatherType.Night);
        });
        float length = LevelController.instance.levelLength;
        LevelTile[] lap = LevelController.instance.getTiles().Where(t => t.transform.position.z >= 0 && t.transform.position.z < length)
            .OrderBy(t => t.transform.position.z).ToArray();
        float z = 0;
        foreach (LevelTile t in lap) { Assert.Equal(z, t.transform.position.z, 2); z += t.tileLength; }
        Assert.True(length > 0);
        Assert.Equal(length, z, 2);
        Assert.NotNull(Sim.Find<RainController>());
        Assert.Null(Sim.Find<SnowController>());

        Sim.Game(GameType.Missions, delegate {
            DataController.instance.selectedLevel = LevelType.Winter;
            DataController.instance.setSelectedWeatherForLevel(LevelType.Winter, WeatherType.Snow);
        });
        Assert.NotNull(Sim.Find<SnowController>());
        Assert.Null(Sim.Find<RainController>());
        Assert.True(CameraController.instance.snowDrops.activeSelf);
        Sim.NoErrors();
    }

    // J7 the countdown (issue 10.4): "3", "2", "1", then the localized "go" that starts the ride; every digit holds as long.
    [Fact]
    public void CountdownShowsEachDigitForTheSameTimeThenGo()
    {
        Sim.Load(GameType.Missions);
        UnityEngine.UI.Text label = InGameController.instance.timerLabel;
        List<string> shown = new List<string>();
        List<float> at = new List<float>();
        Assert.True(Host.RunUntil(delegate {
            if (label.enabled && (shown.Count == 0 || shown[shown.Count - 1] != label.text)) { shown.Add(label.text); at.Add(Time.realtimeSinceStartup); }
            return GameController.gameStatus == GameStatus.INGAME;
        }, 10f));
        Assert.Equal(new[] { "3", "2", "1", ScriptLocalization.go }, shown);
        // Each digit holds 0.2 + 0.1 + 0.2 s; frames of 1/30 s may add up to one frame a wait.
        float hold = at[2] - at[1];
        Assert.InRange(hold, 0.45f, 0.62f);
        Assert.InRange(at[1] - at[0], hold - 0.11f, hold + 0.11f);
        Assert.InRange(at[3] - at[2], hold - 0.11f, hold + 0.11f);
        Sim.NoErrors();
    }

    // J8 control modes: the saved mode shows its own control set; changing the setting in game switches it; gas comes from the
    // Up key with the keyboard, from the pedal with on-screen buttons, and by itself in AUTO.
    [Fact]
    public void ControlModeShowsItsMappingAndTakesGasFromItsInput()
    {
        Sim.Game(GameType.Missions, delegate {
            DataController.instance.controlMode = ControlMode.BUTTONS;
            DataController.instance.accelerationMode = AccelerationMode.MANUAL;
        });
        InputController input = InputController.instance;
        Func<string[]> shownRoots = () => input.controlModeMappings.Where(m => m.rootGO.activeSelf).Select(m => m.id).ToArray();
        Assert.Equal(new[] { "buttons_manual" }, shownRoots());
        Host.Step();
        Assert.False(InputController.isGasPressed);
        input.gasPressed();
        Host.Step();
        Assert.True(InputController.isGasPressed);
        input.gasReleased();
        Assert.False(InputController.isGasPressed);

        foreach (ControlMode cm in Enum.GetValues(typeof(ControlMode)))
            foreach (AccelerationMode am in Enum.GetValues(typeof(AccelerationMode))) {
                DataController.instance.controlMode = cm;
                DataController.instance.accelerationMode = am;
                Host.Step();
                Assert.Equal(new[] { (cm + "_" + am).ToLower() }, shownRoots());
                Assert.Equal(am == AccelerationMode.AUTO, InputController.isGasPressed);
            }
        // Keyboard (JOYSTICK) with manual gas: the Up key.
        DataController.instance.controlMode = ControlMode.JOYSTICK;
        Host.SetKey(KeyCode.UpArrow, true);
        Host.Step();
        Assert.True(InputController.isGasPressed);
        Host.SetKey(KeyCode.UpArrow, false);
        Host.Step();
        Assert.False(InputController.isGasPressed);
        // Tilt: the device leaning right steers right.
        DataController.instance.controlMode = ControlMode.ACCELEROMETER;
        Host.acceleration = new Vector3(0.5f, 0, 0);
        Host.Run(0.5f);
        Assert.True(InputController.steeringAngle > 0.9f, "steering " + InputController.steeringAngle);
        Sim.NoErrors();
    }

    // J9 riding physics and gears: holding gas speeds the bike up through the gears and covers distance; braking slows it;
    // the cockpit rides on the bike with its speed needle turned.
    [Fact]
    public void GasSpeedsUpThroughTheGearsAndBrakeSlowsDown()
    {
        CarController car = Ride(delegate { DataController.instance.accelerationMode = AccelerationMode.MANUAL; });
        float speed = car.currentSpeed, distance = car.getDistance();
        int gear = car.currentGear;
        Host.SetKey(KeyCode.UpArrow, true);
        Host.Run(6f);
        Assert.True(car.currentSpeed > speed + 30, "speed " + speed + " -> " + car.currentSpeed);
        Assert.True(car.currentGear > gear, "gear " + gear + " -> " + car.currentGear);
        Assert.True(car.getDistance() > distance);
        CockpitController cockpit = Sim.Find<CockpitController>();
        Assert.Same(car.transform, cockpit.transform.parent);
        Assert.True(Mathf.Abs(Quaternion.Dot(Quaternion.Euler(321, 180, 0), cockpit.pinForSpeed.rotation)) < 0.99f, "speed needle at 0");
        Host.SetKey(KeyCode.UpArrow, false);
        Host.SetKey(KeyCode.DownArrow, true);
        speed = car.currentSpeed;
        Host.Run(1f);
        Assert.True(car.currentSpeed < speed - 10, "braking " + speed + " -> " + car.currentSpeed);
        Assert.Equal(CarStatus.NORMAL, car.carStatus);
        // A held brake narrows the view.
        Camera cam = CameraController.instance.cam;
        float fov = cam.fieldOfView;
        Host.Run(3f);
        Assert.True(cam.fieldOfView < fov - 3, "fov " + fov + " -> " + cam.fieldOfView);
        Sim.NoErrors();
    }

    // J10 traffic and AI (issue 10.7): traffic fills the road around the player and goes back to the pool once passed; a car
    // hit from behind stops on the road, blinks and then returns to the pool.
    [Fact]
    public void TrafficRecyclesAndACarHitFromBehindStopsThenLeaves()
    {
        // No gas: the bike rolls at its base speed and the traffic drives away from it.
        CarController car = Sim.Game(GameType.Missions, delegate { DataController.instance.accelerationMode = AccelerationMode.MANUAL; });
        TrafficController traffic = TrafficController.instance;
        AIController[] first = traffic.activeAI.ToArray();
        Assert.NotEmpty(first);
        AIController gone = null;
        Assert.True(Host.RunUntil(() => (gone = first.FirstOrDefault(a => !a.isActive)) != null, 60f));
        Assert.Contains(gone, traffic.usableNormalAI);
        Assert.True(Host.RunUntil(() => gone.isActive, 60f), "a car back in the pool is never placed again");
        Assert.All(traffic.activeAI, a => Assert.InRange(a.transform.position.z - car.transform.position.z, -100f, 300f));

        AIController hit = traffic.activeAI.First(a => Mathf.Abs(a.transform.position.x - car.transform.position.x) > 2f
            && a.transform.position.z > car.transform.position.z + 20);
        hit.isCrashed = true;
        bool stopped = false;
        Assert.True(Host.RunUntil(delegate { stopped |= hit.isActive && hit.speed < 1f; return !hit.isActive; }, 10f));
        Assert.True(stopped, "the hit car never stopped before leaving");
        Assert.DoesNotContain(hit, traffic.activeAI);
        Assert.Contains(hit, traffic.usableNormalAI);
        Sim.NoErrors();
    }

    // J11 near passes, multiplier and HUD: a near pass scores 100 x multiplier with a "+N" pop, raises the multiplier shown as
    // "x2", which falls back to 1 after 4 s; the HUD shows speed, score and distance in km/h or mph as set.
    [Fact]
    public void NearPassesScoreWithTheMultiplierAndTheHudFollowsTheSpeedUnit()
    {
        // No gas: the bike holds its base speed, so the HUD numbers stay put between frames.
        CarController car = Ride(delegate { DataController.instance.accelerationMode = AccelerationMode.MANUAL; });
        InGameController hud = InGameController.instance;
        float score = GameController.selfScore;
        GameController.playerMadeNearPass(1f);
        Assert.Equal(score + 100, GameController.selfScore, 2);
        Assert.Contains(hud.nearPassTexts, t => t.enabled && t.text == "+100");
        Host.Step();
        Assert.Equal("x2", hud.multiplierValueLabel.text);
        score = GameController.selfScore;
        GameController.playerMadeNearPass(-1f);
        Assert.Equal(score + 200, GameController.selfScore, 2);
        Host.Run(4.5f);
        Assert.Equal(1, GameController.selfScoreMultiplier);

        Assert.Equal(Mathf.CeilToInt(car.currentSpeed).ToString(), hud.speedValueLabel.text);
        Assert.Equal(Mathf.FloorToInt(GameController.selfScore).ToString(), hud.scoreValueLabel.text);
        Assert.Equal(car.getDistance(), float.Parse(hud.distanceValueLabel.text, System.Globalization.CultureInfo.InvariantCulture), 1);
        Assert.Equal("kmh", hud.speedUnitLabel.text);
        DataController.instance.speedUnitKMH = false;
        Host.Step();
        Assert.Equal("mph", hud.speedUnitLabel.text);
        Assert.Equal("MI", hud.distanceUnitLabel.text);
        Assert.Equal(Mathf.CeilToInt(car.currentSpeed * 0.6213712f).ToString(), hud.speedValueLabel.text);
        Sim.NoErrors();
    }

    // J12 nitro: Shift (or the nitro button) with nitro in the tank turns it on with the exhaust flames and drains the tank;
    // letting go turns it off; an empty tank ends it too.
    [Fact]
    public void NitroBurnsWhileHeldWithExhaustFlames()
    {
        CarController car = Sim.Game(GameType.Missions);
        ParticleSystem flame = car.GetComponentsInChildren<ExhaustController>()[0].particles[0];
        float tank = GameController.nitroTimeLeft;
        Assert.True(tank > 0);
        Host.SetKey(KeyCode.LeftShift, true);
        Host.Run(0.3f);
        Assert.True(GameController.isNitroActive);
        Assert.True(flame.isPlaying);
        Assert.True(GameController.nitroTimeLeft < tank);
        Host.SetKey(KeyCode.LeftShift, false);
        Host.Step();
        Assert.False(GameController.isNitroActive);
        Assert.False(flame.isPlaying);

        InputController.instance.nitroPointerDown();
        Assert.True(GameController.isNitroActive);
        Assert.True(Host.RunUntil(() => !GameController.isNitroActive, tank + 1f));
        Assert.True(GameController.nitroTimeLeft <= 0);
        Assert.False(flame.isPlaying);
        Sim.NoErrors();
    }

    // J13 front lift: Space lifts the front wheel and drains the front-lift time; after release the bike comes down and the
    // time refills.
    [Fact]
    public void FrontLiftLiftsTheBikeWhileHeldAndRefillsAfter()
    {
        CarController car = Sim.Game(GameType.Missions);
        Host.SetKey(KeyCode.Space, true);
        Host.Run(2f);
        Assert.True(GameController.isfrontLiftActive);
        Assert.True(car.frontLiftAngle > 0.5f, "angle " + car.frontLiftAngle);
        Assert.InRange(GameController.frontLiftTimeLeft, 27.5f, 28.5f);
        Host.SetKey(KeyCode.Space, false);
        Host.Run(2f);
        Assert.False(GameController.isfrontLiftActive);
        Assert.True(car.frontLiftAngle < 0.1f, "angle " + car.frontLiftAngle);
        Assert.Equal(GameController.frontLiftTotalTime, GameController.frontLiftTimeLeft);

        InputController.instance.frontLiftPointerDown();
        Host.Run(0.5f);
        Assert.True(GameController.isfrontLiftActive);
        InputController.instance.frontLiftPointerUp();
        Assert.False(GameController.isfrontLiftActive);
        Sim.NoErrors();
    }

    // J25 camera modes: C (or the camera button) goes DEFAULT -> HOOD -> FRONT -> BACK -> DEFAULT; hood and front views ride on
    // the bike's camera and head pivots with the dashboard shown, the chase views follow in the world; the choice is saved.
    [Fact]
    public void CameraButtonCyclesTheViews()
    {
        CarController car = Sim.Game(GameType.Missions);
        Transform cam = CameraController.instance.transform;
        Assert.Null(cam.parent);
        Press(KeyCode.C);
        Assert.Equal(CameraMode.HOOD, DataController.instance.cameraMode);
        Assert.Same(car.getCamPivot(), cam.parent);
        Assert.True(car.dashboardTransform.gameObject.activeSelf);
        Press(KeyCode.C);
        Assert.Equal(CameraMode.FRONT, DataController.instance.cameraMode);
        Assert.Same(car.getHeadPivot(), cam.parent);
        InputController.instance.toggleCamera();
        Host.Step();
        Assert.Equal(CameraMode.BACK, DataController.instance.cameraMode);
        Assert.Null(cam.parent);
        Assert.False(car.dashboardTransform.gameObject.activeSelf);
        float behind = car.transform.position.z - cam.position.z;
        Assert.InRange(behind, 1f, 6f);
        InputController.instance.toggleCamera();
        Assert.Equal(CameraMode.DEFAULT, DataController.instance.cameraMode);
        Assert.Null(cam.parent);
        Host.ReloadPlayerPrefs();
        Assert.Equal(CameraMode.DEFAULT, DataController.instance.cameraMode);
        Sim.NoErrors();
    }

    // J26 sound: the first game's music plays at the saved volume; the sfx and music settings set the engine and music
    // sources (no music brings the wind); pausing fades the whole sound out while time stands still and resuming fades it
    // back in to full, whatever the sfx volume; a pause just after the countdown still fades to silence.
    [Fact]
    public void VolumeSettingsAndPauseFadeTheSound()
    {
        Sim.Game(GameType.Missions);
        SoundController sound = SoundController.instance;
        Assert.Equal(1f, sound.audioMusic.volume);
        DataController.instance.musicVolume = 0.4f;
        Assert.Equal(0.4f, sound.audioMusic.volume);
        Assert.True(sound.audioMusic.isPlaying);
        DataController.instance.musicVolume = 0f;
        Assert.False(sound.audioMusic.isPlaying);
        Assert.True(sound.audioWind.isPlaying);
        DataController.instance.sfxVolume = 0f;
        Host.Run(1f);
        Assert.True(sound.audioCarEngine.volume < 0.01f && sound.audioCarEngineLoad.volume < 0.01f);
        DataController.instance.sfxVolume = 0.5f;

        InputController.instance.pauseClicked();
        Assert.Equal(0f, Time.timeScale);
        Host.Run(0.2f);
        Assert.InRange(AudioListener.volume, 0.1f, 0.9f);
        Host.Run(1f);
        Assert.Equal(0f, AudioListener.volume);
        InputController.instance.resumeClicked();
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 5f));
        Host.Run(0.1f);
        InputController.instance.pauseClicked();
        Host.Run(1f);
        Assert.Equal(0f, AudioListener.volume);
        InputController.instance.resumeClicked();
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 5f));
        Host.Run(1f);
        Assert.Equal(1f, AudioListener.volume);
        Sim.NoErrors();
    }

    // J28 screenshots: R starts writing numbered PNG files each frame, R again stops; the counter is kept in PlayerPrefs.
    [Fact]
    public void KeyRWritesPngScreenshots()
    {
        Sim.Game(GameType.Missions);
        Press(KeyCode.R);
        Host.Step();
        Press(KeyCode.R);
        Host.Run(0.5f);
        string[] files = Directory.GetFiles(Application.persistentDataPath, "screenshot-*.png");
        Assert.InRange(files.Length, 2, 4);
        Assert.All(files, f => Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, File.ReadAllBytes(f).Take(8).ToArray()));
        Assert.Equal(files.Length, PlayerPrefs.GetInt("screenshotID"));
        Sim.NoErrors();
    }

    // J24 in-game tutorials (issue 7): the first high speed, front lift and nitro (first near pass) each stop time and show
    // their tutorial; closing it clears its saved flag and runs the countdown again.
    [Fact]
    public void FirstHighSpeedFrontLiftAndNitroShowTheirTutorials()
    {
        CarController car = Ride(delegate {
            DataController d = DataController.instance;
            d.shouldDisplayTutorialForHighSpeed = d.shouldDisplayTutorialForFrontLift = d.shouldDisplayTutorialForNitro = true;
        });
        TutorialController tutorial = TutorialController.instance;
        Action<GameObject> closeAndCountDown = delegate(GameObject panel) {
            Assert.True(Host.RunUntil(() => TutorialController.isOpen, 60f));
            Assert.True(panel.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            TutorialController.closeActiveTutorial();
            Host.Step();
            Assert.False(TutorialController.isOpen);
            Assert.Equal("3", InGameController.instance.timerLabel.text);
            Assert.True(Host.RunUntil(() => Time.timeScale == 1f, 5f));
        };
        closeAndCountDown(tutorial.highSpeedPanel);
        Assert.True(car.currentSpeed >= 100);
        closeAndCountDown(tutorial.frontLiftPanel);
        Assert.True(car.currentSpeed > 120);
        GameController.playerMadeNearPass(1f);
        closeAndCountDown(tutorial.nitroPanel);
        Host.ReloadPlayerPrefs();
        DataController d2 = DataController.instance;
        Assert.False(d2.shouldDisplayTutorialForHighSpeed || d2.shouldDisplayTutorialForFrontLift || d2.shouldDisplayTutorialForNitro);
        Sim.NoErrors();
    }
}
