/*
 * Runs the map and mode-selection menu, from choosing a map through choosing a mode, weather or
 * race, and then loading the game scene. display picks the map and switches on its toggle, which
 * leads to buttonMapClicked and showCurrentMap; these redraw the race points, the weathers and the
 * mode toggles. Mode toggles go to buttonModeClicked and showModeInfo, which open one popup at a
 * time. Race point toggles go to buttonRaceClicked, which fills the race info popup and sets
 * mapScrollPos, a target that Update eases the map scroll toward. The methods share currentMap,
 * currentMapId and mapScrollPos with the static ApplicationController and DataController fields.
 * Init must run before the race icons are used; Start runs it, and display runs it if it has not
 * run yet.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using GarnodorTools;
using System;

public class MapController : MonoBehaviour
{
    /// <summary>
    /// Root of the whole menu; display turns it on and hide turns it off.
    /// </summary>
    public GameObject containerGO;
    /// <summary>
    /// Given to the images of locked weathers in updateWeathers and set back to null once a weather
    /// is unlocked.
    /// </summary>
    public Material desaturatedLevelMaterial;
    /// <summary>
    /// These weather, police and traffic icons are found by child name under iconsContainer in
    /// Init, and setCurrentRaceInfo turns each one on or off for the selected race.
    /// </summary>
    private GameObject iconNight;
    private GameObject iconEvening;
    private GameObject iconDay;
    private GameObject iconSunny;
    private GameObject iconSnow;
    private GameObject iconRain;
    private GameObject iconPolice;
    private GameObject iconNoPolice;
    private GameObject iconTraffic;
    private GameObject iconNoTraffic;

    /// <summary>
    /// Indexed by currentMapId. showCurrentMap matches entries by the racePoints object name
    /// against the LevelType name, and updateWeathers reads levels[currentMapId].weathers[i] side
    /// by side with the weathers UI array.
    /// </summary>
    public LevelData[] levels;

    [Header("Map")]
    public GameObject modesContainer;
    public ScrollRect mapScroll;
    public RectTransform mapRing;
    public Image mapGarageButton;
    public GameObject mapGarageUpgrade;
    public Image mapImage;
    public Text mapTitle;
    public Image mapBossPhoto;
    public Image mapBossBg;
    public Slider mapRacesProgress;
    /// <summary>
    /// Indexed by the fixed ids from getCurrentMapId (Travel 0 to City 3). Each toggle's GameObject
    /// name is parsed as a LevelType in buttonMapClicked.
    /// </summary>
    public Toggle[] mapToggles;

    [Header("Game Modes")]
    public Toggle racesToggle;
    public Toggle dailyToggle;
    public Toggle missionsToggle;
    public Toggle policeToggle;
    public Toggle onlineToggle;
    public Toggle customizableToggle;

    [Header("Popups")]
    public GameObject racesContainer;
    public GameObject weathersContainer;
    public GameObject onlineContainer;
    public GameObject dailyContainer;
    public GameObject customizableContainer;
    public GameObject customizableTryButton;
    public Text customizablePrice;

    [Header("Races Popup")]
    public Image racesBossPhoto;
    public Image racesBossBg;
    public Text racesTitle;
    public Text racesProgress;
    public Text racesMessage;

    [Header("Race Info Popup")]
    public GameObject raceInfoContainer;
    public GameObject iconsContainer;
    public Image raceIcon;
    public Image raceIconBg;
    public Text raceMode;
    public Text raceComment;
    public Image[] racerBg;
    public Image[] racerPhoto;
    public Text bossName;
    public Image bossBg;
    public Image bossPhoto;
    public Image bossStars;
    public GameObject timedBg;
    public Text timedLabel;
    public Slider difficultyBar;
    public Text distanceLabel;
    public Text distance;
    public Text prizeCoin;
    public Text bonusComment;
    public Text bonusCoin;
    public GameObject raceLocked;
    public GameObject raceButton;

    [Header("Weathers Popup")]
    public WeatherUI[] weathers;
    public GameObject weatherBuyButton;
    public GameObject weatherNextButton;
    public Sprite weatherScoreSprite;
    public Sprite weatherCoinSprite;
    public Text weatherTitle;
    public Text weatherComment;

    [Header("Sprites")]
    public Sprite raceNormalSprite;
    public Sprite raceNoNitroSprite;
    public Sprite raceNoTrafficSprite;
    public Sprite raceNoCrashSprite;
    public Sprite raceTimedSprite;
    public Sprite raceEliminationSprite;
    public Sprite raceBossSprite;

    /// <summary>
    /// The map the menu shows, as opposed to RacingController's current racing map, which is set
    /// from it in showCurrentMap.
    /// </summary>
    private LevelType currentMap;
    private int currentMapId;
    /// <summary>
    /// Lets display run Init if display is called before Start.
    /// </summary>
    private bool isInit = false;

    private static MapController _instance;
    /// <summary>
    /// Uses the stored instance, or finds one in the scene the first time it is read before Start
    /// has assigned it.
    /// </summary>
    public static MapController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MapController>();
            }
            return _instance;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Start always overwrites the lazily found instance with this component.
        _instance = this;
        Init();
    }

    /// <summary>
    /// Restores the last selected map and game type from DataController and caches the race-info
    /// icons by child name; missing children would leave the icon fields unset.
    /// </summary>
    void Init()
    {
        currentMap = DataController.instance.selectedLevel;

        iconNight = GetChild.Object(iconsContainer, "night");
        iconEvening = GetChild.Object(iconsContainer, "evening");
        iconDay = GetChild.Object(iconsContainer, "day");
        iconSunny = GetChild.Object(iconsContainer, "sunny");
        iconSnow = GetChild.Object(iconsContainer, "snow");
        iconRain = GetChild.Object(iconsContainer, "rain");
        iconPolice = GetChild.Object(iconsContainer, "police");
        iconNoPolice = GetChild.Object(iconsContainer, "noPolice");
        iconTraffic = GetChild.Object(iconsContainer, "traffic");
        iconNoTraffic = GetChild.Object(iconsContainer, "noTraffic");

        ApplicationController.currentGameType = DataController.instance.selectedGameType;
        isInit = true;
    }

    /// <summary>
    /// Target horizontal scroll position for Update to ease toward; -1 means there is no target and
    /// the user controls the scroll.
    /// </summary>
    float mapScrollPos = -1;
    // Update is called once per frame
    void Update()
    {
        if (mapScrollPos > -1)
        {
            // Moves a fraction of deltaTime*5 of the remaining distance each frame. At 60 fps that
            // is about 8%, so the motion slows as it nears the target. Once it is within 0.001 the
            // target is cleared.
            mapScroll.horizontalNormalizedPosition = Mathf.Lerp(mapScroll.horizontalNormalizedPosition, mapScrollPos, Time.deltaTime * 5);
            if (Mathf.Abs(mapScroll.horizontalNormalizedPosition - mapScrollPos) < 0.001f)
            {
                mapScrollPos = -1;
            }
        }
    }

    /// <summary>
    /// Opens the menu. With gotoRaces it first checks whether the racing map is finished and, if
    /// so, moves on to the next map instead of scrolling to the race list.
    /// </summary>
    public void display(bool gotoRaces = false)
    {
        MenuController.menuState = MenuState.MODESELECT;

        containerGO.SetActive(true);

        if (!isInit)
        {
            Init();
        }

        if (gotoRaces)
        {
            // A map counts as finished when lastRaceId has reached races.Length. The order is
            // Travel, then Desert, then Winter, then City. A finished City map, or an unfinished
            // one, leaves currentMap as it is.
            if (RacingController.instance.currentMap.levelType == LevelType.Travel && RacingController.instance.currentMap.lastRaceId >= RacingController.instance.currentMap.races.Length)
            {
                currentMap = LevelType.Desert;
                gotoRaces = false;
                TrainerController.display(TrainingTypes.NewMap);
            }
            else if (RacingController.instance.currentMap.levelType == LevelType.Desert && RacingController.instance.currentMap.lastRaceId >= RacingController.instance.currentMap.races.Length)
            {
                currentMap = LevelType.Winter;
                gotoRaces = false;
                TrainerController.display(TrainingTypes.NewMap);
            }
            else if (RacingController.instance.currentMap.levelType == LevelType.Winter && RacingController.instance.currentMap.lastRaceId >= RacingController.instance.currentMap.races.Length)
            {
                currentMap = LevelType.City;
                gotoRaces = false;
                TrainerController.display(TrainingTypes.NewMap);
            }

            // Saves the possibly advanced map so the next visit opens on it.
            DataController.instance.selectedLevel = currentMap;
        }

        getCurrentMapId();
        // Unity's Toggle raises its change event only when isOn actually changes. An already-on
        // map toggle therefore gets the map handler called directly, while an off toggle is
        // switched on and left to its change event.
        if (mapToggles[currentMapId].isOn)
        {
            buttonMapClicked(mapToggles[currentMapId].gameObject);
        }
        else
        {
            mapToggles[currentMapId].isOn = true;
        }

        // Scroll to the race list only if no map advance cancelled it; otherwise the map tutorial
        // may be shown.
        if (gotoRaces)
        {
            scrollToRaceList();
        }
        else if (DataController.instance.shouldDisplayTrainerForMap)
        {
            TrainerController.display(TrainingTypes.Map, mapBossBg, 100);
        }

        SharedMenusController.instance.displayMaps();
        SharedMenusController.instance.hideCarArea();

        Analytics.LogScreen("Map");
    }

    public void hide()
    {
        containerGO.SetActive(false);
        SharedMenusController.instance.hideMaps();
    }

    /// <summary>
    /// Changes only the index and the map picture; it does not switch race points or data.
    /// </summary>
    public void setCurrentMapId(int id)
    {
        currentMapId = id;
        mapImage.sprite = levels[currentMapId].mapSprite;
    }

    /// <summary>
    /// Fixed mapping from map to toggle index. Any other LevelType leaves currentMapId unchanged.
    /// </summary>
    public void getCurrentMapId()
    {
        if (currentMap == LevelType.City)
        {
            currentMapId = 3;
        }
        else if (currentMap == LevelType.Winter)
        {
            currentMapId = 2;
        }
        else if (currentMap == LevelType.Desert)
        {
            currentMapId = 1;
        }
        else if (currentMap == LevelType.Travel)
        {
            currentMapId = 0;
        }
    }

    /// <summary>
    /// Shows only the race points whose object name equals the map's enum name, and takes
    /// currentMapId from that match. If no entry matches, the previous id stays.
    /// </summary>
    void showCurrentMap()
    {
        for (int i = 0; i < levels.Length; i++)
        {
            if (levels[i].racePoints.name == currentMap.ToString())
            {
                levels[i].racePoints.SetActive(true);
                currentMapId = i;
            }
            else
            {
                levels[i].racePoints.SetActive(false);
            }
        }
        // Keeps RacingController on the same map as the menu before the race points read its
        // lastRaceId.
        RacingController.instance.setCurrentMap(currentMapId);
        // The title key is the lowercased map name, for example "desert" for LevelType.Desert.
        mapTitle.text = ScriptLocalization.Get(currentMap.ToString().ToLower());

        refreshMapRaces();
        updateWeathers();

        // Switches on the mode toggle for the stored game type, and Racing or any other type falls
        // back to the races toggle.
        if (ApplicationController.currentGameType == GameType.Missions)
        {
            missionsToggle.isOn = true;
        }
        else if (ApplicationController.currentGameType == GameType.Police)
        {
            policeToggle.isOn = true;
        }
        else if (ApplicationController.currentGameType == GameType.Customizable)
        {
            customizableToggle.isOn = true;
        }
        else if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            onlineToggle.isOn = true;
        }
        else
        {
            racesToggle.isOn = true;
        }
    }

    /// <summary>
    /// Colours each race point by progress, places the ring on the current race, sets mode icons
    /// and fills the boss widgets on the map and in the races popup.
    /// </summary>
    void refreshMapRaces()
    {
        // The ring is parked off-screen and only moved back when a point equals lastRaceId, so it
        // stays hidden when every race is done.
        mapRing.anchoredPosition = new Vector2(0, 1000);
        int racesCount = levels[currentMapId].racePoints.transform.childCount;
        for (int i = 0; i < racesCount; i++)
        {
            GameObject go = levels[currentMapId].racePoints.transform.GetChild(i).gameObject;
            // Race point children must be named with their numeric race id; int.Parse throws
            // otherwise.
            int raceId = int.Parse(go.name);
            RaceData rd = RacingController.instance.getRaceData(raceId);
            // Points without race data are skipped and keep whatever colours and icon they had.
            if (rd != null)
            {
                Image line = GetChild.Image(go, "line");

                // Races after lastRaceId are locked. The race equal to lastRaceId is the current
                // one, and the ones before it are done. Only finished races get the active line
                // colour.
                if (RacingController.instance.currentMap.lastRaceId < raceId)
                {
                    GetChild.Image(go, "bg").color = GameColors.racePointLocked;
                    GetChild.Image(go, "selected").color = GameColors.racePointLocked;
                    line.color = GameColors.racePointLine;
                }
                else if (RacingController.instance.currentMap.lastRaceId == raceId)
                {
                    GetChild.Image(go, "bg").color = GameColors.racePointCurrent;
                    GetChild.Image(go, "selected").color = GameColors.racePointCurrent;
                    mapRing.anchoredPosition = go.GetComponent<RectTransform>().anchoredPosition;
                    line.color = GameColors.racePointLine;
                }
                else
                {
                    GetChild.Image(go, "bg").color = GameColors.racePointActive;
                    GetChild.Image(go, "selected").color = GameColors.racePointActive;
                    line.color = GameColors.racePointActive;
                }
                Image icon = GetChild.Image(go, "icon");
                if (rd.raceMode == RaceMode.NoNitro)
                {
                    icon.sprite = raceNoNitroSprite;
                }
                else if (rd.raceMode == RaceMode.NoCrash)
                {
                    icon.sprite = raceNoCrashSprite;
                }
                else if (rd.raceMode == RaceMode.NoTraffic)
                {
                    icon.sprite = raceNoTrafficSprite;
                }
                else if (rd.raceMode == RaceMode.Timed)
                {
                    icon.sprite = raceTimedSprite;
                }
                else if (rd.raceMode == RaceMode.Elimination)
                {
                    icon.sprite = raceEliminationSprite;
                }
                else if (rd.raceMode == RaceMode.Boss)
                {
                    // The boss is the first entry in the race's racers list. Its avatar also fills
                    // the map and races-popup boss photos.
                    RacerData rad = RacingController.instance.getRacerDataFromName(rd.racers[0]);
                    GetChild.Image(go, "mask", "avatar").sprite = rad.avatar.avatar;
                    GetChild.Image(go, "mask", "avatar").SetNativeSize();
                    mapBossPhoto.sprite = rad.avatar.avatar;
                    mapBossPhoto.SetNativeSize();
                    racesBossPhoto.sprite = rad.avatar.avatar;
                    racesBossPhoto.SetNativeSize();
                    racesBossBg.sprite = levels[currentMapId].mapBossBgSprite;
                    racesTitle.text = ScriptLocalization.Get(RacingController.instance.currentMap.levelType.ToString().ToLower() + "CrewName");

                    // A boss with the sprite named avatar20 is drawn black until lastRaceId
                    // reaches the last race index.
                    if (rad.avatar.avatar.name == "avatar20" && RacingController.instance.currentMap.lastRaceId < RacingController.instance.currentMap.races.Length - 1)
                    {
                        GetChild.Image(go, "mask", "avatar").color = Color.black;
                        mapBossPhoto.color = Color.black;
                        racesBossPhoto.color = Color.black;
                    }
                    else
                    {
                        GetChild.Image(go, "mask", "avatar").color = Color.white;
                        mapBossPhoto.color = Color.white;
                        racesBossPhoto.color = Color.white;
                    }

                    // Progress is lastRaceId divided by the race count, truncated for the label.
                    // For example, 5 of 10 races gives 0.5 and "%50".
                    if (RacingController.instance.currentMap.lastRaceId > 0)
                    {
                        float progress = (float)RacingController.instance.currentMap.lastRaceId / RacingController.instance.currentMap.races.Length;
                        mapRacesProgress.value = progress;
                        racesProgress.text = "%" + (int)(progress * 100);
                    }
                    else
                    {
                        mapRacesProgress.value = 0;
                        racesProgress.text = "%0";
                    }
                }
                else
                {
                    icon.sprite = raceNormalSprite;
                }
                // Resized after every sprite swap so each mode icon keeps its own pixel size.
                icon.SetNativeSize();
            }
        }
    }

    /// <summary>
    /// Toggles also fire when switched off, so only the toggle being switched on acts. The object
    /// name is parsed case-insensitively as a LevelType and throws if it is not one.
    /// </summary>
    public void buttonMapClicked(GameObject mapButtonObj)
    {
        if (mapButtonObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

            currentMap = (LevelType)Enum.Parse(typeof(LevelType), mapButtonObj.name, true);

            ApplicationController.currentLevelType = currentMap;
            DataController.instance.selectedLevel = currentMap;

            showCurrentMap();
            // Moves the scroll back to the start, where the modes are.
            scrollToModes();
        }
    }

    /// <summary>
    /// Opens the popup for the chosen mode. "Daily" is not a GameType, so it is not parsed; for the
    /// others this assignment overrides the one made at the end of showModeInfo.
    /// </summary>
    public void buttonModeClicked(GameObject modeButtonObj)
    {
        if (modeButtonObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            hideAllModeInfo();
            showModeInfo(modeButtonObj.name);
            if (modeButtonObj.name != "Daily")
            {
                ApplicationController.currentGameType = gameTypeFromName(modeButtonObj.name);
            }
        }
    }

    /// <summary>
    /// The chosen weather is always stored in ApplicationController so buttonBuyWeather knows what
    /// to buy. It is saved as the level's selection only when it is already unlocked.
    /// </summary>
    public void buttonWeatherClicked(Toggle weatherButtonObj)
    {
        if (weatherButtonObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            WeatherType currentWeather = weatherTypeFromName(weatherButtonObj.name);
            ApplicationController.currentWeatherType = currentWeather;
            if (weatherForLevel(currentWeather).isUnlocked)
            {
                DataController.instance.setSelectedWeatherForLevel(currentMap, ApplicationController.currentWeatherType);
                weatherNextButton.SetActive(true);
                weatherBuyButton.SetActive(false);
            }
            else
            {
                weatherNextButton.SetActive(false);
                weatherBuyButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reads the race id from the point's name, fills the info popup for it, and sets a scroll
    /// target centred on the point.
    /// </summary>
    public void buttonRaceClicked(GameObject raceObj)
    {
        if (raceObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            RacingController.instance.currentRacingType = RacingType.NormalRacing;
            RacingController.instance.currentMap.currentRaceId = int.Parse(raceObj.name);
            setCurrentRaceInfo();
            scrollToRacePoint(raceObj);
        }
    }

    /// <summary>
    /// Buys the weather last picked. Enough coins (price or more) deducts, unlocks, selects and
    /// redraws; otherwise a popup offers the coin store.
    /// </summary>
    public void buttonBuyWeather()
    {
        LevelWeatherData lwd = weatherForLevel(ApplicationController.currentWeatherType);
        if (DataController.instance.coins >= lwd.price)
        {
            DataController.instance.removeCoins(lwd.price, CoinTransactionType.LEVELPURCHASE);
            DataController.instance.unlockWeatherForLevel(currentMap, lwd.type);
            DataController.instance.setSelectedWeatherForLevel(currentMap, ApplicationController.currentWeatherType);
            updateWeathers();
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
        }
        else
        {
            PopupController.display(
                ScriptLocalization.warning,
                ScriptLocalization.notenoughcoinsforitem
                );
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(
                ScriptLocalization.yes,
                () => {
                    StoreController.instance.display(StoreTypes.Coin);
                },
                PopupButtonColor.YELLOW
                );
        }
    }

    /// <summary>
    /// Hides both menus, starts the loading screen and stops the menu music. isRace is passed
    /// through to the loading screen.
    /// </summary>
    void hideMenu(bool isRace)
    {
        hide();
        SharedMenusController.instance.hide();
        LoadingController.display(isRace);
        MenuSoundController.stopMenuMusic();
    }

    //Go game mode - Normal racing
    public void gotoGame()
    {
        DataController.instance.selectedGameType = ApplicationController.currentGameType;

        if (ApplicationController.currentGameType == GameType.Customizable)
        {
            CustomizeUIController.instance.display();
        }
        else
        {
            hideMenu(false);

            //Reset to default
            ApplicationController.currentLaneType = LaneType.Oneway;

            LoadingController.display();
            Application.LoadLevel("game");
        }
    }

    //Go game mode - Races
    public void gotoRace()
    {
        hideMenu(true);

        RacingController.instance.currentRacingType = RacingType.NormalRacing;

        DataController.instance.selectedGameType = GameType.Racing;

        ApplicationController.currentGameType = GameType.Racing;
        ApplicationController.currentLevelType = RacingController.instance.currentMap.levelType;
        ApplicationController.currentWeatherType = RacingController.instance.currentRace.weatherType;

        //Reset to default
        ApplicationController.currentLaneType = LaneType.Oneway;

        Invoke("loadSceneDelayed", 2);
    }

    //Go game mode - Daily Race
    public void gotoDailyRace()
    {
        RacingController.instance.currentRacingType = RacingType.DailyRacing;

        DataController.instance.selectedGameType = GameType.Racing;

        DailyBonusController.instance.claimBonus();

        hideMenu(true);

        ApplicationController.currentGameType = GameType.Racing;
        ApplicationController.currentLevelType = RacingController.instance.currentMap.levelType;
        ApplicationController.currentWeatherType = RacingController.instance.currentRace.weatherType;

        //Reset to default
        ApplicationController.currentLaneType = LaneType.Oneway;

        Invoke("loadSceneDelayed", 2);
    }

    //Try Customizable Mode
    public void tryCustomizableMode()
    {
        CustomizeUIController.instance.display();
    }

    /// <summary>
    /// Called by name from Invoke, so renaming it stops the delayed load.
    /// </summary>
    void loadSceneDelayed()
    {
        Application.LoadLevel("game");
    }

    //Back
    public void buttonBackClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (raceInfoContainer.activeSelf)
        {
            scrollToModes(true);
        }
        else
        {
            hide();

            MenuController.menuState = MenuState.PLAYNOWSCREEN;
            MenuController.instance.displayActiveScreen();
        }
    }
    //Go to last race
    public void buttonGoRaceList()
    {
        // Clamped to a valid index. With 10 races and lastRaceId 10 (all done), the last point, 9,
        // is used.
        int goToRaceId = RacingController.instance.currentMap.lastRaceId;
        goToRaceId = Mathf.Clamp(goToRaceId, 0, RacingController.instance.currentMap.races.Length - 1);
        GameObject racePoint = GetChild.Object(levels[currentMapId].racePoints, goToRaceId.ToString());
        // An already-on toggle gets buttonRaceClicked called directly, because switching isOn to
        // true is the only change that raises the toggle's event.
        if (racePoint.GetComponent<Toggle>().isOn)
        {
            buttonRaceClicked(racePoint);
        }
        else
        {
            racePoint.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// The target set through buttonGoRaceList is applied at once and cleared, so entering with
    /// gotoRaces jumps instead of easing.
    /// </summary>
    void scrollToRaceList()
    {
        buttonGoRaceList();
        mapScroll.horizontalNormalizedPosition = mapScrollPos;
        mapScrollPos = -1;
    }

    /// <summary>
    /// Turns the point's x position into a normalized scroll value, scaled around the middle by
    /// mapImageWidth / (mapImageWidth − aspect × 720). For a width of 3000 on a 16:9 screen, the
    /// factor is 3000/1720 ≈ 1.744, and x = 2250 gives 0.5 + 0.25 × 1.744 ≈ 0.936. Results can fall
    /// outside 0 to 1.
    /// </summary>
    void scrollToRacePoint(GameObject racePoint)
    {
        if (racePoint != null)
        {
            var rt = racePoint.GetComponent<RectTransform>();
            float mapImageWidth = mapImage.rectTransform.rect.width;
            float mapImageRatio = (float)Screen.width / Screen.height;
            float phoneTabletRatio = mapImageWidth / (mapImageWidth - mapImageRatio * 720);
            float positionOnMap = (rt.anchoredPosition.x / (mapImage.rectTransform.rect.width));
            mapScrollPos = 0.5f + (positionOnMap - 0.5f) * phoneTabletRatio;
        }
    }

    /// <summary>
    /// Eases back to position 0. Racing, or an explicit comeBack, re-selects the races toggle so
    /// its popup is shown again. The daily toggle is always cleared.
    /// </summary>
    void scrollToModes(bool comeBack = false)
    {
        mapScrollPos = 0;
        if (ApplicationController.currentGameType == GameType.Racing)
        {
            comeBack = true;
        }
        if (comeBack)
        {
            if (racesToggle.isOn)
            {
                buttonModeClicked(racesToggle.gameObject);
            }
            else
            {
                racesToggle.isOn = true;
            }
        }
        if (dailyToggle.isOn)
        {
            dailyToggle.isOn = false;
        }
    }

    /// <summary>
    /// Drops any easing target so Update does not fight a drag the user has started.
    /// </summary>
    public void scrollBeginDrag()
    {
        mapScrollPos = -1;
    }

    /// <summary>
    /// With a mode name it opens that mode's popup and sets selectedGameType. With an empty name it
    /// only switches on the toggle for the stored type. Either way, ApplicationController's game
    /// type is synced at the end.
    /// </summary>
    void showModeInfo(string mode = "")
    {
        if (mode != string.Empty)
        {
            //Open Races Popup
            if (mode == GameType.Racing.ToString())
            {
                racesContainer.SetActive(true);
                DataController.instance.selectedGameType = GameType.Racing;
            }
            //Open Weather Selections
            else if (mode == GameType.Missions.ToString() || mode == GameType.Police.ToString() || (mode == GameType.Customizable.ToString() && !DataController.instance.customizableModeLocked))
            {
                weathersContainer.SetActive(true);

                if (mode == GameType.Missions.ToString())
                {
                    DataController.instance.selectedGameType = GameType.Missions;
                }
                else if (mode == GameType.Police.ToString())
                {
                    DataController.instance.selectedGameType = GameType.Police;
                }
                else if (mode == GameType.Customizable.ToString())
                {
                    DataController.instance.selectedGameType = GameType.Customizable;
                }
                // Keys are built from the lowercased mode, for example "modepolicetitle" for
                // Police.
                weatherTitle.text = ScriptLocalization.Get("mode" + mode.ToLower() + "title");
                weatherComment.text = ScriptLocalization.Get("mode" + mode.ToLower() + "comment");
                getLevelSelections(DataController.instance.selectedLevel);
                updateWeathers();
            }
            //Open Sorry Screen
            else if (mode == GameType.Customizable.ToString())
            {
                customizableContainer.SetActive(true);
                // The try button shows only while customizable mode has not been tried.
                customizableTryButton.SetActive(!DataController.instance.customizableModeTried);
            }
            //Open Online Screen
            else if (mode == GameType.Multiplayer.ToString())
            {
                onlineContainer.SetActive(true);
                DataController.instance.selectedGameType = GameType.Multiplayer;
            }
            //Open Daily Screen
            else if (mode == "Daily")
            {
                dailyContainer.SetActive(true);
            }
        }
        else
        {
            if (DataController.instance.selectedGameType == GameType.Missions)
            {
                missionsToggle.isOn = true;
            }
            else if (DataController.instance.selectedGameType == GameType.Police)
            {
                policeToggle.isOn = true;
            }
            else if (DataController.instance.selectedGameType == GameType.Customizable)
            {
                customizableToggle.isOn = true;
            }
            else if (DataController.instance.selectedGameType == GameType.Multiplayer)
            {
                onlineToggle.isOn = true;
            }
            else
            {
                racesToggle.isOn = true;
            }
        }
        ApplicationController.currentGameType = DataController.instance.selectedGameType;
    }

    /// <summary>
    /// Closes every popup, including race info, so only one shows after the next open.
    /// </summary>
    void hideAllModeInfo()
    {
        racesContainer.SetActive(false);
        weathersContainer.SetActive(false);
        customizableContainer.SetActive(false);
        onlineContainer.SetActive(false);
        dailyContainer.SetActive(false);
        raceInfoContainer.SetActive(false);
    }

    /// <summary>
    /// Fills the race info popup for RacingController's current race. A race counts as locked when
    /// its id is past lastRaceId, and a locked race hides the race button. Tutorials may then be
    /// shown.
    /// </summary>
    void setCurrentRaceInfo()
    {
        if (!raceInfoContainer.activeSelf)
        {
            hideAllModeInfo();
            raceInfoContainer.SetActive(true);
        }

        RaceData currentRace = RacingController.instance.currentRace;

        bool isLocked = RacingController.instance.currentMap.currentRaceId > RacingController.instance.currentMap.lastRaceId;

        if (isLocked)
        {
            raceIconBg.color = GameColors.racePointLocked;
        }
        else
        {
            raceIconBg.color = GameColors.racePointActive;
        }

        distanceLabel.text = ScriptLocalization.distance;
        if (DataController.instance.speedUnitKMH)
        {
            // The distance is in metres. For example, 5000 reads "5 KM", or 5000/1609.344 ≈ 3.107
            // "MI", in default float formatting.
            distance.text = currentRace.distance / 1000f + " KM";
        }
        else
        {
            distance.text = currentRace.distance / 1609.344f + " MI";
        }

        if (currentRace.raceMode == RaceMode.Normal)
        {
            raceIcon.sprite = raceNormalSprite;
        }
        else if (currentRace.raceMode == RaceMode.NoTraffic)
        {
            raceIcon.sprite = raceNoTrafficSprite;
        }
        else if (currentRace.raceMode == RaceMode.NoNitro)
        {
            raceIcon.sprite = raceNoNitroSprite;
        }
        else if (currentRace.raceMode == RaceMode.NoCrash)
        {
            raceIcon.sprite = raceNoCrashSprite;
        }
        else if (currentRace.raceMode == RaceMode.Elimination)
        {
            raceIcon.sprite = raceEliminationSprite;
            // Elimination shows its time limit in place of the distance.
            distanceLabel.text = ScriptLocalization.time;
            distance.text = currentRace.time + " " + ScriptLocalization.seconds;
        }
        else if (currentRace.raceMode == RaceMode.Timed)
        {
            raceIcon.sprite = raceTimedSprite;
        }
        else if (currentRace.raceMode == RaceMode.Boss)
        {
            raceIcon.sprite = raceBossSprite;
        }
        // Shown one-based, so race id 0 reads "1.". The mode key is lowercased, as in
        // "race_opt_nonitro".
        raceMode.text = (currentRace.id+1) + ". " + ScriptLocalization.Get("race_opt_" + currentRace.raceMode.ToString().ToLower());
        raceComment.text = ScriptLocalization.Get("race_comment_" + currentRace.raceMode.ToString().ToLower());

        iconDay.SetActive(currentRace.weatherType == WeatherType.Day);
        iconEvening.SetActive(currentRace.weatherType == WeatherType.Evening);
        iconNight.SetActive(currentRace.weatherType == WeatherType.Night);
        // Sunny shows only when neither rain nor snow is set; rain and snow can both show.
        iconSunny.SetActive(!currentRace.rain && !currentRace.snow);
        iconSnow.SetActive(currentRace.snow);
        iconRain.SetActive(currentRace.rain);

        iconPolice.SetActive(currentRace.policeRate > 0);
        iconNoPolice.SetActive(currentRace.policeRate == 0);

        iconTraffic.SetActive(currentRace.trafficRate > 0);
        iconNoTraffic.SetActive(currentRace.trafficRate == 0);

        // difficulty is scaled by 10 onto the slider, so 0.7 gives 7.
        difficultyBar.value = (currentRace.difficulty * 10);
        prizeCoin.text = currentRace.prizeCoin.ToString();
        bonusCoin.text = currentRace.bonusCoin.ToString();
        // The %1 placeholder in the bonus text is replaced by bonusTime.
        bonusComment.text = ScriptLocalization.Get("race_bonus_" + currentRace.bonusType.ToString().ToLower()).Replace("%1", currentRace.bonusTime.ToString());

        // Hidden by default and shown again only by the upgrade tutorial check below.
        mapGarageUpgrade.SetActive(false);
        if (currentRace.raceMode == RaceMode.Boss)
        {
            bossBg.gameObject.SetActive(true);
            timedBg.SetActive(false);
            for (int i = 0; i < racerBg.Length; i++)
            {
                racerBg[i].gameObject.SetActive(false);
            }
            RacerData rd = RacingController.instance.getRacerDataFromName(currentRace.racers[0]);
            bossPhoto.sprite = rd.avatar.avatar;
            bossPhoto.SetNativeSize();
            bossBg.color = rd.avatar.color;
            bossName.text = rd.avatar.name;
            bossStars.sprite = rd.stars;

            // The avatar20 boss stays black while the race is locked.
            if (rd.avatar.avatar.name == "avatar20" && isLocked)
            {
                bossPhoto.color = Color.black;
            }
            else
            {
                bossPhoto.color = Color.white;
            }
        }
        else if (currentRace.raceMode == RaceMode.Timed)
        {
            timedBg.SetActive(true);
            bossBg.gameObject.SetActive(false);
            for (int i = 0; i < racerBg.Length; i++)
            {
                racerBg[i].gameObject.SetActive(false);
            }
            timedLabel.text = timeToString(currentRace.time);
        }
        else
        {
            bossBg.gameObject.SetActive(false);
            timedBg.SetActive(false);
            for (int i = 0; i < racerBg.Length; i++)
            {
                racerBg[i].gameObject.SetActive(true);
            }

            // There are always three racer slots, so racerPhoto and racerBg need at least three
            // entries. Unused slots hide the photo and use the empty colour.
            for (int i = 0; i < 3; i++)
            {
                if (i < currentRace.racers.Length)
                {
                    RacerData rd = RacingController.instance.getRacerDataFromName(currentRace.racers[i]);
                    racerPhoto[i].gameObject.SetActive(true);
                    racerPhoto[i].sprite = rd.avatar.avatar;
                    racerPhoto[i].SetNativeSize();
                    racerBg[i].color = rd.avatar.color;
                }
                else
                {
                    racerPhoto[i].gameObject.SetActive(false);
                    racerBg[i].color = GameColors.racerBgEmpty;
                }
            }
        }

        raceButton.SetActive(!isLocked);
        raceLocked.SetActive(isLocked);

        // The boss tutorial fires only on the last race when it is also the current, playable one.
        if (RacingController.instance.currentMap.currentRaceId == RacingController.instance.currentMap.races.Length - 1 && RacingController.instance.currentMap.currentRaceId == RacingController.instance.currentMap.lastRaceId)
        {
            TrainerController.display(TrainingTypes.Boss, bossBg, 100, false);
        }

        // The Travel map tutorials appear only when the selected race is the current one. The
        // police tutorial needs a race with police, and the upgrade tutorial needs race id 2.
        if (RacingController.instance.currentMap.levelType == LevelType.Travel)
        {
            if (DataController.instance.shouldDisplayTrainerForPolice && RacingController.instance.currentMap.currentRaceId == RacingController.instance.currentMap.lastRaceId && currentRace.policeRate > 0)
            {
                TrainerController.display(TrainingTypes.Police, iconPolice.GetComponent<Image>(), 60, false);
            }
            if (DataController.instance.shouldDisplayTrainerForUpgrade && RacingController.instance.currentMap.currentRaceId == RacingController.instance.currentMap.lastRaceId && RacingController.instance.currentMap.currentRaceId == 2)
            {
                mapGarageUpgrade.SetActive(true);
                TrainerController.display(TrainingTypes.Upgrade, mapGarageButton, 80, false);
            }
        }
    }

    /// <summary>
    /// Refreshes each weather's cached isUnlocked from DataController, then shows either the high
    /// score or the price. The saved selection's toggle is switched on and sets the next or buy
    /// button.
    /// </summary>
    void updateWeathers()
    {
        for (int i = 0; i < weathers.Length; i++)
        {
            WeatherUI weatherUI = weathers[i];
            levels[currentMapId].weathers[i].isUnlocked = DataController.instance.isWeatherUnlockedForLevel(currentMap, weatherUI.type);
            weatherUI.image.sprite = levels[currentMapId].weathers[i].sprite;

            if (levels[currentMapId].weathers[i].isUnlocked)
            {
                weatherUI.image.material = null;
                weatherUI.lockGO.SetActive(false);
                weatherUI.icon.sprite = weatherScoreSprite;
                // The high score is for the selected lane type, with N0 formatting, so 12345
                // becomes "12,345" under a culture that uses commas.
                weatherUI.score.text = DataController.instance.getHighScore(currentMap, weatherUI.type, DataController.instance.selectedLaneType).ToString("N0");
            }
            else
            {
                weatherUI.image.material = desaturatedLevelMaterial;
                weatherUI.lockGO.SetActive(true);
                weatherUI.icon.sprite = weatherCoinSprite;
                weatherUI.score.text = levels[currentMapId].weathers[i].price.ToString("N0");
            }

            if (weatherUI.type == DataController.instance.getSelectedWeatherForLevel(currentMap))
            {
                weatherUI.containerGO.GetComponent<Toggle>().isOn = true;
                if (levels[currentMapId].weathers[i].isUnlocked)
                {
                    weatherNextButton.SetActive(true);
                    weatherBuyButton.SetActive(false);
                }
                else
                {
                    weatherNextButton.SetActive(false);
                    weatherBuyButton.SetActive(true);
                }
            }
            else
            {
                weatherUI.containerGO.GetComponent<Toggle>().isOn = false;
            }
        }
    }

    /// <summary>
    /// Runs on the store's purchase event and reopens the customizable popup, so the Customizable
    /// branch is checked again against customizableModeLocked.
    /// </summary>
    void customModePurchased()
    {
        hideAllModeInfo();
        showModeInfo(GameType.Customizable.ToString());
        ApplicationController.currentGameType = GameType.Customizable;
    }

    void updateCustomModePrice()
    {
        // A null or empty price shows the plain buy label with no amount.
        string price = DataController.instance.getPriceOf("rfm.customizable_mode");
        if (price != null && price != string.Empty)
        {
            customizablePrice.text = ScriptLocalization.buy + " " + price;
        }
        else
        {
            customizablePrice.text = ScriptLocalization.buy;
        }
    }

    /// <summary>
    /// Subscribed here and removed in OnDisable, so a hidden menu does not react to purchases or
    /// price changes.
    /// </summary>
    void OnEnable()
    {
        StoreController.customModePurchased += customModePurchased;
        ApplicationController.pricesChanged += updateCustomModePrice;
    }

    void OnDisable()
    {
        StoreController.customModePurchased -= customModePurchased;
        ApplicationController.pricesChanged -= updateCustomModePrice;
    }

    /// <summary>
    /// Copies the level's saved weather and the selected lane type into ApplicationController for
    /// the next game.
    /// </summary>
    public void getLevelSelections(LevelType levelType)
    {
        ApplicationController.currentLevelType = levelType;
        ApplicationController.currentWeatherType = DataController.instance.getSelectedWeatherForLevel(ApplicationController.currentLevelType);
        ApplicationController.currentLaneType = DataController.instance.selectedLaneType;
    }

    /// <summary>
    /// Returns null when no level has the given type.
    /// </summary>
    public LevelData levelFromType(LevelType levelType)
    {
        foreach (LevelData ld in levels)
        {
            if (ld.type == levelType)
            {
                return ld;
            }
        }
        return null;
    }

    public LevelType levelTypeFromName(string levelName)
    {
        LevelType lt = (LevelType)Enum.Parse(typeof(LevelType), levelName, true);
        return lt;
    }

    /// <summary>
    /// Searches the weathers of the level for currentMap and returns null when none has the given
    /// type.
    /// </summary>
    public LevelWeatherData weatherForLevel(WeatherType weatherType)
    {
        LevelData ld = levelFromType(currentMap);
        foreach (LevelWeatherData lwd in ld.weathers)
        {
            if (lwd.type == weatherType)
            {
                return lwd;
            }
        }
        return null;
    }

    /// <summary>
    /// Case-insensitive, and throws for names that are not WeatherType values.
    /// </summary>
    public WeatherType weatherTypeFromName(string weatherName)
    {
        WeatherType wt = (WeatherType)Enum.Parse(typeof(WeatherType), weatherName, true);
        return wt;
    }

    /// <summary>
    /// Case-insensitive, and throws for names such as "Daily" that are not GameType values.
    /// </summary>
    public GameType gameTypeFromName(string typeName)
    {
        GameType gt = (GameType)Enum.Parse(typeof(GameType), typeName, true);
        return gt;
    }

    /// <summary>
    /// Uses only the minutes and seconds components. For example, 75.4 s gives "01:15", and the
    /// hour part is not shown, so 3725 s gives "02:05".
    /// </summary>
    public string timeToString(float time)
    {
        TimeSpan t = TimeSpan.FromMilliseconds(time * 1000);
        return string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);
    }
}
