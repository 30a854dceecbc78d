/*
 * A lazily created singleton whose properties read PlayerPrefs on every access and whose setters
 * write and save at once. Static members (playCount, shouldDisplayScenarioVideo and the events)
 * work without the instance, and everything else goes through DataController.instance. Setters of
 * settings and of the selected car raise a static event after saving, so open screens can react
 * without polling. Keys are built from strings and enum names, giving each car, high score and
 * weather choice its own slot; renaming a model or an enum member moves its data to a new, empty
 * key. Derived values such as the player's level and the interstitial schedule are recomputed from
 * stored counters on each read.
 */
using System;
using UnityEngine;
using GarnodorTools;

/// <summary>
/// The player's saved data and settings. Every value lives in PlayerPrefs under its own key (per-car
/// values keyed by model), so nothing is cached and a restart or a PlayerPrefs reload keeps it.
/// </summary>
public class DataController {
    public delegate void sfxVolumeChangedDelegate(float volume);
    public delegate void musicVolumeChangedDelegate(float volume);
    public delegate void qualityChangedDelegate(int level);
    public delegate void speedUnitChangedDelegate(bool kmh);
    public delegate void sensitivityChangedDelegate(float sensitivity);
    public delegate void carChangedDelegate(string carModel);
    public delegate void settingChangedDelegate();

    /// <summary>
    /// Each event is raised by its setter only after the value is saved, so a handler that reads
    /// the property back gets the new value. Static events outlive scene loads, so each subscriber
    /// has to remove its own handler.
    /// </summary>
    public static event sfxVolumeChangedDelegate sfxVolumeChanged;
    public static event musicVolumeChangedDelegate musicVolumeChanged;
    public static event qualityChangedDelegate qualityChanged;
    public static event speedUnitChangedDelegate speedUnitChanged;
    public static event sensitivityChangedDelegate sensitivityChanged;
    public static event carChangedDelegate carChanged;
    public static event settingChangedDelegate controlChanged;
    public static event settingChangedDelegate accelerationChanged;
    public static event settingChangedDelegate cameraChanged;

    private static DataController _instance;

    /// <summary>
    /// Created on first use; the object holds no data, so creating it only has the side effect of
    /// the constructor.
    /// </summary>
    public static DataController instance {
        get {
            if (_instance == null) {
                _instance = new DataController();
            }
            return _instance;
        }
    }

    private DataController() {
        // Touching the getter stores the install time on the first run.
        int installed = installTimeStamp;
    }

    #region PlayerPrefs helpers

    /// <summary>
    /// Bools are stored as 1 or 0; the default is mapped the same way, so a missing key gives
    /// defaultValue and any stored int other than 1 reads as false.
    /// </summary>
    private static bool getBool(string key, bool defaultValue) { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1; }
    private static void setBool(string key, bool value) { setInt(key, value ? 1 : 0); }
    /// <summary>
    /// Every write saves at once, so a value set just before the app is killed is kept; each call
    /// is a disk write, so these setters do not belong in per-frame code.
    /// </summary>
    private static void setInt(string key, int value) { PlayerPrefs.SetInt(key, value); PlayerPrefs.Save(); }
    private static void setFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); PlayerPrefs.Save(); }
    private static void setString(string key, string value) { PlayerPrefs.SetString(key, value); PlayerPrefs.Save(); }

    #endregion

    #region Static

    /// <summary>
    /// Static so it can be read without the instance; shouldDisplayInterstitials derives its
    /// schedule from it.
    /// </summary>
    public static int playCount {
        get { return PlayerPrefs.GetInt("playCount", 0); }
        set { setInt("playCount", value); }
    }

    public static bool shouldDisplayScenarioVideo {
        get { return getBool("shouldDisplayScenarioVideo", true); }
        set { setBool("shouldDisplayScenarioVideo", value); }
    }

    #endregion

    #region Settings

    /// <summary>
    /// 0 to 3.
    /// </summary>
    public int qualityLevel {
        // No clamping: any int is stored and passed to qualityChanged as given. Default is 2.
        get { return PlayerPrefs.GetInt("qualityLevel", 2); }
        set {
            setInt("qualityLevel", value);
            if (qualityChanged != null) qualityChanged(value);
        }
    }

    public float sfxVolume {
        // Defaults to 1, full volume; the setter neither clamps nor rounds.
        get { return PlayerPrefs.GetFloat("sfxVolume", 1f); }
        set {
            setFloat("sfxVolume", value);
            if (sfxVolumeChanged != null) sfxVolumeChanged(value);
        }
    }

    public float musicVolume {
        get { return PlayerPrefs.GetFloat("musicVolume", 1f); }
        set {
            setFloat("musicVolume", value);
            if (musicVolumeChanged != null) musicVolumeChanged(value);
        }
    }

    public ControlMode controlMode {
        // The stored int is cast back without a range check, so an int outside the enum comes back
        // as an unnamed ControlMode value.
        get { return (ControlMode)PlayerPrefs.GetInt("controlMode", (int)ControlMode.JOYSTICK); }
        set {
            setInt("controlMode", (int)value);
            if (controlChanged != null) controlChanged();
        }
    }

    public AccelerationMode accelerationMode {
        get { return (AccelerationMode)PlayerPrefs.GetInt("accelerationMode", (int)AccelerationMode.AUTO); }
        set {
            setInt("accelerationMode", (int)value);
            if (accelerationChanged != null) accelerationChanged();
        }
    }

    public float sensitivity {
        // Default sensitivity is 6; the value is stored and forwarded to sensitivityChanged
        // unchanged.
        get { return PlayerPrefs.GetFloat("sensitivity", 6f); }
        set {
            setFloat("sensitivity", value);
            if (sensitivityChanged != null) sensitivityChanged(value);
        }
    }

    public bool speedUnitKMH {
        get { return getBool("speedUnitKMH", true); }
        set {
            setBool("speedUnitKMH", value);
            if (speedUnitChanged != null) speedUnitChanged(value);
        }
    }

    /// <summary>
    /// Unlike the settings above it, this setter raises no event, so readers see a change only when
    /// they read it again.
    /// </summary>
    public bool trafficDirRight {
        get { return getBool("trafficDirRight", true); }
        set { setBool("trafficDirRight", value); }
    }

    /// <summary>
    /// CameraController re-reads the mode only when cameraChanged is raised.
    /// </summary>
    public CameraMode cameraMode {
        get { return (CameraMode)PlayerPrefs.GetInt("cameraMode", (int)CameraMode.DEFAULT); }
        set {
            setInt("cameraMode", (int)value);
            if (cameraChanged != null) cameraChanged();
        }
    }

    #endregion

    #region Currency

    /// <summary>
    /// There is no setter, so the balance changes only through addCoins and removeCoins, which also
    /// log each change to Analytics with its reason tag.
    /// </summary>
    public int coins {
        get { return PlayerPrefs.GetInt("coins", 0); }
    }

    public void addCoins(int amount, CoinTransactionType type) {
        // Example: coins 100, addCoins(50, DAILYBONUS) stores 150 and logs "+50" under
        // "DAILYBONUS".
        setInt("coins", coins + amount);
        Analytics.LogEvent("Coins", type.ToString(), "+" + amount);
    }

    public void removeCoins(int amount, CoinTransactionType type) {
        // The balance is not checked here; the garage compares coins with the price before
        // calling. Example: coins 100, removeCoins(30, CARUPGRADE) stores 70 and logs "-30".
        setInt("coins", coins - amount);
        Analytics.LogEvent("Coins", type.ToString(), "-" + amount);
    }

    public int tickets {
        get { return PlayerPrefs.GetInt("tickets", 0); }
        // A plain counter with no event; whoever spends or grants tickets writes the new total.
        set { setInt("tickets", value); }
    }

    #endregion

    #region Progression and scores

    public int playerXP {
        get { return PlayerPrefs.GetInt("playerXP", 0); }
        set { setInt("playerXP", value); }
    }

    /// <summary>
    /// Going from level L to L + 1 takes 1000 * L XP, so level L starts at 500 * L * (L - 1) XP:
    /// level 2 at 1000, level 3 at 3000, level 4 at 6000.
    /// </summary>
    private static int xpForLevel(int level) {
        return 500 * level * (level - 1);
    }

    public int playerLevel {
        get {
            int level = 1;
            // Climbs from level 1 while the XP reaches the next threshold, re-reading playerXP
            // each pass. Example: 3500 XP passes 1000 and 3000 but not 6000, giving level 3; any
            // XP below 1000, negative included, gives level 1.
            while (playerXP >= xpForLevel(level + 1)) {
                level++;
            }
            return level;
        }
    }

    /// <summary>
    /// Progress inside the current level, 0 to 1.
    /// </summary>
    public float xpPercent {
        get {
            int level = playerLevel;
            // The float cast comes before the division so it is not integer division; the span is
            // 1000 * level, never zero. Example: 3500 XP at level 3 gives (3500 - 3000) / (6000 -
            // 3000), about 0.17.
            return (float)(playerXP - xpForLevel(level)) / (xpForLevel(level + 1) - xpForLevel(level));
        }
    }

    private static string highscoreKey(LevelType level, WeatherType weather, LaneType lane) {
        // Enums print their names, so Travel, Day and Oneway give "highscore_Travel_Day_Oneway";
        // each combination keeps its own score.
        return "highscore_" + level + "_" + weather + "_" + lane;
    }

    /// <summary>
    /// Best score for the level, weather and lane being played.
    /// </summary>
    public int highscore {
        // Reads the current types of ApplicationController at call time, so they must be set
        // before the score is read or written. The setter writes unconditionally, so callers
        // compare with the old score first.
        get { return getHighScore(ApplicationController.currentLevelType, ApplicationController.currentWeatherType, ApplicationController.currentLaneType); }
        set { setInt(highscoreKey(ApplicationController.currentLevelType, ApplicationController.currentWeatherType, ApplicationController.currentLaneType), value); }
    }

    public int getHighScore(LevelType level, WeatherType weather, LaneType lane) {
        return PlayerPrefs.GetInt(highscoreKey(level, weather, lane), 0);
    }

    public int highscoreForSpeed {
        get { return PlayerPrefs.GetInt("highscoreForSpeed", 0); }
        set { setInt("highscoreForSpeed", value); }
    }

    /// <summary>
    /// Keeps the largest distance written.
    /// </summary>
    public float highscoreForMaxDistance {
        get { return PlayerPrefs.GetFloat("highscoreForMaxDistance", 0f); }
        set {
            // A smaller or equal value is dropped without a write; the comparison reads the stored
            // value, which starts at 0.
            if (value > highscoreForMaxDistance) {
                setFloat("highscoreForMaxDistance", value);
            }
        }
    }

    public int wins {
        get { return PlayerPrefs.GetInt("wins", 0); }
        set { setInt("wins", value); }
    }

    #endregion

    #region Cars

    private static string carKey(string model, string value) {
        // Example: model X and "maxSpeed" give "car_X_maxSpeed"; every per-car value of a model
        // shares this prefix.
        return "car_" + model + "_" + value;
    }

    private static int getCarInt(string model, string value) {
        // A missing key reads 0, so a car never touched has upgrade level 0 and colour, decal and
        // tyre index 0, the first entry of each list.
        return PlayerPrefs.GetInt(carKey(model, value), 0);
    }

    private static void increaseCarInt(string model, string value) {
        // No upper bound here; the garage shows the upgrade button only below the stat's
        // MaxUpgrades.
        setInt(carKey(model, value), getCarInt(model, value) + 1);
    }

    public int getMaxSpeedUpgradeLevelForCar(string model) { return getCarInt(model, "maxSpeed"); }
    public int getBrakingUpgradeLevelForCar(string model) { return getCarInt(model, "braking"); }
    /// <summary>
    /// Handling has no key of its own: it is the "strafeSpeed" value that
    /// increaseStrafeSpeedUpgradeLevel raises.
    /// </summary>
    public int getHandlingUpgradeLevelForCar(string model) { return getCarInt(model, "strafeSpeed"); }
    public int getAccelerationUpgradeLevelForCar(string model) { return getCarInt(model, "acceleration"); }
    public int getNitroUpgradeLevelForCar(string model) { return getCarInt(model, "nitro"); }

    public void increaseMaxSpeedUpgradeLevel(string model) { increaseCarInt(model, "maxSpeed"); }
    /// <summary>
    /// Despite its name, it raises the same "braking" value that getBrakingUpgradeLevelForCar
    /// reads.
    /// </summary>
    public void increaseBrakingSpeedUpgradeLevel(string model) { increaseCarInt(model, "braking"); }
    public void increaseStrafeSpeedUpgradeLevel(string model) { increaseCarInt(model, "strafeSpeed"); }
    public void increaseAccelerationUpgradeLevel(string model) { increaseCarInt(model, "acceleration"); }
    public void increaseNitroUpgradeLevel(string model) { increaseCarInt(model, "nitro"); }

    /// <summary>
    /// These store indices into the car's available colours, decals and tyres, not the choices
    /// themselves.
    /// </summary>
    public int getLastSelectedColorForCar(string model) { return getCarInt(model, "color"); }
    public void setLastSelectedColorForCar(string model, int index) { setInt(carKey(model, "color"), index); }
    public int getLastSelectedDecalForCar(string model) { return getCarInt(model, "decal"); }
    public void setLastSelectedDecalForCar(string model, int index) { setInt(carKey(model, "decal"), index); }
    public int getLastSelectedTiresForCar(string model) { return getCarInt(model, "tires"); }
    public void setLastSelectedTiresForCar(string model, int index) { setInt(carKey(model, "tires"), index); }

    /// <summary>
    /// Defaults to false for every model, the free one included, until setCarPurchased writes true.
    /// </summary>
    public bool isCarPurchased(string model) { return getBool(carKey(model, "purchased"), false); }
    public void setCarPurchased(string model, bool value) { setBool(carKey(model, "purchased"), value); }

    /// <summary>
    /// Defaults to the first free car of ApplicationController's car list.
    /// </summary>
    public string lastSelectedCarModel {
        // The fallback asks ApplicationController for the first car priced 0, so that component
        // must be loaded before this is read with no key stored.
        get { return PlayerPrefs.GetString("lastSelectedCarModel", ApplicationController.defaultCarModel); }
        set {
            setString("lastSelectedCarModel", value);
            // The setter raises carChanged with the model, even when the same model is written
            // again.
            if (carChanged != null) carChanged(value);
        }
    }

    #endregion

    #region Map, mode and weather

    public LevelType selectedLevel {
        // These three choices raise no event; screens read them again when they need them.
        get { return (LevelType)PlayerPrefs.GetInt("selectedLevel", (int)LevelType.Travel); }
        set { setInt("selectedLevel", (int)value); }
    }

    public GameType selectedGameType {
        get { return (GameType)PlayerPrefs.GetInt("selectedGameType", (int)GameType.Missions); }
        set { setInt("selectedGameType", (int)value); }
    }

    public LaneType selectedLaneType {
        get { return (LaneType)PlayerPrefs.GetInt("selectedLaneType", (int)LaneType.Oneway); }
        set { setInt("selectedLaneType", (int)value); }
    }

    public WeatherType getSelectedWeatherForLevel(LevelType level) {
        // One weather choice per level, under "selectedWeather_" plus the level name; a level
        // never set gets Day.
        return (WeatherType)PlayerPrefs.GetInt("selectedWeather_" + level, (int)WeatherType.Day);
    }

    public void setSelectedWeatherForLevel(LevelType level, WeatherType weather) {
        setInt("selectedWeather_" + level, (int)weather);
    }

    /// <summary>
    /// Day, the default weather, is unlocked from the start.
    /// </summary>
    public bool isWeatherUnlockedForLevel(LevelType level, WeatherType weather) {
        return getBool("weatherUnlocked_" + level + "_" + weather, weather == WeatherType.Day);
    }

    public void unlockWeatherForLevel(LevelType level, WeatherType weather) {
        // Writes true only; nothing in this class locks a weather again.
        setBool("weatherUnlocked_" + level + "_" + weather, true);
    }

    #endregion

    #region Customizable mode

    public bool customizableModeLocked {
        // Locked and not yet tried on a fresh install.
        get { return getBool("customizableModeLocked", true); }
        set { setBool("customizableModeLocked", value); }
    }

    public bool customizableModeTried {
        get { return getBool("customizableModeTried", false); }
        set { setBool("customizableModeTried", value); }
    }

    public bool customizableModeIsRacing {
        get { return getBool("customizableModeIsRacing", false); }
        set { setBool("customizableModeIsRacing", value); }
    }

    /// <summary>
    /// "open", "rain" or "snow".
    /// </summary>
    public string customizableModeWeatherMode {
        get { return PlayerPrefs.GetString("customizableModeWeatherMode", "open"); }
        set { setString("customizableModeWeatherMode", value); }
    }

    /// <summary>
    /// The traffic sliders all start half way at 0.5, while police starts at 0.
    /// </summary>
    public float customizableModeTrafficRate {
        get { return PlayerPrefs.GetFloat("customizableModeTrafficRate", 0.5f); }
        set { setFloat("customizableModeTrafficRate", value); }
    }

    public float customizableModeTrafficSpeed {
        get { return PlayerPrefs.GetFloat("customizableModeTrafficSpeed", 0.5f); }
        set { setFloat("customizableModeTrafficSpeed", value); }
    }

    public float customizableModeTrafficMobility {
        get { return PlayerPrefs.GetFloat("customizableModeTrafficMobility", 0.5f); }
        set { setFloat("customizableModeTrafficMobility", value); }
    }

    public float customizableModePoliceRate {
        get { return PlayerPrefs.GetFloat("customizableModePoliceRate", 0f); }
        set { setFloat("customizableModePoliceRate", value); }
    }

    public RaceMode customizableModeRaceMode {
        get { return (RaceMode)PlayerPrefs.GetInt("customizableModeRaceMode", (int)RaceMode.Normal); }
        set { setInt("customizableModeRaceMode", (int)value); }
    }

    public float customizableModeRaceDifficulty {
        get { return PlayerPrefs.GetFloat("customizableModeRaceDifficulty", 0.5f); }
        set { setFloat("customizableModeRaceDifficulty", value); }
    }

    /// <summary>
    /// Kilometres or miles, as speedUnitKMH says.
    /// </summary>
    public float customizableModeRaceDistance {
        get { return PlayerPrefs.GetFloat("customizableModeRaceDistance", 5f); }
        set { setFloat("customizableModeRaceDistance", value); }
    }

    public float customizableModeRacerCount {
        // Kept as a float like the other slider values, though it counts racers; the default is 3.
        get { return PlayerPrefs.GetFloat("customizableModeRacerCount", 3f); }
        set { setFloat("customizableModeRacerCount", value); }
    }

    /// <summary>
    /// Seconds.
    /// </summary>
    public float customizableModeRaceTime {
        get { return PlayerPrefs.GetFloat("customizableModeRaceTime", 120f); }
        set { setFloat("customizableModeRaceTime", value); }
    }

    #endregion

    #region Daily bonus and starter pack

    /// <summary>
    /// Stored as ticks; the first run gets DateTime.MinValue, so the bonus starts at day 1.
    /// </summary>
    public DateTime nextBonusDate {
        // Only the ticks are stored, so the DateTime read back has Kind Unspecified whatever Kind
        // was written. A stored string that is not a number makes long.Parse throw.
        get { return new DateTime(long.Parse(PlayerPrefs.GetString("nextBonusDate", "0"))); }
        set { setString("nextBonusDate", value.Ticks.ToString()); }
    }

    public int lastClaimedDailyBonusDayNumber {
        // 0 until a bonus is claimed.
        get { return PlayerPrefs.GetInt("lastClaimedDailyBonusDayNumber", 0); }
        set { setInt("lastClaimedDailyBonusDayNumber", value); }
    }

    /// <summary>
    /// Unix seconds (UTC) of the first run, stored the first time it is read.
    /// </summary>
    public int installTimeStamp {
        get {
            if (!PlayerPrefs.HasKey("installTimeStamp")) {
                // Written through this property's own setter, so it is saved at once; from then on
                // the key exists and this branch is skipped.
                installTimeStamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            }
            return PlayerPrefs.GetInt("installTimeStamp");
        }
        set { setInt("installTimeStamp", value); }
    }

    /// <summary>
    /// The store's price text; null while the store has none, so every caller shows its fallback.
    /// </summary>
    public string getPriceOf(string productId) {
        string price = IAB.getPrice(productId);
        if (price == string.Empty) {
            return null;
        }
        return price;
    }

    #endregion

    #region Flags and info

    /// <summary>
    /// Every tutorial and trainer flag defaults to true, so each one is due on a fresh install
    /// until it is set false.
    /// </summary>
    public bool shouldDisplayTutorialForHighSpeed {
        get { return getBool("shouldDisplayTutorialForHighSpeed", true); }
        set { setBool("shouldDisplayTutorialForHighSpeed", value); }
    }

    public bool shouldDisplayTutorialForFrontLift {
        get { return getBool("shouldDisplayTutorialForFrontLift", true); }
        set { setBool("shouldDisplayTutorialForFrontLift", value); }
    }

    public bool shouldDisplayTutorialForNitro {
        get { return getBool("shouldDisplayTutorialForNitro", true); }
        set { setBool("shouldDisplayTutorialForNitro", value); }
    }

    public bool shouldDisplayTrainerForScenario {
        get { return getBool("shouldDisplayTrainerForScenario", true); }
        set { setBool("shouldDisplayTrainerForScenario", value); }
    }

    public bool shouldDisplayTrainerForMap {
        get { return getBool("shouldDisplayTrainerForMap", true); }
        set { setBool("shouldDisplayTrainerForMap", value); }
    }

    public bool shouldDisplayTrainerForPolice {
        get { return getBool("shouldDisplayTrainerForPolice", true); }
        set { setBool("shouldDisplayTrainerForPolice", value); }
    }

    public bool shouldDisplayTrainerForUpgrade {
        get { return getBool("shouldDisplayTrainerForUpgrade", true); }
        set { setBool("shouldDisplayTrainerForUpgrade", value); }
    }

    /// <summary>
    /// An interstitial after every third game.
    /// </summary>
    public bool shouldDisplayInterstitials {
        // Example: playCount 0 gives true, 1 and 2 false, 3 true; a fresh install therefore counts
        // as due.
        get { return playCount % 3 == 0; }
    }

    public string playerName {
        // Read only here: it returns the stored name or "Player".
        get { return PlayerPrefs.GetString("playerName", "Player"); }
    }

    #endregion
}
