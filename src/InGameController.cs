/*
 * Drives the in-game HUD: each frame it reads speed, score, distance and bonus timers from the car
 * and the static game controllers and writes them into UI labels. On low quality levels it
 * refreshes them only every 0.2 seconds. Coroutines run the short effects: floating near-miss
 * score texts, a 3-2-1-go countdown that raises static begin and end events, and a fading
 * broken-glass overlay. The speed and distance unit follows a DataController setting, read once in
 * Start and then tracked through an event subscribed in OnEnable.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGameController : MonoBehaviour 
{
	#region Public Fields
	public GameObject container;

	/// <summary>
	/// Overlays shown by displayBrokenGlass for a left or right hit.
	/// </summary>
	public GameObject brokenGlassLeftGO, brokenGlassRightGO;
	
	// top left
	public Text timerLabel;
	
	// top right
	public RectTransform scoreRect;
	/// <summary>
	/// Each of the score, speed and distance panels slides from x 2 to x -65 while its bonus badge
	/// is active, and its badge background turns green.
	/// </summary>
	public Text scoreValueLabel;
	public Image scoreIcon;
	public Text multiplierValueLabel;
	public Image multiplierBG, multiplierFG, multiplierIcon;
	
	// bottom left
	public RectTransform speedRect;
	public Text speedValueLabel;
	public Text speedUnitLabel;
	public Image speedIcon;
	public Text highSpeedValueLabel;
	public Image highSpeedBG, highSpeedIcon;
	
	// bottom right
	public RectTransform distanceRect;
	public Text distanceValueLabel;
	public Text distanceUnitLabel;
	public Image distanceIcon;
	public Text wrongLaneValueLabel;
	public Image wrongLaneBG, wrongLaneIcon;
	public Image gasPedalSprite;
	public Image brakePedalSprite;

	public RectTransform nearPassContainer;
	/// <summary>
	/// Pool of floating near-miss texts, used in turn; once every entry has been used, the oldest
	/// one is reused.
	/// </summary>
	public Text[] nearPassTexts;
	/// <summary>
	/// Start positions indexed by lane, used by the lane-based near-miss overload.
	/// </summary>
	public Vector2[] nearPassPositions;
	#endregion

	#region Events
	public delegate  void screenTimerBeganHandler();
	/// <summary>
	/// Raised when the countdown starts and when "go" appears; both are static, so handlers outlive
	/// any single HUD instance.
	/// </summary>
	public static event screenTimerBeganHandler screenTimerBegan;

	public delegate  void screenTimerEndedHandler();
	public static event screenTimerEndedHandler screenTimerEnded;
	#endregion
	
	#region Private Fields	
	/// <summary>
	/// True shows km/h and km; false converts the values to mph and miles.
	/// </summary>
	bool speedUnitKMH = true;

	private bool scoreMultiplierIsActive;
	private bool highSpeedIsActive;
	private bool wrongWayIsActive;

	/// <summary>
	/// Set in Start when the quality level is below 2; Update then refreshes at most every 0.2
	/// seconds.
	/// </summary>
	private bool isUIUpdatesLimited;

	private CarController carController;
	
	private static InGameController _instance;
	/// <summary>
	/// Static, so the refresh throttle is shared across HUD instances.
	/// </summary>
	private static float nextUIUpdate = 0;
	
	private string[] speedTextCaches = new string[300];
	
	/// <summary>
	/// Static ring index into nearPassTexts, shared across instances.
	/// </summary>
	private static int currentNearPassIndex;

	private Color nearPassColor = new Color32(117, 206, 130, 255);

	private Color greenColor = new Color(0.3f, 0.73f, 0);
	#endregion
	
	/// <summary>
	/// Finds the scene's controller on first access; Start overwrites the cached value with the
	/// running instance.
	/// </summary>
	public static InGameController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (InGameController) FindObjectOfType(typeof(InGameController));
			}
			return _instance;
		}
	}
	
	void Start () 
	{	
		_instance = this;

		// Takes the car from GameController when one exists, otherwise from ScenarioController.
		if (GameController.instance != null)
			carController = GameController.carController;
		else 
			carController = ScenarioController.carController;

		isUIUpdatesLimited = DataController.instance.qualityLevel < 2;
		
		for (var i = 0; i < 300; i++) {
			speedTextCaches[i] = i.ToString();
		}
		
		// Applies the stored unit once, because the event subscribed in OnEnable only reports
		// later changes.
		speedUnitChanged(DataController.instance.speedUnitKMH);
	}
	
	void OnEnable()
	{
		DataController.speedUnitChanged += speedUnitChanged;
	}

	void OnDisable()
	{
		DataController.speedUnitChanged -= speedUnitChanged;
	}
	/// <summary>
	/// Reads the StringBuilder's private "_str" field by reflection and returns it, without calling
	/// ToString.
	/// </summary>
	public static string GarbageFreeString(System.Text.StringBuilder sb)
	{
		string str = (string)(typeof(System.Text.StringBuilder).GetField("_str",
		                                                                 System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
		                      .GetValue(sb));
		return str;
	}
	
	public void hideMultiplier()
	{
		scoreMultiplierIsActive = false;

		scoreRect.anchoredPosition = new Vector2(2, scoreRect.anchoredPosition.y);
		multiplierBG.color = Color.white;
	}
	
	public void showMultiplier()
	{
		scoreMultiplierIsActive = true;
		
		scoreRect.anchoredPosition = new Vector2(-65, scoreRect.anchoredPosition.y);
		multiplierBG.color = greenColor;
	}
	
	public void hideUI() 
	{
		container.SetActive(false);
	}
	
	public void displayUI() 
	{
		container.SetActive(true);
	}
	
	/// <summary>
	/// Takes the next pooled text, advances the ring index and starts its rise-and-fade from the
	/// lane's fixed position.
	/// </summary>
	public void playNearMissAnimation(int laneIndex, int score)
	{
		var text = nearPassTexts[currentNearPassIndex];
		currentNearPassIndex = (currentNearPassIndex + 1) % nearPassTexts.Length;
		text.text = string.Format("+{0}", score);
		text.color = nearPassColor;
		text.enabled = true;
		var pos = nearPassPositions[laneIndex];
		StartCoroutine(playNearMissAnimationEnumerator(text, pos));
	}

	/// <summary>
	/// Same as the lane overload, but the start point is computed from the camera mode, with
	/// direction moving it left or right.
	/// </summary>
	public void playNearMissAnimation(float direction, int score)
	{
		var text = nearPassTexts[currentNearPassIndex];
		currentNearPassIndex = (currentNearPassIndex + 1) % nearPassTexts.Length;
		text.text = string.Format("+{0}", score);
		text.color = nearPassColor;
		text.enabled = true;
		var pos = calculateNearPassPosition(direction);
		StartCoroutine(playNearMissAnimationEnumerator(text, pos));
	}

	private Vector2 calculateNearPassPosition(float direction)
	{
		// With the front lift active, it follows the car's viewport x. Example: car at x 0.5,
		// direction 1 and width 800 give (0.55 * 800, 120) = (440, 120).
		if (GameController.isfrontLiftActive) return 
			new Vector2((Camera.main.WorldToViewportPoint(carController.transform.position).x + 0.05f * direction) * nearPassContainer.rect.width, 120);
		
		if (CameraController.instance.currentCameraSettings.mode == CameraMode.DEFAULT)
		{
			var vector = Camera.main.WorldToViewportPoint(carController.transform.position);
			return new Vector2((vector.x + 0.1f * direction) * nearPassContainer.rect.width, 220);
		}
		
		// Front and hood modes ignore the car and offset from screen centre by 0.3 per unit of
		// direction; back mode offsets by 0.1.
		if (CameraController.instance.currentCameraSettings.mode == CameraMode.FRONT)
			return new Vector2((0.5f + 0.3f * direction) * nearPassContainer.rect.width, 220);

		if (CameraController.instance.currentCameraSettings.mode == CameraMode.HOOD)
			return new Vector2((0.5f + 0.3f * direction) * nearPassContainer.rect.width, 220);

		if (CameraController.instance.currentCameraSettings.mode == CameraMode.BACK)
			return new Vector2((0.5f + 0.1f * direction) * nearPassContainer.rect.width, 220);

		// Any other camera mode places the text at the origin.
		return Vector2.zero;
	}

	public IEnumerator playNearMissAnimationEnumerator(Text nearPassText, Vector2 startPos)
	{
		float startTime = Time.time;
		float duration = 0.6f;
		float endTime = Time.time + duration;
		
		Color startColor = nearPassColor;
		Color shadowStartColor = Color.black;
		
		Color shadowEndColor = Color.black;
		Color endColor = nearPassColor;
		endColor.a = 0;
		shadowEndColor.a = 0;
		
		Vector2 endPos = startPos + new Vector2(0, 60);
		
		RectTransform rectTransform = nearPassText.rectTransform;
		Shadow shadow = nearPassText.GetComponent<Shadow>();
		
		while (Time.time < endTime)
		{
			// Lerp clamps its factor, so for the first 0.3 s the factor is negative and the text
			// stays opaque; it then fades to transparent over the last 0.3 s.
			nearPassText.color = Color32.Lerp(startColor, endColor, (Time.time - startTime - 0.3f) / 0.3f);
			shadow.effectColor = Color32.Lerp(shadowStartColor, shadowEndColor, (Time.time - startTime - 0.3f) / 0.3f);
			// Moves the text 60 units up over the full 0.6 s.
			rectTransform.localPosition = (Vector2.Lerp(startPos, endPos, (Time.time - startTime) / duration));
			
			// When the loop ends the text is hidden and can be reused from the pool.
			yield return new WaitForEndOfFrame();
		}
		
		nearPassText.enabled = false;
	}

	public void startTimer()
	{
		StartCoroutine(startScreenTimer());
	}
	
	/// <summary>
	/// Each step shows a label, holds for duration1, shrinks to 0.7 scale while fading over
	/// duration2, then holds for duration1 again. It uses realtime, so it runs even when timeScale
	/// is zero.
	/// </summary>
	IEnumerator startScreenTimer()
	{
		if (screenTimerBegan != null)
			screenTimerBegan();
		
		Color startColor = new Color32(66, 139, 55, 255);
		Color finalColor = new Color32(66, 139, 55, 0);
		
		var startScale = Vector3.one;
		var finalScale = Vector3.one * 0.7f;

		float duration1 = 0.2f;
		float duration2 = 0.1f;

		// A racing start stretches each digit from 0.5 s (0.2 + 0.1 + 0.2) to 1.3 s (0.3 + 0.7 +
		// 0.3).
		if (ApplicationController.currentGameType == GameType.Racing && GameController.gameStatus == GameStatus.STARTING)
		{
			duration1 = 0.3f;
			duration2 = 0.7f;
		}
		
		float begin = Time.realtimeSinceStartup;
		
		timerLabel.enabled = true;
		timerLabel.text = "3";  
		timerLabel.color = new Color32(66, 139, 55, 255);
		timerLabel.rectTransform.localScale = startScale;
		
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			// Yielding any non-wait value waits one frame.
			yield return false;
		}
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration2)
		{
			timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
			timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
			yield return false;
		}
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			yield return false;
		}
		
		timerLabel.text = "2";		
		timerLabel.color = startColor;
		timerLabel.rectTransform.localScale = startScale;
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			yield return false;
		}
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration2)
		{
			timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
			timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
			yield return false;
		}
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			yield return false;
		}
		
		timerLabel.text = "1";
		timerLabel.color = startColor;
		timerLabel.rectTransform.localScale = startScale;
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			yield return false;
		}
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration2)
		{
			timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
			timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
			yield return false;
		}

		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			yield return false;
		}
		
		timerLabel.text = ScriptLocalization.go;
		timerLabel.color = startColor;
		timerLabel.rectTransform.localScale = startScale;
		
		// The ended event fires as "go" appears, before its fade, not when the label is hidden.
		if (screenTimerEnded != null)
			screenTimerEnded();
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			yield return false;
		}
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration2)
		{
			timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
			timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
			yield return false;
		}
		
		begin = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < begin + duration1)
		{
			yield return false;
		}
		
		timerLabel.enabled = false;

		yield break;
	}

	public void displayBrokenGlass(bool isLeft)
	{
		GameObject go;

		if (isLeft)
			go = brokenGlassLeftGO;
		else
			go = brokenGlassRightGO;

		// The overlay appears only for front and hood cameras and at quality levels above 0;
		// otherwise the call does nothing.
		if (CameraController.instance.currentCameraSettings.mode == CameraMode.FRONT ||
		    CameraController.instance.currentCameraSettings.mode == CameraMode.HOOD)
		{
			if (DataController.instance.qualityLevel > 0)
				StartCoroutine(displayBrokenGlassCoroutine(go));
		}
	}

	IEnumerator displayBrokenGlassCoroutine(GameObject glassGO)
	{
		var alphaID = Shader.PropertyToID("_Alpha");
		var brokenGlassMaterial = glassGO.GetComponent<RawImage>().material;
		// Resets the shader's _Alpha to fully opaque before showing the overlay, so a repeat hit
		// starts from full opacity.
		brokenGlassMaterial.SetFloat(alphaID, 1);
		glassGO.SetActive(true);
		
		// Holds for 1 s of scaled time, then fades alpha linearly from 1 to 0 over 2 s before
		// deactivating.
		yield return new WaitForSeconds(1);
		
		var start = Time.time;
		var end = start + 2;
		
		while (Time.time < end)
		{
			brokenGlassMaterial.SetFloat(alphaID, 1 - (Time.time - start) / 2);
			yield return false;
		}
		
		glassGO.SetActive(false);
	}

	void Update()
	{
		// Unlimited quality levels refresh every frame; the next-update time is still written.
		if (isUIUpdatesLimited) 
			if (nextUIUpdate > Time.time)
				return;
		
		nextUIUpdate = Time.time + 0.2f;

        if (carController.carStatus != CarStatus.CRASHED) 
        {
            // Speed is rounded up, and 0.6213712 converts km/h to mph; a crashed car always shows
            // 0.
            if (speedUnitKMH)
                speedValueLabel.text = Mathf.CeilToInt(carController.currentSpeed).ToString();
            else 
                speedValueLabel.text = Mathf.CeilToInt(carController.currentSpeed * 0.6213712f).ToString();
        }
        else
            speedValueLabel.text = "0";

		scoreValueLabel.text = Mathf.FloorToInt(GameController.selfScore).ToString();
		
		// Distance is shown with two decimals, in km or miles.
		distanceValueLabel.text = string.Format("{0:0.00}", carController.getDistance() * (speedUnitKMH ? 1 : 0.6213712f));
		
		if (ApplicationController.currentGameType == GameType.Racing)
		{
			// A race with a positive distance appends its target scaled by 0.001, so 5000 gives
			// "3.21/5.00".
			if (RacingController.instance.currentRace.distance > 0)
				distanceValueLabel.text = distanceValueLabel.text + "/" + string.Format("{0:0.00}", RacingController.instance.currentRace.distance * 0.001f);
		}
		
		// The badge is moved and recoloured only when its state changes, while the remaining
		// seconds are rewritten on every refresh.
		if (GameController.currentHighSpeedDuration > 0)
		{
			if (!highSpeedIsActive)
			{
				highSpeedIsActive = true;
				
				speedRect.anchoredPosition = new Vector2(-65, speedRect.anchoredPosition.y);
				
				highSpeedBG.color = greenColor;
			}
			
			highSpeedValueLabel.text = GameController.currentHighSpeedDuration.ToString("0.0") + " " + ScriptLocalization.seconds;
		}
		else
		{
			if (highSpeedIsActive)
			{
				highSpeedIsActive = false;
				
				speedRect.anchoredPosition = new Vector2(2, speedRect.anchoredPosition.y);
				
				highSpeedBG.color = Color.white;
			}
		}
		
		// The wrong-lane badge updates only in non-multiplayer two-way-lane games; elsewhere it
		// keeps its last state.
		if (ApplicationController.currentGameType != GameType.Multiplayer && ApplicationController.currentLaneType == LaneType.Twoway)
		{
			if (GameController.currentOppositeLaneDuration > 0)
			{
				if (!wrongWayIsActive)
				{
					wrongWayIsActive = true;
					
					distanceRect.anchoredPosition = new Vector2(-65, distanceRect.anchoredPosition.y);
					
					wrongLaneBG.color = greenColor;
				}

				wrongLaneValueLabel.text = GameController.currentOppositeLaneDuration.ToString("0.0") + " " + ScriptLocalization.seconds;
			}
			else
			{
				if (wrongWayIsActive)
				{
					wrongWayIsActive = false;
					
					distanceRect.anchoredPosition = new Vector2(2, distanceRect.anchoredPosition.y);
					
					wrongLaneBG.color = Color.white;
				}
			}
		}
		
		// It is shown above 1 and hidden below 2; each change of state moves the score panel.
		if (!scoreMultiplierIsActive && GameController.selfScoreMultiplier > 1)
		{
			showMultiplier();
		}
		else if (scoreMultiplierIsActive && GameController.selfScoreMultiplier < 2)
		{
			hideMultiplier();
		}
		
		if (scoreMultiplierIsActive)
		{
			// The foreground fill shows the multiplier's remaining time; a multiplier of 3 is
			// labelled "x3".
			multiplierFG.fillAmount = GameController.getSelfScoreMultiplierTimeLeftPercent();
			multiplierValueLabel.text = "x" + GameController.selfScoreMultiplier;
		}
	}
	
	/// <summary>
	/// Handler for DataController.speedUnitChanged; it also sets the unit labels used by Update.
	/// </summary>
	void speedUnitChanged(bool newUnit) 
	{
		speedUnitKMH = newUnit;
		
		if (speedUnitKMH)
		{
			speedUnitLabel.text = "kmh";
			distanceUnitLabel.text = "KM";
		}
		else
		{
			speedUnitLabel.text = "mph";
			distanceUnitLabel.text = "MI";
		}
	}
}
