/*
 * Drives the end-of-run results screen. displayGameOverScreen() picks the rows and buttons that
 * fit the current mode and has prepareValues() compute the coin and XP amounts. It then records
 * the results as coins, high scores, leaderboard entries, events and achievements, and opens a
 * 1.8-second window. During that window Update() counts each coin label up from zero on a
 * staggered schedule, and a coroutine stamps the new-high-score badge when the stored score was
 * beaten. Purchase and price-change events keep the buy button current.
 */
using System.Collections;
using GarnodorTools;
using UnityEngine;
using UnityEngine.UI;

public class GameOverController : MonoBehaviour
{
	#region Static Properties & Event Handlers
	/// <summary>
	/// Goes through instance, so it works before Start runs; true while the results panel is shown.
	/// </summary>
	public static bool isOpen { get { return instance.container.activeSelf; } }
	#endregion Static Properties & Event Handlers
	
	#region Singleton
	static GameOverController _instance;
	public static GameOverController instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<GameOverController>();
			}
			return _instance;
		}
	}
	#endregion Singleton
	
	#region Unity Event Handlers
	void Start()
	{
		_instance = this;
		updateCustomModePrice();
	}
	#endregion Unity Event Handlers
	
	#region Instance Methods & Event Handlers
	/// <summary>
	/// Waits half a second and plays the sound. Over 0.15 s it then shrinks the badge from 4x to
	/// normal size, turns it back from 10 degrees and fades its alpha from 0 to 1. The end values
	/// are set after the loop because the last frame usually stops short of a fraction of 1.
	/// </summary>
	IEnumerator highScoreAnimation()
	{
		yield return new WaitForSeconds(0.5F);

		SoundController.instance.playFromPool(AudioType.UI_HIGHSCORE);

		float start = Time.time, duration = 0.15F, end = start + duration;
		Vector3 startScale = Vector3.one * 4, endScale = Vector3.one;
		Color startColor = new Color(1.0F, 0.77F, 0.0F, 0.0F), endColor = new Color(1.0F, 0.77F, 0.0F, 1.0F);
		Quaternion startRotation = Quaternion.Euler(new Vector3(0.0F, 0.0F, 10.0F)), endRotation = Quaternion.Euler(new Vector3(0.0F, 0.0F, 0.0F));
		newHighScore.enabled = true;
		while(Time.time < end)
		{
			newHighScore.rectTransform.localScale = Vector3.Lerp(startScale, endScale, (Time.time - start) / duration);
			newHighScore.rectTransform.localRotation = Quaternion.Lerp(startRotation, endRotation, (Time.time - start) / duration);
			newHighScore.color = Color.Lerp(startColor, endColor, (Time.time - start) / duration);
			yield return new WaitForEndOfFrame();
		}
		newHighScore.color = endColor;
		newHighScore.rectTransform.localScale = endScale;
		newHighScore.rectTransform.localRotation = endRotation;
	}

	/// <summary>
	/// Each tier is a separate check, so a run past the highest threshold queues every lower tier
	/// too. Everything is queued first and then unlocked in one call at the end. Distance is
	/// multiplied by 1000 before comparing: a final distance of 15.2 gives 15200, which queues the
	/// first two distance tiers but not the 20000 one.
	/// </summary>
	void unlockAchievements()
	{
		/* Unlock Rim achievements */

		if(GameController.carController.maxGasDuration > 20.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_GAS_BIG_RIM"); }
		if(GameController.carController.maxGasDuration > 50.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_GAS_BIGGER_RIM"); }
		if(GameController.carController.maxGasDuration > 90.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_GAS_BIGGEST_RIM"); }

		/* Unlock Distance achievements */

		if((GameController.getFinalDistance() * 1000.0F) >= 5000.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_DISTANCE_GOOD"); }
		if((GameController.getFinalDistance() * 1000.0F) >= 15000.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_DISTANCE_GREAT"); }
		if((GameController.getFinalDistance() * 1000.0F) >= 20000.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_DISTANCE_THERE_YOU_GO"); }

		/* Unlock Score achievements */

		if(GameController.getFinalScore() >= 10000.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_SPENDY"); }
		if(GameController.getFinalScore() >= 50000.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_MILLIONAIRE"); }
		if(GameController.getFinalScore() >= 100000.0F) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_100K"); }

		/* Unlock Multiplier achievements */

		if(GameController.maxScoreMultiplier >= 10) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_10"); }
		if(GameController.maxScoreMultiplier >= 30) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_30"); }
		if(GameController.maxScoreMultiplier >= 50) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_50"); }

		/* Unlock NearPass achievements */

		if(GameController.getFinalNearPass() >= 30) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_INTENSE_FOCUS"); }
		if(GameController.getFinalNearPass() >= 50) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_REAL_FOCUS"); }
		if(GameController.getFinalNearPass() >= 80) { Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_LASER_FOCUS"); }

		/* Execute the list */

		Achievements.unlockPendingAchievements();
	}

	/// <summary>
	/// prepareValues() must run before the coin grant and the animation window, because it sets
	/// totalCoins and the per-row amounts that addCoins and Update() read.
	/// </summary>
	public void displayGameOverScreen()
	{
		wrongLaneRowGO.SetActive(ApplicationController.currentLaneType != LaneType.Oneway);
		raceBonusRowGO.SetActive(ApplicationController.currentGameType == GameType.Racing);
		eliminateRowGO.SetActive(ApplicationController.currentGameType == GameType.Police);

		prizeGO.SetActive(ApplicationController.currentGameType == GameType.Racing);
		cupGO.SetActive(ApplicationController.currentGameType != GameType.Racing);

		gameObject.SetActive(true);
		prepareValues();

		// NEXT
		if(ApplicationController.currentGameType == GameType.Racing)
		{
			// In racing, a win offers the next race and a loss offers a restart; the buy button is
			// hidden.
			nextButton.SetActive(RacingUIController.isWin);
			restartButton.SetActive(!RacingUIController.isWin);
			buyButton.SetActive(false);
		}
		// CUSTOM
		else if(GameController.customizedGame)
		{
			// A customized game whose mode is still locked shows the buy button in place of
			// restart.
			if(DataController.instance.customizableModeLocked)
			{
				buyButton.SetActive(true);
				restartButton.SetActive(false);
			}
			else
			{
				buyButton.SetActive(false);
				restartButton.SetActive(true);
			}
			nextButton.SetActive(false);
		}
		// RESTART
		else
		{
			restartButton.SetActive(true);
			nextButton.SetActive(false);
			buyButton.SetActive(false);
		}

		// Opens the window that Update() animates in; it ends after the latest label finishes at
		// 1.7 s.
		coinAnimationStartTime = Time.time;
		coinAnimationEndTime = Time.time + 1.8F;
		container.SetActive(true);

		/* Increment the highscore if needed */
		DataController.instance.highscoreForMaxDistance = GameController.getFinalDistance();

		/* Add coins */
		DataController.instance.addCoins(totalCoins, CoinTransactionType.SINGLEPLAYER);

		/* Increment tasks */
		if(PGS.IsSignedIn)
		{
			// Sent only while signed in. Durations and distance are rounded to whole numbers, so
			// 12.6 seconds of high speed counts as 13.
			PGS.IncrementEvent("YOUR_EVENT_ID_COIN", totalCoins);
			PGS.IncrementEvent("YOUR_EVENT_ID_NEAR_PASS", GameController.getFinalNearPass());
			PGS.IncrementEvent("YOUR_EVENT_ID_DISTANCE", Mathf.RoundToInt(GameController.getFinalDistance()));
			PGS.IncrementEvent("YOUR_EVENT_ID_HIGHSPEED", Mathf.RoundToInt(GameController.finalHighspeedDuration));
			PGS.IncrementEvent("YOUR_EVENT_ID_FRONTLIFT", Mathf.RoundToInt(GameController.finalFrontliftDuration));
			if(ApplicationController.currentGameType == GameType.Police)
			{
				PGS.IncrementEvent("YOUR_EVENT_ID_DESTROY_COP", Mathf.RoundToInt(GameController.finalEliminatedPolice));
			}
		}

		SoundController.instance.playFromPool(AudioType.COIN_COUNTING);

		bool displayHighscoreAnimation = false;

		/* Submit scores */
		if(PGS.IsSignedIn)
		{
			// Score and max speed are truncated by the cast to long, not rounded.
			PGS.SubmitScore("YOUR_LEADERBOARD_ID_SCORE", (long)GameController.getFinalScore(), string.Empty);
			PGS.SubmitScore("YOUR_LEADERBOARD_ID_SPEED", (long)GameController.getFinalMaxSpeed(), string.Empty);
			// Distance is scaled by 100 and truncated, keeping two decimals: 12.345 submits 1234.
			PGS.SubmitScore("YOUR_LEADERBOARD_ID_DISTANCE", ((long)(GameController.getFinalDistance() * 100L)), string.Empty);
		}

		// Both sides are compared as truncated ints, so a final score of 1500.9 against a stored
		// 1500 is not a new high score.
		if(DataController.instance.highscore < (int)GameController.getFinalScore())
		{
			DataController.instance.highscore = (int)GameController.getFinalScore();
			displayHighscoreAnimation = true;
		}

		if(DataController.instance.highscoreForSpeed < (int)GameController.getFinalMaxSpeed())
		{
			DataController.instance.highscoreForSpeed = (int)GameController.getFinalMaxSpeed();
		}

		if(DataController.instance.shouldDisplayInterstitials)
		{
			ApplicationController.displayInterstitial();
		}

		ApplicationController.displayBanner();

		unlockAchievements();

		Analytics.LogScreen("Game Over");
		Analytics.LogEvent("Game Over", ApplicationController.currentGameType.ToString(), "Level " + DataController.instance.playerLevel);

		// Started last, after the stored high score is updated; the coroutine itself waits 0.5 s
		// before the badge appears.
		if(displayHighscoreAnimation)
		{
			StartCoroutine(highScoreAnimation());
		}
	}

	/// <summary>
	/// Hides only the results panel. This component's object stays active, so its Update and event
	/// subscriptions keep running.
	/// </summary>
	public void hideGameOverScreen()
	{
		container.SetActive(false);
		GameController.instance.hideFlagAnimation();

		ApplicationController.hideBanner();
	}

	void Update()
	{
		// Mathf.Lerp clamps its fraction to 0..1, so each row holds 0 until its delay has passed
		// and reaches its full amount 0.5 s later. The delays are 0.2 s for race bonus, 0.4 for
		// eliminate, 0.6 for distance, 0.8 for near pass, 0.9 for high speed, 1.0 for front lift
		// and 1.2 for wrong lane. The total counts up over 1.7 s. Final values appear as long as a
		// frame lands between 1.7 s and 1.8 s.
		if(Time.time > coinAnimationStartTime && Time.time < coinAnimationEndTime)
		{
			/* Update XP */
			float totalXPAnimated = Mathf.Lerp(0.0F, earnedXP, (Time.time - coinAnimationStartTime) / 0.5F);
			levelXPLabel.text = "+" + (int)totalXPAnimated + "X";
			levelLabel.text = DataController.instance.playerLevel.ToString();
			levelBar.fillAmount = DataController.instance.xpPercent;

			/* Update Coins (or Prize) */
			scoreCoinsLabel.text = Mathf.Lerp(0.0F, scoreCoins, (Time.time - coinAnimationStartTime) / 0.5F).ToString("N0") + "C";

			/* Update Race Bonus */
			if(raceBonusCoins > 0)
			{
				// Skipped when there is no bonus, so the row keeps the +0C that prepareValues()
				// set.
				raceBonusCoinsLabel.text = "+" + Mathf.Lerp(0.0F, raceBonusCoins, (Time.time - coinAnimationStartTime - (4.0F * 0.05F)) / 0.5F).ToString("N0") + "C";
			}

			/* Update eliminate coins */
			eliminateCoinsLabel.text = "+" + Mathf.Lerp(0.0F, eliminateCoins, (Time.time - coinAnimationStartTime - (4.0F * 0.10F)) / 0.5F).ToString("N0") + "C";

			/* Update distance coins */
			distanceCoinsLabel.text = "+" + Mathf.Lerp(0.0F, distanceCoins, (Time.time - coinAnimationStartTime - (4.0F * 0.15F)) / 0.5F).ToString("N0") + "C";

			/* Update near pass coins */
			nearpassCoinsLabel.text = "+" + Mathf.Lerp(0.0F, nearpassCoins, (Time.time - coinAnimationStartTime - (4.0F * 0.20F)) / 0.5F).ToString("N0") + "C";
			
			/* Update high speed coins */
			highspeedCoinsLabel.text = "+" + Mathf.Lerp(0.0F, highspeedCoins, (Time.time - coinAnimationStartTime - 0.9F) / 0.5F).ToString("N0") + "C";

			/* Update front lift coins */
			frontliftCoinsLabel.text = "+" + Mathf.Lerp(0.0F, frontliftCoins, (Time.time - coinAnimationStartTime - 1.0F) / 0.5F).ToString("N0") + "C";

			/* Update wrong lane coins */
			wronglaneCoinsLabel.text = "+" + Mathf.Lerp(0.0F, wronglaneCoins, (Time.time - coinAnimationStartTime - 1.2F) / 0.5F).ToString("N0") + "C";

			/* Update total coins */
			totalCoinsLabel.text = Mathf.Lerp(0.0F, totalCoins, (Time.time - coinAnimationStartTime) / 1.7F).ToString("N0") + "C";
		}
	}

	/// <summary>
	/// Fills the static labels and computes the amounts for the animation. In racing, a win takes
	/// the race's prize coins and XP, plus its bonus coins when earned; a loss zeroes all three.
	/// Other modes take score coins and XP from the run's final results.
	/// </summary>
	void prepareValues()
	{
		/* Score (or Prize) */
		if(ApplicationController.currentGameType == GameType.Racing)
		{
			if(RacingUIController.isWin)
			{
				scoreCoins = RacingController.instance.currentRace.prizeCoin;
				earnedXP =  RacingController.instance.currentRace.prizeXP;

				/* Into the prize */
				if(RacingUIController.isBonus)
				{
					raceBonusCoins = RacingController.instance.currentRace.bonusCoin;
					raceBonusPointsLabel.text = "True";
				}
				else
				{
					raceBonusCoins = 0;
					raceBonusPointsLabel.text = "False";
				}
			}
			else
			{
				earnedXP =  0;
				scoreCoins = 0;
				raceBonusCoins = 0;
				raceBonusPointsLabel.text = "False";
			}

			scorePointsLabel.text = I2.Loc.ScriptLocalization.prize;
			scoreCoinsLabel.text = I2.Loc.ScriptLocalization.prize;
		}
		else
		{
			/* Prizeless game */
			scoreCoins = GameController.getFinalScoreCoins();
			raceBonusCoins = 0;

			scorePointsLabel.text = GameController.getFinalScore().ToString("N0");
			earnedXP = GameController.getFinalXP();
		}

		/* Distance */
		distancePointsLabel.text = string.Format("{0} KM", GameController.getFinalDistance().ToString("0.0"));

		/* Near Pass */
		nearpassPointsLabel.text = GameController.getFinalNearPass().ToString("0");

		/* High Speed */
		highspeedPointsLabel.text = string.Format("{0} {1}", GameController.getFinalHighSpeed(), I2.Loc.ScriptLocalization.seconds);

		/* Front Lift */
		frontliftPointsLabel.text = string.Format("{0} {1}", GameController.getFinalFrontLift(), I2.Loc.ScriptLocalization.seconds);

		/* Wrong Lane */
		wronglanePointsLabel.text = string.Format("{0} {1}", GameController.getFinalWrongLane(), I2.Loc.ScriptLocalization.seconds);

		/* Eliminate */
		eliminatePointsLabel.text = GameController.getFinalEliminate().ToString();

		/* Add the earned XP */
		DataController.instance.playerXP += earnedXP;

		/* Update XP */
		levelXPLabel.text = "+" + 0 + "X";
		// The XP is added before level and fill are read, so the bar already shows the post-run
		// state while the XP counter animates from 0.
		levelLabel.text = DataController.instance.playerLevel.ToString();
		levelBar.fillAmount = DataController.instance.xpPercent;

		/* Update labels */
		scoreCoinsLabel.text = "+0C";
		distanceCoinsLabel.text = "+0C";
		nearpassCoinsLabel.text = "+0C";
		highspeedCoinsLabel.text = "+0C";
		frontliftCoinsLabel.text = "+0C";
		wronglaneCoinsLabel.text = "+0C";
		eliminateCoinsLabel.text = "+0C";
		raceBonusCoinsLabel.text = "+0C";
		totalCoinsLabel.text = "+0C";

		/* Prepare coins numbers */
		distanceCoins = GameController.getFinalDistanceCoins();
		nearpassCoins = GameController.getFinalNearPassCoins();
		highspeedCoins = GameController.getFinalHighSpeedCoins();
		frontliftCoins = GameController.getFinalFrontLiftCoins();
		wronglaneCoins = GameController.getFinalWrongLaneCoins();
		eliminateCoins = GameController.getFinalEliminateCoins();
		// The run's own coin total plus the score or prize coins and the race bonus: 300 run
		// coins, 1200 score coins and no bonus give 1500.
		totalCoins =
			GameController.getFinalTotalCoins() +
			scoreCoins +
			raceBonusCoins;
	}

	void customModePurchased()
	{
		/* Redirect user to the home screen */
		InputController.instance.homeClicked();
	}

	/// <summary>
	/// Uses the plain buy text when no price is available (null or empty); otherwise it appends the
	/// price after a space. Runs at Start and whenever prices change.
	/// </summary>
	void updateCustomModePrice()
	{
		string price = DataController.instance.getPriceOf("rfm.customizable_mode");

		if(price != null && price != string.Empty)
		{
			buyPriceLabel.text = I2.Loc.ScriptLocalization.buy + " " + price; 
		}
		else
		{
			buyPriceLabel.text = I2.Loc.ScriptLocalization.buy; 
		}
	}
	#endregion Instance Methods & Event Handlers

	#region Exposed in Inspector
	public GameObject container;
	public GameObject nextButton;
	public GameObject restartButton;
	public GameObject buyButton;
	public GameObject raceBonusRowGO;
	public GameObject wrongLaneRowGO;
	public GameObject eliminateRowGO;
	public GameObject cupGO;
	public GameObject prizeGO;
	public Image newHighScore;
	public Text buyPriceLabel;
	public Text scorePointsLabel, distancePointsLabel, nearpassPointsLabel, highspeedPointsLabel, frontliftPointsLabel;
	public Text raceBonusPointsLabel, wronglanePointsLabel, eliminatePointsLabel;
	public Text scoreCoinsLabel, distanceCoinsLabel, nearpassCoinsLabel, highspeedCoinsLabel, frontliftCoinsLabel;
	public Text raceBonusCoinsLabel, wronglaneCoinsLabel, eliminateCoinsLabel, totalCoinsLabel;
	public Text levelLabel, levelXPLabel;
	public Image levelBar;
	#endregion Exposed in Inspector
	
	#region Local Variables
	/// <summary>
	/// Set by prepareValues() and counted up by Update(); totalCoins is also the amount that
	/// displayGameOverScreen() grants.
	/// </summary>
	int scoreCoins, distanceCoins, nearpassCoins, highspeedCoins, frontliftCoins, raceBonusCoins, wronglaneCoins, eliminateCoins, totalCoins;
	int earnedXP;
	/// <summary>
	/// Both start at 0, so Update() does nothing until the screen is first shown.
	/// </summary>
	float coinAnimationStartTime, coinAnimationEndTime;
	#endregion Local Variables

	#region Event Handlers
	/// <summary>
	/// Paired with OnDisable, so each handler is added once per enable and removed while the object
	/// is disabled.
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
	#endregion Event Handlers
}
