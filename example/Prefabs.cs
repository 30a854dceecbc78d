// Prefab builders for every Resources.Load path the game's scripts use (cars, riders, traffic, themes, effects, decals, sounds).
using System;
using System.Linq;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// Each builder is registered as a closure that makes a fresh object tree when called. It sets the
/// references the game's controllers read and leaves most controllers disabled. The arrays below
/// (car models, lanes, traffic names and paints) are shared by several builders, so they must stay
/// in step with each other.
/// </summary>
public static class Prefabs
{
    // Models of the game's car list, in list order; the loader scene builds ApplicationController.cars from it.
    // Each car's engineSoundID is its model name (Sounds/Car/<model>_on/_off are registered).
    public static readonly string[] carModels = { "honda_cbr650f", "yamaha_yzf_r1", "kawasaki_ninja_zx10r", "ducati_monster_1200", "harley_davidson_fat_boy", "bmw_s1000rr" };
    // Names of the racer AI cars in General/TrafficController; each racer's RacerData.vehicleName is one of these.
    public static readonly string[] racerVehicles = { "racer_suzuki_gsxr1000", "racer_aprilia_rsv4", "racer_ktm_rc8", "racer_mv_agusta_f4", "racer_triumph_daytona", "racer_honda_fireblade", "racer_yamaha_r6", "racer_ducati_panigale" };
    // Decal folders with a Decals/<folder>/decal texture ("0" means no decal and loads nothing).
    public static readonly string[] decalFolders = { "1", "2", "3", "4", "5" };
    // Lane centres of the four-lane road (road half-width 6, as CarController assumes).
    public static readonly float[] lanes = { -4.5f, -1.5f, 1.5f, 4.5f };

    /// <summary>
    /// Only registers closures and builds nothing itself. A path such as "Cars/honda_cbr650f" maps
    /// to a lambda that calls Car("honda_cbr650f") each time it runs.
    /// </summary>
    public static void RegisterAll()
    {
        foreach (string m in carModels) {
            // The local copy gives each closure its own model name to capture.
            string model = m;
            Host.RegisterResource("Cars/" + model, () => Car(model));
            // A 2-second clip from Build.Clip is mono at 22050 Hz, so it has 2 * 22050 = 44100
            // samples.
            Host.RegisterResource("Sounds/Car/" + model + "_on", () => Build.Clip(model + "_on", 2f));
            Host.RegisterResource("Sounds/Car/" + model + "_off", () => Build.Clip(model + "_off", 2f));
        }
        // Each enum value's name becomes the path suffix, so adding a RiderType value adds a
        // "Driver/<name>" resource.
        foreach (RiderType r in Enum.GetValues(typeof(RiderType))) { RiderType rider = r; Host.RegisterResource("Driver/" + rider, () => Rider(rider)); }
        // Theme indexes four-entry arrays by the enum's integer value, so every LevelType value
        // must lie in 0..3.
        foreach (LevelType l in Enum.GetValues(typeof(LevelType))) { LevelType level = l; Host.RegisterResource("Theme/" + level, () => Theme(level)); }
        // Each decal is a 256 x 256 texture named "decal_<folder>", for example "decal_3".
        foreach (string f in decalFolders) { string folder = f; Host.RegisterResource("Decals/" + folder + "/decal", () => Build.Tex("decal_" + folder, 256, 256)); }
        Host.RegisterResource("General/TrafficController", Traffic);
        Host.RegisterResource("General/MultiPlayerTrafficController", MultiPlayerTraffic);
        // Particles returns the component, and the resource is the object that carries it.
        Host.RegisterResource("Particles/crashParticle", () => Particles("crashParticle").gameObject);
        Host.RegisterResource("Effects/muzzle", () => Particles("muzzle").gameObject);
        Host.RegisterResource("Effects/exhaust", Exhaust);
        Host.RegisterResource("Effects/Rain", Rain);
        Host.RegisterResource("Effects/Snow", Snow);
    }

    /// <summary>
    /// With no parent the particle object is made at the scene root.
    /// </summary>
    static ParticleSystem Particles(string name, Transform parent = null)
    {
        return Build.Add<ParticleSystem>(name, parent);
    }

    // A bike: body on a pivot at the rear wheel (front lift), steering with the hand targets, rider targets, camera pivots.
    static GameObject Car(string model)
    {
        // The model's position in carModels is used only to pick the exhaust count. An unknown
        // model gives -1, and -1 % 2 is -1, so it falls to the single exhaust.
        int i = Array.IndexOf(carModels, model);
        GameObject root = Build.Go(model);
        Transform t = root.transform;
        CarController car = Build.Add<CarController>(root);
        car.model = model;
        car.carTransform = t;
        car.bodyShader = Shader.Find("Car/Body");
        car.bodyWithDecalShader = Shader.Find("Car/BodyDecal");
        car.bodyColorMat = Build.Mat(model + "_body", "Car/Body");
        car.tireColorMat = Build.Mat(model + "_tire", "Car/Tire");
        // Keys (0,0), (0.5,0.8), (1,1): the lift reaches 80% by halfway and then eases to full.
        car.frontLiftCurve = Build.Curve(0, 0, 0.5f, 0.8f, 1, 1);
        // The lowering curve stays low (0.15 at 0.4) and then climbs to 1 at the end.
        car.frontLiftDownCurve = Build.Curve(0, 0, 0.4f, 0.15f, 1, 1);
        // These IK targets are kept only as named children; nothing here holds a reference to
        // them.
        Build.Go("spineIK", t, 0, 1.25f, 0.1f);
        Build.Go("lookIK", t, 0, 1.4f, 6f);
        // The shadow sits just above y = 0 and hangs off the root, so it does not tilt with the
        // body.
        car.shadowGameTransform = Build.Mesh("shadow", t, "Car/Shadow", 0, 0.01f, 0).transform;
        // pivotOrbit is 0.7 behind the root and body is 0.7 ahead of it, so the body rests at the
        // root's origin. Rotating pivotOrbit then lifts it about the rear tire at z = -0.72.
        car.pivotOrbit = Build.Go("pivotOrbit", t, 0, 0, -0.7f).transform;
        Transform body = car.bodyTransform = Build.Go("body", car.pivotOrbit, 0, 0, 0.7f).transform;
        // The frame shares bodyColorMat, so recolouring that material recolours the frame.
        Build.Mesh("frame", body, "Car/Body", 0, 0.6f, 0, car.bodyColorMat);
        Build.Mesh("engine", body, "Car/Metal", 0, 0.45f, 0);
        // The tires are listed front first, then rear, each 0.72 from the body centre.
        car.tires = new[] { Build.Mesh("tire_front", body, "Car/Tire", 0, 0.3f, 0.72f, car.tireColorMat).transform,
                            Build.Mesh("tire_rear", body, "Car/Tire", 0, 0.3f, -0.72f, car.tireColorMat).transform };
        // The hand targets, dashboard, headlight and mirrors all hang under steering, so turning
        // it carries all of them.
        Transform steer = car.steeringTransform = Build.Go("steering", body, 0, 1f, 0.55f).transform;
        Build.Go("rightHandIK", steer, 0.32f, 0.05f, 0);
        Build.Go("leftHandIK", steer, -0.32f, 0.05f, 0);
        car.dashboardTransform = Build.Mesh("dashboard", steer, "Car/Dashboard", 0, 0.1f, 0.05f).transform;
        car.headlight = Build.Go("headlight", steer, 0, -0.05f, 0.3f);
        Build.Add<Light>(car.headlight);
        car.mirrors = Build.Go("mirrors", steer, 0, 0.15f, 0.1f);
        Build.Mesh("mirror_left", car.mirrors.transform, "Car/Mirror", -0.3f, 0, 0);
        Build.Mesh("mirror_right", car.mirrors.transform, "Car/Mirror", 0.3f, 0, 0);
        Build.Go("pelvisPos", body, 0, 0.95f, -0.25f);
        Build.Go("leftFootIK", body, -0.2f, 0.45f, -0.1f);
        Build.Go("rightFootIK", body, 0.2f, 0.45f, -0.1f);
        car.camPivot = Build.Go("camPivot", body, 0, 1.55f, -0.35f).transform;
        car.headPivot = Build.Go("headPivot", body, 0, 1.45f, 0.05f).transform;
        car.stoplight = Build.Go("stoplight", body, 0, 0.8f, -0.95f);
        Build.Mesh("stop_middle", car.stoplight.transform, "Car/Light");
        // The stop light starts hidden.
        car.stoplight.SetActive(false);
        Build.Mesh("light_ground", body, "Car/Light", 0, 0.02f, 2f);
        // Twin exhausts on the sport bikes, one on the others.
        car.muzzleContainers = (i % 2 == 1 ? new[] { -0.15f, 0.15f } : new[] { 0.18f })
            .Select((x, k) => Build.Go("exhaust_" + k, body, x, 0.45f, -0.95f).transform).ToArray();
        // The exhaust containers above come from the model's index: odd indices (1, 3, 5) get two
        // at x = ±0.15, the others one at x = 0.18. The particle and controller arrays start empty
        // rather than null.
        car.muzzleParticleSystems = new ParticleSystem[0];
        car.exhaustControllers = new ExhaustController[0];
        // The controller is returned disabled, so Unity runs none of its frame callbacks until
        // something enables it.
        car.enabled = false;
        return root;
    }

    // A rider: pelvis with spine, head and hands (five fingers of three joints each), renderer parts, BipedIK.
    static GameObject Rider(RiderType type)
    {
        GameObject root = Build.Go(type.ToString());
        RiderController rc = Build.Add<RiderController>(root);
        Build.Add<BipedIK>(root);
        // The pelvis uses the same offset (0, 0.95, -0.25) as the bike's pelvisPos, so the two
        // line up when both roots share a position.
        Transform pelvis = rc.riderPelvis = Build.Go("Biped_Pelvis", root.transform, 0, 0.95f, -0.25f).transform;
        Transform spine = Build.Go("Biped_Spine", pelvis, 0, 0.2f, 0).transform;
        Transform head = Build.Go("Biped_Head", spine, 0, 0.55f, 0.1f).transform;
        rc.headPivot = Build.Go("headPivot", head, 0, 0.1f, 0.05f).transform;
        // Each hand sits at x = ±0.32, the same side offsets as the bike's hand targets.
        rc.leftHand = Hand("Left", spine, -0.32f);
        rc.rightHand = Hand("Right", spine, 0.32f);
        // Five renderer objects, which RiderController holds in this order.
        rc.renderers = new[] { Build.Mesh("torso", spine, "Rider/Body").gameObject, Build.Mesh("helmet", head, "Rider/Helmet").gameObject,
                               Build.Mesh("leftArm", spine, "Rider/Body", -0.25f, 0.3f, 0.2f).gameObject, Build.Mesh("rightArm", spine, "Rider/Body", 0.25f, 0.3f, 0.2f).gameObject,
                               Build.Mesh("legs", pelvis, "Rider/Body", 0, -0.3f, 0.1f).gameObject };
        return root;
    }

    /// <summary>
    /// A hand with five fingers of three joints each, all at local zero: 15 joints per hand.
    /// </summary>
    static Transform Hand(string side, Transform spine, float x)
    {
        Transform hand = Build.Go("Biped_" + side + "Hand", spine, x, 0.35f, 0.5f).transform;
        string[] fingers = { "Thumb", "Finger0", "Finger1", "Finger2", "Finger3" };
        foreach (string f in fingers) {
            string p = "Biped_" + side + "Hand" + f;
            // The innermost call runs first, so joint 1 goes under the hand, joint 2 under joint 1
            // and joint 3 under joint 2. For example "Biped_LeftHandThumb1" holds
            // "Biped_LeftHandThumb2".
            Build.Go(p + "3", Build.Go(p + "2", Build.Go(p + "1", hand)));
        }
        return hand;
    }

    // Normal traffic, sport cars, three levels of police and one racer per racer vehicle: all direct children with an AIController.
    static GameObject Traffic()
    {
        GameObject root = Build.Go("TrafficController");
        Lanes(Build.Add<TrafficController>(root));
        Transform t = root.transform;
        // Ten town cars: the level cycles 1, 2, 3, 1, and the top speed rises from 150 for "sedan"
        // to 195 for "compact". The minimum speed is 90 for all of them.
        for (int k = 0; k < cars.Length; k++) AI(t, cars[k], AIType.NORMAL, 1 + k % 3, 90, 150 + 5 * k, 2.2f, 0.9f, paints);
        // Trucks and buses are longer (half-lengths 4.2 and 5.5) and slower than the cars.
        AI(t, "truck", AIType.NORMAL, 1, 70, 120, 4.2f, 1.2f, paints);
        AI(t, "bus", AIType.NORMAL, 1, 60, 110, 5.5f, 1.25f, paints);
        // Top speeds are 220, 240 and 260.
        for (int k = 0; k < 3; k++) AI(t, "sport_" + k, AIType.SPORT, 3, 160, 220 + 20 * k, 2.1f, 0.9f, paints);
        // k runs 0..5, giving police_1a, police_1b, police_2a and so on. Each pair shares level 1,
        // 2 or 3 and a top speed of 210, 240 or 270. An empty colour array leaves their paint
        // unchosen.
        for (int k = 0; k < 6; k++) AI(t, "police_" + (k / 2 + 1) + (k % 2 == 0 ? "a" : "b"), AIType.POLICE, k / 2 + 1, 150, 210 + 30 * (k / 2), 2.3f, 0.95f, new Color[0]);
        // Racers differ in speed, so they do not stay tied side by side.
        for (int k = 0; k < racerVehicles.Length; k++) AI(t, racerVehicles[k], AIType.RACER, 3, 140 + 10 * k, 290 - 15 * k, 1.05f, 0.4f, new Color[0]);
        return root;
    }

    /// <summary>
    /// Five paints shared by the traffic vehicles.
    /// </summary>
    static readonly Color[] paints = { new Color(0.8f, 0.1f, 0.1f), new Color(0.1f, 0.3f, 0.8f), new Color(0.9f, 0.9f, 0.9f), new Color(0.15f, 0.15f, 0.15f), new Color(0.2f, 0.6f, 0.3f) };
    /// <summary>
    /// Ten town-car names; MultiPlayerTraffic wraps through them with k % 10.
    /// </summary>
    static readonly string[] cars = { "sedan", "hatchback", "taxi", "van", "pickup", "suv", "minivan", "coupe", "wagon", "compact" };

    // Traffic starts when GameController.carReady (or the scenario) enables it.
    static void Lanes(TrafficController tc)
    {
        // Fill runs before the lane override, and its blanks give every null serialized field a
        // value. Fill only fills nulls, so the lanes set next are not touched.
        Build.Fill(tc);
        // A clone, so changes the controller makes to its lanes never reach the shared lanes array
        // used by both traffic prefabs.
        tc.lanePositions = (float[])lanes.Clone();
        tc.enabled = false;
    }

    /// <summary>
    /// Vehicle parts are placed from halfLength and halfWidth: lights at the front and rear ends,
    /// blinkers at the rear corners.
    /// </summary>
    static AIController AI(Transform parent, string name, AIType type, int level, float min, float max, float halfLength, float halfWidth, Color[] paints)
    {
        GameObject go = Build.Go(name, parent);
        AIController ai = Build.Add<AIController>(go);
        ai.type = type; ai.level = level; ai.minSpeed = min; ai.maxSpeed = max;
        ai.halfLength = halfLength; ai.halfWidth = halfWidth; ai.skidAngle = 12f;
        ai.hornType = AudioType.HIT;
        // The same array instance goes to every vehicle given it, so changing one vehicle's array
        // changes them all.
        ai.availableColors = paints;
        // One paint material per vehicle, shared by body, doors and roof, so a single colour
        // change covers all three.
        Material paint = Build.Mat(name + "_paint", "Traffic/Body");
        MeshRenderer hull = Build.Mesh("body", go.transform, "Traffic/Body", 0, 0, 0, paint);
        Transform body = hull.transform;
        ai.bodyObjs = new[] { body };
        ai.renderers = new[] { hull, Build.Mesh("doors", body, "Traffic/Body", 0, 0.6f, 0, paint),
                               Build.Mesh("roof", body, "Traffic/Body", 0, 1.3f, 0, paint), Build.Mesh("glass", body, "Traffic/Glass", 0, 1.1f, 0) };
        // For a sedan (0.9, 2.2) the blinkers sit at x = ±0.9, z = -2.2.
        ai.blinkerLeft = Build.Mesh("blinker_left", body, "Traffic/Light", -halfWidth, 0.7f, -halfLength);
        ai.blinkerRight = Build.Mesh("blinker_right", body, "Traffic/Light", halfWidth, 0.7f, -halfLength);
        // The glow sits 0.1 behind the stop lights.
        ai.stopLights = new[] { Build.Mesh("stop_lights", body, "Traffic/Light", 0, 0.8f, -halfLength).gameObject, Build.Mesh("stop_glow", body, "Traffic/Glow", 0, 0.8f, -halfLength - 0.1f).gameObject };
        ai.farLights = new[] { Build.Mesh("far_lights", body, "Traffic/Light", 0, 0.6f, halfLength).gameObject };
        ai.farFlares = new[] { Build.Mesh("far_flare", body, "Traffic/Flare", 0, 0.6f, halfLength + 0.1f).gameObject };
        // Four tires in the order left-rear, left-front, right-rear, right-front, inset from the
        // corners. For a sedan that puts them at x = ±0.765 and z = ±1.54.
        ai.tireTransforms = new[] { -1f, 1f }.SelectMany(x => new[] { -1f, 1f }.Select(z => Build.Mesh("tire", body, "Traffic/Tire", x * halfWidth * 0.85f, 0.35f, z * halfLength * 0.7f).transform)).ToArray();
        // The shadow hangs off the vehicle root, not the body, so moving the body leaves it in
        // place.
        ai.shadowTransform = Build.Mesh("shadow", go.transform, "Traffic/Shadow", 0, 0.01f, 0).transform;
        ai.trails = new TrailRenderer[0];
        // Only police get a siren object, carrying a looping 3-second clip.
        if (type == AIType.POLICE) {
            ai.sirenLights = Build.Mesh("siren", body, "Traffic/Siren", 0, 1.5f, 0).gameObject;
            AudioSource siren = Build.Add<AudioSource>(ai.sirenLights);
            siren.clip = Build.Clip("siren", 3f);
            siren.loop = true;
        }
        return ai;
    }

    static GameObject MultiPlayerTraffic()
    {
        GameObject root = Build.Go("MultiPlayerTrafficController");
        // Set up the same way as single-player traffic: shared lanes, disabled.
        Lanes(Build.Add<MultiPlayerTrafficController>(root));
        // Car k loops in lane k % 4 at that lane's speed; loops of 960 keep four evenly spaced cars a lane.
        for (int k = 0; k < 16; k++) {
            // The minimum speed depends on k % 4: 70, 80, 90, 100. The names append k, as in
            // "sedan_0" or "sedan_10".
            AIController ai = AI(root.transform, cars[k % cars.Length] + "_" + k, AIType.NORMAL, 1, 70 + 10 * (k % 4), 150, 2.2f, 0.9f, paints);
            // Windows start at 100 + 60k: car 0 covers 100..1060, car 15 covers 1000..1960. Cars
            // k, k+4, k+8 and k+12 start 240 apart, which is a quarter of 960.
            ai.multiplayerPositionMin = 100 + 60 * k;
            ai.multiplayerPositionMax = ai.multiplayerPositionMin + 960;
        }
        return root;
    }

    // A theme: LevelController with one weather entry per weather, and a chain of three tiles A(xrA) -> B -> C(xrC) -> A.
    static GameObject Theme(LevelType level)
    {
        // Each row is A length, A repeat, B length, C length, C repeat. For row 1, A is 120 long
        // and repeats 4 times, B is 200 long, and C is 120 long and repeats 5 times.
        float[][] specs = { new[] { 100f, 5, 150, 100, 6 }, new[] { 120f, 4, 200, 120, 5 }, new[] { 100f, 5, 80, 100, 6 }, new[] { 90f, 6, 60, 90, 7 } };
        string[][] names = { new[] { "road", "tunnel", "fields" }, new[] { "road", "canyon", "dunes" }, new[] { "road", "bridge", "forest" }, new[] { "street", "crossing", "avenue" } };
        // A level value of 4 or more would throw IndexOutOfRangeException here.
        float[] s = specs[(int)level];
        string[] n = names[(int)level];
        GameObject root = Build.Go(level.ToString());
        LevelController lc = Build.Add<LevelController>(root);
        // A flat curve, 0 at both ends.
        lc.roadCurve = Build.Curve(0, 0, 1, 0);
        lc.enabled = false;
        // Only Winter gets Snow. Weather indexes four-entry arrays by each weather's integer
        // value, so these values must lie in 0..3.
        WeatherType[] weathers = level == LevelType.Winter ? new[] { WeatherType.Day, WeatherType.Evening, WeatherType.Night, WeatherType.Snow } : new[] { WeatherType.Day, WeatherType.Evening, WeatherType.Night };
        lc.weatherDatas = weathers.Select(w => Weather(root.transform, w)).ToArray();
        // Tile types 0, 1, 2 point on to 1, 2, 0. B gets repeat 0.
        Tile(root.transform, n[0], 0, s[0], (int)s[1], 1);
        Tile(root.transform, n[1], 1, s[2], 0, 2);
        Tile(root.transform, n[2], 2, s[3], (int)s[4], 0);
        // Only City and Travel have a train. It runs along x = 40 from z = -200 to z = 1800.
        if (level == LevelType.City || level == LevelType.Travel) {
            GameObject train = Build.Go("locomotive", root.transform, 40, 0, -200);
            Build.Mesh("locomotive_body", train.transform, "Level/Train");
            LocomotiveController loco = Build.Add<LocomotiveController>(train);
            loco.speed = 25f; loco.startDelay = 2f;
            // Start and end hang off the theme root, not the train, so moving the train leaves
            // them fixed.
            loco.startPos = Build.Go("train_start", root.transform, 40, 0, -200).transform;
            loco.endPos = Build.Go("train_end", root.transform, 40, 0, 1800).transform;
        }
        return root;
    }

    static WeatherData Weather(Transform level, WeatherType w)
    {
        // Fog colours and densities are indexed by weather; index 3 is reached only by Snow.
        Color[] fog = { new Color(0.75f, 0.85f, 0.95f), new Color(0.9f, 0.6f, 0.4f), new Color(0.05f, 0.05f, 0.12f), new Color(0.85f, 0.88f, 0.92f) };
        float[] density = { 0.004f, 0.006f, 0.01f, 0.02f };
        GameObject sky = Build.Go("skylight_" + w, level);
        Build.Add<Light>(sky);
        // Unity's colour times float scales alpha too. Day's ambient is therefore (0.375, 0.425,
        // 0.475) with alpha 0.5.
        return new WeatherData {
            weatherType = w, fogColor = fog[(int)w], fogMode = FogMode.ExponentialSquared, fogDensity = density[(int)w],
            ambientColor = fog[(int)w] * 0.5f, lightmapTexture = Build.Tex("lightmap_" + w), lightprobes = new LightProbes(),
            ambientReflection = Build.Tex("reflection_" + w), trafficReflection = Build.Tex("traffic_reflection_" + w),
            skyLight = sky.transform, skyboxTexture = Build.Tex("skybox_" + w)
        };
    }

    // A road tile whose ground mesh is length long along Z, with high-quality extras holding the street lamps (halo and glow).
    static LevelTile Tile(Transform level, string name, int type, float length, int repeat, params int[] next)
    {
        // The ground Box spans ±7 across and ±length/2 along Z. The lamps stand at x = 7.5, just
        // past the road's edge.
        GameObject go = Build.Go(name, level);
        LevelTile tile = Build.Add<LevelTile>(go);
        tile.tileType = type; tile.repeat = repeat; tile.nextTileTypes = next;
        MeshRenderer ground = Build.Mesh("ground", go.transform, "Level/Road");
        tile.tileGround = Build.Add<MeshFilter>(ground.gameObject);
        tile.tileGround.sharedMesh = Build.Box(name + "_ground", new Vector3(14f, 0.2f, length));
        // All lamps are children of this one object, so toggling it toggles every lamp.
        tile.forHighQuality = Build.Go("details", go.transform);
        // Lamps are placed every 30 from -length/2 while z < length/2. Length 100 gives z = -50,
        // -20, 10, 40; length 200 gives seven lamps.
        for (float z = -length / 2; z < length / 2; z += 30) {
            Transform lamp = Build.Mesh("lamp", tile.forHighQuality.transform, "Level/Props", 7.5f, 0, z).transform;
            // The halo sits 6 up and 1 toward the road.
            Build.Mesh("lamp_halo", lamp, "Level/Halo", -1, 6, 0);
            Build.Mesh("lamp_glow", lamp, "Level/Glow", -1, 0.05f, 0);
        }
        return tile;
    }

    static GameObject Exhaust()
    {
        GameObject go = Build.Go("exhaust");
        // One flame particle system under the exhaust root.
        Build.Add<ExhaustController>(go).particles = new[] { Particles("flame", go.transform) };
        return go;
    }

    // Rain streams ahead of the bike; the lightning (flash objects and thunder clips) rides along.
    static GameObject Rain()
    {
        GameObject go = Build.Go("Rain");
        Build.Add<ParticleSystem>(go);
        RainController rain = Build.Add<RainController>(go);
        // The root carries the main rain particle system; the spit system is a separate child.
        rain.spitParticleSystem = Particles("spit", go.transform);
        GameObject flash = Build.Go("Lightning", go.transform);
        Build.Add<AudioSource>(flash);
        LightningController lc = Build.Add<LightningController>(flash);
        // The flashes sit high and well ahead along Z. They start inactive, and the AudioSource
        // beside them has no clip.
        lc.lightnings = new[] { Build.Go("lightning_0", flash.transform, -40, 60, 200), Build.Go("lightning_1", flash.transform, 50, 70, 250) };
        foreach (GameObject l in lc.lightnings) l.SetActive(false);
        lc.lightningSounds = new[] { Build.Clip("thunder_0", 3f), Build.Clip("thunder_1", 4f) };
        return go;
    }

    static GameObject Snow()
    {
        GameObject go = Build.Go("Snow");
        Build.Add<ParticleSystem>(go);
        // The snow object carries components only; no references are set.
        Build.Add<SnowController>(go);
        return go;
    }
}
