/*
 * Shows the loading screens. display opens either the plain loading container or, for a race,
 * fills and opens the racing container, and hide closes all of them. isOpen reports whether either
 * container is active. setRacers copies into the RacerLoadingUI slots the current race's prize,
 * localized title and comment, the player's avatar, level, PR and rendered car photo, and each
 * opponent's details.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[System.Serializable]
public class RacerLoadingUI {
    public GameObject container;
    public Text name;
    public Image stars;
    public Text level;
    public Image photo;
    public Image flag;
    public Image car;
    public Text pr;
}

public class LoadingController : MonoBehaviour {
    public GameObject loadingContainer;
    public GameObject racingContainer;
    public GameObject flagContainer;
    public GameObject vsContainer;
    public Text prize;
    public Text title;
    public Text comment;
    public Sprite star;
    public RawImage playerCar;
    public RacerLoadingUI player;
    public RacerLoadingUI[] opponents;
    
    private static LoadingController _instance;

    public static bool isOpen {
        get {
            return instance.loadingContainer.activeSelf || instance.racingContainer.activeSelf;
        }
    }
    
    #region Pro

    public static LoadingController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<LoadingController>();
            }
            
            return _instance;
        }
    }

    #endregion

    private void Awake () {
        _instance = this;
	}

    #region Displaying

    public static void display(bool isRace = false) {
        if (instance.flagContainer != null) instance.flagContainer.SetActive(true);
        // The racer slots are filled before the container becomes visible.
        if (isRace) {
            instance.setRacers();
            instance.racingContainer.SetActive(true);
        } else {
            instance.loadingContainer.SetActive(true);    
        }
    }
    
    public static void hide() {
        instance.loadingContainer.SetActive(false);

        if (instance.racingContainer != null) instance.racingContainer.SetActive(false);
        if (instance.flagContainer != null) instance.flagContainer.SetActive(false);
    }

    #endregion

    #region UI setup

    private void setRacers() {
        prize.text = RacingController.instance.currentRace.prizeCoin.ToString( "N0" );
        // The localization keys are built from the lower-cased enum name of raceMode.
        title.text = ScriptLocalization.Get( "race_opt_" + RacingController.instance.currentRace.raceMode.ToString().ToLower() );
        comment.text = ScriptLocalization.Get( "race_comment_" + RacingController.instance.currentRace.raceMode.ToString().ToLower() );
        // The vs panel appears only when the race has at least one opponent.
        vsContainer.SetActive(RacingController.instance.currentRace.racers.Length > 0);
        
        RacerData myData = RacingController.instance.getPlayerData();
        player.container.SetActive(true);
        player.photo.sprite = myData.avatar.avatar;
        player.name.text = myData.avatar.name;
        player.flag.sprite = myData.avatar.flag;
        player.level.text = ScriptLocalization.Level + " " + DataController.instance.playerLevel;
        player.stars.sprite = star;
        player.stars.SetNativeSize();
        player.pr.text = ApplicationController.getCarWithModel(ApplicationController.playerCar).currentPR.ToString();

        // The rendered texture is also stored in ApplicationController.playerCarPhoto.
        ApplicationController.playerCarPhoto = MultiPlayerRenderCamera.instance.getCarTexture(ApplicationController.playerCar);
        playerCar.texture = ApplicationController.playerCarPhoto;
        
        // All opponent slots are hidden first so that slots beyond this race's racer count stay
        // empty. There must be at least as many slots as racers.
        for (int i = 0; i < opponents.Length; i++) {
            opponents[i].container.SetActive(false);
        }

        for (int i = 0; i < RacingController.instance.currentRace.racers.Length; i++) {
            RacerData data = RacingController.instance.getRacerDataFromName(RacingController.instance.currentRace.racers[i]);
            opponents[i].container.SetActive(true);
            opponents[i].name.text = data.avatar.name.ToString();
            opponents[i].stars.sprite = data.stars;
            opponents[i].stars.SetNativeSize();
            opponents[i].level.text = string.Empty;
            opponents[i].photo.sprite = data.avatar.avatar;
            opponents[i].flag.sprite = data.avatar.flag;
            // The shown PR adds the race difficulty times 70, rounded; for example, difficulty 0.5
            // and a vehiclePR of 400 show 435.
            opponents[i].pr.text = (data.vehiclePR + Mathf.RoundToInt(RacingController.instance.currentRace.difficulty * 70f)).ToString();
            opponents[i].car.sprite = data.vehiclePhoto;
        }
    }
    
    #endregion
}
