/*
 * Runs one driving session in the game scene. Start turns the chosen mode into
 * ApplicationController's game, lane and level settings and spawns traffic, weather, level, finish
 * line and cars. resetProperties and carReady then enable the scene controllers and start the
 * countdown, whose end (screenTimerEnded) moves gameStatus to INGAME. Per-run figures sit in
 * static fields that other controllers read. Update ages the multipliers, front lift and nitro and
 * triggers tutorials; in multiplayer it also replays the opponent's recorded events against
 * gameTime while the record methods log this player's own. Crash, pause, restart, rematch and
 * navigation flows end in a game-over screen, a popup or a scene load.
 */
using GarnodorTools;
using GarnodorTools.MultiplayerData;
using GarnodorTools.PGSData;

using I2.Loc;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Signature shared by the static game lifecycle events below; listeners take no arguments and
    /// read the static state instead.
    /// </summary>
    public delegate void GameStatusHandler();
    public delegate void ExtraTimeStatusHandler();

    /// <summary>
    /// Seconds a score multiplier above 1 survives without another near pass; Update drops it back
    /// to 1 after this window and the TimeLeftPercent getters measure against it.
    /// </summary>
    private const float nearPassMaximumDuration = 4f;
    /// <summary>
    /// Points a near pass gives per multiplier level. The same value of 100 also serves as the
    /// high-speed threshold in Update, the random bound in ShouldOpponentAskRematch and the factor
    /// in getFinalDistanceCoins.
    /// </summary>
    private const float nearPassScore = 100f;

    /// <summary>
    /// Static, so these values outlive a scene load; resetProperties clears selfScore at the start
    /// of each run.
    /// </summary>
    public static float selfScore;
    public static float opponentScore;
    /// <summary>
    /// Raised with null checks, so having no subscribers is allowed. gamePaused fires from
    /// pauseButtonClicked, gameStarted or gameResumed from screenTimerEnded, gameEnded from
    /// displayGameOver and displayRaceEnd, and gameRestarted from restartButtonClicked.
    /// </summary>
    public static event GameStatusHandler gamePaused;
    public static event GameStatusHandler gameResumed;
    public static event GameStatusHandler gameStarted;
    public static event GameStatusHandler gameEnded;
    public static event GameStatusHandler gameRestarted;
    public static event ExtraTimeStatusHandler extraTimeStarted;
    public static event ExtraTimeStatusHandler extraTimeEnded;

    /// <summary>
    /// Drives most gating in this class. resetProperties sets STARTING, screenTimerEnded sets
    /// INGAME, pause sets PAUSED, and the game-over, race-end, finish and disconnect paths set
    /// GAMEOVER.
    /// </summary>
    public static GameStatus _gameStatus = GameStatus.INGAME;
    public static GameStatus gameStatus
    {
        get
        { return _gameStatus; }
        set
        { _gameStatus = value; }
    }

    /// <summary>
    /// Seconds since gameStartTime on the scaled clock. carReady and screenTimerEnded reset it to
    /// zero, and the multiplayer resume in OnApplicationPause pushes it forward. Recorded and
    /// replayed multiplayer events are stamped with this value.
    /// </summary>
    public static float gameTime
    { get { return Time.time - gameStartTime; } }

    private static GameController _instance;
    /// <summary>
    /// Awake assigns _instance directly, so the scene search runs only if a static caller arrives
    /// before Awake or after the object is gone.
    /// </summary>
    public static GameController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GameController>();
            }
            return _instance;
        }
    }

    public static bool isInExtraTime = false;

    /// <summary>
    /// currentHighSpeedDuration counts seconds spent continuously at 100 or more; Update zeroes it
    /// as soon as the speed drops below that.
    /// </summary>
    public static float currentOppositeLaneDuration = 0;
    public static float currentHighSpeedDuration = 0;

    /// <summary>
    /// Armed in carReady from DataController flags outside multiplayer, and each cleared once its
    /// tutorial is shown, so a tutorial appears at most once per run.
    /// </summary>
    public static bool willDisplayTutorialForHighSpeed = false;
    public static bool willDisplayTutorialForFrontLift = false;
    public static bool willDisplayTutorialForNitro = false;

    /// <summary>
    /// crashCount rises on each playerMadeCrash and is zeroed by resetProperties.
    /// </summary>
    public static int crashCount = 0;

    /// <summary>
    /// Front lift budget in seconds. Update drains it while the lift is active and refills it at
    /// three times real speed otherwise, so an empty 30 s budget is full again after 10 s.
    /// </summary>
    public static float frontLiftTimeLeft = 30;
    public static float frontLiftTotalTime = 30;

    /// <summary>
    /// Nitro budget in seconds. resetProperties fills both values from the car's upgradedNitro, or
    /// sets 0 for NoNitro races. Each near pass adds 0.5 s, capped at nitroTotalTime.
    /// </summary>
    public static float nitroTimeLeft = 0;
    public static float nitroTotalTime = 0;

    /// <summary>
    /// A multiplier starts at 1 and grows by one per near pass. Update puts it back to 1 once
    /// nearPassMaximumDuration passes without a new one. maxScoreMultiplier keeps the highest self
    /// value reached in the run.
    /// </summary>
    public static int selfScoreMultiplier = 1;
    public static int opponentScoreMultiplier = 1;
    public static int maxScoreMultiplier = 1;

    //INGAME VALUES
    public static int eliminatedPolice = 0;

    /// <summary>
    /// Real-time stamp taken when a multiplayer app goes to the background; OnApplicationPause
    /// compares it with the time of return.
    /// </summary>
    private static float timePaused = 0;
    //FINAL VALUES
    private static float finalDistance = 0;
    /// <summary>
    /// Counts near passes directly; the other final values are copied by prepareFinalValues or
    /// updated by Update.
    /// </summary>
    private static int finalNearPassCount = 0;
    public static float finalMaxSpeed = 0;
    public static float finalWrongLaneDuration = 0;
    public static float finalHighspeedDuration = 0;
    public static float finalFrontliftDuration = 0;
    public static float finalScore = 0;
    public static int finalXP = 0;
    public static int finalEliminatedPolice = 0;

    /// <summary>
    /// Ticket continues allowed per run: with a limit of 1, the first non-racing crash without an
    /// extra life offers the extra-life screen and the next one ends the game.
    /// </summary>
    public static int ticketContinueLimit = 1;
    public static int ticketContinueCount = 0;
    /// <summary>
    /// Gates every record* method. Start sets it to true along with fresh event lists.
    /// </summary>
    public static bool isRecording = true;


    /// <summary>
    /// isfrontLiftDown and isNitroDown follow the held button. isfrontLiftActive and isNitroActive
    /// say whether the effect is running, which can stop on its own when the budget runs out or on
    /// a crash.
    /// </summary>
    public static bool isfrontLiftActive = false;
    public static bool isfrontLiftDown = false;

    public static bool isNitroActive = false;
    public static bool isNitroDown = false;
    /// <summary>
    /// Set the first time nitro actually starts in a run; resetProperties clears it.
    /// </summary>
    public static bool isNitroUsed = false;
    public Animator flagAnimator;
    public GameObject flagCamera;
    public GameObject finishLinePrefab;

    /// <summary>
    /// Time.time of the last near pass for each side, used by Update and the TimeLeftPercent
    /// getters to age the multipliers.
    /// </summary>
    public static float lastSelfNearPassTime;
    public static float lastOpponentNearPassTime;

    //INGAME OBJECTS
    public static CarController carController;
    /// <summary>
    /// Exists only in multiplayer. playCrashParticleAtPos and the replay code in Update use it.
    /// </summary>
    public static CarController opponentController;
    public InGameController inGameController;
    public PoliceUIController policeUIController;
    public RacingUIController racingUIController;
    public MultiplayerUIController multiplayerUIController;
    public GameOverController gameOverController;
    public LevelController levelController;
    public TrafficController trafficController;
    public RacingController racingController;
    public MultiPlayerTrafficController multiplayerTrafficController;
    public CameraController cameraController;
    public SoundController soundController;
    public ExtraLifeUIController extraLifeUIController;

    /// <summary>
    /// Set in Start when the selected game type is Customizable; it selects the customizable lane
    /// and weather rules.
    /// </summary>
    [NonSerialized]
    public static bool customizedGame = false;

    /// <summary>
    /// Shown while a rematch request from requestMultiplayerRematch is pending and hidden when it
    /// answers or is cancelled.
    /// </summary>
    public GameObject waitingOpponentGO;

    /// <summary>
    /// One crash particle is created in Start and reused for every crash, moved and reparented each
    /// time.
    /// </summary>
    private GameObject crashParticleGO;
    private GameObject finishLine;
    private ParticleSystem crashParticle;

    /// <summary>
    /// Recording buffers for this player's multiplayer run. Start replaces them with new lists on
    /// every scene load.
    /// </summary>
    public static List<float> multiplayerDataCar = new List<float>();

    public static List<IngameData> multiplayerDataEvents = new List<IngameData>();

    /// <summary>
    /// multiplayerSelfFinishTime and multiplayerOpponentFinishTime are gameTime values, with 0
    /// meaning not finished yet. multiplayerRealFinishTime is a realtimeSinceStartup stamp that
    /// opens the 10-second rematch window.
    /// </summary>
    public static float gameStartTime = 0f;
    public static float multiplayerSelfFinishTime = 0;
    public static float multiplayerOpponentFinishTime = 0;
    public static float multiplayerRealFinishTime = 0;
    private TaskAfterSignIn taskAfterSignIn;

    /// <summary>
    /// Holds the next opponent replay event until gameTime reaches its Time; Update fetches a new
    /// one only when this is null.
    /// </summary>
    public static IngameData nextIngameData;

    /// <summary>
    /// Each field holds a running coroutine, so it can be stopped later and so a second copy is not
    /// started. Null means nothing is running.
    /// </summary>
    private static IEnumerator connectionLostEnumerator;
    public GameObject connectionLostLabel;
    private static IEnumerator rematchEnumerator;
    private static IEnumerator opponentRematchEnumerator;

    /// <summary>
    /// Sets the singleton and caches the other scene singletons before any Start runs, so Start and
    /// carReady can use them.
    /// </summary>
    void Awake()
    {
        //Get reference of singleton instance.
        _instance = this;

        inGameController = InGameController.instance;

        gameOverController = GameOverController.instance;

        cameraController = CameraController.instance;

        soundController = SoundController.instance;

        extraLifeUIController = ExtraLifeUIController.instance;

        MenuController.menuState = MenuState.INGAME;
    }

    /// <summary>
    /// Reads the player's selections from DataController and builds the scene in order: mode
    /// mapping, traffic controller, weather, level, player car, then opponent and finish line.
    /// resetProperties runs after carController exists because it reads the car's data, and
    /// carReady then starts the run.
    /// </summary>
    void Start()
    {
        //Instantiate particle
        crashParticleGO = Instantiate(Resources.Load("Particles/crashParticle") as GameObject) as GameObject;
        // Multiplayer and non-multiplayer runs each start with fresh recording buffers, since the
        // static lists would otherwise carry the previous run's events.
        crashParticle = crashParticleGO.GetComponent<ParticleSystem>();

        isRecording = true;
        multiplayerDataCar = new List<float>();
        multiplayerDataEvents = new List<IngameData>();

        //Get last selected car
        ApplicationController.playerCar = DataController.instance.lastSelectedCarModel;

        // A Customizable game maps to a concrete mode. The racing flag gives Racing on a one-way
        // road; a police rate above 0 gives Police on a one-way road; anything else gives Missions
        // on the selected lane.
        customizedGame = DataController.instance.selectedGameType == GameType.Customizable;
        
        if (customizedGame)
        {
            if(DataController.instance.customizableModeIsRacing)
            {
                ApplicationController.currentGameType = GameType.Racing;
                ApplicationController.currentLaneType = LaneType.Oneway;
            }
            else if(DataController.instance.customizableModePoliceRate > 0)
            {
                ApplicationController.currentGameType = GameType.Police;
                ApplicationController.currentLaneType = LaneType.Oneway;
            }
            else
            {
                ApplicationController.currentGameType = GameType.Missions;
                ApplicationController.currentLaneType = DataController.instance.selectedLaneType;
            }
        }
        else
        {
            ApplicationController.currentGameType = DataController.instance.selectedGameType;
        }

        

        //Display Traffic Controller
        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            GameObject multiplayerTrafficGO = Instantiate(Resources.Load("General/MultiPlayerTrafficController") as GameObject) as GameObject;
            multiplayerTrafficController = multiplayerTrafficGO.GetComponent<MultiPlayerTrafficController>();
        }
        else
        {
            GameObject trafficGO = Instantiate(Resources.Load("General/TrafficController") as GameObject) as GameObject;
            trafficController = trafficGO.GetComponent<TrafficController>();
        }

        // Racing takes weather from the current race, with snow taking precedence over rain. Other
        // modes read level and weather from DataController.
        if (ApplicationController.currentGameType == GameType.Racing)
        {
            racingController = RacingController.instance;

            if(racingController.currentRace.snow)
            {
                GameObject snowGO = Instantiate(Resources.Load("Effects/Snow") as GameObject) as GameObject;
                SnowController snowController = snowGO.GetComponent<SnowController>();
                snowController.SetQuality(DataController.instance.qualityLevel);
            }
            else if(racingController.currentRace.rain)
            {
                GameObject rainGO = Instantiate(Resources.Load("Effects/Rain") as GameObject) as GameObject;
                RainController rainController = rainGO.GetComponent<RainController>();
                rainController.SetQuality(DataController.instance.qualityLevel);
            }
        }
        else
        {
            ApplicationController.currentLevelType = DataController.instance.selectedLevel;
            ApplicationController.currentWeatherType = DataController.instance.getSelectedWeatherForLevel(ApplicationController.currentLevelType);

            if(ApplicationController.currentGameType == GameType.Police)
            {
                ApplicationController.currentLaneType =  LaneType.Oneway;
            }
            else
            {
                ApplicationController.currentLaneType = DataController.instance.selectedLaneType;
            }

            if(customizedGame)
            {
                // Customizable games choose weather by the strings "snow" and "rain"; any other
                // value adds no effect.
                if(DataController.instance.customizableModeWeatherMode == "snow")
                {
                    GameObject snowGO = Instantiate(Resources.Load("Effects/Snow") as GameObject) as GameObject;
                    SnowController snowController = snowGO.GetComponent<SnowController>();
                    snowController.SetQuality(DataController.instance.qualityLevel);
                }
                else if(DataController.instance.customizableModeWeatherMode == "rain")
                {
                    GameObject rainGO = Instantiate(Resources.Load("Effects/Rain") as GameObject) as GameObject;
                    RainController rainController = rainGO.GetComponent<RainController>();
                    rainController.SetQuality(DataController.instance.qualityLevel);
                }
            }
            else if(ApplicationController.currentLevelType == LevelType.Winter)
            {
                if(ApplicationController.currentWeatherType == WeatherType.Snow)
                {
                    GameObject snowGO = Instantiate(Resources.Load("Effects/Snow") as GameObject) as GameObject;
                    SnowController snowController = snowGO.GetComponent<SnowController>();
                    snowController.SetQuality(DataController.instance.qualityLevel);
                }
                else if(ApplicationController.currentWeatherType == WeatherType.Night)
                {
                    GameObject rainGO = Instantiate(Resources.Load("Effects/Rain") as GameObject) as GameObject;
                    RainController rainController = rainGO.GetComponent<RainController>();
                    rainController.SetQuality(DataController.instance.qualityLevel);
                }
            }
        }

        //Display level
        GameObject levelGO = Instantiate(Resources.Load("Theme/" + ApplicationController.currentLevelType) as GameObject) as GameObject;
        levelController = levelGO.GetComponent<LevelController>();

        //Display player
        carController = CarController.InstantiatePlayer(ApplicationController.playerCar);

        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            // The finish line sits at z = TargetDistance * 1000, while Update ends the race when
            // getDistance() exceeds TargetDistance itself. A target of 0 or less places no line.
            if (MultiplayerConnection.SelectedRoomType.TargetDistance > 0)
            {
                finishLine = Instantiate(finishLinePrefab) as GameObject;
                finishLine.transform.position = new Vector3(0, 0.02f, MultiplayerConnection.SelectedRoomType.TargetDistance * 1000);
            }

            opponentController = CarController.InstantiateOpponent(MultiplayerConnection.OpponentCarData.CarModel, MultiplayerConnection.OpponentCarData.ColorID,
                                 MultiplayerConnection.OpponentCarData.DecalID, MultiplayerConnection.OpponentCarData.TireID);

            // Player 1 starts at x = 1.75 and player 2 at x = -1.75, so each device places the two
            // cars on mirrored sides.
            if (MultiplayerConnection.GameData.IsPlayer1)
            {
                carController.transform.position = new Vector3(1.75f, 0, 0);
                opponentController.transform.position = new Vector3(-1.75f, 0, 0);
            }
            else
            {
                carController.transform.position = new Vector3(-1.75f, 0, 0);
                opponentController.transform.position = new Vector3(1.75f, 0, 0);
            }
        }
        else
        {
            //Activate finish line
            if (ApplicationController.currentGameType == GameType.Racing)
            {
                    // Elimination races get no finish line, so finishLine stays null and
                    // resetProperties skips placing it.
                    if(racingController.currentRace.raceMode != RaceMode.Elimination)
                    {
                        finishLine = Instantiate(finishLinePrefab) as GameObject;
                    }

                    carController.realignPosition(true);
            }
            else
            {
                carController.realignPosition(true);
            }
        }

        Shader.WarmupAllShaders();


    
        //analytics
        
        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
          Analytics.LogScreen("MULTIPLAYER GAME - " + MultiplayerConnection.SelectedRoomType.Name);
        }
        else
        {
          Analytics.LogScreen(ApplicationController.currentGameType.ToString() + " - " + ApplicationController.currentLevelType);
        }

        // resetProperties must run before carReady: it sets STARTING and clears the per-run
        // figures before carReady enables the controllers and starts the timer.
        resetProperties();
        carReady();
    }



    /// <summary>
    /// Each subscription here has a matching removal in OnDisable, so a disabled or destroyed
    /// controller receives no input or tutorial callbacks.
    /// </summary>
    void OnEnable()
    {
        InputController.frontLiftPressed += frontLiftPressed;
        InputController.frontLiftReleased += frontLiftReleased;
        InputController.nitroPressed += nitroPressed;
        InputController.nitroReleased += nitroReleased;
        InputController.pausePressed += pauseButtonClicked;
        InputController.resumePressed += resumeButtonClicked;
        InputController.settingsPressed += settingsButtonClicked;
        InputController.restartPressed += restartButtonClicked;
        InputController.nextPressed += nextButtonClicked;
        InputController.homePressed += homeButtonClicked;
        InputController.highScoresPressed += highScoresClicked;
        InputController.garagePressed += garageClicked;
        InGameController.screenTimerEnded += screenTimerEnded;
        TutorialController.tutorialEnded += tutorialEnded;
        TutorialController.frontLiftTutorialEnded += frontLiftTutorialEnded;
        TutorialController.nitroTutorialEnded += nitroTutorialEnded;
        TutorialController.highSpeedTutorialEnded += highSpeedTutorialEnded;
        GarnodorManager.authenticationSucceededEvent += authenticationSucceeded;
        GarnodorManager.connectivityChangedEvent += connectivityChanged;
    }

    void OnDisable()
    {
        InputController.frontLiftPressed -= frontLiftPressed;
        InputController.frontLiftReleased -= frontLiftReleased;
        InputController.nitroPressed -= nitroPressed;
        InputController.nitroReleased -= nitroReleased;
        InputController.pausePressed -= pauseButtonClicked;
        InputController.resumePressed -= resumeButtonClicked;
        InputController.settingsPressed -= settingsButtonClicked;
        InputController.restartPressed -= restartButtonClicked;
        InputController.nextPressed -= nextButtonClicked;
        InputController.homePressed -= homeButtonClicked;
        InputController.highScoresPressed -= highScoresClicked;
        InputController.garagePressed -= garageClicked;
        InGameController.screenTimerEnded -= screenTimerEnded;
        TutorialController.tutorialEnded -= tutorialEnded;
        TutorialController.frontLiftTutorialEnded -= frontLiftTutorialEnded;
        TutorialController.nitroTutorialEnded -= nitroTutorialEnded;
        TutorialController.highSpeedTutorialEnded -= highSpeedTutorialEnded;
        GarnodorManager.authenticationSucceededEvent -= authenticationSucceeded;
        GarnodorManager.connectivityChangedEvent -= connectivityChanged;
    }

    /// <summary>
    /// Outside multiplayer, going to the background during play opens the pause menu, unless the
    /// extra-life screen is already open. In multiplayer there is no pause. A return within 3 real
    /// seconds moves gameStartTime back by the gap, so gameTime and the opponent replay jump ahead
    /// (a 2 s absence advances gameTime by 2 s). A longer absence ends the game as a disconnect.
    /// </summary>
    void OnApplicationPause(bool isClosed)
    {
        if (ApplicationController.currentGameType != GameType.Multiplayer)
        {
            //In Game
            if (isClosed && gameStatus == GameStatus.INGAME && !ExtraLifeUIController.isOpen)
            {
                pauseButtonClicked();
            }
        }
        else
        {
            //Multiplayer
            if (ApplicationController.currentGameType == GameType.Multiplayer && gameStatus == GameStatus.GAMEOVER)
            {
                return;
            }

            if (isClosed)
            {
                timePaused = Time.realtimeSinceStartup;
            }
            else
            {
                if (timePaused > 0 && (Time.realtimeSinceStartup - timePaused) > 3)
                {
                    endMultiplayerGameWithDisconnect();
                }
                else
                {
                    gameStartTime -= (Time.realtimeSinceStartup - timePaused);
                }
            }
        }
    }

    /// <summary>
    /// Performs the action highScoresClicked left pending before sign-in, then clears it so a later
    /// sign-in does not repeat it.
    /// </summary>
    void authenticationSucceeded(string userId)
    {
        switch (taskAfterSignIn)
        {
            case TaskAfterSignIn.DISPLAYLEADERBOARDS:
                PGS.ShowLeaderboards();
                break;
        }

        taskAfterSignIn = TaskAfterSignIn.NONE;
    }

    /// <summary>
    /// Connectivity only matters in multiplayer. Losing it starts the 4-second connection-lost
    /// countdown, and regaining it before the countdown ends cancels it.
    /// </summary>
    void connectivityChanged(bool nowConnected)
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if(nowConnected)
            {
                hideConnectionLost();
            }
            else
            {
                displayConnectionLostAndEndGame();
            }
        }
    }

    /// <summary>
    /// Reparenting with worldPositionStays keeps the world position just set while making the
    /// particle follow the crashed car. Stop then Play restarts the effect even if it is still
    /// playing from an earlier crash.
    /// </summary>
    public void playCrashParticleAtPos(Vector3 position, bool isSelf)
    {
        crashParticleGO.transform.position = position;
        crashParticle.transform.SetParent(isSelf ? carController.transform : opponentController.transform, true);
        crashParticle.Stop();
        crashParticle.Play();
    }



    /// <summary>
    /// Enables the mode-specific UI and the shared scene controllers, hides loading, zeroes
    /// gameTime, arms the tutorial flags and starts the countdown timer. Both Start and playAgain
    /// call it after resetProperties, and each call counts one play in DataController.playCount.
    /// </summary>
    public void carReady()
    {
        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            //Display opponent
            opponentController.enabled = true;
            multiplayerUIController.enabled = true;
        }
        else
        {
            if (ApplicationController.currentGameType == GameType.Police)
            {
                //Display Police UI
                policeUIController.enabled = true;
            }
            else if (ApplicationController.currentGameType == GameType.Racing)
            {
                //Display Racing UI
                racingUIController.enabled = true;
            }
        }

        //Display car
        carController.enabled = true;

        //Display UI
        inGameController.enabled = true;


        //Display level
        levelController.enabled = true;

        //Display Camera
        cameraController.enabled = true;

        //Display game over screen
        gameOverController.enabled = true;

        //Display sound controller
        soundController.enabled = true;

        //Hide Loading
        LoadingController.hide();

        //Set Game Start Time
        gameStartTime = Time.time;

        // Multiplayer runs never show tutorials, so the flags are cleared rather than left from an
        // earlier run.
        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            //Display traffic
            multiplayerTrafficController.enabled = true;

            willDisplayTutorialForHighSpeed = false;
            willDisplayTutorialForFrontLift = false;
            willDisplayTutorialForNitro = false;
        }
        else
        {
            //Display traffic
            trafficController.enabled = true;

            if (DataController.instance.shouldDisplayTutorialForHighSpeed)
            {
                willDisplayTutorialForHighSpeed = true;
            }
            if (DataController.instance.shouldDisplayTutorialForFrontLift)
            {
                willDisplayTutorialForFrontLift = true;
            }

            if (DataController.instance.shouldDisplayTutorialForNitro)
            {
                willDisplayTutorialForNitro = true;
            }
        }

        //Start Timer
        InGameController.instance.startTimer();

        //Increment play count
        DataController.playCount += 1;
    }

    //Called from tutorial
    public void tutorialEnded()
    {
        Time.timeScale = 1;
        if (trafficController != null)
        {
            trafficController.enabled = true;
        }
        InGameController.instance.startTimer();
    }

    /// <summary>
    /// These tutorials leave Time.timeScale at 0 here; screenTimerEnded sets it back to 1 when the
    /// restarted countdown ends.
    /// </summary>
    public void frontLiftTutorialEnded()
    {
        InGameController.instance.startTimer();
    }

    public void nitroTutorialEnded()
    {
        InGameController.instance.startTimer();
    }

    public void highSpeedTutorialEnded()
    {
        InGameController.instance.startTimer();
    }

    /// <summary>
    /// Moves the finish line created in Start or resetProperties along z.
    /// </summary>
    public void showFinishLine(float distance)
    {
        finishLine.transform.position = new Vector3(0, 0.02f, distance);
    }

    /// <summary>
    /// Called when the countdown finishes, both at run start and after a resume. It unfreezes time,
    /// sets INGAME and zeroes gameTime, then raises gameResumed if the game was PAUSED and
    /// gameStarted otherwise. In multiplayer a lost connection starts the connection-lost countdown
    /// first.
    /// </summary>
    public void screenTimerEnded()
    {
        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if (!MultiplayerConnection.isConnected)
            {
                displayConnectionLostAndEndGame();
            }
        }

        
        Time.timeScale = 1;

        GameStatus oldGameStatus = gameStatus;

        gameStatus = GameStatus.INGAME;

        gameStartTime = Time.time;

        if (oldGameStatus == GameStatus.PAUSED)
        {
            if (gameResumed != null) gameResumed();
        }
        else
        {
            if (gameStarted != null) gameStarted();
        }
    }

    /// <summary>
    /// Restarts a non-multiplayer run in the same scene: it resets the car, the traffic and, in
    /// racing, the race UI, then repeats the same resetProperties and carReady sequence that Start
    /// ends with.
    /// </summary>
    public void playAgain()
    {
        //Reset timers
        Time.timeScale = 1;

        LoadingController.display(false);

        carController.resetCar();
        trafficController.resetTraffic();
        if (ApplicationController.currentGameType == GameType.Racing)
        {
            racingUIController.resetRace();
        }

        resetProperties();
        carReady();
    }

    /// <summary>
    /// Static, but works through instance, so it needs a live GameController and a spawned
    /// carController. Stopping coroutines and cancelling Invoke calls drops pending callbacks from
    /// the previous run, such as a delayed displayGameOver or a connection-lost countdown.
    /// </summary>
    public static void resetProperties()
    {
        instance.StopAllCoroutines();
        instance.CancelInvoke();

        gameStatus = GameStatus.STARTING;

        //InputControllers values
        InputController.isGasPressed = false;
        InputController.isBrakePressed = false;

        carController.carStatus = CarStatus.NORMAL;

        //Ingame values
        crashCount = 0;
        selfScore = 0;
        finalNearPassCount = 0;
        finalHighspeedDuration = 0;
        finalFrontliftDuration = 0;
        currentOppositeLaneDuration = 0;
        currentHighSpeedDuration = 0;
        finalWrongLaneDuration = 0;
        finalMaxSpeed = 0;

        frontLiftTimeLeft = 30;
        frontLiftTotalTime = 30;
        isfrontLiftActive = false;
        selfScoreMultiplier = 1;
        maxScoreMultiplier = 1;
        lastSelfNearPassTime = 0;

        //Police
        eliminatedPolice = 0;

        ticketContinueCount = 0;


        multiplayerSelfFinishTime = 0;
        multiplayerOpponentFinishTime = 0;
        rematchEnumerator = null;

        isNitroUsed = false;
        isNitroDown = false;
        isNitroActive = false;

        isfrontLiftDown = false;

        // Nitro gets the car's upgraded capacity unless this is a NoNitro race, in which case both
        // values are 0 and nitroPressed never starts it.
        if (ApplicationController.currentGameType != GameType.Racing || RacingController.instance.currentRace.raceMode != RaceMode.NoNitro)
        {
            nitroTotalTime = carController.carData.upgradedNitro;
            nitroTimeLeft = carController.carData.upgradedNitro;
        }
        else
        {
            nitroTotalTime = 0;
            nitroTimeLeft = 0;
        }


        // In racing the existing finish line goes to the race distance when that fits within the
        // level length; otherwise it is moved to z = -3000.
        if (instance.finishLine != null)
        {
            if (ApplicationController.currentGameType == GameType.Racing)
            {
                if (instance.racingController.currentRace.distance < instance.levelController.levelLength)
                {
                    instance.finishLine.transform.position = new Vector3(0, 0.02f, instance.racingController.currentRace.distance);
                }
                else
                {
                    instance.finishLine.transform.position = new Vector3(0, 0.02f, -3000);
                }
            }
        }

        //Music
        SoundController.instance.fadeInMusicVolume();

        //Interstitial
        ApplicationController.cacheInterstitial();
    }

    /// <summary>
    /// Front lift works only during play and only for cars whose carData.nitro is above 0. Pressing
    /// starts the lift and Update drains frontLiftTimeLeft until release or empty.
    /// </summary>
    void frontLiftPressed()
    {
        if (gameStatus == GameStatus.INGAME)
        {
            if(carController.carData.nitro > 0)
            {
                isfrontLiftDown = true;
                isfrontLiftActive = true;
                carController.frontLift();
            }
        }
    }

    void frontLiftReleased()
    {
        if (gameStatus == GameStatus.INGAME)
        {
            if(carController.carData.nitro > 0)
            {
                isfrontLiftDown = false;
                endfrontLift();
            }
        }
    }

    /// <summary>
    /// Shared end point for release, an empty budget and crashes. The active check keeps
    /// frontLiftDown from running twice.
    /// </summary>
    private void endfrontLift()
    {
        if (isfrontLiftActive && gameStatus == GameStatus.INGAME)
        {
            isfrontLiftActive = false;
            carController.frontLiftDown();
        }
    }

    /// <summary>
    /// isNitroDown is recorded even outside INGAME, so a button held through a refill can be
    /// restarted by playerMadeNearPass. Nitro starts only when it is not already running and some
    /// budget is left, and each start is logged for the opponent's replay.
    /// </summary>
    void nitroPressed()
    {
        isNitroDown = true;

        if (gameStatus == GameStatus.INGAME)
        {
            if (isNitroActive || nitroTimeLeft <= 0)
            {
                return;
            }

            isNitroUsed = true;

            isNitroActive = true;

            recordNitroChanged(true);

            SoundController.instance.startNitroSound();
            carController.turnExhaustOn();
        }
    }

    /// <summary>
    /// Only releases during play clear isNitroDown, so a release outside INGAME leaves it set.
    /// </summary>
    void nitroReleased()
    {
        if (gameStatus == GameStatus.INGAME)
        {
            isNitroDown = false;
            endNitro();
        }
    }

    /// <summary>
    /// Returns early when nitro is not running, so crashes and an empty budget can call it freely
    /// without logging a second off event.
    /// </summary>
    private void endNitro()
    {
        if (!isNitroActive)
        {
            return;
        }

        isNitroActive = false;

        recordNitroChanged(false);

        SoundController.instance.stopNitroSound();
        carController.turnExhaustOff();
    }

    /// <summary>
    /// Runs every frame. It ages both multipliers, tracks top speed, drains or refills front lift,
    /// drains nitro, triggers tutorials and counts high-speed time. In multiplayer it also checks
    /// this player's finish and applies the opponent's replay events.
    /// </summary>
    void Update()
    {
        if (selfScoreMultiplier > 1)
        {
            // Example: with the last near pass at 10.0 s, the multiplier falls back to 1 once
            // Time.time passes 14.0 s.
            if (lastSelfNearPassTime + nearPassMaximumDuration < Time.time)
            {
                selfScoreMultiplier = 1;
            }
        }

        if (opponentScoreMultiplier > 1)
        {
            if (lastOpponentNearPassTime + nearPassMaximumDuration < Time.time)
            {
                opponentScoreMultiplier = 1;
            }
        }

        if (carController.currentSpeed > finalMaxSpeed)
        {
            finalMaxSpeed = carController.currentSpeed;
        }


        if (isfrontLiftActive)
        {
            frontLiftTimeLeft -= Time.deltaTime;

            if (frontLiftTimeLeft <= 0)
            {
                endfrontLift();
            }
        }
        else
        {
            if (frontLiftTimeLeft < frontLiftTotalTime)
            {
                frontLiftTimeLeft = Mathf.Min(frontLiftTotalTime, frontLiftTimeLeft + Time.deltaTime * 3f);
            }
        }

        if (isNitroActive)
        {
            nitroTimeLeft -= Time.deltaTime;

            if (nitroTimeLeft <= 0)
            {
                endNitro();
            }
        }

        // The high-speed tutorial fires at 100 or more and the front lift tutorial above 120. Each
        // freezes time with timeScale 0 until its TutorialController end event restarts the
        // countdown.
        if (willDisplayTutorialForHighSpeed)
        {
            if (carController.currentSpeed >= nearPassScore)
            {
                willDisplayTutorialForHighSpeed = false;
                Time.timeScale = 0;
                TutorialController.displayHighSpeed();
            }
        }

        if (carController.carData.nitro > 0)
        {
            if (willDisplayTutorialForFrontLift)
            {
                if (carController.currentSpeed > 120)
                {
                    willDisplayTutorialForFrontLift = false;
                    Time.timeScale = 0;
                    TutorialController.displayfrontLift();
                }
            }
        }

        //High speed Time
        if (gameStatus == GameStatus.INGAME)
        {
            if (carController.currentSpeed >= nearPassScore)
            {
                currentHighSpeedDuration += Time.deltaTime;
            }
            else
            {
                currentHighSpeedDuration = 0;
            }

        }



        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            //Check if finished, and ask rematch to opponent
            if(gameStatus == GameStatus.INGAME || gameStatus == GameStatus.STARTING)
            {
                if (carController.getDistance() > MultiplayerConnection.SelectedRoomType.TargetDistance)
                {
                    recordTargetFinished();

                    MultiplayerConnection.GameData.SelfFinished = true;

                    inGameController.hideUI();
                    displayFlagAnimation();
                    multiplayerRealFinishTime = Time.realtimeSinceStartup;
                    // The ending animation's flag is true when the opponent's replayed finish
                    // (which sets multiplayerOpponentFinishTime) has not come yet, meaning this
                    // player got there first.
                    multiplayerUIController.DisplayEndingAnimation(!(multiplayerOpponentFinishTime > 0));
                    soundController.fadeOutCarEngineVolume();
                    gameStatus = GameStatus.GAMEOVER;

                    // If the opponent's finish already arrived, the rematch offer is scheduled
                    // here; otherwise the DataType 3 replay branch schedules it when that finish
                    // arrives.
                    if (multiplayerOpponentFinishTime > 0)
                    {
                        StartCoroutine(ShouldOpponentAskRematch());
                    }
                }
            }
            

            // The next event is taken only when the slot is empty and applied only once gameTime
            // reaches its Time, so at most one event is applied per frame and a backlog drains
            // over the following frames.
            if(MultiplayerConnection.GameData.MultiplayerData.HasIngameDataLeft)
            {
                if(nextIngameData == null)
                {
                    nextIngameData = MultiplayerConnection.GameData.MultiplayerData.GetNextIngameData();
                }
            }

            if (nextIngameData != null && nextIngameData.Time <= gameTime)
            {
                // Type 1 is a crash by the opponent. The opponent car is marked crashed only if
                // the AI car it hit has not already been crashed by the replay. The particle goes
                // to the struck side (halfWidth to the right or left) or to the front (halfLength
                // forward).
                if (nextIngameData.DataType == 1)
                {
                    IngameDataCrash crashData = (IngameDataCrash)nextIngameData;

                    if (crashData.CarCrashed && !multiplayerTrafficController.aiControllers[crashData.AIIndex].isCrashed)
                    {
                        opponentController.carStatus = CarStatus.CRASHED;
                        opponentController.Invoke("makeInvulnerable", 1);

                        if (crashData.CollisionType == CollisionType.RIGHT)
                            playCrashParticleAtPos(opponentController.transform.position + opponentController.halfWidth * Vector3.right, false);
                        else if (crashData.CollisionType == CollisionType.LEFT)
                            playCrashParticleAtPos(opponentController.transform.position - opponentController.halfWidth * Vector3.right, false);
                        else
                            playCrashParticleAtPos(opponentController.transform.position + opponentController.halfLength * Vector3.forward, false);
                    }



                    //Handle crashes near player (only for animation with AI)
                    if (Mathf.Abs(multiplayerTrafficController.aiControllers[crashData.AIIndex].aiTransform.position.z - opponentController.transform.position.z) < 10)
                    {
                        if (crashData.CollisionType == CollisionType.BACK)
                            multiplayerTrafficController.aiControllers[crashData.AIIndex].speed = opponentController.currentSpeed;

                        multiplayerTrafficController.aiControllers[crashData.AIIndex].isCrashed = true;
                        multiplayerTrafficController.aiControllers[crashData.AIIndex].isColliderEnabled = false;
                        multiplayerTrafficController.aiControllers[crashData.AIIndex].switchStops(true);
                    }



                    nextIngameData = null;
                }
                else if (nextIngameData.DataType == 2)
                {
                    IngameDataMultiplierChanged multiplierChangedData = (IngameDataMultiplierChanged)nextIngameData;
                    opponentScoreMultiplier = multiplierChangedData.Multiplier;
                    lastOpponentNearPassTime = Time.time;

                    nextIngameData = null;
                }
                else if (nextIngameData.DataType == 3)
                {
                    multiplayerOpponentFinishTime = gameTime;

                    if (gameStatus != GameStatus.INGAME)
                    {
                        multiplayerUIController.UpdateOpponentFinishTime();
                        StartCoroutine(ShouldOpponentAskRematch());
                    }

                    nextIngameData = null;
                }
                else if(nextIngameData.DataType == 4)
                {
                    IngameDataNitroChanged nitroChanged = (IngameDataNitroChanged)nextIngameData;

                    if(nitroChanged.isOn)
                    {
                        opponentController.turnExhaustOn();
                    }
                    else
                    {
                        opponentController.turnExhaustOff();
                    }

                    nextIngameData = null;
                }
            }
        }
    }

    
    /// <summary>
    /// Shows the finish flag through its own camera; hideFlagAnimation turns only that camera off.
    /// </summary>
    public void displayFlagAnimation()
    {
        flagCamera.SetActive(true);
        flagAnimator.Play("flagAnimation");
    }

    public void hideFlagAnimation()
    {
        flagCamera.SetActive(false);
    }

    /// <summary>
    /// Returns the fraction of the multiplier window left, and 1 when there is no bonus. Example:
    /// multiplier 3 with the last near pass at 10.0 s and Time.time at 11.0 s gives (4 + 10 - 11) /
    /// 4 = 0.75.
    /// </summary>
    public static float getSelfScoreMultiplierTimeLeftPercent()
    {
        if (selfScoreMultiplier == 1)
        {
            return 1;
        }
        else
        {
            return (nearPassMaximumDuration + lastSelfNearPassTime - Time.time) / nearPassMaximumDuration;
        }
    }

    public static float getOpponentScoreMultiplierTimeLeftPercent()
    {
        if (opponentScoreMultiplier == 1)
        {
            return 1;
        }
        else
        {
            return (nearPassMaximumDuration + lastOpponentNearPassTime - Time.time) / nearPassMaximumDuration;
        }
    }

    /// <summary>
    /// Each record method adds an event stamped with gameTime to multiplayerDataEvents, and only in
    /// multiplayer while isRecording is set. Update replays such events on the other player's side.
    /// </summary>
    public void recordCrash(CollisionType collisionType, AIController aiController, bool carCrashed)
    {
        if (ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataCrash(gameTime, aiController.multiplayerIndex, collisionType, carCrashed));
        }
    }

    public void recordMultiplierChange()
    {
        if (ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataMultiplierChanged(gameTime, selfScoreMultiplier));
        }
    }

    /// <summary>
    /// The self finish time is stored in every mode; only the recorded event depends on multiplayer
    /// and isRecording.
    /// </summary>
    public void recordTargetFinished()
    {
        multiplayerSelfFinishTime = gameTime;
        if (ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataFinished(gameTime));
        }
    }

    public void recordNitroChanged(bool isOn)
    {
        if (ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataNitroChanged(gameTime, isOn));
        }
    }

    /// <summary>
    /// Uses one ticket and puts the car back on the road. The raised count blocks a further ticket
    /// continue in this run.
    /// </summary>
    public void playerContinuesWithTicket()
    {
        ticketContinueCount++;
        DataController.instance.tickets -= 1;
        carController.realignCar();
    }

    /// <summary>
    /// Both calls are delayed by 1 s. resetProperties cancels the pending displayGameOver if a
    /// restart happens first.
    /// </summary>
    public void endGame()
    {
        //Invoke Methods
        carController.Invoke("stopCar", 1);
        Invoke("displayGameOver", 1);
    }

    /// <summary>
    /// Any crash ends front lift and nitro and marks the car crashed. The car is realigned after
    /// 1.5 s if it had an extra life, in multiplayer, or in a racing mode other than NoCrash; the
    /// extra life is used up. Otherwise non-racing runs with a continue left show the extra-life
    /// screen, NoCrash races are lost after 1 s, and the rest end the game.
    /// </summary>
    public void playerMadeCrash(CollisionType collisionType)
    {
        if (isfrontLiftActive)
        {
            endfrontLift();
        }

        endNitro();
        
        crashCount += 1;

        carController.carStatus = CarStatus.CRASHED;

        if (carController.hasExtraLife || ApplicationController.currentGameType == GameType.Multiplayer
            || (ApplicationController.currentGameType == GameType.Racing && racingController.currentRace.raceMode != RaceMode.NoCrash))
        {
            carController.hasExtraLife = false;
            carController.Invoke("realignCar", 1.5f);
        }
        else
        {
            if (ApplicationController.currentGameType != GameType.Racing && ticketContinueCount < ticketContinueLimit)
            {
                //Display extra life
                extraLifeUIController.display();
            }
            else if (ApplicationController.currentGameType == GameType.Racing)
            {
                //Game Over
                racingUIController.Invoke("lostRacingDelayed", 1);
            }
            else
            {
                //End Game
                endGame();
            }
        }
    }

    /// <summary>
    /// Takes the final values at pause time, freezes scaled time and sets PAUSED. The PAUSED status
    /// stays until the countdown started by resumeButtonClicked ends in screenTimerEnded.
    /// </summary>
    public void pauseButtonClicked()
    {
        prepareFinalValues();


        Time.timeScale = 0;


        gameStatus = GameStatus.PAUSED;

        //Display pause
        PauseController.instance.display();

        if (gamePaused != null) gamePaused();
    }

    public void resumeButtonClicked()
    {
        InGameController.instance.startTimer();
        PauseController.instance.hide();
    }

    void settingsButtonClicked()
    {
        SettingsController.display();
    }

    /// <summary>
    /// The field check stops a second countdown from starting while one is running.
    /// hideConnectionLost cancels it on reconnection.
    /// </summary>
    private void displayConnectionLostAndEndGame()
    {
        if (connectionLostEnumerator != null)
        {
            return;
        }

        connectionLostEnumerator = displayConnectionLostAndEndGameEnumerator();
        StartCoroutine(connectionLostEnumerator);
    }

    private void hideConnectionLost()
    {
        if (connectionLostEnumerator == null)
        {
            return;
        }

        StopCoroutine(connectionLostEnumerator);
        connectionLostLabel.SetActive(false);

        connectionLostEnumerator = null;
    }

    /// <summary>
    /// Shows the label for 4 seconds, then clears the field before ending the game, so a later loss
    /// can start a new countdown.
    /// </summary>
    private IEnumerator displayConnectionLostAndEndGameEnumerator()
    {
        connectionLostLabel.SetActive(true);

        yield return new WaitForSeconds(4);

        connectionLostLabel.SetActive(false);

        connectionLostEnumerator = null;

        endMultiplayerGameWithDisconnect();
    }

    /// <summary>
    /// Freezes time and offers only an OK button leading to homeButtonClicked, which sets the time
    /// scale back to 1 before loading the menu.
    /// </summary>
    private void endMultiplayerGameWithDisconnect()
    {
        gameStatus = GameStatus.GAMEOVER;

        Time.timeScale = 0;
        PopupController.display(ScriptLocalization.connectionlost, ScriptLocalization.youaredisconnected);
        PopupController.addButton(ScriptLocalization.ok, homeButtonClicked, PopupButtonColor.YELLOW);
    }

    /// <summary>
    /// The bet is checked before asking: without enough coins the player may go to the store
    /// through the main menu. A rematch is only sent within 10 real seconds of this player's
    /// finish; after that the popup reports the opponent as rejecting. On success the bet is
    /// charged and the game scene is reloaded.
    /// </summary>
    private void requestMultiplayerRematch()
    {
        if (DataController.instance.coins < MultiplayerConnection.SelectedRoomType.Bet)
        {
            PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforroom);
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(ScriptLocalization.yes, () =>
            {
                ApplicationController.shouldForwardToStore = true;
                LoadingController.display(false);
                Application.LoadLevel("mainmenu");
            }, PopupButtonColor.YELLOW);
        }
        else
        {
            if(Time.realtimeSinceStartup - 10 < multiplayerRealFinishTime)
            {
                waitingOpponentGO.SetActive(true);
                rematchEnumerator = MultiplayerConnection.Instance.RematchOpponent((isSuccess, gameData) =>
                {
                    waitingOpponentGO.SetActive(false);

                    if (isSuccess)
                    {
                        DataController.instance.removeCoins(MultiplayerConnection.SelectedRoomType.Bet, CoinTransactionType.MULTIPLAYERBET);
                        LoadingController.display(false);
                        Application.LoadLevel("game");
                    }
                    else
                    {
                        PopupController.display(ScriptLocalization.warning, ScriptLocalization.opponentrejected);
                        PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
                    }
                });
                StartCoroutine(rematchEnumerator);
            }
            else
            {
                PopupController.display(ScriptLocalization.warning, ScriptLocalization.opponentrejected);
                PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            }
        }
    }

    /// <summary>
    /// Offers a simulated rematch from the opponent after a random 2 to 4 second wait. It is
    /// skipped if this player has already requested one. The offer appears only when both finish
    /// times differ by less than rematchMaxDiff and a random value from 0 to 100 falls below
    /// rematchPercent. Example: times of 61.2 and 62.0 differ by 0.8.
    /// </summary>
    private IEnumerator ShouldOpponentAskRematch()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));

        if (rematchEnumerator != null)
        {
            yield break;
        }


        if (multiplayerOpponentFinishTime > 0 && Math.Abs(multiplayerOpponentFinishTime - multiplayerSelfFinishTime) < ApplicationController.instance.syncedData.rematchMaxDiff
            && UnityEngine.Random.Range(0, nearPassScore) < ApplicationController.instance.syncedData.rematchPercent)
        {
            PopupController.display(ScriptLocalization.rematch, ScriptLocalization.rematchoffer.Replace("%1", MultiplayerConnection.GameData.Opponent.Name));
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(ScriptLocalization.yes, () =>
            {
                // Accepting the offer checks the coins again. On success the bet is charged and
                // the game scene reloads; on failure loading is hidden and an error popup is
                // shown.
                if (DataController.instance.coins < MultiplayerConnection.SelectedRoomType.Bet)
                {
                    PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforroom);
                    PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
                    PopupController.addButton(ScriptLocalization.yes, () =>
                    {
                        ApplicationController.shouldForwardToStore = true;
                        LoadingController.display(false);
                        Application.LoadLevel("mainmenu");
                    }, PopupButtonColor.YELLOW);
                }
                else
                {
                    LoadingController.display(false);
                    opponentRematchEnumerator = MultiplayerConnection.Instance.RematchOpponent((isSuccess, gameData) =>
                    {
                        if (isSuccess)
                        {
                            DataController.instance.removeCoins(MultiplayerConnection.SelectedRoomType.Bet, CoinTransactionType.MULTIPLAYERBET);
                            Application.LoadLevel("game");
                        }
                        else
                        {
                            LoadingController.hide();
                            PopupController.display(ScriptLocalization.error, ScriptLocalization.unknownerror);
                            PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
                        }
                    });
                    StartCoroutine(opponentRematchEnumerator);
                }
            }, PopupButtonColor.YELLOW);
        }
    }

    /// <summary>
    /// Hides the waiting overlay, clears the connection's rematch request flag and stops the
    /// pending rematch coroutine, if any.
    /// </summary>
    public void rematchCancelButtonClicked()
    {
        waitingOpponentGO.SetActive(false);
        MultiplayerConnection.IsRematchRequested = false;
        if (rematchEnumerator != null)
        {
            StopCoroutine(rematchEnumerator);
            rematchEnumerator = null;
        }
    }

    /// <summary>
    /// In multiplayer, restart means a rematch, which is allowed only after the opponent's finish
    /// has arrived. Elsewhere a paused game asks for confirmation before restarting, while a
    /// finished game restarts at once. Both paths set STARTING, raise gameRestarted and run
    /// playAgain before showing the in-game UI again.
    /// </summary>
    void restartButtonClicked()
    {
        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if (multiplayerOpponentFinishTime > 0)
            {
                requestMultiplayerRematch();
            }
            else
            {
                PopupController.display(ScriptLocalization.warning, ScriptLocalization.pleasewaitopponent);
                PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            }
        }
        else
        {
            if (gameStatus == GameStatus.PAUSED)
            {
                //Pausing game instead of after game over
                PopupController.display(ScriptLocalization.pleaseconfirm, ScriptLocalization.areyousuretorestart);
                PopupController.addButton(ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
                PopupController.addButton(ScriptLocalization.yes, () =>
                {
                    PauseController.instance.hide();
                    gameStatus = GameStatus.STARTING;
                    if (gameRestarted != null) gameRestarted();
                    playAgain();
                    inGameController.displayUI();
                    Analytics.LogEvent("Game Restarted", ApplicationController.currentGameType.ToString(), "Game is not Over");
                }, PopupButtonColor.YELLOW);
            }
            else
            {
                //AfterGameOver
                gameOverController.hideGameOverScreen();
                gameStatus = GameStatus.STARTING;
                if (gameRestarted != null) gameRestarted();
                playAgain();
                inGameController.displayUI();
                    Analytics.LogEvent("Game Restarted", ApplicationController.currentGameType.ToString(), "Game Over");
            }
        }
    }

    /// <summary>
    /// Time scale is set back to 1 before leaving, since pause, tutorials and disconnects may have
    /// frozen it. An unfinished multiplayer game is saved through SaveGame first, and the menu is
    /// told to open the rooms screen.
    /// </summary>
    void homeButtonClicked()
    {
        ApplicationController.hideBanner();
        
        Time.timeScale = 1;

        LoadingController.display(false);

        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if (gameStatus != GameStatus.GAMEOVER)
            {
                MultiplayerConnection.Instance.SaveGame(null, null, false, false);
            }
            ApplicationController.shouldForwardToRooms = true;
        }

        Tools.disableConnectionMonitor();

        if (gameStatus == GameStatus.PAUSED)
        {
            Analytics.LogEvent("Game Abandoned", ApplicationController.currentGameType.ToString(), "Game is not Over");
        }
        else
        {
            Analytics.LogEvent("Game Abandoned", ApplicationController.currentGameType.ToString(), "Game Over");
        }
        Application.LoadLevel("mainmenu");
    }

    void garageClicked()
    {
        ApplicationController.hideBanner();
        Time.timeScale = 1;

        LoadingController.display(false);

        ApplicationController.shouldForwardToGarage = true;
        Application.LoadLevel("mainmenu");
    }

    /// <summary>
    /// Same exit path as home, but the menu is told to open the race list for normal racing and the
    /// map otherwise, based on RacingController's current racing type.
    /// </summary>
    void nextButtonClicked()
    {
        ApplicationController.hideBanner();
        
        Time.timeScale = 1;

        LoadingController.display(false);

        if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if (gameStatus != GameStatus.GAMEOVER)
            {
                MultiplayerConnection.Instance.SaveGame(null, null, false, false);
            }
            ApplicationController.shouldForwardToRooms = true;
        }

        Tools.disableConnectionMonitor();

        if (RacingController.instance.currentRacingType == RacingType.NormalRacing)
        {
            ApplicationController.shouldForwardToRaces = true;
        }
        else
        {
            ApplicationController.shouldForwardToMap = true;
        }

        Application.LoadLevel("mainmenu");
    }

    /// <summary>
    /// When the player is not signed in, showing the leaderboards is deferred: the task is stored
    /// and authenticationSucceeded performs it after sign-in.
    /// </summary>
    private void highScoresClicked()
    {
        if (PGS.IsSignedIn)
        {
            PGS.ShowLeaderboards();
        }
        else
        {
            taskAfterSignIn = TaskAfterSignIn.DISPLAYLEADERBOARDS;
            PGS.SignIn();
        }
    }

    /// <summary>
    /// XP is about one thirtieth of the score, truncated: a score of 3000 gives (int)(99.9) = 99.
    /// </summary>
    private void prepareFinalValues()
    {
        finalDistance = carController.getDistance();
        finalScore = selfScore;
        finalEliminatedPolice = eliminatedPolice;
        finalXP = (int)(selfScore * 0.0333f);
    }

    /// <summary>
    /// Runs after the 1 s delay from endGame. It takes the final values, sets GAMEOVER, raises
    /// gameEnded and swaps the in-game UI for the game-over screen.
    /// </summary>
    public void displayGameOver()
    {
        prepareFinalValues();

        gameStatus = GameStatus.GAMEOVER;

        if (gameEnded != null) gameEnded();

        inGameController.hideUI();

        gameOverController.displayGameOverScreen();

        SoundController.instance.fadeOutMusicVolume();
    }

    /// <summary>
    /// Racing counterpart of displayGameOver. It shows the flag and the race-end UI and does not
    /// call prepareFinalValues.
    /// </summary>
    public void displayRaceEnd()
    {
        gameStatus = GameStatus.GAMEOVER;

        if (gameEnded != null) gameEnded();

        inGameController.hideUI();

        displayFlagAnimation();

        racingUIController.displayRaceEnd();

        SoundController.instance.fadeOutMusicVolume();
    }

    /// <summary>
    /// Awards nearPassScore times the current multiplier before raising the multiplier. Example: at
    /// multiplier 3 the pass shows and adds 300 and the multiplier becomes 4. It also logs the
    /// change for the opponent's replay, adds 0.5 s of nitro up to capacity outside NoNitro races,
    /// and may open the nitro tutorial.
    /// </summary>
    public static void playerMadeNearPass(float direction)
    {
        lastSelfNearPassTime = Time.time;

        //Close call display animation
        InGameController.instance.playNearMissAnimation(direction, (int)(nearPassScore * selfScoreMultiplier));

        selfScore += nearPassScore * selfScoreMultiplier;

        selfScoreMultiplier += 1;
        instance.recordMultiplierChange();

        if (selfScoreMultiplier > maxScoreMultiplier)
        {
            maxScoreMultiplier = selfScoreMultiplier;
        }

        if(ApplicationController.currentGameType != GameType.Racing || RacingController.instance.currentRace.raceMode != RaceMode.NoNitro)
        {
            nitroTimeLeft = Mathf.Min(nitroTimeLeft + 0.5f, nitroTotalTime);
        }

        if(nitroTotalTime > 0)
        {
            if (willDisplayTutorialForNitro)
            {
                willDisplayTutorialForNitro = false;
                Time.timeScale = 0;
                TutorialController.displayNitro();
            }
        }

        //Activate nitro if it is still held down
        if(isNitroDown && !isNitroActive)
        {
            instance.nitroPressed();
        }

        finalNearPassCount += 1;
    }

    public static float getFinalScore()
    {
        return finalScore;
    }

    public static int getFinalXP()
    {
        return finalXP;
    }

    public static float getFinalMaxSpeed()
    {
        return finalMaxSpeed;
    }

    public static float getFinalDistance()
    {
        return finalDistance;
    }

    public static int getFinalNearPass()
    {
        return finalNearPassCount;
    }

    /// <summary>
    /// Durations are formatted with one decimal place, and the police count with none.
    /// </summary>
    public static string getFinalHighSpeed()
    {
        return finalHighspeedDuration.ToString("0.0");
    }

    public static string getFinalFrontLift()
    {
        return finalFrontliftDuration.ToString("0.0");
    }

    public static string getFinalWrongLane()
    {
        return finalWrongLaneDuration.ToString("0.0");
    }

    public static string getFinalEliminate()
    {
        return finalEliminatedPolice.ToString("0");
    }

    /// <summary>
    /// One coin per 100 points, truncated: 2550 points give 25 coins.
    /// </summary>
    public static int getFinalScoreCoins()
    {
        return (int)(finalScore * 0.01f);
    }

    public static int getFinalEliminateCoins()
    {
        return finalEliminatedPolice * 100;
    }

    /// <summary>
    /// Distance coins are finalDistance times 100, truncated: a distance of 2.5 gives 250 coins.
    /// </summary>
    public static int getFinalDistanceCoins()
    {
        return (int)(finalDistance * nearPassScore);
    }

    public static int getFinalNearPassCoins()
    {
        return (int)(finalNearPassCount * 20);
    }

    public static int getFinalHighSpeedCoins()
    {
        return (int)(finalHighspeedDuration * 10);
    }

    public static int getFinalFrontLiftCoins()
    {
        return (int)(finalFrontliftDuration * 30);
    }

    public static int getFinalWrongLaneCoins()
    {
        return (int)(finalWrongLaneDuration * 4);
    }

    /// <summary>
    /// Sums the distance, near pass, high speed, front lift, wrong lane and police coins;
    /// getFinalScoreCoins is not part of this total.
    /// </summary>
    public static int getFinalTotalCoins()
    {
        return getFinalDistanceCoins() + getFinalNearPassCoins() + getFinalHighSpeedCoins() + getFinalFrontLiftCoins() + getFinalWrongLaneCoins() + getFinalEliminateCoins();
    }

    /// <summary>
    /// Sets the extra-time flag and raises the matching event with a null check;
    /// extraTimeRoadStarted below does the reverse.
    /// </summary>
    public static void extraTimeRoadEnded()
    {
        isInExtraTime = false;
        if (extraTimeEnded != null) extraTimeEnded();
    }

    public static void extraTimeRoadStarted()
    {
        isInExtraTime = true;
        if (extraTimeStarted != null) extraTimeStarted();
    }
}
