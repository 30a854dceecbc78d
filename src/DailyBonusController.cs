/*
 * Tracks the daily-bonus streak by comparing today's date from UnbiasedTime with nextBonusDate in
 * DataController. Today's date claims the next day in the streak, an earlier date means waiting,
 * and a later date resets the streak to day 1. Claiming pays that day's coins and tickets and
 * moves nextBonusDate to tomorrow. Update refreshes the countdown about once a second while the
 * mode-select menu is shown, and hiding the panel hands control back to MenuController's startup
 * sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine.UI;

public class DailyBonusController : MonoBehaviour
{
    public GameObject container;
    public Image dailyBonusIcon;
    public Text dailyBonusLabel;
    public GameObject raceButton, waitObj;
    public Text timerLabel;
    public Sprite toggleActiveSprite, toggleDeactiveSprite;
    public List<DailyBonus> dailyBonuses;
    [HideInInspector]
    public int nextBonusDayNumber;
    /// <summary>
    /// Time of the last countdown refresh, used to run the refresh at most once per second.
    /// </summary>
    float lastUpdate;
    bool canClaim;

    private static DailyBonusController _instance;

    public static DailyBonusController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DailyBonusController>();
            }
            return _instance;
        }
    }

    public static bool isOpen { get { return instance.container.activeSelf; } }

    void Start()
    {
        _instance = this;

        updateDays();
    }

    void Update()
    {
        if (MenuController.menuState == MenuState.MODESELECT && lastUpdate < Time.time - 1)
        {
            lastUpdate = Time.time;
            updateWaitTimeLeft();
        }
    }

    /// <summary>
    /// Reading this recalculates the bonus, which may reset a broken streak in DataController as a
    /// side effect.
    /// </summary>
    public static bool canClaimBonus
    {
        get
        {
            instance.calculateBonus();
            return instance.canClaim;
        }
    }


    /// <summary>
    /// The state is recalculated first so that a claim counts against the current date, not a
    /// cached one.
    /// </summary>
    public void claimBonus()
    {
        calculateBonus();

        if (canClaim)
        {
            DataController.instance.lastClaimedDailyBonusDayNumber = nextBonusDayNumber;
            // Unlocks the next claim at midnight tomorrow, based on UnbiasedTime's clock.
            DataController.instance.nextBonusDate = UnbiasedTime.Instance.Now().Date.AddDays(1);
            var dailyBonus = bonusForDay(nextBonusDayNumber);
            DataController.instance.addCoins(dailyBonus.coins, CoinTransactionType.DAILYBONUS);
            DataController.instance.tickets += dailyBonus.tickets;
            updateDays();

            hide();

            if (dailyBonus.coins > 0)
            {
                MenuSoundController.instance.playFromPool(AudioType.COIN_COUNTING);
                SharedMenusController.playCoinParticles();
            }
            if (dailyBonus.tickets > 0)
            {
                SharedMenusController.playTicketParticles();
            }
        }
    }
    /// <summary>
    /// Runs on every check, not just on claim, and publishes the day number to RacingController.
    /// Example: last claimed day 3 and nextBonusDate is today, so day 4 can be claimed. If
    /// nextBonusDate has passed, a day was missed, so the streak restarts at day 1 with today as
    /// the claim date.
    /// </summary>
    void calculateBonus()
    {

        if (UnbiasedTime.Instance.Now().Date == DataController.instance.nextBonusDate.Date)
        {
            nextBonusDayNumber = DataController.instance.lastClaimedDailyBonusDayNumber + 1;
            canClaim = true;
        }
        else if (UnbiasedTime.Instance.Now().Date < DataController.instance.nextBonusDate.Date)
        {
            canClaim = false;
            nextBonusDayNumber = DataController.instance.lastClaimedDailyBonusDayNumber;
        }
        else if (UnbiasedTime.Instance.Now().Date > DataController.instance.nextBonusDate.Date)
        {
            nextBonusDayNumber = 1;
            DataController.instance.nextBonusDate = UnbiasedTime.Instance.Now().Date;
            DataController.instance.lastClaimedDailyBonusDayNumber = 0;
            canClaim = true;
        }

        RacingController.instance.currentBonusDay = nextBonusDayNumber;
    }

    void updateDays()
    {
        calculateBonus();

        for (int i = 0; i < dailyBonuses.Count; i++)
        {
            dailyBonuses[i].coinLabel.text = dailyBonuses[i].coins.ToString();
            dailyBonuses[i].ticketLabel.text = dailyBonuses[i].tickets.ToString();
            // Day n is slot n - 1; from day 7 on, the last slot stays highlighted.
            dailyBonuses[i].selection.SetActive(Mathf.Min(nextBonusDayNumber - 1, 6) == i);

            if (dailyBonuses[i].dayLabel != null)
            {
                dailyBonuses[i].dayLabel.text = I2.Loc.ScriptLocalization.Get("days", false).Replace("{0}", (i + 1).ToString());
            }
        }
        raceButton.SetActive(canClaim);
        waitObj.SetActive(!canClaim);
        dailyBonusIcon.sprite = canClaim ? toggleActiveSprite : toggleDeactiveSprite;

        updateWaitTimeLeft();
    }

    /// <summary>
    /// The countdown runs to midnight of nextBonusDate, with days folded into hours so the total
    /// can exceed 24. Once it reaches zero, updateDays recalculates and shows the claim button.
    /// </summary>
    void updateWaitTimeLeft()
    {
        if (!canClaim)
        {
            var bonusDate = DataController.instance.nextBonusDate.Date;
            var timeTillNextDay = bonusDate - UnbiasedTime.Instance.Now();
            timerLabel.text = string.Format("{0:00}:{1:00}:{2:00}", (timeTillNextDay.Hours + timeTillNextDay.Days * 24), timeTillNextDay.Minutes, timeTillNextDay.Seconds);
            dailyBonusLabel.text = timerLabel.text;

            if (timeTillNextDay.TotalSeconds <= 0)
            {
                updateDays();
            }
        }
        else
        {
            dailyBonusLabel.text = I2.Loc.ScriptLocalization.Get("modedailyracetitle", false);
        }
    }

    /// <summary>
    /// Day n uses entry n − 1. Days past the list's end reuse the last entry, so with 7 entries day
    /// 9 pays day 7's reward. The list must not be empty.
    /// </summary>
    DailyBonus bonusForDay(int daynumber)
    {
        if (daynumber <= dailyBonuses.Count)
        {
            return dailyBonuses[daynumber - 1];
        }
        else
        {
            return dailyBonuses[dailyBonuses.Count - 1];
        }
    }

    /// <summary>
    /// Waits until the end of the frame before showing the container.
    /// </summary>
    public IEnumerator displayDelayed()
    {
        yield return new WaitForEndOfFrame();
        container.SetActive(true);
    }

    public static void display()
    {
        instance.StartCoroutine(instance.displayDelayed());
    }

    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    /// <summary>
    /// call to hide the menu.
    /// </summary>
    public void hide()
    {
        container.SetActive(false);
        MenuController.executeNextStartupAction();
    }
}

/// <summary>
/// One day's reward and its UI widgets. List order is day order.
/// </summary>
[Serializable]
public class DailyBonus
{
    public int coins;
    public int tickets;
    public GameObject selection;
    public Text dayLabel, coinLabel, ticketLabel;
}
