// Scene builders for "loader" (boot + persistent game data) and "mainmenu" (every menu screen), as Unity would load them.
using System;
using System.Collections.Generic;
using System.Linq;
using RedBlueGames.Tools.TextTyper;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // ---------- loader: LoaderController and the persistent ApplicationController / RacingController ----------

    public static void BuildLoader()
    {
        // The Loader object is added on every build. The two controllers below are created only
        // while their static instance field is null, so a repeated build does not add a second
        // ApplicationController or RacingController.
        Build.Go("Loader").AddComponent<LoaderController>();
        if (ApplicationController.instance == null) {
            ApplicationController app = Build.Add<ApplicationController>(Build.Go("ApplicationController"));
            // Each model name in Prefabs.carModels is paired with its position, and Car uses that
            // position to pick from its stat tables. Those tables have six entries, so this only
            // works for at most six models.
            app.cars = Prefabs.carModels.Select((m, i) => Car(m, i)).ToArray();
            // 3 * 24 * 3600 evaluates to 259200, which is three days counted in seconds.
            // rematchMaxDiff and rematchPercent are fixed numbers stored alongside the starter
            // pack.
            app.syncedData = new SyncedData {
                starterPack = new StarterPackData { carModel = "ducati_monster_1200", coins = 10000, tickets = 10, price = "$2.99", duration = 3 * 24 * 3600 },
                rematchMaxDiff = 5f, rematchPercent = 50f
            };
        }
        if (RacingController.instance == null) {
            RacingController rc = Build.Add<RacingController>(Build.Go("RacingController"));
            // The racer, map and daily race tables are built together. Races name their racers by
            // RacerLabels values that are cast from positions in the Racers array.
            rc.racers = Racers();
            rc.maps = Maps();
            rc.dailyRaces = DailyRaces();
        }
    }

    /// <summary>
    /// Index i selects one value from each parallel table below. For example, i = 2 gives the Racer
    /// rider, price 30000, speed 215, braking 75, handling 75, acceleration 60, nitro 2, and an
    /// extra life.
    /// </summary>
    static CarData Car(string model, int i)
    {
        // Every stat table is six long, so i must stay within 0..5 or the lookups throw.
        int[] price = { 0, 15000, 30000, 45000, 60000, 90000 };
        RiderType[] rider = { RiderType.Rider1, RiderType.Racer, RiderType.Racer, RiderType.Urbanman, RiderType.Bobber, RiderType.Rider2 };
        float[] speed = { 180, 200, 215, 205, 170, 230 }, braking = { 60, 70, 75, 70, 55, 85 }, handling = { 60, 70, 75, 80, 55, 85 };
        float[] accel = { 52, 56, 60, 58, 50, 65 }, nitro = { 1, 1, 2, 2, 1, 3 };
        // The four paint colours serve two purposes: they are the colour options, and decal k is
        // tinted with paint[k]. The decal list therefore cannot be longer than this array.
        Color[] paint = { Color.red, new Color(0, 0, 1), Color.black, Color.white };
        // Some fields are derived from i. hasExtraLife is true for indexes 2, 4 and 5. Index 4
        // alone gets xRotationFactor 15 and riderFoldFactor 0.5. Indexes 0 and 4 get five engine
        // gears and the rest get six. Colour k gets reflection 0.2·k, giving 0, 0.2, 0.4 and 0.6.
        return new CarData {
            model = model, rider = rider[i], price = price[i], hasExtraLife = i == 2 || i >= 4,
            maxSpeed = speed[i], braking = braking[i], handling = handling[i], acceleration = accel[i], nitro = nitro[i],
            maxSpeedMaxUpgrades = 5, brakingMaxUpgrades = 5, handlingMaxUpgrades = 5, accelerationMaxUpgrades = 5, nitroMaxUpgrades = 3,
            xRotationFactor = i == 4 ? 15 : 20, riderFoldFactor = i == 4 ? 0.5f : 1f,
            engineSoundID = model, maxEngineGear = i == 0 || i == 4 ? 5 : 6,
            size = new Vector2(0.8f, 2.1f), hoodCameraOffset = new Vector3(0, 1.45f, 0.1f), backCameraOffset = new Vector3(0, 2.5f, -5f),
            availableColors = paint.Select((c, k) => new CarColor { index = k, mainColor = c, specColor = Color.white, reflection = 0.2f * k }).ToArray(),
            availableDecals = new[] { "0", "1", "2", "3" }.Select((f, k) => new CarDecal { index = k, folder = f, color = paint[k] }).ToArray(),
            availableTires = new[] { Color.black, Color.gray }.Select((c, k) => new CarTire { index = k, mainColor = c, specColor = Color.white, reflection = 0.1f }).ToArray()
        };
    }

    // Racers: [0] the Player, then Racer1..Racer20 (Racer20 is the final boss "avatar20"). Racer i drives racerVehicles[(i-1) % 8],
    // so any run of up to eight consecutive racers (as the customizable mode picks them) has distinct cars.
    static RacerData[] Racers()
    {
        // The names array has 21 entries, and its length sets how many racers exist. Position i is
        // cast to RacerLabels, so the enum order must follow this list, with 0 for the player.
        string[] names = { "Player", "Jack", "Mia", "Leo", "Sara", "Viper", "Omar", "Lina", "Hugo", "Nora", "Sandstorm", "Ivan", "Olga", "Erik", "Freya", "Blizzard", "Tony", "Kim", "Rico", "Zoe", "The King" };
        RacerData[] r = new RacerData[names.Length];
        // The stars sprite uses integer division: racers 0–4 get stars1, 5–9 get stars2, and racer
        // 20 gets stars5. vehiclePR grows by 15 per racer, from 120 for the player to 420 for
        // racer 20. The colour fades from cyan toward red by i/20, so racer 10 gets (0.5, 0.5,
        // 0.5).
        for (int i = 0; i < r.Length; i++) r[i] = new RacerData {
            label = (RacerLabels)i, stars = Build.Sprite("stars" + (1 + i / 5)), vehiclePR = 120 + i * 15, vehiclePhoto = Build.Sprite("vehicle" + i),
            vehicleName = i == 0 ? "" : Prefabs.racerVehicles[(i - 1) % Prefabs.racerVehicles.Length],
            avatar = new AvatarData { avatar = Build.Sprite("avatar" + i), photo = Build.Sprite("photo" + i), flag = Build.Sprite("flag" + i), name = names[i],
                                      color = Color.Lerp(new Color(0, 1, 1), Color.red, i / 20f) }
        };
        return r;
    }

    /// <summary>
    /// Several fields are derived from the arguments. trafficMobility is half the traffic rate.
    /// prizeXP and bonusCoin use integer division, so a prize of 1500 yields 150 XP and a 750
    /// bonus. racingType is always NormalRacing here; DailyRaces replaces it afterwards. Passing no
    /// racer numbers gives an empty racer list.
    /// </summary>
    static RaceData Race(int id, RaceMode mode, WeatherType w, float dist, float time, float diff, float police, float traffic, int prize,
                         RaceBonusType bonus, float bonusTime, params int[] racers)
    {
        return new RaceData {
            id = id, raceMode = mode, racingType = RacingType.NormalRacing, weatherType = w, distance = dist, time = time, difficulty = diff,
            policeRate = police, trafficRate = traffic, trafficMobility = traffic * 0.5f, prizeCoin = prize, prizeXP = prize / 10, bonusCoin = prize / 2,
            bonusType = bonus, bonusTime = bonusTime, racers = racers.Select(n => (RacerLabels)n).ToArray()
        };
    }

    static RacingMapData[] Maps()
    {
        // These short local names stand for the bonus types so that each row of the table below
        // fits on one line.
        const RaceBonusType crash = RaceBonusType.WhenDoNotCrash, nitro = RaceBonusType.WhenNotUseNitro, inTime = RaceBonusType.WhenFinishInTime, none = RaceBonusType.None;
        // The table is indexed as races[level][slot]. Each level has four races, and slot 3 is
        // always a Boss race with one racer (5, 10, 15 or 20). Elimination races pass distance 0
        // with a short time, and Timed races pass no racers and no bonus.
        RaceData[][] races = {
            new[] { Race(0, RaceMode.Normal, WeatherType.Day, 2000, 0, 0.1f, 0, 0.3f, 500, crash, 0, 1, 2),
                    Race(1, RaceMode.NoTraffic, WeatherType.Day, 2500, 0, 0.2f, 0, 0, 600, inTime, 90, 2, 3),
                    Race(2, RaceMode.Normal, WeatherType.Evening, 3000, 0, 0.3f, 0.2f, 0.4f, 800, nitro, 0, 1, 3, 4),
                    Race(3, RaceMode.Boss, WeatherType.Evening, 3500, 0, 0.4f, 0, 0.4f, 1500, crash, 0, 5) },
            new[] { Race(0, RaceMode.NoNitro, WeatherType.Day, 3000, 0, 0.35f, 0, 0.4f, 1000, crash, 0, 6, 7),
                    Race(1, RaceMode.NoCrash, WeatherType.Evening, 3000, 0, 0.4f, 0.1f, 0.5f, 1200, inTime, 100, 7, 8),
                    Race(2, RaceMode.Timed, WeatherType.Day, 4000, 150, 0.45f, 0, 0.5f, 1400, none, 0),
                    Race(3, RaceMode.Boss, WeatherType.Night, 4000, 0, 0.5f, 0, 0.5f, 2500, nitro, 0, 10) },
            new[] { Race(0, RaceMode.Elimination, WeatherType.Day, 0, 30, 0.5f, 0, 0.5f, 1800, crash, 0, 11, 12, 13),
                    Race(1, RaceMode.Normal, WeatherType.Evening, 4000, 0, 0.55f, 0.2f, 0.6f, 2000, inTime, 120, 12, 13, 14),
                    Race(2, RaceMode.NoCrash, WeatherType.Night, 4000, 0, 0.6f, 0, 0.6f, 2200, none, 0, 11, 14),
                    Race(3, RaceMode.Boss, WeatherType.Night, 5000, 0, 0.65f, 0, 0.6f, 4000, crash, 0, 15) },
            new[] { Race(0, RaceMode.Normal, WeatherType.Night, 4000, 0, 0.7f, 0.3f, 0.7f, 3000, nitro, 0, 16, 17, 18),
                    Race(1, RaceMode.Timed, WeatherType.Evening, 5000, 180, 0.75f, 0.2f, 0.7f, 3200, none, 0),
                    Race(2, RaceMode.Elimination, WeatherType.Night, 0, 25, 0.8f, 0, 0.7f, 3500, crash, 0, 17, 18, 19),
                    Race(3, RaceMode.Boss, WeatherType.Night, 6000, 0, 0.9f, 0.2f, 0.8f, 8000, inTime, 200, 20) }
        };
        // Snow and rain are not parameters of Race, so they are set on the built objects
        // afterwards. The chained assignment marks three races of the third level as snowy.
        races[2][0].snow = races[2][1].snow = races[2][3].snow = true;
        // The remaining race of the third level and the first race of the fourth level get rain.
        races[2][2].rain = races[3][0].rain = true;
        // Outer index i becomes (LevelType)i, so the first four LevelType values correspond to
        // these four race arrays in order.
        return races.Select((r, i) => new RacingMapData { levelType = (LevelType)i, races = r }).ToArray();
    }

    // One daily race per bonus day (RacingController takes day N's race at N - 1).
    static RaceData[] DailyRaces()
    {
        // There are seven races with ids 0..6, one for each of the seven day entries that
        // BuildDaily creates.
        RaceData[] d = {
            Race(0, RaceMode.Normal, WeatherType.Day, 2500, 0, 0.2f, 0, 0.4f, 700, RaceBonusType.WhenDoNotCrash, 0, 1, 2, 3),
            Race(1, RaceMode.NoNitro, WeatherType.Evening, 3000, 0, 0.3f, 0.1f, 0.4f, 900, RaceBonusType.None, 0, 4, 5),
            Race(2, RaceMode.Timed, WeatherType.Day, 3500, 120, 0.35f, 0, 0.5f, 1100, RaceBonusType.None, 0),
            Race(3, RaceMode.NoTraffic, WeatherType.Night, 3500, 0, 0.4f, 0, 0, 1300, RaceBonusType.WhenFinishInTime, 100, 6, 7),
            Race(4, RaceMode.Elimination, WeatherType.Evening, 0, 30, 0.45f, 0, 0.5f, 1500, RaceBonusType.None, 0, 8, 9, 10),
            Race(5, RaceMode.NoCrash, WeatherType.Night, 4000, 0, 0.5f, 0.2f, 0.6f, 1800, RaceBonusType.WhenNotUseNitro, 0, 11, 12),
            Race(6, RaceMode.Normal, WeatherType.Night, 5000, 0, 0.6f, 0.2f, 0.6f, 2500, RaceBonusType.WhenDoNotCrash, 0, 13, 14, 15)
        };
        // Race always sets NormalRacing, so every daily race is switched to DailyRacing here
        // before the array is returned.
        foreach (RaceData r in d) r.racingType = RacingType.DailyRacing;
        return d;
    }

    // ---------- mainmenu ----------

    static readonly Vector2 screen = new Vector2(1280, 720);

    /// <summary>
    /// The order of these steps matters. BuildHome creates the Garage object that BuildGarage later
    /// finds by name, and it supplies the garage button that BuildTrainer needs. BuildGarage also
    /// reads ApplicationController.instance.cars, so BuildLoader must already have run.
    /// </summary>
    public static void BuildMenu()
    {
        // Road showcase: the bike rides in under the main camera (RoadCameraController), tilt orbits the camera.
        GameObject road = Build.Go("Road");
        RoadCameraController roadCam = Build.Add<RoadCameraController>(road);
        roadCam.roadCameraContainer = Build.Go("CameraContainer", road, 4.25f, 0.65f, 0.86f).transform;
        roadCam.roadCameraOrbit = Build.Go("Orbit", roadCam.roadCameraContainer).transform;
        // The main camera sits inside Road, then CameraContainer, then Orbit. Rotating or moving
        // the orbit or container therefore carries the camera with it.
        Camera main = Build.Add<Camera>("Main Camera", roadCam.roadCameraOrbit);
        // The "MainCamera" tag is what Unity's Camera.main looks for.
        main.tag = "MainCamera";
        main.transform.localRotation = Quaternion.Euler(5, 200, 0);
        roadCam.roadReflection = new Cubemap();
        Build.Mesh("road_ground", road.transform, "Level/Road");

        // Garage: orbit camera around the car stand, and the garage screen (GarageController).
        Transform target = Build.Go("GarageTarget", (Transform)null, 0, 0.6f, 0).transform;
        // The garage camera is built separately from the road camera, and its Camera component
        // starts disabled.
        GameObject gcGo = Build.Go("GarageCamera", (Transform)null, 0, 1.9f, -4.8f);
        Camera gcCam = Build.Add<Camera>(gcGo);
        gcCam.enabled = false;
        GarageCameraController gc = Build.Add<GarageCameraController>(gcGo);
        gcGo.transform.localRotation = Quaternion.Euler(15, 0, 0);
        // The controller gets its own transform and the GarageTarget transform it orbits around.
        gc._transform = gcGo.transform; gc.target = target;
        // Distance and targetDistance both start at 5, which lies inside the 3..8 zoom range.
        gc.distance = gc.targetDistance = 5; gc.minDistance = 3; gc.maxDistance = 8; gc.zoomSpeed = 10;
        gc.cursorSpeed = new Vector3(20, 10, 1); gc.dampening = new Vector2(5, 5);

        // The render camera inside MultiPlayerRenderCamera starts disabled.
        MultiPlayerRenderCamera mprc = Build.Add<MultiPlayerRenderCamera>(Build.Go("MultiPlayerRenderCamera", (Transform)null, 0, 1, -5));
        mprc.renderCamera = Build.Add<Camera>("RenderCamera", mprc.transform);
        mprc.renderCamera.enabled = false;
        // The UI camera starts disabled and is passed on to the trainer screen.
        Camera uiCam = Build.Add<Camera>(Build.Go("UICamera", (Transform)null, 0, 0, -10));
        uiCam.enabled = false;

        MenuSoundController sound = Build.Add<MenuSoundController>(Build.Go("MenuSound"));
        sound.audioMusic = Build.Add<AudioSource>("Music", sound.transform);
        sound.audioMusic.clip = Build.Clip("menu_music", 60);
        // Looping keeps the menu music playing after the clip ends.
        sound.audioMusic.loop = true;
        sound.pool = GameParts.Pools("ui_");

        // The canvas is sized to the 1280×720 reference screen, and every menu screen below
        // becomes one of its children.
        Transform canvas = UI("Canvas", null, screen).transform;
        Image garageButton;
        BuildShared(canvas);
        BuildHome(canvas, out garageButton);
        BuildMap(canvas);
        BuildCustomize(canvas);
        BuildDaily(canvas);
        BuildStarterPack(canvas);
        BuildTrainer(canvas, uiCam, garageButton);
        BuildGarage(canvas, roadCam);
        GameParts.Loading(canvas, false);
        BuildScreens(canvas);
    }

    static void BuildShared(Transform canvas)
    {
        // The shared layer holds the top bar with coin and ticket counters and their particle
        // effects, a car area, and a maps object that starts hidden.
        SharedMenusController s = Build.Add<SharedMenusController>(UI("Shared", canvas));
        s.container = UI("SharedContainer", s.transform);
        Transform top = UI("TopBar", s.container.transform).transform;
        s.coinLabel = Label("coins", top);
        s.ticketLabel = Label("tickets", top);
        s.coinParticles = Build.Add<ParticleSystem>("CoinParticles", top);
        s.ticketParticles = Build.Add<ParticleSystem>("TicketParticles", top);
        s.carArea = UI("CarArea", s.container.transform);
        s.maps = UI("Maps", s.container.transform, screen, false);
    }

    // Home (play-now) screen: play and garage buttons, starter pack icon, the level carousel (ScrollSnap over four pages).
    static void BuildHome(Transform canvas, out Image garageButton)
    {
        MenuController menu = Build.Add<MenuController>(UI("Menu", canvas));
        menu.playNowContainer = UI("PlayNow", menu.transform, screen);
        Transform home = menu.playNowContainer.transform;
        UI<Image>("PlayButton", home);
        // This button is 160×80, placed at (540, -300) on the home screen. It is handed out
        // through garageButton so that BuildTrainer can use it.
        garageButton = UI<Image>("GarageButton", home, 160, 80, 540, -300);
        menu.starterPackIcon = UI("StarterPackIcon", home, new Vector2(100, 100), false);
        // The GarageController is created here so that BuildGarage can fill it in later.
        // canvas.Find searches only the canvas's direct children, and "Garage" was added just
        // before this call, so its container ends up hidden under that object.
        Build.Add<GarageController>(UI("Garage", canvas)).container = UI("GarageContainer", canvas.Find("Garage"), screen, false);

        GameObject levels = UI("Levels", home, screen);
        ScrollRect scroll = Build.Add<ScrollRect>(levels);
        scroll.vertical = false;
        // The content is four screens wide, 5120×720, with one page per level.
        scroll.content = UI("Content", levels.transform, new Vector2(screen.x * 4, screen.y)).GetComponent<RectTransform>();
        ScrollSnap snap = Build.Add<ScrollSnap>(levels);
        // Snapping is horizontal only. The page in focus keeps full size and the others shrink to
        // 0.8.
        snap.snapInV = false; snap.activeElementScale = 1f; snap.inactiveElementScale = 0.8f;
        snap.pagination = UI("Pagination", home).transform;
        ToggleGroup pages = Build.Add<ToggleGroup>(snap.pagination.gameObject);
        for (int i = 0; i < 4; i++) {
            GameObject page = UI(((LevelType)i).ToString(), scroll.content, screen);
            // Page i gets x = 1280·(i + 0.5). The page centres therefore sit 1280 apart, at 640,
            // 1920, 3200 and 4480.
            page.GetComponent<RectTransform>().anchoredPosition = new Vector2(screen.x * (i + 0.5f), 0);
            Build.Add<ScrollElement>(page).levelType = (LevelType)i;
            UI<Image>("image", page.transform);
            // One pagination toggle per page joins a single group, so only one page marker is on
            // at a time.
            Tog("page" + i, snap.pagination, pages);
        }
    }

    static void BuildMap(Transform canvas)
    {
        MapController map = Build.Add<MapController>(UI("Map", canvas));
        map.containerGO = UI("MapContainer", map.transform, screen, false);
        Transform root = map.containerGO.transform;
        // The desaturated material is created once and stored on the map controller.
        map.desaturatedLevelMaterial = Build.Mat("desaturated", "UI/Desaturated");

        // Map picture inside its scroll view; race points of each map lie on it.
        GameObject scrollGo = UI("MapScroll", root, screen);
        map.mapScroll = Build.Add<ScrollRect>(scrollGo);
        map.mapScroll.vertical = false;
        // The map picture is 2560×720, twice the screen width, so it scrolls horizontally inside
        // the view.
        map.mapImage = UI<Image>("MapImage", scrollGo.transform, 2560, 720);
        map.mapScroll.content = map.mapImage.rectTransform;
        // The 80×80 ring is a child of the map image, so it scrolls with the picture.
        map.mapRing = UI("MapRing", map.mapImage.transform, new Vector2(80, 80)).GetComponent<RectTransform>();
        map.modesContainer = UI("Modes", root);
        map.mapGarageButton = UI<Image>("MapGarageButton", root, 100, 100, -560, 300);
        // The upgrade marker is zero-sized and hidden, and it sits under the garage button.
        map.mapGarageUpgrade = UI("MapGarageUpgrade", map.mapGarageButton.transform, Vector2.zero, false);
        map.mapBossBg = UI<Image>("MapBossBg", root, 200, 200, 500, 200);
        map.mapBossPhoto = UI<Image>("MapBossPhoto", map.mapBossBg.transform);
        // The progress slider runs 0..1 and starts at 0.
        map.mapRacesProgress = Slide("MapRacesProgress", root, 0, 1);

        ToggleGroup mapGroup = Build.Add<ToggleGroup>(UI("MapToggles", root));
        map.mapToggles = new Toggle[4];
        WeatherType[] weathers = { WeatherType.Day, WeatherType.Evening, WeatherType.Night, WeatherType.Snow };
        map.levels = new LevelData[4];
        for (int i = 0; i < 4; i++) {
            LevelType lt = (LevelType)i;
            Toggle t = map.mapToggles[i] = Tog(lt.ToString(), mapGroup.transform, mapGroup);
            // Each level has its own hidden race-point object made by RacePoints. A weather costs
            // 2000 times its WeatherType numeric value, so a weather whose value is 0 costs
            // nothing and one whose value is 3 costs 6000.
            map.levels[i] = new LevelData {
                type = lt, racePoints = RacePoints(map, lt), mapSprite = Build.Sprite("map_" + lt), mapBossBgSprite = Build.Sprite("bossbg_" + lt),
                weathers = weathers.Select(w => new LevelWeatherData { type = w, price = 2000 * (int)w, sprite = Build.Sprite(lt + "_" + w) }).ToArray()
            };
        }

        // Game modes: toggle names are the GameType names, plus Daily.
        ToggleGroup modes = Build.Add<ToggleGroup>(map.modesContainer);
        // allowSwitchOff lets every mode toggle be off at once.
        modes.allowSwitchOff = true;
        // This helper creates one toggle in the mode group, named after the mode.
        Func<string, Toggle> mode = n => Tog(n, map.modesContainer.transform, modes);
        map.racesToggle = mode("Racing"); map.missionsToggle = mode("Missions"); map.policeToggle = mode("Police");
        map.customizableToggle = mode("Customizable"); map.onlineToggle = mode("Multiplayer"); map.dailyToggle = mode("Daily");

        // Each name must be a public instance field of MapController that can hold a GameObject.
        // Type.GetField(string) finds only public fields; for any other name it returns null, and
        // SetValue then throws.
        foreach (string n in new[] { "racesContainer", "weathersContainer", "onlineContainer", "dailyContainer", "customizableContainer", "raceInfoContainer" })
            typeof(MapController).GetField(n).SetValue(map, UI(n, root, screen, false));
        map.customizableTryButton = UI("TryButton", map.customizableContainer.transform);
        map.customizablePrice = Label("BuyLabel", map.customizableContainer.transform);

        // Race info: icons looked up by name, three racer slots, boss card, timed card.
        Transform info = map.raceInfoContainer.transform;
        map.iconsContainer = UI("Icons", info);
        // Ten icon images are created, each named by its string here.
        foreach (string n in new[] { "night", "evening", "day", "sunny", "snow", "rain", "police", "noPolice", "traffic", "noTraffic" })
            UI<Image>(n, map.iconsContainer.transform);
        map.racerBg = new Image[3];
        map.racerPhoto = new Image[3];
        // There are three racer slots. Every photo is named "racerPhoto" but lives under its own
        // racerBg, so the names do not collide.
        for (int i = 0; i < 3; i++) {
            map.racerBg[i] = UI<Image>("racerBg" + i, info);
            map.racerPhoto[i] = UI<Image>("racerPhoto", map.racerBg[i].transform);
        }
        map.bossBg = UI<Image>("BossBg", info);
        map.bossPhoto = UI<Image>("BossPhoto", map.bossBg.transform);
        map.timedBg = UI("TimedBg", info);
        // The difficulty bar runs 0..10 and starts at 0.
        map.difficultyBar = Slide("Difficulty", info, 0, 10);
        map.raceButton = UI("RaceButton", info);
        // The locked overlay is zero-sized and starts hidden.
        map.raceLocked = UI("RaceLocked", info, Vector2.zero, false);

        // Weather cards: toggle names are the WeatherType names, index-aligned with each level's weathers.
        Transform wc = map.weathersContainer.transform;
        ToggleGroup wGroup = Build.Add<ToggleGroup>(wc.gameObject);
        wGroup.allowSwitchOff = true;
        // map.weathers is built in the same order as the weathers array, so entry k describes the
        // same WeatherType as entry k of each level's weathers.
        map.weathers = weathers.Select(w => {
            Toggle t = Tog(w.ToString(), wc, wGroup);
            WeatherUI ui = new WeatherUI { type = w, containerGO = t.gameObject, image = UI<Image>("image", t.transform),
                lockGO = UI("lock", t.transform), icon = UI<Image>("icon", t.transform), score = Label("score", t.transform) };
            // The listener ignores the new value, so buttonWeatherClicked runs both when a weather
            // toggle turns on and when it turns off.
            t.onValueChanged.AddListener(on => map.buttonWeatherClicked(t));
            return ui;
        }).ToArray();
        map.weatherBuyButton = UI("BuyButton", wc, Vector2.zero, false);
        map.weatherNextButton = UI("NextButton", wc);
        Build.Fill(map);

        // Map toggles sit in a group that does not allow switching off. Picking a map turns the
        // previous toggle off and the new one on, and because the value is ignored,
        // buttonMapClicked runs for both.
        foreach (Toggle t in map.mapToggles) { Toggle tt = t; tt.onValueChanged.AddListener(on => map.buttonMapClicked(tt.gameObject)); }
        // Passing true includes inactive children. The only toggles under modesContainer are the
        // six mode toggles made above, so each of them gets a buttonModeClicked listener.
        foreach (Toggle t in map.modesContainer.GetComponentsInChildren<Toggle>(true)) { Toggle tt = t; tt.onValueChanged.AddListener(on => map.buttonModeClicked(tt.gameObject)); }
    }

    // Race points of one map: an object named after the level, children named by race id with line/bg/selected/icon/mask/avatar.
    static GameObject RacePoints(MapController map, LevelType lt)
    {
        // The race-point object is zero-sized, starts hidden and is named after the level. It
        // lives on the map image, so it scrolls with the picture.
        GameObject points = UI(lt.ToString(), map.mapImage.transform, Vector2.zero, false);
        ToggleGroup group = Build.Add<ToggleGroup>(points);
        group.allowSwitchOff = true;
        // There are four points with ids 0..3, one for each race slot of a level.
        for (int id = 0; id < 4; id++) {
            Toggle t = Tog(id.ToString(), points.transform, group);
            // x steps by 560 (400, 960, 1520, 2080) across the 2560-wide image, and y alternates
            // between 300 and 50.
            t.GetComponent<RectTransform>().anchoredPosition = new Vector2(400 + id * 560, 300 - (id % 2) * 250);
            foreach (string n in new[] { "line", "bg", "selected", "icon" }) UI<Image>(n, t.transform);
            // The avatar image is a child of the mask object, not of the toggle itself.
            UI<Image>("avatar", UI("mask", t.transform).transform);
            t.onValueChanged.AddListener(on => map.buttonRaceClicked(t.gameObject));
        }
        return points;
    }

    static void BuildCustomize(Transform canvas)
    {
        // The customise screen starts hidden. Its mode list and racing settings are hidden too,
        // while the lane settings are visible.
        CustomizeUIController c = Build.Add<CustomizeUIController>(UI("Customize", canvas));
        c.container = UI("CustomizeContainer", c.transform, screen, false);
        Transform root = c.container.transform;
        c.modeList = UI("ModeList", root, Vector2.zero, false);
        c.racingSettings = UI("RacingSettings", root, Vector2.zero, false);
        c.laneSettings = UI("LaneSettings", root);
        Transform race = c.racingSettings.transform, lane = c.laneSettings.transform;
        c.raceDifficultyRow = UI("DifficultyRow", race); c.raceRacerCountRow = UI("RacerCountRow", race);
        c.raceDistanceRow = UI("DistanceRow", race); c.raceTimeRow = UI("TimeRow", race);

        ToggleGroup lanes = Build.Add<ToggleGroup>(lane.gameObject);
        // One-way starts on and shares its group with two-way, so exactly one lane option shows as
        // selected at the start.
        c.oneWayRow = Tog("oneway", lane, lanes, true);
        c.twoWayRow = Tog("twoway", lane, lanes);
        ToggleGroup weather = Build.Add<ToggleGroup>(UI("Weather", root));
        // "open" is the starting weather among the three grouped choices.
        c.weatherOpen = Tog("open", weather.transform, weather, true);
        c.weatherRain = Tog("rain", weather.transform, weather);
        c.weatherSnow = Tog("snow", weather.transform, weather);
        ToggleGroup modeGroup = Build.Add<ToggleGroup>(c.modeList);
        foreach (string n in new[] { "free", "normal", "nocrash", "nonitro", "notraffic", "elimination", "timed" }) {
            string name = n;
            // The name is copied into a variable per iteration for the closure. Only a toggle
            // turning on calls raceModeChanged, so switching modes reports just the new one.
            // "free" starts on.
            Tog(name, c.modeList.transform, modeGroup, name == "free").onValueChanged.AddListener(on => { if (on) c.raceModeChanged(name); });
        }
        // The listener passes the toggle's object name ("open", "rain" or "snow") and fires only
        // when that toggle turns on.
        foreach (Toggle t in new[] { c.weatherOpen, c.weatherRain, c.weatherSnow }) { string name = t.name; t.onValueChanged.AddListener(on => { if (on) c.weatherChanged(name); }); }
        // laneModeChanged receives the one-way toggle's value directly. It is true when one-way is
        // chosen and false when the group switches to two-way.
        c.oneWayRow.onValueChanged.AddListener(c.laneModeChanged);

        c.trafficRateSlider = Slide("TrafficRate", root, 0, 1, c.trafficRateChanged);
        c.trafficSpeedSlider = Slide("TrafficSpeed", root, 0, 1, c.trafficSpeedChanged);
        c.trafficMobilitySlider = Slide("TrafficMobility", root, 0, 1, c.trafficMobilityChanged);
        c.raceDifficultySlider = Slide("RaceDifficulty", c.raceDifficultyRow.transform, 0, 1, c.raceDifficultyChanged);
        // Distance runs 1..20 and time runs 10..600. Slide starts each slider at its minimum.
        c.raceDistanceSlider = Slide("RaceDistance", c.raceDistanceRow.transform, 1, 20, c.raceDistanceChanged);
        c.raceTimeSlider = Slide("RaceTime", c.raceTimeRow.transform, 10, 600, c.raceTimeChanged);
        // Police rate counts from 0 to 10 and the racer count from 0 to 5, both in steps of 1.
        c.policeRateNumerator = Numer("PoliceRate", root, 10, c.policeRateChanged);
        c.racerCountNumerator = Numer("RacerCount", c.raceRacerCountRow.transform, 5, c.racerCountChanged);
        c.raceDistanceLabel = Label("DistanceLabel", c.raceDistanceRow.transform);
        c.raceTimeLabel = Label("TimeLabel", c.raceTimeRow.transform);
        // Seven mode icons are created, the same count as the seven mode toggles above.
        c.modeIcons = Enumerable.Range(0, 7).Select(i => Build.Sprite("modeIcon" + i)).ToArray();
        Build.Fill(c);
    }

    static void BuildDaily(Transform canvas)
    {
        DailyBonusController d = Build.Add<DailyBonusController>(UI("DailyBonus", canvas));
        d.container = UI("DailyBonusContainer", d.transform, screen, false);
        d.raceButton = UI("RaceButton", d.container.transform);
        d.waitObj = UI("Wait", d.container.transform);
        // Coins and tickets are paired by day, so day 3 gives 500 coins and 1 ticket. The loop
        // runs over coins.Length, so tickets must be at least as long.
        int[] coins = { 200, 300, 500, 700, 1000, 1500, 2500 }, tickets = { 0, 0, 1, 0, 1, 1, 2 };
        d.dailyBonuses = new List<DailyBonus>();
        for (int i = 0; i < coins.Length; i++) {
            // The day objects are named Day1..Day7, one-based, while the list itself is
            // zero-based.
            Transform day = UI("Day" + (i + 1), d.container.transform).transform;
            d.dailyBonuses.Add(new DailyBonus { coins = coins[i], tickets = tickets[i], selection = UI("selection", day, Vector2.zero, false),
                dayLabel = Label("day", day), coinLabel = Label("coins", day), ticketLabel = Label("tickets", day) });
        }
        Build.Fill(d);
    }

    static void BuildStarterPack(Transform canvas)
    {
        StarterPackController s = Build.Add<StarterPackController>(UI("StarterPack", canvas));
        s.container = UI("StarterPackContainer", s.transform, screen, false);
        s.carImage = UI<RawImage>("CarImage", s.container.transform);
        // As in BuildMap, each name must be a public field of StarterPackController, here one that
        // can hold a Text. The label objects take the same names as the fields.
        foreach (string n in new[] { "coinLabel", "ticketLabel", "oldPriceLabel", "priceLabel", "timeLeftLabel" })
            typeof(StarterPackController).GetField(n).SetValue(s, Label(n, s.container.transform));
        // A disabled MonoBehaviour gets no Update calls until something enables it.
        s.enabled = false;
    }

    static void BuildTrainer(Transform canvas, Camera uiCam, Image garageButton)
    {
        TrainerController t = Build.Add<TrainerController>(UI("Trainer", canvas));
        t.container = UI("TrainerContainer", t.transform, screen, false);
        // The background is screen-sized, 1280×720.
        t.background = UI<Image>("Background", t.container.transform, screen.x, screen.y);
        GameObject box = UI("Box", t.container.transform);
        // The CanvasGroup sits on the box, so it covers the label and anything else placed inside.
        t.boxGroup = Build.Add<CanvasGroup>(box);
        t.label = Label("Label", box.transform);
        // The typer is added on the label's own object. Its per-character and completion events
        // are then routed to the trainer controller.
        t.textTyper = Build.Add<TextTyper>(t.label.gameObject);
        t.textTyper.CharacterPrinted.AddListener(t.handleCharacterPrinted);
        t.textTyper.PrintCompleted.AddListener(t.handlePrintCompleted);
        t.uiCamera = uiCam;
        t.maskMaterial = Build.Mat("trainer_mask", "UI/Mask");
        t.printSound = Build.Clip("print", 0.05f);
        // This is the home-screen garage button created in BuildHome.
        t.garageButton = garageButton;
    }

    // Garage screen (on the "Garage" object of BuildHome): name, PR, buy (with the price) or owned, select, a row a stat (value,
    // next value, upgrade button with its price), the car list in a scroller whose drags reach the garage, and colour, decal
    // and tyre toggles. Next, previous, back, buy, select and upgrade are the buttons a `call GarageController.button…` names.
    static void BuildGarage(Transform canvas, RoadCameraController roadCam)
    {
        // This relies on BuildHome having created "Garage" with a GarageController. If it is
        // missing, Find or GetComponent yields null and the next line throws.
        GarageController g = canvas.Find("Garage").GetComponent<GarageController>();
        Transform root = g.container.transform;
        g.roadCameraController = roadCam;
        g.nameLabel = Label("Name", root);
        g.prLabel = Label("PR", root);
        g.buyButton = UI("BuyButton", root);
        g.priceLabel = Label("Price", g.buyButton.transform);
        g.ownedGO = UI("Owned", root);
        g.selectButton = UI("SelectButton", root);
        // These buttons are created without keeping a reference to them.
        foreach (string n in new[] { "NextButton", "PreviousButton", "BackButton" }) UI(n, root);
        string[] stats = { "MaxSpeed", "Acceleration", "Handling", "Braking", "Nitro" };
        // All four arrays have five entries, indexed in the order of stats.
        g.statValues = new Text[5]; g.statNextValues = new Text[5]; g.statPrices = new Text[5]; g.upgradeButtons = new GameObject[5];
        for (int i = 0; i < 5; i++) {
            Transform row = UI(stats[i], root).transform;
            g.statValues[i] = Label("value", row);
            g.statNextValues[i] = Label("next", row);
            g.upgradeButtons[i] = UI("UpgradeButton", row);
            g.statPrices[i] = Label("price", g.upgradeButtons[i].transform);
        }

        CarData[] cars = ApplicationController.instance.cars;
        // The list view is 1280×120. Each car gets 200 of content width, so six cars give 1200.
        ScrollRect scroll = Build.Add<ScrollRect>(UI("CarList", root, new Vector2(screen.x, 120)));
        scroll.vertical = false;
        scroll.content = UI("Content", scroll.transform, new Vector2(200 * cars.Length, 120)).GetComponent<RectTransform>();
        // Drags on the list are forwarded to the garage controller's begin and end handlers.
        DragTrigger drag = Build.Add<DragTrigger>(scroll.gameObject);
        drag.begin = g.scrollBeginDrag;
        drag.end = g.scrollEndDrag;
        Choices("Bike", cars.Length, scroll.content, g.buttonCarClicked);
        // Counts are taken from car 0. Every car built by Car has four colours, four decals and
        // two tyres, so the same toggles fit every car.
        Choices("Color", cars[0].availableColors.Length, root, g.buttonColorClicked);
        Choices("Decal", cars[0].availableDecals.Length, root, g.buttonDecalClicked);
        Choices("Tire", cars[0].availableTires.Length, root, g.buttonTireClicked);
    }

    // Toggles <name>0..<name>count-1 in one group; turning one on calls clicked with its number.
    static void Choices(string name, int count, Transform parent, Action<int> clicked)
    {
        // The group object gets a plural name (for example "Colors"), and its toggles are named
        // "Color0", "Color1" and so on.
        ToggleGroup group = Build.Add<ToggleGroup>(UI(name + "s", parent));
        // k is copied because a for loop shares one i across all its iterations. Without the copy,
        // every listener would see i after the loop ended, which equals count.
        for (int i = 0; i < count; i++) { int k = i; Tog(name + i, group.transform, group).onValueChanged.AddListener(on => { if (on) clicked(k); }); }
    }

    // What an EventTrigger on the scroller does: the event system's begin and end drag call the handlers the inspector names.
    class DragTrigger : MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEndDragHandler
    {
        /// <summary>
        /// Both handlers must be set before the first drag, because a null delegate would throw
        /// when it is invoked.
        /// </summary>
        public Action begin, end;
        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData e) { begin(); }
        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData e) { end(); }
    }

    // Store screen, then the popup and settings screens the game scene has too.
    static void BuildScreens(Transform canvas)
    {
        // The store screen starts hidden and has three tab objects, all visible.
        StoreController store = Build.Add<StoreController>(UI("Store", canvas));
        store.container = UI("StoreContainer", store.transform, screen, false);
        store.coinTab = UI("CoinTab", store.container.transform);
        store.ticketTab = UI("TicketTab", store.container.transform);
        store.freeTab = UI("FreeTab", store.container.transform);

        // The popup and settings screens are added after the store, under the same canvas.
        GameParts.Popup(canvas);
        GameParts.Settings(canvas);
    }

    // ---------- small UI helpers ----------

    static GameObject UI(string name, Transform parent, Vector2 size = default(Vector2), bool active = true)
    {
        // Build.Go creates the object, and adding a RectTransform lets it be laid out as UI. The
        // default size is (0, 0).
        GameObject go = Build.Go(name, parent);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.sizeDelta = size;
        // Passing active false builds the object in a hidden state.
        go.SetActive(active);
        return go;
    }

    static T UI<T>(string name, Transform parent, float w = 100, float h = 100, float x = 0, float y = 0) where T : Component
    {
        // Sizes and positions default to a 100×100 element at (0, 0).
        GameObject go = UI(name, parent, new Vector2(w, h));
        go.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
        return go.AddComponent<T>();
    }

    static Text Label(string name, Transform parent)
    {
        // Every label is a 200×40 Text.
        return UI<Text>(name, parent, 200, 40);
    }

    static Toggle Tog(string name, Transform parent, ToggleGroup group, bool on = false)
    {
        Toggle t = UI<Toggle>(name, parent);
        t.isOn = on;
        // With a null group, the toggle is left ungrouped.
        if (group != null) t.group = group;
        return t;
    }

    static Slider Slide(string name, Transform parent, float min, float max, UnityEngine.Events.UnityAction<float> changed = null)
    {
        Slider s = UI<Slider>(name, parent, 300, 30);
        // Min and max are set before the value, and the listener is attached afterwards. As a
        // result, the starting value equals min and does not invoke the handler.
        s.minValue = min; s.maxValue = max; s.value = min;
        if (changed != null) s.onValueChanged.AddListener(changed);
        return s;
    }

    static Numerator Numer(string name, Transform parent, float max, UnityEngine.Events.UnityAction<float> changed)
    {
        Numerator n = UI<Numerator>(name, parent, 200, 40);
        n.minimum = 0; n.maximum = max; n.step = 1;
        // The numerator shows its value through a child Text named "value". Its handler is
        // attached only after the range and step are set.
        n.label = Label("value", n.transform);
        n.onValueChanged.AddListener(changed);
        return n;
    }
}
