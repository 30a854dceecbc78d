// Scene builders for "game" and "scenario"; the parts both share (HUD, camera, sound, input, tutorial) are built once in GameParts,
// which also builds the settings, popup and loading screens for the menu.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Registered in Scenes.RegisterAll as the "game" builder; this method and BuildScenario only
    /// hand over to GameParts, which does all the building.
    /// </summary>
    public static void BuildGame() { GameParts.Game(); }
    public static void BuildScenario() { GameParts.Scenario(); }
}

/// <summary>
/// Builds the game and scenario scenes from code. Each entry point creates its SoundController
/// first, then its own controller, then calls Shared, and then adds the scene's own screens.
/// Settings, Popup and Loading are public so that the menu builders can use them too.
/// </summary>
static class GameParts
{
    // ---- small UI helpers (every UI object gets a RectTransform) ----
    static GameObject UI(string name, Transform parent, bool active = true, float w = 100, float h = 40)
    {
        // Passing typeof(RectTransform) to the constructor gives the object a RectTransform from
        // the start, which the cast on the next lines relies on. With a plain Transform, the cast
        // would throw an InvalidCastException.
        GameObject go = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the local position, so the child sits at its parent's origin instead
        // of keeping a world position. A null parent leaves the object at the scene root, which is
        // how the Canvas is made.
        if (parent != null) go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        // Activation comes last. When active is false, any components that callers add afterwards
        // get no Awake or OnEnable until something activates the object.
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// This overload passes no size, so every object built through it is 100 by 40 units.
    /// </summary>
    static T UI<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return UI(name, parent, active).AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        Text t = UI<Text>(name, parent);
        t.text = text;
        return t;
    }

    static Image Img(string name, Transform parent, bool active = true)
    {
        Image i = UI<Image>(name, parent, active);
        // The sprite is requested from Build.Sprite with the same string as the object's name.
        // Renaming an image here therefore also changes which sprite it asks for.
        i.sprite = Build.Sprite(name);
        return i;
    }

    // Fills the blank references of a screen under its container, then gives every graphic below it a RectTransform.
    static T Filled<T>(T c, Transform holder) where T : Component
    {
        // Fill runs before the scan, so any graphics it places under the screen are also given a
        // RectTransform.
        Build.Fill(c, holder);
        // Passing true includes inactive children, which is needed because containers and many
        // rows start hidden. Adding a RectTransform to an object that has a plain Transform
        // replaces that Transform.
        foreach (Graphic g in c.GetComponentsInChildren<Graphic>(true))
            if (!(g.transform is RectTransform)) g.gameObject.AddComponent<RectTransform>();
        return c;
    }

    // A screen object (always active, so FindObjectOfType finds it) with a hidden "container" child.
    static T Panel<T>(string name, Transform canvas, out GameObject container) where T : Component
    {
        // The panel root keeps UI's default of 100 by 40 and stays active. Only its container
        // child is built hidden.
        GameObject go = UI(name, canvas);
        T c = go.AddComponent<T>();
        container = UI("container", go.transform, false);
        return c;
    }

    static AudioSource Source(string name, Transform parent, bool loop, float seconds = 2f)
    {
        // The clip takes the source's name and a length in seconds, 2 s by default. Short one-shot
        // sounds such as the nitro start and end or the brake pass 0.5 s.
        AudioSource s = Build.Add<AudioSource>(name, parent);
        s.clip = Build.Clip(name, seconds);
        s.loop = loop;
        return s;
    }

    // One pool per AudioType, two blank clips each (the menu's sound too).
    public static AudioPool[] Pools(string prefix)
    {
        // The pools come out in the order Enum.GetValues returns, which is the enum's underlying
        // value order, with one entry per AudioType value.
        List<AudioPool> pools = new List<AudioPool>();
        foreach (AudioType t in Enum.GetValues(typeof(AudioType))) {
            AudioPool p = new AudioPool();
            p.name = t.ToString();
            p.type = t;
            // Concatenating the enum calls its ToString. For prefix "ui_" and a value named X, the
            // clips are "ui_X_1" and "ui_X_2", each 0.5 s long.
            p.clips = new[] { Build.Clip(prefix + t + "_1", 0.5f), Build.Clip(prefix + t + "_2", 0.5f) };
            // Every pool gets the same 0.05 s minInterval.
            p.minInterval = 0.05f;
            pools.Add(p);
        }
        return pools.ToArray();
    }

    static CameraSettings CamSet(string name, CameraMode mode, float fov)
    {
        CameraSettings s = new CameraSettings();
        // Fog is switched on for every camera setting. Only the name, mode and field of view
        // differ.
        s.name = name; s.mode = mode; s.fov = fov; s.fog = true;
        return s;
    }

    // ---- parts shared by the game and the scenario ----
    class Common
    {
        public Transform canvas;
        public GameObject camGO;
        public CameraController cam;
        public SoundController sound;
        public InputController input;
        public InGameController hud;
        public TutorialController tutorial;
    }

    /// <summary>
    /// Takes a SoundController the caller has already created, so the caller decides the creation
    /// order. The steps run in this order: canvas, cameras, sound sources, menu sound, HUD,
    /// controls and tutorial. Later UI objects become later siblings under the canvas.
    /// </summary>
    static Common Shared(SoundController sc)
    {
        Common s = new Common();
        // The canvas root is 1280 by 720, and the full-screen containers built below use the same
        // size.
        s.canvas = UI("Canvas", null, true, 1280, 720).transform;

        // Main camera: chase camera with the car camera as child, skybox and the weather overlays.
        s.camGO = Build.Go("Main Camera", (Transform)null, 0, 3, -5);
        // Giving this object the "MainCamera" tag makes Camera.main return the Camera added to it.
        s.camGO.tag = "MainCamera";
        CameraController cc = s.cam = Build.Add<CameraController>(s.camGO);
        // The controller is left disabled, so its Update does not run. Nothing in this file
        // enables it.
        cc.enabled = false;
        cc.cam = Build.Add<Camera>(s.camGO);
        cc.carcam = Build.Add<Camera>("CarCamera", s.camGO.transform);
        // A higher depth renders later. The main camera keeps the default depth, the car camera
        // draws over it at depth 1, the UI camera uses 2 and the flag camera uses 3.
        cc.carcam.depth = 1;
        // The arguments are time and value pairs. The starter curve rises from 0 to 0.8 by time
        // 0.5, then reaches 1 at time 1.
        cc.starterAnimationCurve = Build.Curve(0, 0, 0.5f, 0.8f, 1, 1);
        // The X shake swings to +0.05 and -0.05 and returns to 0 at the end. The Y curve stays
        // flat at 0, so only the horizontal shake moves.
        cc.cameraShakeCurveX = Build.Curve(0, 0, 0.25f, 0.05f, 0.5f, 0, 0.75f, -0.05f, 1, 0);
        cc.cameraShakeCurveY = Build.Curve(0, 0, 1, 0);
        // Four entries, one per CameraMode used here, with fields of view of 60, 70, 75 and 65.
        cc.cameraSettings = new[] { CamSet("Default", CameraMode.DEFAULT, 60), CamSet("Hood", CameraMode.HOOD, 70),
                                    CamSet("Front", CameraMode.FRONT, 75), CamSet("Back", CameraMode.BACK, 65) };
        cc.skyboxGO = Build.Mesh("Skybox", null, "Skybox/Sky", 0, 0, 145).gameObject;
        cc.waterDrops = Build.Go("WaterDrops", s.camGO);
        cc.snowDrops = Build.Go("SnowDrops", s.camGO);
        cc.lightning = Build.Go("Lightning", s.camGO);
        // Each weather overlay gets a particle system and is then hidden, so every effect starts
        // off.
        foreach (GameObject o in new[] { cc.waterDrops, cc.snowDrops, cc.lightning }) {
            Build.Add<ParticleSystem>(o);
            o.SetActive(false);
        }

        // UI camera with the steering wheel.
        GameObject uiCam = Build.Go("UICamera", (Transform)null);
        // At depth 2 the UI camera and its steering wheel draw over both the main camera and the
        // car camera.
        Build.Add<Camera>(uiCam).depth = 2;
        SteeringWheel sw = Build.Add<SteeringWheel>(uiCam);
        sw.wheelTransform = Build.Go("SteeringWheel", uiCam, 0, -3, 10).transform;

        // Sound: car, nitro, wind and music sources and one pool per AudioType.
        GameObject sgo = (s.sound = sc).gameObject;
        sc.audioCarEngine = Source("CarEngine", sgo.transform, true);
        sc.audioCarEngineLoad = Source("CarEngineLoad", sgo.transform, true);
        sc.audioCarNitroStart = Source("NitroStart", sgo.transform, false, 0.5f);
        sc.audioCarNitroLoop = Source("NitroLoop", sgo.transform, true);
        sc.audioCarNitroEnd = Source("NitroEnd", sgo.transform, false, 0.5f);
        sc.audioCarBrake = Source("Brake", sgo.transform, false, 0.5f);
        sc.audioWind = Source("Wind", sgo.transform, true);
        // The music source gets a 60 s clip, and musicSounds holds two more clips of the same
        // length.
        sc.audioMusic = Source("Music", sgo.transform, true, 60);
        sc.musicSounds = new[] { Build.Clip("music_1", 60), Build.Clip("music_2", 60) };
        // The "sfx_" prefix here and the "ui_" prefix for the menu pools keep the two sets of clip
        // names apart.
        sc.pool = Pools("sfx_");

        // UI clicks.
        GameObject mgo = Build.Go("MenuSoundController", (Transform)null);
        Build.Add<MenuSoundController>(mgo).pool = Pools("ui_");

        s.hud = Hud(s.canvas);
        s.input = Controls(s.canvas);

        GameObject tc;
        s.tutorial = Panel<TutorialController>("Tutorial", s.canvas, out tc);
        s.tutorial.container = tc;
        // The panels are built hidden and named by these strings. The Find calls below look them
        // up by the same names, so if the two disagree, Find returns null and .gameObject throws.
        foreach (string p in new[] { "controlsPanel", "highSpeedPanel", "frontLiftPanel", "nitroPanel" }) Img(p, tc.transform, false);
        s.tutorial.controlsPanel = tc.transform.Find("controlsPanel").gameObject;
        s.tutorial.highSpeedPanel = tc.transform.Find("highSpeedPanel").gameObject;
        s.tutorial.frontLiftPanel = tc.transform.Find("frontLiftPanel").gameObject;
        s.tutorial.nitroPanel = tc.transform.Find("nitroPanel").gameObject;
        return s;
    }

    // In-game HUD: timer, score with multiplier, speed with high-speed bonus, distance with wrong-lane bonus, near-pass pops.
    static InGameController Hud(Transform canvas)
    {
        GameObject go = UI("InGameUI", canvas);
        InGameController h = go.AddComponent<InGameController>();
        // The HUD controller starts disabled, while its container is built active and full-screen,
        // unlike the hidden containers from Panel.
        h.enabled = false;
        h.container = UI("container", go.transform, true, 1280, 720);
        Transform c = h.container.transform;
        h.timerLabel = Label("timer", c);
        // Only the Text component is disabled, so the timer object stays active but draws no text.
        h.timerLabel.enabled = false;
        // The score value, the multiplier label and the multiplierFG image all sit under
        // scoreRect. Speed and distance follow the same pattern under their own rects.
        h.scoreRect = UI("score", c).GetComponent<RectTransform>();
        h.scoreValueLabel = Label("scoreValue", h.scoreRect, "0");
        h.multiplierValueLabel = Label("multiplierValue", h.scoreRect, "x1");
        h.speedRect = UI("speed", c).GetComponent<RectTransform>();
        h.speedValueLabel = Label("speedValue", h.speedRect, "0");
        h.speedUnitLabel = Label("speedUnit", h.speedRect, "kmh");
        h.highSpeedValueLabel = Label("highSpeedValue", h.speedRect);
        h.distanceRect = UI("distance", c).GetComponent<RectTransform>();
        h.distanceValueLabel = Label("distanceValue", h.distanceRect, "0.00");
        h.distanceUnitLabel = Label("distanceUnit", h.distanceRect, "KM");
        h.wrongLaneValueLabel = Label("wrongLaneValue", h.distanceRect);
        h.multiplierFG = Img("multiplierFG", h.scoreRect);
        h.nearPassContainer = UI("nearPass", c, true, 1280, 720).GetComponent<RectTransform>();
        // There are four near-pass slots with one position each. The loop sets x = 320*i + 160,
        // giving 160, 480, 800 and 1120: the centres of four equal quarters of the 1280 width, all
        // at y 220.
        h.nearPassTexts = new Text[4];
        h.nearPassPositions = new Vector2[4];
        for (int i = 0; i < 4; i++) {
            h.nearPassTexts[i] = Label("nearPass" + i, h.nearPassContainer);
            h.nearPassTexts[i].gameObject.AddComponent<Shadow>();
            // Each label gets a Shadow effect but starts with its Text disabled.
            h.nearPassTexts[i].enabled = false;
            h.nearPassPositions[i] = new Vector2(320 * i + 160, 220);
        }
        h.brokenGlassLeftGO = UI("brokenGlassLeft", c, false);
        h.brokenGlassRightGO = UI("brokenGlassRight", c, false);
        // Both broken-glass overlays start hidden. Each one shows a RawImage with a texture and a
        // material, both built from the object's name, the material together with
        // "UI/BrokenGlass".
        foreach (GameObject g in new[] { h.brokenGlassLeftGO, h.brokenGlassRightGO }) {
            RawImage r = g.AddComponent<RawImage>();
            r.texture = Build.Tex(g.name);
            r.material = Build.Mat(g.name, "UI/BrokenGlass");
        }
        // The scan starts from the controller's own object, so it covers the whole HUD, including
        // the container passed as holder.
        return Filled(h, c);
    }

    // Touch controls: one mapping root per control/acceleration pair with its pedals, nitro bar and buttons.
    static InputController Controls(Transform canvas)
    {
        GameObject root = UI("Controls", canvas, true, 1280, 720);
        InputController ic = root.AddComponent<InputController>();
        List<ControlModeMapping> maps = new List<ControlModeMapping>();
        // The nested loops produce one mapping for every pair of ControlMode and AccelerationMode
        // values, so the count is the product of the two enum sizes.
        foreach (ControlMode cm in Enum.GetValues(typeof(ControlMode)))
            foreach (AccelerationMode am in Enum.GetValues(typeof(AccelerationMode))) {
                ControlModeMapping m = new ControlModeMapping();
                // The id is both names joined and lowercased, and it also names the mapping's root
                // object. For example, BUTTONS with a value named X gives "buttons_x".
                m.id = (cm + "_" + am).ToLower();
                m.controlMode = cm;
                m.accelerationMode = am;
                m.rootGO = UI(m.id, root.transform, false, 1280, 720);
                m.gasSprite = Img("gas", m.rootGO.transform);
                m.brakeSprite = Img("brake", m.rootGO.transform);
                // Only the BUTTONS mode gets left and right images, and only STEERING_WHEEL gets a
                // wheel image. Every mapping gets gas and brake images.
                if (cm == ControlMode.BUTTONS) { Img("left", m.rootGO.transform); Img("right", m.rootGO.transform); }
                if (cm == ControlMode.STEERING_WHEEL) Img("wheel", m.rootGO.transform);
                maps.Add(m);
            }
        ic.controlModeMappings = maps.ToArray();
        // The first pair in enum order becomes the starting mapping. If either enum had no values,
        // maps would be empty and maps[0] would throw.
        ic.currentMapping = maps[0];
        ic.frontLiftButtonGO = Img("frontLiftButton", root.transform).gameObject;
        ic.nitroButtonGO = Img("nitroButton", root.transform).gameObject;
        ic.nitroGO = Img("nitroBar", root.transform).gameObject;
        ic.nitroFG = Img("fg", ic.nitroGO.transform);
        ic.pauseButtonGO = Img("pauseButton", root.transform).gameObject;
        // The exit button is built hidden. Its confirmation label is also hidden on its own, so
        // showing the button does not show the label.
        ic.exitButtonGO = Img("exitButton", root.transform, false).gameObject;
        ic.exitButtonConfirmationGO = Label("exitConfirmation", ic.exitButtonGO.transform, "tap again to exit").gameObject;
        ic.exitButtonConfirmationGO.SetActive(false);
        // The three front-lift colours run from green for full, through amber for half, to red for
        // empty.
        ic.frontLiftFullColor = new Color(0.28f, 0.62f, 0.14f);
        ic.frontLiftHalfColor = new Color(0.95f, 0.75f, 0.1f);
        ic.frontLiftEmptyColor = new Color(0.85f, 0.2f, 0.1f);
        return Filled(ic, root.transform);
    }

    // ---- game scene ----
    public static void Game()
    {
        // Created first, so its Start (which spawns the level and the player's car) runs before the other scripts' Start;
        // only SoundController's Start goes before it, so the music volume is read before the game fades the music in.
        SoundController sound = Build.Add<SoundController>(Build.Go("SoundController", (Transform)null));
        // GameController is created after the SoundController and before Shared, which puts it in
        // the order the comment above describes.
        GameObject gcGO = Build.Go("GameController", (Transform)null);
        GameController gc = Build.Add<GameController>(gcGO);
        Common s = Shared(sound);
        Transform canvas = s.canvas;
        GameObject c;

        GameOverController go = Panel<GameOverController>("GameOver", canvas, out c);
        // The game-over controller starts disabled. Its new-high-score image keeps its object
        // active but has its Image component turned off.
        go.enabled = false;
        go.container = c;
        go.newHighScore = Img("newHighScore", c.transform);
        go.newHighScore.enabled = false;
        Filled(go, c.transform);

        RacingUIController racing = RacingUI(canvas);

        PoliceUIController police = Panel<PoliceUIController>("PoliceUI", canvas, out c);
        // The police screen only needs its container, plus whatever Fill supplies under it.
        police.enabled = false;
        police.container = c;
        Filled(police, c.transform);

        MultiplayerUIController multi = Panel<MultiplayerUIController>("MultiplayerUI", canvas, out c);
        multi.enabled = false;
        multi.container = c;
        // The ending container is a child of the panel root, not of the hidden container, and is
        // hidden itself. It can therefore be shown or hidden apart from the main container.
        multi.endingContainer = UI("ending", multi.transform, false);
        Transform e = multi.endingContainer.transform;
        multi.firstGO = Img("firstGO", e).gameObject;
        multi.secondGO = Img("secondGO", e).gameObject;
        multi.selfFinishTimeLabel = Label("selfFinishTimeLabel", e);
        multi.opponentFinishTimeLabel = Label("opponentFinishTimeLabel", e);
        Filled(multi, c.transform);

        // Unlike the game-over, police and multiplayer controllers, the pause and extra-life
        // controllers are left enabled.
        PauseController pause = Panel<PauseController>("Pause", canvas, out c);
        pause.container = c;
        Filled(pause, c.transform);

        ExtraLifeUIController extra = Panel<ExtraLifeUIController>("ExtraLife", canvas, out c);
        extra.container = c;
        Filled(extra, c.transform);

        Settings(canvas);
        Popup(canvas);
        // Passing true makes the loading container and the flags visible as soon as the game scene
        // is built.
        Loading(canvas, true);

        // GameController with the finish-line prefab, the flag camera and the multiplayer labels.
        gc.flagCamera = Build.Go("FlagCamera", gcGO, 0, 2, 0);
        Build.Add<Camera>(gc.flagCamera).depth = 3;
        gc.flagAnimator = Build.Add<Animator>(gc.flagCamera);
        gc.flagCamera.SetActive(false);
        gc.finishLinePrefab = FinishLine();
        // Both labels sit directly on the canvas, outside any container, and start hidden.
        gc.waitingOpponentGO = Label("waitingOpponent", canvas, "waiting for opponent").gameObject;
        gc.waitingOpponentGO.SetActive(false);
        gc.connectionLostLabel = Label("connectionLost", canvas, "connection lost").gameObject;
        gc.connectionLostLabel.SetActive(false);
        // The GameController receives references to the shared HUD, camera and sound, plus the
        // screens built in this method.
        gc.inGameController = s.hud;
        gc.cameraController = s.cam;
        gc.soundController = s.sound;
        gc.gameOverController = go;
        gc.racingUIController = racing;
        gc.policeUIController = police;
        gc.multiplayerUIController = multi;
        gc.extraLifeUIController = extra;

        // Cockpit (after GameController, whose Start spawns the bike it rides on): the wheel with the driver, and the speed
        // (0..300) and RPM (0..3000) needles turning 0..270 degrees.
        CockpitController cockpit = Build.Add<CockpitController>(Build.Go("Cockpit", (Transform)null));
        // The controller's own transform is stored in its _transform field.
        cockpit._transform = cockpit.transform;
        cockpit.driverPrefab = Host.BuildAsset(() => Build.Mesh("Driver", null, "Rider/Body").gameObject);
        cockpit.wheelTransform = Build.Mesh("wheel", cockpit.transform, "Car/Dashboard", 0, 1.1f, 0.5f).transform;
        cockpit.pinForSpeed = Build.Mesh("pinForSpeed", cockpit.transform, "Car/Dashboard", -0.1f, 1.2f, 0.6f).transform;
        cockpit.pinForRPM = Build.Mesh("pinForRPM", cockpit.transform, "Car/Dashboard", 0.1f, 1.2f, 0.6f).transform;
        // These are the endpoints from the comment above: speed 0 maps to 0 degrees and 300 to
        // 270, and RPM 0 maps to 0 and 3000 to 270.
        cockpit.curveForSpeed = Build.Curve(0, 0, 300, 270);
        cockpit.curveForRPM = Build.Curve(0, 0, 3000, 270);

        // Developer screenshots (R toggles capture).
        CaptureScreen cap = Build.Add<CaptureScreen>("CaptureScreen", null);
        cap.savePath = Application.persistentDataPath;
        cap.fileName = "screenshot";
        // With startOnPlay false, capture does not begin when the scene starts. Files go to
        // Application.persistentDataPath under the base name "screenshot".
        cap.startOnPlay = false;
    }

    // The finish line is a prefab asset, not part of the scene.
    static GameObject FinishLine()
    {
        // The mesh is built inside the callback passed to Host.BuildAsset, and the object it
        // produces is returned.
        return Host.BuildAsset(() => Build.Mesh("FinishLine", null, "Unlit/Texture").gameObject);
    }

    // Race HUD (racer list, pointers, progress bar, timers) and the race-end result rows.
    static RacingUIController RacingUI(Transform canvas)
    {
        GameObject go = UI("RacingUI", canvas);
        RacingUIController r = go.AddComponent<RacingUIController>();
        // The racing HUD controller starts disabled, and so do both of its containers, the race
        // end and the racing view.
        r.enabled = false;
        Transform t = go.transform;

        r.raceEndContainer = UI("raceEnd", t, false, 1280, 720);
        // The race-end container gets an Animator, with no controller assigned here.
        Build.Add<Animator>(r.raceEndContainer);
        Transform e = r.raceEndContainer.transform;
        r.particles = UI("particles", e);
        r.winnerLabel = Label("winner", e, "winner").gameObject;
        r.loserLabel = Label("loser", e, "loser").gameObject;
        r.skipLabel = Label("skip", e).gameObject;
        r.vsGO = UI("vs", e);
        r.racersGO = UI("racers", e);
        r.raceResults = new GameObject[8];
        r.numberSprites = new Sprite[8];
        // There are eight result rows and eight number sprites. The sprite at index i is named for
        // place i + 1, so index 0 holds "number_1". Every row starts hidden.
        for (int i = 0; i < 8; i++) {
            r.numberSprites[i] = Build.Sprite("number_" + (i + 1));
            GameObject row = r.raceResults[i] = UI("result" + i, r.racersGO.transform, false);
            Transform rt = row.transform;
            Img("photo", rt); Label("name", rt); Img("number", rt); Label("time", rt); Label("pr", rt);
            Img("numberbg", rt); Img("frame", rt); UI("glow", rt); UI("youwin", rt); UI("youlose", rt);
            Image car = Img("car", rt);
            car.gameObject.AddComponent<RawImage>();
            Transform info = UI("info", rt).transform;
            Img("stars", info); Img("flag", info); Label("level", info);
        }
        r.starSprite = Build.Sprite("star");

        r.racingContainer = UI("racing", t, false, 1280, 720);
        Transform rc = r.racingContainer.transform;
        // The progress bar is 254 by 20 and starts hidden. Its point image is visible and its end
        // image is hidden.
        r.racingProgress = UI("progress", rc, false, 254, 20);
        r.progressPoint = Img("progressPoint", r.racingProgress.transform).gameObject;
        r.progressEnd = Img("progressEnd", r.racingProgress.transform, false).gameObject;
        Transform list = UI("list", rc).transform;
        // listItem is a single item built with a LayoutElement, two labels and five images. The
        // racer cursor below is built the same way with one photo image.
        r.listItem = UI("listItem", list);
        r.listItem.AddComponent<LayoutElement>();
        foreach (string n in new[] { "name", "position" }) Label(n, r.listItem.transform);
        foreach (string n in new[] { "left_bg", "right_bg", "photo", "flag", "cross" }) Img(n, r.listItem.transform);
        Transform cursors = UI("cursors", rc, true, 1280, 720).transform;
        r.racerCursor = UI("racerCursor", cursors);
        Img("photo", r.racerCursor.transform);
        r.position = UI("position", rc);
        r.playerPosition = Label("playerPosition", r.position.transform, "0");
        r.timerContainer = UI("timer", rc, false);
        r.timerLabel = Label("timerLabel", r.timerContainer.transform);
        r.messageLabel = Label("message", rc);
        r.playerPointer = Build.Sprite("playerPointer");
        return Filled(r, t);
    }

    // Settings screen (game and menu): sliders and toggles wired to the handlers the inspector names.
    public static void Settings(Transform canvas)
    {
        GameObject c;
        SettingsController st = Panel<SettingsController>("Settings", canvas, out c);
        st.container = c;
        Transform t = c.transform;
        // The ranges are quality 0 to 3, sfx and music 0 to 1, and sensitivity 1 to 10.
        // wholeNumbers is not set here.
        st.qualitySlider = MakeSlider("quality", t, 0, 3, st.qualitySliderChanged);
        st.sfxSlider = MakeSlider("sfx", t, 0, 1, st.sfxSliderChanged);
        st.musicSlider = MakeSlider("music", t, 0, 1, st.musicSliderChanged);
        st.sensitivitySlider = MakeSlider("sensitivity", t, 1, 10, st.sensitivitySliderChanged);
        st.speedUnitToggle = UI<Toggle>("speedUnit", t);
        st.speedUnitToggle.onValueChanged.AddListener(st.speedUnitToggleChanged);
        st.controlToggles = Toggles<ControlMode>("controls", t, st.controlToggleChanged);
        st.accelerationToggles = Toggles<AccelerationMode>("acceleration", t, st.accelerationToggleChanged);
        st.cameraToggles = Toggles<CameraMode>("camera", t, st.cameraToggleChanged);
        Filled(st, t);
    }

    static Slider MakeSlider(string name, Transform parent, float min, float max, UnityEngine.Events.UnityAction<float> changed)
    {
        Slider s = UI<Slider>(name, parent);
        s.minValue = min;
        s.maxValue = max;
        // The listener is added only after the range is set. Clamping the value into a new range,
        // such as raising sensitivity's 0 up to its minimum of 1, therefore does not reach the
        // handler while the screen is built.
        s.onValueChanged.AddListener(changed);
        return s;
    }

    // One toggle per enum value, named after it, in one group; each reports itself to the handler.
    static Toggle[] Toggles<E>(string name, Transform parent, Action<Toggle> changed)
    {
        Transform g = UI(name, parent).transform;
        ToggleGroup group = g.gameObject.AddComponent<ToggleGroup>();
        List<Toggle> list = new List<Toggle>();
        // E has no enum constraint, so if it is not an enum type, Enum.GetValues throws an
        // ArgumentException at run time.
        foreach (object v in Enum.GetValues(typeof(E))) {
            Toggle t = UI<Toggle>(v.ToString(), g);
            // Sharing one ToggleGroup makes the toggles mutually exclusive. Switching from one to
            // another changes two toggles, and the handler is called for both.
            t.group = group;
            // The handler ignores the new bool and receives the toggle itself. Because t is
            // declared inside the loop body, each delegate captures its own toggle.
            t.onValueChanged.AddListener(delegate(bool on) { changed(t); });
            list.Add(t);
        }
        return list.ToArray();
    }

    // Popup (game and menu): title, message and three buttons.
    public static void Popup(Transform canvas)
    {
        GameObject c;
        PopupController p = Panel<PopupController>("Popup", canvas, out c);
        p.container = c;
        // The blocker is created first, so the title, message and buttons come after it among the
        // container's children.
        UI<Clickable>("blocker", c.transform); // takes the taps behind the popup
        p.title = Label("title", c.transform);
        p.message = Label("message", c.transform);
        p.buttons = new GameObject[3];
        p.buttonLabels = new Text[3];
        p.buttonImages = new Image[3];
        for (int i = 0; i < 3; i++) {
            // Each of the three buttons starts hidden and has a "label" Text child. The gray and
            // yellow sprites are stored on the controller next.
            p.buttonImages[i] = Img("button" + i, c.transform, false);
            p.buttons[i] = p.buttonImages[i].gameObject;
            p.buttonLabels[i] = Label("label", p.buttons[i].transform);
        }
        p.graySprite = Build.Sprite("button_gray");
        p.yellowSprite = Build.Sprite("button_yellow");
    }

    // Loading screen with race cards (player and eight opponents): shown while the game scene starts, hidden in the menu.
    public static void Loading(Transform canvas, bool shown)
    {
        GameObject go = UI("Loading", canvas);
        LoadingController l = go.AddComponent<LoadingController>();
        // shown sets both the loading container and the flags. The racing container with the race
        // cards is always built hidden.
        l.loadingContainer = UI("loading", go.transform, shown, 1280, 720);
        Label("label", l.loadingContainer.transform, "loading");
        UI<RotateZ>("spinner", l.loadingContainer.transform);
        l.racingContainer = UI("racing", go.transform, false, 1280, 720);
        Transform r = l.racingContainer.transform;
        l.flagContainer = UI("flags", go.transform, shown);
        l.vsContainer = UI("vs", r);
        l.playerCar = UI<RawImage>("playerCar", r);
        l.player = RacerCard("player", r);
        l.opponents = new RacerLoadingUI[8];
        // There are eight opponent cards, named "opponent0" to "opponent7", plus one card for the
        // player.
        for (int i = 0; i < 8; i++) l.opponents[i] = RacerCard("opponent" + i, r);
        Filled(l, r);
    }

    static RacerLoadingUI RacerCard(string name, Transform parent)
    {
        // RacerLoadingUI is created with new, so it is a plain object holding references, not a
        // component. Its container object is active under the given parent.
        RacerLoadingUI u = new RacerLoadingUI();
        u.container = UI(name, parent);
        Transform t = u.container.transform;
        u.name = Label("name", t); u.level = Label("level", t); u.pr = Label("pr", t);
        u.stars = Img("stars", t); u.photo = Img("photo", t); u.flag = Img("flag", t); u.car = Img("car", t);
        return u;
    }

    // ---- scenario scene ----
    public static void Scenario()
    {
        // Created first, so its Start (player car, hidden controls) runs before the other scripts' Start; only
        // SoundController's Start goes before it, as in the game scene.
        SoundController sound = Build.Add<SoundController>(Build.Go("SoundController", (Transform)null));
        GameObject go = Build.Go("Scenario", (Transform)null);
        ScenarioController sc = Build.Add<ScenarioController>(go);
        Common s = Shared(sound);
        sc.inGameController = s.hud;
        sc.soundController = s.sound;
        sc.cameraController = s.cam;
        sc.mainCamera = s.camGO;
        // The scenario controller gets the whole controls root object, not the InputController
        // component.
        sc.controls = s.input.gameObject;

        // Intro cutscene (scenario_1 hands over to the player) and arrest (scenario_2 fades to black in 1 s, then goes to the
        // menu), as animation events.
        sc.anim = Build.Add<Animation>(go);
        // The clip is added under the same name it carries, scenario_1. It lasts 6 s, and its only
        // event, goToPlayerControl, fires at 6 s.
        sc.anim.AddClip(Clip("scenario_1", 6, "goToPlayerControl"), "scenario_1");
        AnimationClip arrest = Clip("scenario_2", 5, "goToMenu");
        // hideScreen fires at 3.5 s with 1 as its float parameter. The 1 s fade then ends at 4.5
        // s, leaving 0.5 s before goToMenu fires at the clip's 5 s end.
        arrest.AddEvent(new AnimationEvent { time = 3.5f, functionName = "hideScreen", floatParameter = 1 });
        sc.anim.AddClip(arrest, "scenario_2");
        sc.carAudio = Source("carAudio", go.transform, true);
        // carAudio loops a 2 s clip, and music loops a 60 s clip.
        sc.music = Source("music", go.transform, true, 60);

        sc.sceneContainer = Build.Go("SceneContainer", (Transform)null);
        Build.Mesh("introRoad", sc.sceneContainer.transform);
        Build.Mesh("introBike", sc.sceneContainer.transform, "Car/Body", -1.7f, 0, 10);
        sc.scenarioCamera = Build.Go("ScenarioCamera", go, 4, 2, -6);
        Build.Add<Camera>(sc.scenarioCamera);
        sc.scenarioTraffic = Build.Go("ScenarioTraffic", go);
        // The three police meshes sit at x = -3 + 3*i, that is -3, 0 and 3, at z 8. The traffic
        // group starts hidden.
        for (int i = 0; i < 3; i++) Build.Mesh("police" + i, sc.scenarioTraffic.transform, "Car/Body", -3 + 3 * i, 0, 8);
        sc.scenarioTraffic.SetActive(false);
        // The scenario car at x -1.7 lines up with the intro bike, which sits at the same x
        // farther ahead at z 10.
        sc.scenarioCar = Build.Go("ScenarioCar", go, -1.7f, 0, 4);
        Build.Mesh("body", sc.scenarioCar.transform, "Car/Body");
        sc.skyGO = Build.Mesh("Sky", null, "Skybox/Sky").gameObject;
        // Both reflections come from Build.Blank and are cast to Cubemap.
        sc.ambientReflection = (Cubemap)Build.Blank(typeof(Cubemap), "ambientReflection");
        sc.trafficReflection = (Cubemap)Build.Blank(typeof(Cubemap), "trafficReflection");

        Transform ui = UI("ScenarioUI", s.canvas, true, 1280, 720).transform;
        sc.cinematicTop = Img("cinematicTop", ui).gameObject;
        sc.cinematicBottom = Img("cinematicBottom", ui).gameObject;
        // The cinematic bars start visible and "busted" starts hidden. blackScreen is kept as its
        // Image component, while the others are kept as GameObjects.
        sc.busted = Img("busted", ui, false).gameObject;
        sc.blackScreen = Img("blackScreen", ui);
    }

    static AnimationClip Clip(string name, float length, string evt)
    {
        // Builds a clip with the given name and length that holds exactly one event. That event is
        // placed at the clip's length, so it fires at the very end, and callers can add more
        // events afterwards.
        AnimationClip clip = new AnimationClip();
        clip.name = name;
        clip.length = length;
        AnimationEvent e = new AnimationEvent();
        e.time = length;
        e.functionName = evt;
        clip.AddEvent(e);
        return clip;
    }
}
