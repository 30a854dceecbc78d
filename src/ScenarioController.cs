/*
 * Runs a scripted intro, hands control to the player, and later plays a capture ending. Start
 * forces city, one-way and night settings and the reflection globals, then plays "scenario_1" with
 * a fade-in. goToPlayerControl stops the cinematic, pauses time for the tutorial, and chains
 * loadGameScene and startGame through 0.2 s Invokes; these build the level, traffic and player car
 * and then enable them. endScenario acts once: it fades to black, and after one second
 * playerBusted returns to the scenario camera and plays "scenario_2".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScenarioController : MonoBehaviour
{
	/// <summary>
	/// Static; loadGameScene sets it, and resetProperties and playerBusted use it.
	/// </summary>
	public static CarController carController;
	public InGameController inGameController;
	public LevelController levelController;
	public TrafficController trafficController;
	public SoundController soundController;
	public CameraController cameraController;
	
	public GameObject sceneContainer;
	public GameObject mainCamera;
	public GameObject scenarioCamera;
	public GameObject scenarioTraffic;
	public GameObject scenarioCar;
	public GameObject controls;
	public GameObject skyGO;
	public GameObject cinematicTop;
	public GameObject cinematicBottom;
	public GameObject busted;
	public Image blackScreen;
	
	public Animation anim;
	public AudioSource carAudio;
	public AudioSource music;
	public Cubemap ambientReflection;
	public Cubemap trafficReflection;
	
	/// <summary>
	/// Makes endScenario act only on its first call.
	/// </summary>
	private bool scenarioEnded;

	private static ScenarioController _instance; 
	public static ScenarioController instance 
	{
		get 
		{ 
			// Finds the instance in the scene if Awake has not yet stored one.
			if(_instance == null) _instance = FindObjectOfType<ScenarioController>();
			
			return _instance;
		}
	}
	
	void Awake()
	{
		_instance = this;
		QualitySettings.SetQualityLevel(DataController.instance.qualityLevel);
	}
	
	void Start()
	{
		mainCamera.SetActive(false);
		
		GameController.gameStatus = GameStatus.SCENARIO;
		
        GarnodorTools.Analytics.LogScreen("Video");

		ApplicationController.playerCar = DataController.instance.lastSelectedCarModel;
		ApplicationController.currentLaneType = LaneType.Oneway;
		ApplicationController.currentLevelType = LevelType.City;
		ApplicationController.currentWeatherType = WeatherType.Night;
		
		Shader.SetGlobalTexture("_ReflectionTex", ambientReflection);
		Shader.SetGlobalTexture("_TrafficReflectionTex", trafficReflection);
		Shader.SetGlobalFloat("_Lights", 1);
		Shader.SetGlobalFloat("_TrafficLights", 1);

		controls.SetActive(false);
		blackScreen.color = new Color(0, 0, 0, 1);
		Shader.WarmupAllShaders();
		
		startScenario();
	}
	
	
	public void startScenario()
	{
		sceneContainer.SetActive(true);
		anim.Play("scenario_1");
		music.Play();
		
		openScreen(1);
	}

	public void openScreen(float duration)
	{
		StartCoroutine(openScreenCoroutine(duration));
	}

	/// <summary>
	/// Alpha falls from 1 to 0 while car volume rises to 0.6. With duration 1 and 0.25 s left,
	/// alpha is 0.25 and volume 0.45. A duration of 0 or less skips the loop and sets the end
	/// values at once.
	/// </summary>
	IEnumerator openScreenCoroutine(float duration)
	{
		float timer = duration;
		while(timer > 0)
		{
			yield return new WaitForEndOfFrame();
			
			float value = timer / duration;
			blackScreen.color = new Color(0,0,0, value);
			carAudio.volume = (1-value) * 0.6f;

			timer -= Time.deltaTime;
		}
		
		blackScreen.color = new Color(0, 0, 0, 0);
		carAudio.volume = 0.6f;
	}

	public void hideScreen(float duration)
	{
		StartCoroutine(hideScreenCoroutine(false, duration));
	}

	IEnumerator hideScreenCoroutine(bool isBusted, float duration)
	{
		float timer = duration;
		while(timer > 0)
		{
			yield return new WaitForEndOfFrame();
			
			// The reverse of the fade-in: alpha rises as the timer runs down.
			float value = (duration - timer)/duration;
			blackScreen.color = new Color(0,0,0, value);
			carAudio.volume = (1-value) * 0.6f;
			
			timer -= Time.deltaTime;
		}

		blackScreen.color = new Color(0, 0, 0, 1);
		carAudio.volume = 0;
		
		// Only the busted path shows the cinematic bars and the busted overlay once the screen is
		// black.
		if(isBusted)
		{
			cinematicTop.SetActive(true);
			cinematicBottom.SetActive(true);
			busted.SetActive(true);
		}
	}
	
	public void goToPlayerControl()
	{
		MenuController.menuState = MenuState.INGAME;
		sceneContainer.SetActive(false);
		scenarioCar.SetActive(false);
		anim.Stop();
		// Stops any running fade so it cannot overwrite the black screen set next.
		StopAllCoroutines();
		blackScreen.color = new Color(0, 0, 0, 1);
		showTutorial();
		
		// Invoke waits in scaled time, so this delay only runs out after tutorialEnded sets
		// Time.timeScale back to 1.
		Invoke("loadGameScene", 0.2f);
	}
	
	private void loadGameScene()
	{
		GameObject l = Instantiate(Resources.Load("Theme/City") as GameObject) as GameObject;
		levelController = l.GetComponent<LevelController>();
        
        GameObject t = Instantiate(Resources.Load("General/TrafficController") as GameObject) as GameObject;
		trafficController = t.GetComponent<TrafficController>();
		
		GameController.customizedGame = true;
		ApplicationController.currentGameType = GameType.Police;
		DataController.instance.customizableModeIsRacing = false;
		DataController.instance.customizableModePoliceRate = 0.2f;
		DataController.instance.customizableModeTrafficRate = 0.25f;
		DataController.instance.customizableModeTrafficMobility = 0.2f;
		DataController.instance.customizableModeTrafficSpeed = 0.5f;
		DataController.instance.customizableModeWeatherMode = "open";
		
		// Always spawns this model, whatever playerCar was set to in Start.
		carController = CarController.InstantiatePlayer(Resources.Load("Cars/kawasaki_ninja_zx10r") as GameObject);
		carController.carTransform.position = new Vector3(-1.7f, 0, 1300);
		carController.currentSpeed = 180;
		
		Invoke("startGame", 0.2f);
	}

	private void startGame()
	{
		mainCamera.SetActive(true);
		cameraController.enabled = true;

		// carReady enables the level and traffic controllers, so it must run after loadGameScene
		// has created them.
		resetProperties();
		carReady();
		
		controls.SetActive(true);
		
		cinematicTop.SetActive(false);
		cinematicBottom.SetActive(false);

		openScreen(1);
		
		DataController.shouldDisplayScenarioVideo = false;
        GarnodorTools.Analytics.LogScreen("VideoUser");
	}
	
	public void endScenario(Vector3 pos)
	{
		if(scenarioEnded) return; 

		scenarioEnded = true;
		
		// Moves the scenario rig to the given z, with x and y zeroed, before playerBusted shows
		// it.
		transform.position = new Vector3(0, 0, pos.z);

		StartCoroutine(hideScreenCoroutine(true, 1));
		Invoke("playerBusted", 1);
	}

	void playerBusted()
	{
		mainCamera.SetActive(false);
		scenarioCamera.SetActive(true);
		scenarioTraffic.SetActive(true);
		scenarioCar.SetActive(true);
		
		controls.SetActive(false);
		
		carController.gameObject.SetActive(false);
		trafficController.gameObject.SetActive(false);
		
		// Carries the sky with the scenario rig; resetProperties detaches it again.
		skyGO.transform.SetParent(transform);
		
		anim.Play("scenario_2");
		
		openScreen(1);
	}
	
	public void goToMenu()
	{
		Application.LoadLevel("mainmenu");
	}
	
	public void resetProperties()
	{
		InputController.isGasPressed = false;
		InputController.isBrakePressed = false;
		carController.carStatus = CarStatus.NORMAL;
		skyGO.transform.parent = null;
		busted.SetActive(false);
	}
	
	public void carReady()
	{
		carController.enabled = true;
		inGameController.enabled = true;
		levelController.enabled = true;
		soundController.enabled = true;
		trafficController.enabled = true;
		scenarioCamera.SetActive(false);
		scenarioTraffic.SetActive(false);
	}
	
	private void showTutorial()
	{
		// Pauses scaled time, and with it Invokes and deltaTime-driven motion, until
		// tutorialEnded.
		Time.timeScale = 0;
		TutorialController.displayControls();
	}
	
	public void tutorialEnded()
	{
		Time.timeScale = 1;
	}
	
	void OnEnable()
	{
		// Paired with OnDisable, so the static event stops calling this object while it is
		// disabled.
		TutorialController.tutorialEnded += tutorialEnded;
	}
	
	void OnDisable()
	{
		TutorialController.tutorialEnded -= tutorialEnded;
	}
}
