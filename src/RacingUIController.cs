/*
 * Runs the race HUD and the results panel for the player and the AI racers. Start disables the
 * component outside racing games. Otherwise SetPlayers clones a list row, a screen pointer and a
 * progress-bar marker for each racer, and resetRace sets them to their start state. Each frame,
 * positions are ranked by the distance reported by the player's car controller or by each AI
 * controller, then the markers and pointers move, and timed and elimination races count down a
 * timer. A finish, a timeout or an elimination leads to endRacing, which settles final positions,
 * times and the win and bonus flags before GameController is told to show the race end.
 */
using UnityEngine;
using UnityEngine.UI;
using GarnodorTools;

public class RacingUIController : MonoBehaviour {

    /// <summary>
    /// X offset of a progress marker at the finish: a marker's x is this value times the fraction
    /// of the race distance covered.
    /// </summary>
    private const float progressBarSize = 254;

    [Header("Race End UI")]
    public GameObject raceEndContainer;
    public GameObject particles;
    public GameObject winnerLabel;
    public GameObject loserLabel;
    public GameObject skipLabel;

    public GameObject vsGO;
    public GameObject racersGO;
    /// <summary>
    /// One result panel per racer, filled in racerCursors index order, so it needs at least as many
    /// entries as there are racers.
    /// </summary>
    public GameObject[] raceResults;

    /// <summary>
    /// Indexed by finalPos - 1, so it needs one sprite for every possible finishing position.
    /// </summary>
    public Sprite[] numberSprites;
    public Sprite starSprite;


    [Header("Racing UI")]
    public GameObject racingContainer;
    public GameObject racingProgress;
    public GameObject racerCursor;
    /// <summary>
    /// listItem, racerCursor and progressPoint are templates: SetPlayers clones each one per racer
    /// and then hides the original.
    /// </summary>
    public GameObject listItem;
    public GameObject progressPoint;
    public GameObject progressEnd;
    public GameObject position;
    public GameObject timerContainer;
    public Text timerLabel;
    public Text playerPosition;
    public Text messageLabel;
    public Sprite playerPointer;

    /// <summary>
    /// Index 0 is the player. Index i above 0 is currentRace.racers[i - 1].
    /// </summary>
    private RacerCursor[] racerCursors;
    /// <summary>
    /// Compared against getDistance() * 1000. A value of zero or less means there is no finish: the
    /// progress bar then centres on the player.
    /// </summary>
    private float totalRaceDistance;
    /// <summary>
    /// Cached when the player's cursor updates. Index 0 is processed first each frame, so AI
    /// markers placed in the same frame read this frame's value.
    /// </summary>
    private float playerDistance;

    /// <summary>
    /// raceTime is the length of one countdown period. raceTimer is the time left in the current
    /// period.
    /// </summary>
    private float raceTime;
    private float raceTimer;

    private Transform cameraTransform;
    private Camera mainCamera;

    /// <summary>
    /// Set by endRacing and read when the results panel is built.
    /// </summary>
    [HideInInspector]
    public static bool isWin = false;
    [HideInInspector]
    public static bool isBonus = false;

    private CarController carController;
    private RaceMode raceMode;

    /// <summary>
    /// True while the results container is active. It goes through instance, so it also works
    /// before Start has assigned _instance.
    /// </summary>
    public static bool isOpen
    {
        get
        {
            return instance.raceEndContainer.activeSelf;
        }
    }

    private static RacingUIController _instance;
    /// <summary>
    /// Lazily finds the scene's controller on first access and caches it.
    /// </summary>
    public static RacingUIController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<RacingUIController>();
            }
            return _instance;
        }
    }

    private void Start()
    {
        // Assigned before the game-type check, so instance resolves even when the component is
        // then disabled.
        _instance = this;
        if (ApplicationController.currentGameType != GameType.Racing)
        {
            // Disabled here, SetPlayers never runs and racerCursors stays unset, so Update must
            // not run either.
            this.enabled = false;
        }
        else
        {
            cameraTransform = Camera.main.transform;
            mainCamera = Camera.main;

            carController = GameController.carController;

            racingContainer.SetActive(true);

            raceMode = RacingController.instance.currentRace.raceMode;

            SetPlayers();
        }
    }

    /// <summary>
    /// Builds one RacerCursor per racer, from the last index down to 0. Clones are appended as last
    /// siblings, so the row for the highest index becomes the first list row.
    /// </summary>
    private void SetPlayers()
    {
        // One slot for each AI racer plus one for the player.
        racerCursors = new RacerCursor[RacingController.instance.currentRace.racers.Length + 1];

        for (int i = racerCursors.Length - 1; i >= 0; i--)
        {
            GameObject listGO = (GameObject)Instantiate(listItem);
            listGO.transform.SetParent(listItem.transform.parent);
            listGO.transform.localScale = Vector3.one;
            listGO.SetActive(true);

            GameObject cursor = (GameObject)Instantiate(racerCursor);
            cursor.transform.SetParent(racerCursor.transform.parent);
            cursor.transform.localScale = Vector3.one;
            cursor.SetActive(true);

            GameObject pp = (GameObject)Instantiate(progressPoint);
            pp.transform.SetParent(progressPoint.transform.parent);
            pp.transform.localScale = Vector3.one;
            // Markers start at the bar's origin and are positioned each frame by UpdateCursor.
            pp.transform.localPosition = Vector3.zero;
            pp.SetActive(true);

            racerCursors[i] = new RacerCursor();
            racerCursors[i].id = i;

            if (i == 0)
            {
                RacerData data = RacingController.instance.getPlayerData();

                racerCursors[i].label = RacerLabels.Player;
                racerCursors[i].name = data.avatar.name;

                GetChild.Text(listGO, "name").color = GameColors.racePlayerColor;
                GetChild.Text(listGO, "position").color = GameColors.racePlayerColor;
                GetChild.Image(listGO, "left_bg").color = GameColors.racePlayerColor;
                GetChild.Image(listGO, "right_bg").color = GameColors.racePlayerColor;

                GetChild.Image(listGO, "photo").sprite = data.avatar.photo;
                // The player's row is given a wider preferred width of 350.
                listGO.GetComponent<LayoutElement>().preferredWidth = 350;

                // Only the player's marker uses the playerPointer sprite at native size.
                pp.GetComponent<Image>().sprite = playerPointer;
                pp.GetComponent<Image>().SetNativeSize();
                pp.GetComponent<Image>().color = GameColors.racePlayerColor;

            }
            else
            {
                racerCursors[i].label = RacingController.instance.currentRace.racers[i - 1];
                racerCursors[i].name = RacingController.instance.getRacerDataFromName(racerCursors[i].label).avatar.name;

                GetChild.Text(listGO, "position").text = (i + 1).ToString();

                racerCursors[i].aiController = RacingController.instance.getAiControllerForRacer(racerCursors[i].label);

                GetChild.Image(listGO, "photo").sprite = RacingController.instance.getRacerDataFromName(racerCursors[i].label).avatar.photo;
                GetChild.Image(cursor, "photo").sprite = RacingController.instance.getRacerDataFromName(racerCursors[i].label).avatar.photo;
            }

            GetChild.Text(listGO, "name").text = racerCursors[i].name;
            racerCursors[i].cursorRect = cursor.GetComponent<RectTransform>();
            racerCursors[i].listRect = listGO.GetComponent<RectTransform>();
            racerCursors[i].listFlag = GetChild.Object(listGO, "flag");
            racerCursors[i].listCross = GetChild.Object(listGO, "cross");
            racerCursors[i].listPos = GetChild.Text(listGO, "position");
            racerCursors[i].progressPoint = pp.GetComponent<RectTransform>();
            // Starting labels count from the back. With 4 racers, index 0 (the player) shows "4"
            // and index 3 shows "1", which matches the sibling order the loop produces.
            racerCursors[i].listPos.text = (racerCursors.Length - i).ToString();
        }

        // Templates are hidden after cloning so only the clones show.
        listItem.SetActive(false);
        racerCursor.SetActive(false);
        progressPoint.SetActive(false);

        racingProgress.SetActive(true);
        progressEnd.SetActive(true);

        resetRace();

        Analytics.LogEvent("Racing" + ApplicationController.currentLevelType.ToString(), "Race " + RacingController.instance.currentRace.id, "Started");
    }


    /// <summary>
    /// Public so a race can be reset again. It restores timers, panel visibility and every cursor's
    /// end state, plus the row colours that an elimination changes.
    /// </summary>
    public void resetRace()
    {
        // Placeholder until UpdateRacerCursors computes the first real position.
        playerPosition.text = "0";

        totalRaceDistance = RacingController.instance.currentRace.distance;
        // Elimination has no finish line, so the end marker is hidden and the timer counts one
        // elimination interval. Timed hides the position display. Other modes have no timer.
        if (raceMode == RaceMode.Elimination)
        {
            position.SetActive(true);
            progressEnd.SetActive(false);

            raceTime = RacingController.instance.currentRace.time;
            raceTimer = raceTime;

            timerContainer.SetActive(true);
            timerLabel.text = timeToString(raceTime);
        }
        else if (raceMode == RaceMode.Timed)
        {
            position.SetActive(false);

            raceTime = RacingController.instance.currentRace.time;
            raceTimer = raceTime;

            timerContainer.SetActive(true);
            timerLabel.text = timeToString(raceTime);
        }
        else
        {
            position.SetActive(true);
            timerContainer.SetActive(false);
        }

        for (int i = racerCursors.Length - 1; i >= 0; i--)
        {
            racerCursors[i].raceEnded = false;
            racerCursors[i].eliminated = false;
            racerCursors[i].finalPos = 0;
            racerCursors[i].finalTime = 0;
            // Parks the pointer far below the screen until the first UpdateCursor sets its anchors
            // and offset.
            racerCursors[i].cursorRect.anchoredPosition = new Vector3(0f, -5000f, 0f);
            racerCursors[i].listCross.SetActive(false);
            racerCursors[i].listFlag.SetActive(false);
            racerCursors[i].progressPoint.gameObject.SetActive(true);
            racerCursors[i].cursorRect.gameObject.SetActive(true);

            if (racerCursors[i].label == RacerLabels.Player)
            {
                GetChild.Text(racerCursors[i].listRect.gameObject, "name").color = GameColors.racePlayerColor;
                GetChild.Text(racerCursors[i].listRect.gameObject, "position").color = GameColors.racePlayerColor;
                GetChild.Image(racerCursors[i].listRect.gameObject, "left_bg").color = GameColors.racePlayerColor;
                GetChild.Image(racerCursors[i].listRect.gameObject, "right_bg").color = GameColors.racePlayerColor;
            }
            else
            {
                GetChild.Text(racerCursors[i].listRect.gameObject, "name").color = Color.white;
                GetChild.Text(racerCursors[i].listRect.gameObject, "position").color = Color.white;
                GetChild.Image(racerCursors[i].listRect.gameObject, "left_bg").color = Color.white;
                GetChild.Image(racerCursors[i].listRect.gameObject, "right_bg").color = Color.white;
            }
        }
    }

    /// <summary>
    /// Cursors and the list update every frame whatever the game status. Only the countdown waits
    /// for INGAME.
    /// </summary>
    private void Update()
    {
        UpdateRacerCursors();

        if (GameController.gameStatus != GameStatus.INGAME)
            return;

        if (raceMode == RaceMode.Timed || raceMode == RaceMode.Elimination)
        {
            UpdateTimer();
        }
    }

    /// <summary>
    /// Works out which world z range is visible on the plane y = 1. It assumes the camera faces +z,
    /// pitched down by eulerAngles.x.
    /// </summary>
    private void UpdateRacerCursors()
    {
        // The lower frustum edge is (90 - pitch - fov/2) degrees from vertical, and its tangent
        // times the camera's height above y = 1 gives the z where that edge meets the plane.
        // Camera at y=11, z=0, pitch 40, fov 60: tan 20° × 10 ≈ 3.64.
        float cameraNearZ = Mathf.Tan((90f - cameraTransform.eulerAngles.x - mainCamera.fieldOfView / 2) * Mathf.Deg2Rad) * (cameraTransform.position.y - 1) + cameraTransform.position.z;
        float cameraFarZ = float.PositiveInfinity;
        // The far limit is finite only when the upper frustum edge also points down. With the same
        // camera: tan 80° × 10 ≈ 56.7. With pitch 30 and fov 60 it stays infinite.
        if (cameraTransform.eulerAngles.x - mainCamera.fieldOfView / 2 > 0)
            cameraFarZ = Mathf.Tan((90f - cameraTransform.eulerAngles.x + mainCamera.fieldOfView / 2) * Mathf.Deg2Rad) * (cameraTransform.position.y - 1) + cameraTransform.position.z;

        // The player's position label stops updating once the player has finished or been
        // eliminated, so it keeps its final value.
        if (!racerCursors[0].raceEnded && !racerCursors[0].eliminated)
            playerPosition.text = getRacePosition(0).ToString();

        for (int i = 0; i < racerCursors.Length; i++)
        {
            // Finished and eliminated racers keep their last list slot and marker and are no
            // longer updated.
            if (!racerCursors[i].raceEnded && !racerCursors[i].eliminated)
            {
                int racePos = getRacePosition(i);
                UpdateCursor(racerCursors[i], cameraNearZ, cameraFarZ, racePos);
            }
        }
    }

    /// <summary>
    /// Updates one racer's list row, progress marker and, for AI racers only, the on-screen
    /// pointer.
    /// </summary>
    private void UpdateCursor(RacerCursor racerCursor, float cameraNearZ, float cameraFarZ, int racePos)
    {
        bool outOfScreen = false;
        bool overCamera = false;
        bool nearBounds = false;

        // List
        if (GameController.gameStatus == GameStatus.INGAME)
        {
            racerCursor.listPos.text = racePos.ToString();
            // Sibling order follows position, so position 1 is the first row.
            racerCursor.listRect.SetSiblingIndex(racePos - 1);
        }



        // Progress
        float racerDistance;
        if (racerCursor.label == RacerLabels.Player)
        {
            racerDistance = carController.getDistance();
            playerDistance = racerDistance;
        }
        else
        {
            racerDistance = racerCursor.aiController.getDistance();
        }

        // Only non-elimination races finish by distance. In elimination, racers leave only through
        // eliminateLastRacer.
        if (raceMode != RaceMode.Elimination && !racerCursor.raceEnded && !racerCursor.eliminated && racerDistance * 1000 >= totalRaceDistance)
        {
            racerReachedFinish(racerCursor);
        }

        Vector3 position = racerCursor.progressPoint.localPosition;
        if (totalRaceDistance > 0)
        {
            // For example, a total of 2000 and a distance of 0.5 give 500/2000 = 0.25, so x =
            // 63.5.
            position.x = progressBarSize * (racerDistance * 1000f / totalRaceDistance);
        }
        else
        {
            // With no finish, the bar is a window centred on the player at x = 127. An AI racer
            // within 0.5 distance units either side is placed at 254 × (0.5 + difference): a
            // difference of 0.2 gives x ≈ 177.8. Racers farther away are hidden.
            if (racerCursor.label == RacerLabels.Player)
            {
                position.x = progressBarSize / 2;
            }
            else
            {
                float distance = racerDistance - playerDistance;
                if (distance > -0.5f && distance < 0.5f)
                {
                    racerCursor.progressPoint.gameObject.SetActive(true);
                    position.x = progressBarSize * (0.5f + (racerDistance - playerDistance));
                }
                else
                {
                    racerCursor.progressPoint.gameObject.SetActive(false);
                }
            }
        }
        racerCursor.progressPoint.localPosition = position;

        // The player has no screen pointer.
        if (racerCursor.label == RacerLabels.Player)
            return;

        // Pointer
        Vector3 racerPosition = racerCursor.aiController.aiTransform.position;
        // A racer behind the visible ground area is pulled to the near edge so its pointer sits on
        // the bottom edge. nearBounds marks it for the extra offset further down.
        if (racerPosition.z < cameraNearZ)
        {
            outOfScreen = true;
            racerPosition.z = cameraNearZ;
            nearBounds = true;
        }

        // A racer beyond the far edge is pulled back to it, and its pointer is flipped 180°.
        if (racerPosition.z > cameraFarZ)
        {
            overCamera = true;
            outOfScreen = true;
            racerPosition.z = cameraFarZ;
        }

        // Projects a point 1 unit above the racer. The viewport x and y run from 0 to 1 across the
        // screen, and z is the distance from the camera.
        Vector3 pos = mainCamera.WorldToViewportPoint(racerPosition + new Vector3(0, 1f, 0));
        if (pos.x < 0 || pos.x > 1)
        {
            outOfScreen = true;
        }

        if (outOfScreen)
        {
            if (overCamera)
            {
                racerCursor.cursorRect.localEulerAngles = new Vector3(0, 0, 180);
            }
            else
            {
                // Rotation comes from the direction out of the viewport centre. A point straight
                // below, (0.5, -0.2), gives atan2 = 180°, so the rotation is 0, the same as an
                // on-screen pointer. A point to the right, (1.5, 0.5), gives 90°, so the rotation
                // is 90.
                float atg = Mathf.Atan2(pos.x - 0.5f, pos.y - 0.5f);
                racerCursor.cursorRect.localEulerAngles = new Vector3(0, 0, -atg * Mathf.Rad2Deg + 180);
            }
        }
        else
        {
            racerCursor.cursorRect.localEulerAngles = Vector3.zero;
        }

        // Only x is clamped. y stays in range through the z clamping above.
        pos.x = Mathf.Clamp(pos.x, 0f, 1f);
        // Setting both anchors to the viewport point places the pointer at that fraction of its
        // parent rect.
        racerCursor.cursorRect.anchorMin = pos;
        racerCursor.cursorRect.anchorMax = pos;

        // Shrinks with distance: z = 100 gives 0.5. Distances up to 50 give full size, and beyond
        // about 167 the scale stays at 0.3.
        racerCursor.cursorRect.localScale = Mathf.Clamp(50 / pos.z, 0.3f, 1) * Vector3.one;

        if (nearBounds)
        {
            // Lifts pointers on the near edge by sin(max(|rotation| - 45°, 0)) × 45. Rotation 0
            // gives no lift, and rotation 90 gives about 31.8.
            racerCursor.cursorRect.anchoredPosition = new Vector3(0, Mathf.Sin(Mathf.Max(Mathf.Abs(Mathf.DeltaAngle(racerCursor.cursorRect.localEulerAngles.z, 0)) - 45, 0) * Mathf.Deg2Rad) * 45, 0);
        }
        else
        {
            racerCursor.cursorRect.anchoredPosition = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Called only in timed and elimination races while the game is INGAME.
    /// </summary>
    private void UpdateTimer()
    {
        raceTimer -= Time.deltaTime;

        if (raceMode == RaceMode.Elimination)
        {
            if (raceTimer <= 0f)
            {
                // Each expiry starts a new full interval. A racer is removed only while more than
                // one is still active.
                raceTimer = raceTime;
                if (getActiveRacerCount() > 1)
                {
                    eliminateLastRacer();
                }
            }
        }
        else if (raceMode == RaceMode.Timed)
        {
            if (raceTimer <= 0f)
            {
                // A timed race ends as a loss for the player when the timer reaches zero. The
                // result screen follows half a second later.
                raceTimer = 0f;
                racerCursors[0].raceEnded = true;
                racerCursors[0].finalTime = GameController.gameTime;
                racerCursors[0].finalPos = 1;
                Invoke("lostRacingDelayed", 0.5f);
            }
        }

        timerLabel.text = timeToString(raceTimer);
    }

    /// <summary>
    /// Records the time and position at the moment of crossing. The player crossing ends the race
    /// for everyone at once.
    /// </summary>
    private void racerReachedFinish(RacerCursor racerCursor)
    {
        if (!racerCursor.raceEnded)
        {
            racerCursor.finalTime = GameController.gameTime;
            racerCursor.finalPos = getRacePosition(racerCursor.id);

            racerCursor.raceEnded = true;
            racerCursor.listFlag.SetActive(true);
            racerCursor.cursorRect.gameObject.SetActive(false);

            if (racerCursor.label == RacerLabels.Player)
            {
                endRacingDelayed();
            }
        }
    }

    /// <summary>
    /// These wrappers exist so Invoke, which calls by method name, can reach endRacing with a
    /// state. Renaming them would break those string calls.
    /// </summary>
    private void endRacingDelayed()
    {
        endRacing(RaceState.None);
    }

    private void winRacingDelayed()
    {
        endRacing(RaceState.Win);
    }

    public void lostRacingDelayed()
    {
        endRacing(RaceState.Lost);
    }

    /// <summary>
    /// Settles every racer still running, sets isWin and isBonus, then passes control to
    /// GameController. It does nothing once the status is GAMEOVER.
    /// </summary>
    public void endRacing(RaceState state)
    {
        if (GameController.gameStatus == GameStatus.GAMEOVER)
            return;

        float playerRacetime = 0;

        for (int i = 0; i < racerCursors.Length; i++)
        {
            if (!racerCursors[i].raceEnded)
            {
                racerCursors[i].finalPos = getRacePosition(racerCursors[i].id);
                racerCursors[i].raceEnded = true;
                racerCursors[i].listFlag.SetActive(true);
                racerCursors[i].cursorRect.gameObject.SetActive(false);

                // In elimination, unfinished racers get the current time. Otherwise the player
                // keeps 0 and each AI racer gets a time projected from its remaining distance.
                racerCursors[i].finalTime = (raceMode == RaceMode.Elimination ? GameController.gameTime : 0);

                if (racerCursors[i].finalTime == 0 && racerCursors[i].label != RacerLabels.Player)
                {
                    // Remaining distance over top speed, times 3600. For a race distance of 2000,
                    // an AI at 1.5 and a top speed of 100: 0.5/100 × 3600 = 18, so the time is
                    // gameTime + 18.
                    racerCursors[i].finalTime = GameController.gameTime + (RacingController.instance.currentRace.distance / 1000 - racerCursors[i].aiController.getDistance()) / racerCursors[i].aiController.topSpeed * 3600;
                }
            }
        }

        if (state == RaceState.Win)
        {
            isWin = true;
        }
        else if (state == RaceState.Lost)
        {
            isWin = false;
        }
        else
        {
            // With no explicit state, the player wins only by holding final position 1.
            // playerRacetime is set only here and stays 0 for the Win and Lost states.
            isWin = false;
            for (int i = 0; i < racerCursors.Length; i++)
            {
                RacerCursor c = getRacerCursorForFinalPosition(i + 1);
                if (c.label == RacerLabels.Player)
                {

                    if (c.finalPos == 1)
                    {
                        isWin = true;
                        playerRacetime = c.finalTime;
                    }
                }
            }
        }

        // isBonus is changed only on a win and otherwise keeps its previous value.
        if (isWin)
        {
            if (RacingController.instance.currentRace.bonusType == RaceBonusType.WhenDoNotCrash)
            {
                isBonus = (GameController.crashCount == 0);
            }
            else if (RacingController.instance.currentRace.bonusType == RaceBonusType.WhenNotUseNitro)
            {
                isBonus = !GameController.isNitroUsed;
            }
            else if (RacingController.instance.currentRace.bonusType == RaceBonusType.WhenFinishInTime)
            {
                isBonus = (playerRacetime <= RacingController.instance.currentRace.bonusTime);
            }
            else
            {
                isBonus = false;
            }
        }

        GameController.instance.displayRaceEnd();
        Analytics.LogEvent("Racing" + ApplicationController.currentLevelType.ToString(), "Race " + RacingController.instance.currentRace.id, (isWin ? "Won" : "Lose"));
    }

    public void displayRaceEnd()
    {
        // Shows the panel half a second later, by method name through Invoke.
        Invoke("displayRaceEndDelayed", 0.5f);
    }

    /// <summary>
    /// Fills one panel per racer in racerCursors order (player first), not in finishing order.
    /// </summary>
    public void displayRaceEndDelayed()
    {
        for (int i = 0; i < raceResults.Length; i++)
        {
            raceResults[i].SetActive(false);
        }

        for (int i = 0; i < racerCursors.Length; i++)
        {
            RacerCursor racerCursor = racerCursors[i];
            raceResults[i].SetActive(true);

            if (racerCursor.label == RacerLabels.Player)
            {
                RacerData data = RacingController.instance.getPlayerData();

                GetChild.Image(raceResults[i], "photo").sprite = data.avatar.avatar;
                GetChild.Text(raceResults[i], "name").text = data.avatar.name;
                // finalPos must be at least 1 here, which endRacing sets for every racer that had
                // not already ended.
                GetChild.Image(raceResults[i], "number").sprite = numberSprites[racerCursor.finalPos - 1];
                GetChild.Image(raceResults[i], "number").SetNativeSize();
                GetChild.Text(raceResults[i], "time").text = timeToString(racerCursor.finalTime);

                GetChild.Image(raceResults[i], "info", "stars").sprite = starSprite;
                GetChild.Image(raceResults[i], "info", "stars").SetNativeSize();

                GetChild.Image(raceResults[i], "info", "flag").sprite = data.avatar.flag;
                GetChild.Text(raceResults[i], "info", "level").text = global::I2.Loc.ScriptLocalization.Level + " " + DataController.instance.playerLevel;
                GetChild.RawImage(raceResults[i], "car").texture = ApplicationController.playerCarPhoto;
                GetChild.Text(raceResults[i], "pr").text = carController.carData.currentPR.ToString();

                GetChild.Object(raceResults[i], "youwin").SetActive(isWin);
                GetChild.Object(raceResults[i], "youlose").SetActive(!isWin);

                // These frame and number colours can be overridden by the first-place block below.
                if (isWin)
                {
                    GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerWinnerColors;
                    GetChild.Image(raceResults[i], "frame").color = GameColors.racerWinnerColors;
                    GetChild.Object(raceResults[i], "frame").SetActive(false);
                }
                else
                {
                    GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerLoserColors;
                    GetChild.Image(raceResults[i], "frame").color = GameColors.racerLoserColors;
                    GetChild.Object(raceResults[i], "frame").SetActive(true);
                }
            }
            else
            {
                RacerData data = RacingController.instance.getRacerDataFromName(racerCursor.label);

                GetChild.Image(raceResults[i], "photo").sprite = data.avatar.avatar;
                GetChild.Text(raceResults[i], "name").text = data.avatar.name;
                GetChild.Image(raceResults[i], "number").sprite = numberSprites[racerCursor.finalPos - 1];
                GetChild.Image(raceResults[i], "number").SetNativeSize();

                GetChild.Text(raceResults[i], "time").text = timeToString(racerCursor.finalTime);

                GetChild.Image(raceResults[i], "info", "stars").sprite = data.stars;
                GetChild.Image(raceResults[i], "info", "stars").SetNativeSize();
                GetChild.Image(raceResults[i], "info", "flag").sprite = data.avatar.flag;
                GetChild.Text(raceResults[i], "info", "level").text = string.Empty;
                GetChild.Image(raceResults[i], "car").sprite = data.vehiclePhoto;
                // AI rating is the vehicle's base plus difficulty × 70, rounded: a difficulty of
                // 0.5 adds 35.
                GetChild.Text(raceResults[i], "pr").text = (data.vehiclePR + Mathf.RoundToInt(RacingController.instance.currentRace.difficulty * 70)).ToString();
            }

            if (racerCursor.finalPos == 1)
            {
                // With more than one racer the winner's glow and frame always show. With a single
                // racer they show only on a win.
                GetChild.Object(raceResults[i], "glow").SetActive(racerCursors.Length > 1 ? true : isWin);
                GetChild.Object(raceResults[i], "frame").SetActive(racerCursors.Length > 1 ? true : isWin);
                GetChild.Image(raceResults[i], "frame").color = GameColors.racerWinnerColors;
                GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerWinnerColors;
                raceResults[i].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            }
            else
            {
                GetChild.Object(raceResults[i], "glow").SetActive(false);
                // Among non-winners, only a losing player's panel keeps its frame.
                GetChild.Object(raceResults[i], "frame").SetActive(racerCursor.label == RacerLabels.Player && !isWin);
                GetChild.Image(raceResults[i], "frame").color = GameColors.racerLoserColors;
                GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerLoserColors;
                raceResults[i].transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        // The "vs" graphic appears only for a one-on-one race.
        vsGO.SetActive(racerCursors.Length == 2);

        particles.SetActive(isWin);
        winnerLabel.SetActive(isWin);
        loserLabel.SetActive(!isWin);

        raceEndContainer.SetActive(true);
        raceEndContainer.GetComponent<Animator>().Play("raceEnd");

        TrafficController.hideTraffic();
        carController.stopCar();

        // A win counts towards the player's total, and in normal racing it moves on to the next
        // race.
        if (isWin)
        {
            DataController.instance.wins++;
            if (RacingController.instance.currentRace.racingType == RacingType.NormalRacing)
            {
                RacingController.instance.setToNextRace();
            }
        }
    }

    /// <summary>
    /// Returns the first racer holding that final position, or null when none does.
    /// </summary>
    private RacerCursor getRacerCursorForFinalPosition(int position)
    {
        for (int i = 0; i < racerCursors.Length; i++)
        {
            if (racerCursors[i].finalPos == position)
            {
                return racerCursors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Removes the non-eliminated racer with the highest position number. The placeholder cursor is
    /// always replaced, because positions start at 1 and racePos starts at 0.
    /// </summary>
    private void eliminateLastRacer()
    {
        RacerCursor eliminateRacer = new RacerCursor();
        int racePos = 0;

        for (int i = 0; i < racerCursors.Length; i++)
        {
            if (!racerCursors[i].eliminated)
            {
                int pos = getRacePosition(racerCursors[i].id);
                // Strict comparison keeps the lower index when positions tie.
                if (pos > racePos)
                {
                    racePos = pos;
                    eliminateRacer = racerCursors[i];
                }
            }
        }

        eliminateRacer.finalPos = racePos;
        eliminateRacer.finalTime = GameController.gameTime;

        eliminateRacer.eliminated = true;
        eliminateRacer.raceEnded = true;
        eliminateRacer.progressPoint.gameObject.SetActive(false);

        eliminateRacer.listCross.SetActive(true);

        showMessage(eliminateRacer.name + " " + global::I2.Loc.ScriptLocalization.eliminated, 1f);

        GetChild.Text(eliminateRacer.listRect.gameObject, "name").color = GameColors.raceEliminatedColor;
        GetChild.Text(eliminateRacer.listRect.gameObject, "position").color = GameColors.raceEliminatedColor;
        GetChild.Image(eliminateRacer.listRect.gameObject, "left_bg").color = GameColors.raceEliminatedColor;
        GetChild.Image(eliminateRacer.listRect.gameObject, "right_bg").color = GameColors.raceEliminatedColor;

        // An eliminated player loses after one second. Otherwise the AI stops, and if only one
        // active racer remains, the race is won after one second.
        if (eliminateRacer.label == RacerLabels.Player)
        {
            Invoke("lostRacingDelayed", 1);
        }
        else
        {
            eliminateRacer.aiController.isActive = false;
            if (getActiveRacerCount() == 1)
            {
                Invoke("winRacingDelayed", 1);
            }
        }
    }

    public void buttonContinueClicked()
    {
        raceEndContainer.SetActive(false);
        GameController.instance.displayGameOver();
    }


    /// <summary>
    /// Position is 1 plus the number of other non-eliminated racers at or ahead of this racer's
    /// distance. Ties count both ways: two racers level at the front of three both get position 2.
    /// </summary>
    private int getRacePosition(int racerIndex)
    {
        int racePos = 1;
        float racerDistance = 0f;
        float checkDistance = 0f;

        if (racerIndex == 0)
            racerDistance = carController.getDistance();
        else
            racerDistance = racerCursors[racerIndex].aiController.getDistance();

        for (int j = 0; j < racerCursors.Length; j++)
        {
            if (!racerCursors[j].eliminated)
            {
                if (j == 0)
                    checkDistance = carController.getDistance();
                else
                    checkDistance = racerCursors[j].aiController.getDistance();

                if (j != racerIndex && racerDistance <= checkDistance)
                {
                    racePos++;
                }
            }
        }

        return racePos;
    }

    /// <summary>
    /// Counts racers neither eliminated nor finished.
    /// </summary>
    private int getActiveRacerCount()
    {
        int count = 0;
        for (int i = 0; i < racerCursors.Length; i++)
        {
            if (!racerCursors[i].eliminated && !racerCursors[i].raceEnded)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Shows the given text as it is and clears it after time seconds.
    /// </summary>
    private void showMessage(string messageKey, float time = 3f)
    {
        messageLabel.text = messageKey;
        Invoke("hideMessage", time);
    }

    private void hideMessage()
    {
        messageLabel.text = string.Empty;
    }

    /// <summary>
    /// Seconds to "mm:ss:cc" with hundredths: 83.456 gives 01:23:45. Whole hours drop out, because
    /// only the Minutes component is used.
    /// </summary>
    public string timeToString(float time)
    {
        var span = System.TimeSpan.FromMilliseconds(time * 1000);
        return string.Format("{0:00}:{1:00}:{2:00}", span.Minutes, span.Seconds, span.Milliseconds / 10);
    }

}

/// <summary>
/// Per-racer state shared by the HUD, the ranking, elimination and the results code. name is
/// excluded from Unity serialization.
/// </summary>
[System.Serializable]
public class RacerCursor
{
    public int id;
    public RacerLabels label;
    public RectTransform cursorRect;
    public RectTransform listRect;
    public GameObject listFlag;
    public GameObject listCross;
    public Text listPos;
    public RectTransform progressPoint;
    public AIController aiController;
    public float finalTime;
    public int finalPos;
    public bool eliminated;
    public bool raceEnded;
    [System.NonSerialized]
    public string name;
}
