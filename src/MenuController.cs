using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main menu: opens the screen for menuState or a forwarded one, then runs the queued startup screens.
/// </summary>
public class MenuController : MonoBehaviour {
    public GameObject playNowContainer;
    public GameObject starterPackIcon;

    /// <summary>
    /// Static, so it outlives scene loads; the game scene sets INGAME.
    /// </summary>
    public static MenuState menuState;

    private Queue<System.Action> startupActions = new Queue<System.Action>();
    private bool homeShown;

    private static MenuController _instance;

    public static MenuController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<MenuController>();
            }
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
        // Set early so menu bikes (CarController) do not run game logic.
        menuState = MenuState.PLAYNOWSCREEN;
    }

    private void Start() {
        bool toRaces = ApplicationController.shouldForwardToRaces;
        bool toGarage = ApplicationController.shouldForwardToGarage;
        bool toStore = ApplicationController.shouldForwardToStore;
        if (ApplicationController.shouldForwardToMap || ApplicationController.shouldForwardToRooms || toRaces) {
            menuState = MenuState.MODESELECT;
        }
        ApplicationController.shouldForwardToRaces = false;
        ApplicationController.shouldForwardToMap = false;
        ApplicationController.shouldForwardToRooms = false;
        ApplicationController.shouldForwardToGarage = false;
        ApplicationController.shouldForwardToStore = false;

        if (toRaces) {
            playNowContainer.SetActive(false);
            MapController.instance.display(true);
        } else {
            displayActiveScreen();
        }
        if (toGarage) GarageController.instance.display();
        if (toStore) StoreController.instance.display(StoreTypes.Coin);
        // The screens' Buy labels follow once billing has answered.
        ApplicationController.queryPrices();

        // Startup screens, one after the other.
        if (DataController.instance.shouldDisplayTrainerForScenario) {
            startupActions.Enqueue(() => {
                TrainerController.display(TrainingTypes.Scenario);
                StartCoroutine(executeNextWhenClosed(TrainerController.instance.container));
            });
        }
        if (DailyBonusController.canClaimBonus) {
            // DailyBonusController.hide moves the queue on.
            startupActions.Enqueue(() => DailyBonusController.display());
        }
        if (isStarterPackOfferRunning()) {
            startupActions.Enqueue(() => {
                StarterPackController.display();
                StartCoroutine(executeNextWhenClosed(StarterPackController.instance.container));
            });
        }
        executeNextStartupAction();
    }

    public static void executeNextStartupAction() {
        if (instance.startupActions.Count > 0) {
            instance.startupActions.Dequeue()();
        }
    }

    private IEnumerator executeNextWhenClosed(GameObject screen) {
        while (!screen.activeSelf) yield return null;
        while (screen.activeSelf) yield return null;
        executeNextStartupAction();
    }

    public void displayActiveScreen() {
        playNowContainer.SetActive(menuState == MenuState.PLAYNOWSCREEN);
        if (menuState == MenuState.PLAYNOWSCREEN) {
            SharedMenusController.instance.displayCarArea();
            displayStarterPackIcon();
            // Shown again: the bike rides back in and the level carousel turns to the level chosen on the map. The
            // first time, both do that in their own Start.
            if (homeShown) {
                FindObjectOfType<RoadCameraController>().ShowMoto();
                FindObjectOfType<ScrollSnap>().GotoLevel(DataController.instance.selectedLevel);
            }
            homeShown = true;
        } else if (menuState == MenuState.MODESELECT) {
            MapController.instance.display();
        } else if (menuState == MenuState.CUSTOMIZE) {
            CustomizeUIController.instance.display();
        }
    }

    /// <summary>
    /// The icon that reopens the starter pack shows while its offer runs.
    /// </summary>
    public void displayStarterPackIcon() {
        starterPackIcon.SetActive(isStarterPackOfferRunning());
    }

    private static bool isStarterPackOfferRunning() {
        if (ApplicationController.instance.syncedData.starterPack == null) {
            return false;
        }
        int now = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
        return DataController.instance.installTimeStamp + ApplicationController.instance.syncedData.starterPack.duration - now >= 1;
    }

    public void buttonPlayClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        menuState = MenuState.MODESELECT;
        displayActiveScreen();
        FindObjectOfType<RoadCameraController>().GoMoto();
    }
}
