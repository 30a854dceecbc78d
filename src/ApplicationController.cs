using UnityEngine;

/// <summary>
/// Lives on a persistent object of the loader scene: the car list, the synced settings and the
/// current game choices that the menu and game scenes share.
/// </summary>
public class ApplicationController : MonoBehaviour {
    public delegate void pricesChangedDelegate();
    public static event pricesChangedDelegate pricesChanged;

    public static GameType currentGameType = GameType.Missions;
    public static LaneType currentLaneType = LaneType.Oneway;
    public static LevelType currentLevelType = LevelType.Travel;
    public static WeatherType currentWeatherType = WeatherType.Day;
    public static string playerCar = string.Empty;
    public static Texture playerCarPhoto;

    /// <summary>
    /// Set before going back to the menu; MenuController opens that screen and clears the flag.
    /// </summary>
    public static bool shouldForwardToGarage;
    public static bool shouldForwardToMap;
    public static bool shouldForwardToRaces;
    public static bool shouldForwardToRooms;
    public static bool shouldForwardToStore;

    /// <summary>
    /// Every car of the game; each car's index is its position here.
    /// </summary>
    public CarData[] cars;
    public SyncedData syncedData;

    private static ApplicationController _instance;

    public static ApplicationController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<ApplicationController>();
            }

            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
        DontDestroyOnLoad(gameObject);

        for (int i = 0; i < cars.Length; i++) {
            cars[i].index = i;
        }
    }

    public static CarData getCarWithModel(string model) {
        foreach (CarData car in instance.cars) {
            if (car.model == model) {
                return car;
            }
        }
        return null;
    }

    /// <summary>
    /// The first free car of the list, the one a new player owns.
    /// </summary>
    public static string defaultCarModel {
        get {
            foreach (CarData car in instance.cars) {
                if (car.price == 0) {
                    return car.model;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Asks billing for the store prices; pricesChanged tells the open screens once it has answered.
    /// </summary>
    public static void queryPrices() {
        GarnodorTools.IAB.queryPrices(delegate {
            if (pricesChanged != null) pricesChanged();
        });
    }

    #region Ads

    public static void cacheInterstitial() {
        AdNetwork.cacheInterstitial();
    }

    public static void displayInterstitial() {
        AdNetwork.showInterstitial();
    }

    public static void displayBanner() {
        AdNetwork.showBanner();
    }

    public static void hideBanner() {
        AdNetwork.hideBanner();
    }

    #endregion
}
