/*
 * Menu for the customizable game mode. Awake copies the saved settings from DataController into
 * fields and controls, then applies the saved mode. Each control callback updates a field and
 * recomputes the prize. raceModeChanged first calls resetOptions, which shows lane settings and
 * hides every race row, then for a race mode switches to the race panel and turns back on only
 * that mode's rows. saveValues writes the fields back to DataController and builds the RaceData
 * that RacingController uses; start and close both save, then either load the game scene or return
 * to mode select. The singleton is set in Awake or found in the scene on first access.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using GarnodorTools;

public class CustomizeUIController : MonoBehaviour
{
    public GameObject container, modeList, racingSettings, laneSettings;
    public GameObject raceDifficultyRow, raceRacerCountRow, raceDistanceRow, raceTimeRow;
    public Toggle oneWayRow, twoWayRow;
    public Toggle weatherOpen, weatherRain, weatherSnow;
    public Slider trafficRateSlider, trafficSpeedSlider, trafficMobilitySlider;
    public Numerator policeRateNumerator;
    public Slider raceDifficultySlider, raceDistanceSlider;
    public Numerator racerCountNumerator;
    public Slider raceTimeSlider;

    public Text rightTitle;
    public Text modeLabel, modeComment;
    public Image modeIcon;
    public Text prizeTitle, prizeText;
    public Text raceDistanceLabel, raceTimeLabel;

    public Sprite[] modeIcons;

    /// <summary>
    /// The police numerator counts 0–10; policeRate stores it as a 0–1 ratio, so 3 on the control
    /// is 0.3.
    /// </summary>
    const float maxPolice = 10;
    /// <summary>
    /// State edited by the menu. It is loaded in Awake and persisted only by saveValues.
    /// </summary>
    bool isRacing;
    string weatherMode;
    float trafficRate, trafficSpeed, trafficMobility, policeRate;
    RaceMode raceMode;
    float raceDifficulty, raceDistance, racerCount, raceTime;
    LaneType laneType;
    int prizeCoin;

    private static CustomizeUIController _instance;

    /// <summary>
    /// Visibility is the container's active flag, so this reads true right after display.
    /// </summary>
    public static bool isOpen { get { return instance.container.activeSelf; } }

    public static CustomizeUIController instance
    {
        get
        {
            if (_instance == null) 
            {
                _instance = FindObjectOfType<CustomizeUIController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;

        weatherMode = DataController.instance.customizableModeWeatherMode;

        trafficRate = DataController.instance.customizableModeTrafficRate;
        trafficSpeed = DataController.instance.customizableModeTrafficSpeed;
        trafficMobility = DataController.instance.customizableModeTrafficMobility;
        policeRate = DataController.instance.customizableModePoliceRate;

        isRacing = DataController.instance.customizableModeIsRacing;
        raceMode = DataController.instance.customizableModeRaceMode;
        raceDifficulty = DataController.instance.customizableModeRaceDifficulty;
        raceDistance = DataController.instance.customizableModeRaceDistance;
        racerCount = DataController.instance.customizableModeRacerCount;
        raceTime = DataController.instance.customizableModeRaceTime;

        laneType = DataController.instance.selectedLaneType;


        trafficRateSlider.value = trafficRate;
        trafficSpeedSlider.value = trafficSpeed;
        trafficMobilitySlider.value = trafficMobility;
        // Converts the stored ratio back to the 0–10 scale shown on the control.
        policeRateNumerator.value = policeRate * maxPolice;

        raceDifficultySlider.value = raceDifficulty;
        raceDistanceSlider.value = raceDistance;
        racerCountNumerator.value = racerCount;
        raceTimeSlider.value = raceTime;

        oneWayRow.isOn = laneType == LaneType.Oneway;
        twoWayRow.isOn = laneType == LaneType.Twoway;

        // Any stored value other than rain or snow, including empty, selects open weather.
        weatherOpen.isOn = (weatherMode != "rain" && weatherMode != "snow");
        weatherRain.isOn = (weatherMode == "rain");
        weatherSnow.isOn = (weatherMode == "snow");


        // Each mode toggle is named after the lower-case RaceMode name or "free". Only the one
        // matching the saved mode is turned on.
        foreach (var toggle in modeList.transform.GetComponentsInChildren<Toggle>())
        {
            if (isRacing)
            {
                toggle.isOn = toggle.name == raceMode.ToString().ToLower();
            }
            else
            {
                toggle.isOn = toggle.name == "free";
            }
        }

        // Applies the saved mode's panel, rows, icon and prize in the same way a user choice
        // would.
        raceModeChanged(isRacing ? raceMode.ToString().ToLower() : "free");
    }

    /// <summary>
    /// call to display the menu.
    /// </summary>
    public void display()
    {
        MenuController.menuState = MenuState.CUSTOMIZE;
        container.SetActive(true);

        // Snow can be chosen only on winter levels. Elsewhere a saved snow choice is switched to
        // open weather before the toggle is locked.
        if (ApplicationController.currentLevelType == LevelType.Winter)
        {
            weatherSnow.interactable = true;
        }
        else
        {
            if (weatherSnow.isOn)
            {
                weatherOpen.isOn = true;
            }
            weatherSnow.interactable = false;
        }

        Analytics.LogScreen("Customizable Settings");
    }

    /// <summary>
    /// call to hide the menu.
    /// </summary>
    public void hide()
    {
        container.SetActive(false);
    }

    /// <summary>
    /// Also makes Customizable the current and saved game type, so the next scene load starts this
    /// mode.
    /// </summary>
    public void saveValues()
    {
        ApplicationController.currentGameType = GameType.Customizable;
        DataController.instance.selectedGameType = GameType.Customizable;

        DataController.instance.customizableModeIsRacing = isRacing;
        DataController.instance.customizableModeWeatherMode = weatherMode;

        DataController.instance.customizableModeTrafficRate = trafficRate;
        DataController.instance.customizableModeTrafficSpeed = trafficSpeed;
        DataController.instance.customizableModeTrafficMobility = trafficMobility;
        DataController.instance.customizableModePoliceRate = policeRate;

        DataController.instance.customizableModeRaceMode = raceMode;
        DataController.instance.customizableModeRaceDifficulty = raceDifficulty;
        DataController.instance.customizableModeRaceDistance = raceDistance;
        DataController.instance.customizableModeRacerCount = racerCount;
        DataController.instance.customizableModeRaceTime = raceTime;

        DataController.instance.selectedLaneType = laneType;

        var rc = RacingController.instance;

        rc.currentRacingType = RacingType.Customized;
        rc.customizedRace = new RaceData();
        rc.customizedRace.id = 1;
        rc.customizedRace.bonusType = RaceBonusType.None;
        rc.customizedRace.racingType = RacingType.Customized;
        rc.customizedRace.raceMode = raceMode;
        // Weather type comes from the setting stored for the selected level, not from this menu.
        // The rain and snow flags below carry this menu's choice.
        rc.customizedRace.weatherType = DataController.instance.getSelectedWeatherForLevel(DataController.instance.selectedLevel);
        rc.customizedRace.difficulty = raceDifficulty;
        rc.customizedRace.policeRate = policeRate;
        rc.customizedRace.time = raceTime;
        rc.customizedRace.trafficMobility = trafficMobility;
        rc.customizedRace.trafficRate = trafficRate;
        // Converts the shown distance to meters: 5 km gives 5000 and 5 mi gives 8046.72.
        if (DataController.instance.speedUnitKMH)
            rc.customizedRace.distance = raceDistance * 1000;
        else
            rc.customizedRace.distance = raceDistance * 1609.344f;

        // Reads the value saved just above, so it matches weatherMode.
        if (DataController.instance.customizableModeWeatherMode == "rain")
        {
            rc.customizedRace.rain = true;
        }
        else if (DataController.instance.customizableModeWeatherMode == "snow")
        {
            rc.customizedRace.snow = true;
        }


        // Racers are a consecutive slice of RacingController.racers whose start rises with
        // difficulty. With 20 racers, 5 chosen and difficulty 0.5: 1 + floor(13 × 0.5) = 7, so
        // slots 7–11 are used. At difficulty 1 the slice is 14–18. Slot 0 is never picked, and
        // timed mode's count of 0 gives an empty array.
        int numberOfRacers = (int)racerCount;
        rc.customizedRace.racers = new RacerLabels[numberOfRacers];
        int startIndex = 1 + Mathf.FloorToInt((rc.racers.Length - numberOfRacers - 2) * rc.customizedRace.difficulty);
        for (int i = 0; i < rc.customizedRace.racers.Length; i++)
        {
            rc.customizedRace.racers[i] = rc.racers[startIndex + i].label;
        }
        rc.customizedRace.prizeCoin = prizeCoin;
        // XP is a tenth of the coins, rounded down.
        rc.customizedRace.prizeXP = prizeCoin / 10;
    }

    /// <summary>
    /// Race prize: a weather bonus plus a mode base, scaled by traffic, racer count or time,
    /// difficulty, distance and police. Example for Normal with open weather, traffic rate,
    /// mobility and speed at 0.5, 3 racers, difficulty 0.5, distance 10 and no police: 1000 × 1 × 1
    /// × 1.25 × 1.5 × 1.5 × 1 × 5 = 14062.5, giving 14062 coins. A distance of 0 gives 0.
    /// </summary>
    void calculatePrize()
    {
        float prizeRatio = 0;
        if (isRacing)
        {
            if (weatherMode == "rain")
            {
                prizeRatio += 100;
            }
            if (weatherMode == "snow")
            {
                prizeRatio += 200;
            }

            if (raceMode == RaceMode.Normal)
            {
                prizeRatio += 1000;
            }
            if (raceMode == RaceMode.NoNitro)
            {
                prizeRatio += 3000;
            }
            if (raceMode == RaceMode.NoCrash)
            {
                prizeRatio += 5000;
            }
            // Elimination scales by raceTime / 100 here, before the traffic factors.
            if (raceMode == RaceMode.Elimination)
            {
                prizeRatio += 7000;
                prizeRatio *= raceTime * 0.01f;
            }
            // No-traffic gets a flat bonus in place of the traffic factors. Every other mode,
            // timed included, is scaled by traffic: more traffic and mobility raise the prize, and
            // faster traffic lowers it, ×1.5 at speed 0 down to ×1.0 at speed 1.
            if (raceMode == RaceMode.NoTraffic)
            {
                prizeRatio += 2000;
            }
            else
            {
                prizeRatio *= trafficRate + 0.5f;
                prizeRatio *= trafficMobility + 0.5f;
                prizeRatio *= 1.5f - (trafficSpeed * 0.5f);
            }
            // Timed adds its base after the traffic factors, so traffic scales only the weather
            // bonus. Each 450 s of time adds one more multiple. Other modes scale by half the
            // racer count.
            if (raceMode == RaceMode.Timed)
            {
                prizeRatio += 10000;
                prizeRatio *= 1+(raceTime / 450);
            }
            else
            {
                prizeRatio *= racerCount * 0.5f;
            }

            prizeRatio *= raceDifficulty + 1;
            prizeRatio *= raceDistance * 0.1f;
            // No police gives ×5; the full rate of 1 gives ×10.
            prizeRatio *= (policeRate + 1) * 5;

            prizeCoin = (int)prizeRatio;
            prizeText.text = prizeCoin.ToString("N0") + "C";
            prizeTitle.text = I2.Loc.ScriptLocalization.bigprize;

        }
        else
        {
            // Free roam has a fixed 1.2 gain multiplier. It is stored as 120 coins but shown as
            // "1.2c".
            prizeRatio = 1.2f;


            prizeCoin = (int)(prizeRatio * 100);
            prizeText.text = prizeRatio.ToString() + "c";
            prizeTitle.text = ScriptLocalization.gainmultiplier;
        }
    }

    /// <summary>
    /// Settings are saved before the scene load, because this object does not survive it.
    /// </summary>
    public void buttonStartClicked()
    {
        saveValues();
        hide();
        MapController.instance.hide();
        SharedMenusController.instance.hide();

        LoadingController.display(isRacing);
        MenuSoundController.stopMenuMusic();
        DataController.instance.customizableModeTried = true;
        Application.LoadLevel("game");
    }

    /// <summary>
    /// Closing also saves, so edits stay even without starting.
    /// </summary>
    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        saveValues();
        hide();
        MenuController.menuState = MenuState.MODESELECT;
    }

    public void openModeSelect()
    {
        modeList.SetActive(!modeList.activeSelf);
    }

    public void laneModeChanged(bool state)
    {
        // A true state means one-way and false means two-way.
        laneType = state ? LaneType.Oneway : LaneType.Twoway;
    }

    public void weatherChanged(string newValue)
    {
        weatherMode = newValue;
        calculatePrize();
    }

    /// <summary>
    /// A traffic rate of 0 zeroes and locks speed and mobility. Setting a slider's value raises its
    /// onValueChanged event.
    /// </summary>
    public void trafficRateChanged(float newValue)
    {
        trafficRate = newValue;
        if (trafficRate > 0)
        {
            trafficMobilitySlider.interactable = true;
            trafficSpeedSlider.interactable = true;
        }
        else
        {
            trafficMobilitySlider.value = 0;
            trafficSpeedSlider.value = 0;
            trafficMobilitySlider.interactable = false;
            trafficSpeedSlider.interactable = false;
        }

        calculatePrize();
    }

    public void trafficSpeedChanged(float newValue)
    {
        trafficSpeed = newValue;
        
        calculatePrize();
    }

    public void trafficMobilityChanged(float newValue)
    {
        trafficMobility = newValue;

        calculatePrize();
    }

    public void policeRateChanged(float newValue)
    {
        // Free roam with any police forces one-way lanes and locks the two-way choice. Race modes
        // leave the lane choice alone.
        policeRate = newValue / maxPolice;

        if(!isRacing)
        {
            if (policeRate > 0)
            {
                oneWayRow.isOn = true;
                twoWayRow.isOn = false;
                laneType = LaneType.Oneway;
                twoWayRow.interactable = false;
            }
            else
            {
                twoWayRow.interactable = true;
            }
        }

        calculatePrize();
    }

    public void raceDifficultyChanged(float newValue)
    {
        raceDifficulty = newValue;

        calculatePrize();
    }

    public void raceDistanceChanged(float newValue)
    {
        raceDistance = newValue;
        raceDistanceLabel.text = ((int)raceDistance).ToString() + (DataController.instance.speedUnitKMH ? " KM" : " MI");
        calculatePrize();
    }

    public void racerCountChanged(float newValue)
    {
        racerCount = newValue;

        calculatePrize();
    }

    public void raceTimeChanged(float newValue)
    {
        raceTime = newValue;
        raceTimeLabel.text = timeToString(raceTime);
        calculatePrize();
    }

    public void raceModeChanged(string newValue)
    {
        modeList.SetActive(false);

        // Resets rows and locks before the branch below re-enables what the new mode needs.
        resetOptions();

        if (newValue == "free")
        {
            isRacing = false;

            if (policeRate > 0)
            {
                oneWayRow.isOn = true;
                twoWayRow.isOn = false;
                laneType = LaneType.Oneway;
                twoWayRow.interactable = false;
            }
            else
            {
                twoWayRow.interactable = true;
            }
        }
        else
        {
            isRacing = true;
            laneSettings.SetActive(false);
            racingSettings.SetActive(true);
            rightTitle.text = I2.Loc.ScriptLocalization.racesettings;

            // Parsing ignores case, so a toggle name such as "nocrash" becomes NoCrash. A name
            // with no matching RaceMode throws.
            raceMode = (RaceMode)Enum.Parse(typeof(RaceMode), newValue, true);
            // Reads the count from the control again, because the timed branch may have left the
            // field at 0.
            racerCount = racerCountNumerator.value;

            // Timed races have no opponents. The slider is shown at 0.5 and locked, but the field
            // is then set to 0, so 0 is the difficulty saved.
            if (raceMode == RaceMode.Timed)
            {
                raceDifficultyRow.SetActive(true);
                raceTimeRow.SetActive(true);
                raceDistanceRow.SetActive(true);

                raceDifficultySlider.value = 0.5f;
                raceDifficultySlider.interactable = false;

                racerCount = 0;
                raceDifficulty = 0;
            }
            else if (raceMode == RaceMode.Elimination)
            {
                raceDifficultyRow.SetActive(true);
                raceRacerCountRow.SetActive(true);
                raceTimeRow.SetActive(true);

                // Elimination limits time to 60. resetOptions restores the 600 maximum for other
                // modes.
                raceTimeSlider.maxValue = 60;
                if (raceTime > 60)
                {
                    raceTime = 60;
                }
                
                // Racing modes other than timed need at least one opponent.
                if (racerCount == 0)
                {
                    racerCount = 1;
                }
            }
            else if (raceMode == RaceMode.NoTraffic)
            {
                // No-traffic zeroes and locks all traffic controls; resetOptions unlocks them on
                // the next mode change.
                trafficRateSlider.interactable = false;
                trafficMobilitySlider.interactable = false;
                trafficSpeedSlider.interactable = false;
                trafficRateSlider.value = 0;
                trafficMobilitySlider.value = 0;
                trafficSpeedSlider.value = 0;

                raceDifficultyRow.SetActive(true);
                raceRacerCountRow.SetActive(true);
                raceDistanceRow.SetActive(true);

                // This mode overwrites the saved time with a fixed value, and the other modes
                // below with 30.
                raceTime = 1;
                if (racerCount == 0)
                {
                    racerCount = 1;
                }
            }
            else
            {
                raceDifficultyRow.SetActive(true);
                raceRacerCountRow.SetActive(true);
                raceDistanceRow.SetActive(true);

                raceTime = 30;
                if (racerCount == 0)
                {
                    racerCount = 1;
                }
            }
        }

        // Mode title and comment come from localization keys built from the lower-case mode name.
        modeLabel.text = ScriptLocalization.Get("race_opt_" + newValue.ToLower(), false);
        modeComment.text = ScriptLocalization.Get("race_comment_" + newValue.ToLower(), false);

        // Icons go by position in modeIcons, free through timed as 0–6. A name not listed keeps
        // the previous sprite.
        if (newValue == "free")
        {
            modeIcon.sprite = modeIcons[0];
        }
        else if (newValue == "normal")
        {
            modeIcon.sprite = modeIcons[1];
        }
        else if (newValue == "nocrash")
        {
            modeIcon.sprite = modeIcons[2];
        }
        else if (newValue == "nonitro")
        {
            modeIcon.sprite = modeIcons[3];
        }
        else if (newValue == "notraffic")
        {
            modeIcon.sprite = modeIcons[4];
        }
        else if (newValue == "elimination")
        {
            modeIcon.sprite = modeIcons[5];
        }
        else if (newValue == "timed")
        {
            modeIcon.sprite = modeIcons[6];
        }
        modeIcon.SetNativeSize();

        calculatePrize();
    }

    void resetOptions()
    {
        trafficRateSlider.interactable = true;
        trafficMobilitySlider.interactable = true;
        trafficSpeedSlider.interactable = true;
        raceDifficultySlider.interactable = true;

        raceDifficultyRow.SetActive(false);
        raceRacerCountRow.SetActive(false);
        raceDistanceRow.SetActive(false);
        raceTimeRow.SetActive(false);

        laneSettings.SetActive(true);
        racingSettings.SetActive(false);
        rightTitle.text = I2.Loc.ScriptLocalization.lanesettings;

        // Restores the time limit that elimination mode lowers to 60.
        raceTimeSlider.maxValue = 600;
    }

    /// <summary>
    /// Formats seconds as mm:ss, so 90 becomes "01:30". Only the minutes part of the TimeSpan is
    /// used, so 3600 seconds or more wraps to "00:00" and up.
    /// </summary>
    public string timeToString(float time)
    {
        TimeSpan timeSpan = TimeSpan.FromMilliseconds(time * 1000);

        return string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
    }
}
