/*
 * Turns touch, tilt, keyboard and gamepad input into static driving state (steeringAngle,
 * isGasPressed, isBrakePressed) and relays UI button presses as static events. Awake copies
 * control mode, acceleration mode and sensitivity from DataController.
 * enableSelectedControlGameObject then shows the matching control layout, and the change events
 * hooked in OnEnable re-run it whenever those settings change. UI callbacks set press flags. Each
 * frame Update turns those flags, or the raw axes and keys in joystick mode, into a steering value
 * and redraws the nitro bar from GameController.nitroTimeLeft.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One control layout. It is used when both its controlMode and its accelerationMode match the
/// current settings. rootGO is shown or hidden as a whole, and gasSprite and brakeSprite are dimmed
/// while pressed.
/// </summary>
[System.Serializable]
public class ControlModeMapping {
    public string id;
    public ControlMode controlMode;
    public GameObject rootGO;
    public AccelerationMode accelerationMode;
    public Image gasSprite;
    public Image brakeSprite;
}

public class InputController : MonoBehaviour {
    
    #region Events
    
    /// <summary>
    /// The events are static, so listeners subscribe on the class without a reference. Every raiser
    /// below checks for null first, so raising an event with no subscribers does nothing.
    /// </summary>
    public delegate void frontLiftPressedHandler();
    public static event frontLiftPressedHandler frontLiftPressed;
    
    public delegate void frontLiftReleasedHandler();
    public static event frontLiftReleasedHandler frontLiftReleased;
    
    public delegate void nitroPressedHandler();
    public static event nitroPressedHandler nitroPressed;
    
    public delegate void nitroReleasedHandler();
    public static event nitroReleasedHandler nitroReleased;

    public delegate void pausePressedHandler();
    public static event pausePressedHandler pausePressed;
    
    public delegate void resumePressedHandler();
    public static event resumePressedHandler resumePressed;
	
    public delegate void nextPressedHandler();
    public static event nextPressedHandler nextPressed;
    
    public delegate void settingsPressedHandler();
    public static event settingsPressedHandler settingsPressed;

    public delegate void restartPressedHandler();
    public static event restartPressedHandler restartPressed;

    public delegate void homePressedHandler();
    public static event homePressedHandler homePressed;

    public delegate void highScoresPressedHandler();
    public static event highScoresPressedHandler highScoresPressed;
	
    public delegate void garagePressedHandler();
    public static event garagePressedHandler garagePressed;
    
    #endregion
    
    #region Public properties
    
    public Transform carContainerTransform;
    public Transform carBodyTransform;
    public ControlMode controlMode;
    public AccelerationMode accelerationMode;
    /// <summary>
    /// Searched by enableSelectedControlGameObject. If several entries match the current modes, all
    /// their roots are shown and the last one becomes currentMapping.
    /// </summary>
    public ControlModeMapping[] controlModeMappings;
    /// <summary>
    /// Set by enableSelectedControlGameObject and read by the gas and brake handlers. If no mapping
    /// matches, it keeps whatever it held before.
    /// </summary>
    public ControlModeMapping currentMapping;
    /// <summary>
    /// Steering value kept within -1..1 by the clamps and targets below; the steer-left button
    /// drives it toward -1 and steer-right toward 1. It is static, so other code can read it
    /// without an instance.
    /// </summary>
    public static float steeringAngle;
    /// <summary>
    /// Intermediate target used only in BUTTONS mode; steeringAngle eases toward it.
    /// </summary>
    public static float steeringTemp;
    /// <summary>
    /// In touch modes the UI callbacks set these. In joystick mode Update rewrites them every
    /// frame, and AUTO acceleration forces gas on in every mode.
    /// </summary>
    public static bool isGasPressed;
    public static bool isBrakePressed;
    /// <summary>
    /// Held-state flags set by the UI pointer callbacks and read only by Update.
    /// </summary>
    private static bool isSteerPressed;
    private static bool isSteerLeftPressed;
    private static bool isSteerRightPressed;
    public GameObject frontLiftButtonGO;
    public GameObject nitroGO;
    public GameObject nitroButtonGO;
    public GameObject pauseButtonGO;
    public GameObject exitButtonGO;
    public GameObject exitButtonConfirmationGO;
    public Image nitroFG;
    
    /// <summary>
    /// These three share one value by default, so the nitro bar keeps one color unless they are set
    /// in the inspector.
    /// </summary>
    public Color frontLiftFullColor = new Color(72f / 255f, 157f / 255f, 36f / 255f);
    public Color frontLiftHalfColor = new Color(72f / 255f, 157f / 255f, 36f / 255f);
    public Color frontLiftEmptyColor = new Color(72f / 255f, 157f / 255f, 36f / 255f);
    
    private static InputController _instance;

    #endregion

    #region Private vars

    /// <summary>
    /// Scales how fast steering responds in every mode. Awake replaces this default with
    /// DataController.instance.sensitivity, and sensitivityChanged updates it later.
    /// </summary>
    private float sensitivity = 6f;

    #endregion

    #region Pro

    /// <summary>
    /// Returns the instance registered in Awake, or searches the scene if none has been registered
    /// yet, so callers can use it before this Awake runs.
    /// </summary>
    public static InputController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<InputController>();
            }
            
            return _instance;
        }
    }

    #endregion

    private void Awake() {
        _instance = this;
        
        // Settings are copied once here; later changes arrive through the DataController events
        // hooked in OnEnable.
        controlMode = DataController.instance.controlMode;
        accelerationMode = DataController.instance.accelerationMode;
        sensitivity = DataController.instance.sensitivity;
    }

    private void Start() {
        enableSelectedControlGameObject();
        
        // Multiplayer has no pause, so the pause button is hidden and the exit button shown
        // instead.
        if (ApplicationController.currentGameType == GameType.Multiplayer) {
            pauseButtonGO.SetActive(false);
            exitButtonGO.SetActive(true);
        }
    }

    private void OnEnable() {
        DataController.controlChanged += controlOrAccelerationChanged;
        DataController.accelerationChanged += controlOrAccelerationChanged;
        DataController.sensitivityChanged += sensitivityChanged;
        TutorialController.tutorialVisibilityChanged += tutorialVisibilityChanged;
        InGameController.screenTimerBegan += screenTimerBegan;
        InGameController.screenTimerEnded += screenTimerEnded;
    }

    /// <summary>
    /// The sources are static events, so without these removals a disabled or destroyed controller
    /// would still be called.
    /// </summary>
    private void OnDisable() {
        DataController.controlChanged -= controlOrAccelerationChanged;
        DataController.accelerationChanged -= controlOrAccelerationChanged;
        DataController.sensitivityChanged -= sensitivityChanged;
        TutorialController.tutorialVisibilityChanged -= tutorialVisibilityChanged;
        InGameController.screenTimerBegan -= screenTimerBegan;
        InGameController.screenTimerEnded -= screenTimerEnded;
    }

    #region Camera
    
    /// <summary>
    /// Cycles DEFAULT, HOOD, FRONT, BACK, then DEFAULT again; any other mode also goes to DEFAULT.
    /// </summary>
    public void toggleCamera() {
        if (DataController.instance.cameraMode == CameraMode.DEFAULT) {
            DataController.instance.cameraMode = CameraMode.HOOD;
        } else if (DataController.instance.cameraMode == CameraMode.HOOD) {
            DataController.instance.cameraMode = CameraMode.FRONT;
        } else if (DataController.instance.cameraMode == CameraMode.FRONT) {
            DataController.instance.cameraMode = CameraMode.BACK;
        } else {
            DataController.instance.cameraMode = CameraMode.DEFAULT;
        }
    }
    
    #endregion
    
    #region Control
    
    /// <summary>
    /// Both change events share this handler because either one can change which mapping matches.
    /// </summary>
    private void controlOrAccelerationChanged() {
        controlMode = DataController.instance.controlMode;
        accelerationMode = DataController.instance.accelerationMode;
        
        enableSelectedControlGameObject();
    }

    private void sensitivityChanged(float newSensitivity)
    {
        sensitivity = newSensitivity;
    }

    /// <summary>
    /// Clears gas and brake first so a press held on the outgoing layout does not stay latched,
    /// then shows only the mappings that match both modes. Joystick mode hides the on-screen nitro
    /// and front-lift buttons. Other modes ask to show them, but the show helpers still hide them
    /// for cars without nitro or during a scenario.
    /// </summary>
    private void enableSelectedControlGameObject() {
        isGasPressed = false;
        isBrakePressed = false;
        
        foreach (ControlModeMapping mapping in controlModeMappings) {
            if (controlMode == mapping.controlMode && accelerationMode == mapping.accelerationMode) {
                currentMapping = mapping;
                if (mapping.rootGO != null) mapping.rootGO.SetActive(true);
            } else {
                if (mapping.rootGO != null) mapping.rootGO.SetActive(false);
            }
        }

        if (controlMode == ControlMode.JOYSTICK) {
            showNitroButton(false);
            showFrontLiftButton(false);
        } else {
            showFrontLiftButton(true);
            showNitroButton(true);
        }
		
        showNitroBar(true);
    }
    
    #endregion
    
    #region UI signals
    
    /// <summary>
    /// Dims the layout's gas image to 40% opacity while held; gasReleased restores full opacity.
    /// </summary>
    public void gasPressed() {
        isGasPressed = true;

        currentMapping.gasSprite.color = new Color(1, 1, 1, 0.4f);
    }
    
    public void gasReleased() {
        isGasPressed = false;

        currentMapping.gasSprite.color = new Color(1, 1, 1, 1f);
    }
    
    public void brakePressed() {
        isBrakePressed = true;
        
        // A mapping may leave brakeSprite unset, in which case only the flag changes.
        if (currentMapping.brakeSprite != null) currentMapping.brakeSprite.color = new Color(1, 1, 1, 0.4f);
    }
    
    public void brakeReleased() {
        isBrakePressed = false;
 
        if (currentMapping.brakeSprite != null) currentMapping.brakeSprite.color = new Color(1, 1, 1, 1f);
    }
    
    /// <summary>
    /// Steering-wheel mode: while this is true, Update does not recenter steeringAngle, which
    /// leaves steerDragged in control.
    /// </summary>
    public void steerPressed(bool isPressed) {
        isSteerPressed = isPressed;
    }
    
    /// <summary>
    /// Buttons mode: Update checks left before right, so left wins if both are held.
    /// </summary>
    public void steerLeftPressed(bool isPressed) {
        isSteerLeftPressed = isPressed;
    }
    
    public void steerRightPressed(bool isPressed) {
        isSteerRightPressed = isPressed;
    }
    
    /// <summary>
    /// Adds the horizontal drag, scaled so that dragging half the screen width at sensitivity 1
    /// moves the value by one full unit, then clamps to -1..1. Example: on a 1000 px wide screen, a
    /// 50 px drag at sensitivity 6 adds 50/1000*2*6 = 0.6.
    /// </summary>
    public void steerDragged(BaseEventData pData) {
        steeringAngle = Mathf.Clamp(steeringAngle + ((PointerEventData)pData).delta.x / Screen.width * 2 * sensitivity, -1, 1);
    }

    /// <summary>
    /// Outside multiplayer the pause button is hidden while the screen timer runs; in multiplayer
    /// it stays hidden from Start.
    /// </summary>
    private void screenTimerBegan() {
        if (ApplicationController.currentGameType != GameType.Multiplayer) {
            pauseButtonGO.SetActive(false);
        }
    }

    private void screenTimerEnded() {
        if (ApplicationController.currentGameType != GameType.Multiplayer) {
            pauseButtonGO.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the exit confirmation after three seconds, so the second call to pauseClicked must
    /// come within that window.
    /// </summary>
    private IEnumerator disableexitButtonConfirmationGO() {
        yield return new WaitForSeconds(3);
        exitButtonConfirmationGO.SetActive(false);
    }

    /// <summary>
    /// In multiplayer, the first call shows the exit confirmation and a second call while it is
    /// visible goes home. Otherwise pausing requires an active pause button, which blocks a repeat
    /// once the button is hidden, and it is ignored after a crash. The button is hidden before
    /// pausePressed is raised.
    /// </summary>
    public void pauseClicked() {     
        if (ApplicationController.currentGameType == GameType.Multiplayer) {
            if(exitButtonConfirmationGO.activeInHierarchy)
                homeClicked();
            else {
                exitButtonConfirmationGO.SetActive(true);
                StartCoroutine(disableexitButtonConfirmationGO());
            }
            return;
        }
        else if (pauseButtonGO.activeSelf == false)
            return;

        if (GameController.carController.carStatus == CarStatus.CRASHED) {
            return;
        }
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        pauseButtonGO.SetActive(false);
        if (pausePressed != null)
			pausePressed();
    }

    /// <summary>
    /// Plays the UI click and then raises homePressed; the other Clicked methods below follow the
    /// same pattern for their own events.
    /// </summary>
    public void homeClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (homePressed != null)
			homePressed();
    }

    public void nextClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (nextPressed != null)
			nextPressed();
    }
    
    public void resumeClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (resumePressed != null)
			resumePressed();
    }
    
    public void settingsClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (settingsPressed != null)
			settingsPressed();
    }
    
    public void highScoresClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (highScoresPressed != null)
			highScoresPressed();
    }
    
    public void garageClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (garagePressed != null)
			garagePressed();
    }

    public void restartClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (restartPressed != null)
            restartPressed();
    }
    
    /// <summary>
    /// The front-lift and nitro pointer handlers raise their events without a click sound. In
    /// joystick mode, Update calls them on key down and key up.
    /// </summary>
    public void frontLiftPointerDown() {
		if (frontLiftPressed != null)
			frontLiftPressed();
    }

    public void frontLiftPointerUp() {
		if (frontLiftReleased != null)
			frontLiftReleased();
    }

    public void nitroPointerDown() {
		if (nitroPressed != null)
			nitroPressed();
    }

    public void nitroPointerUp() {
		if (nitroReleased != null)
			nitroReleased();
    }

    /// <summary>
    /// ACCELERATE shows pause and asks for the front-lift button. FRONTLIFT hides pause only. Every
    /// other step hides pause but still asks for front lift, which showFrontLiftButton may override
    /// to hidden.
    /// </summary>
    private void tutorialVisibilityChanged(TutorialStep step) {
        if (step == TutorialStep.ACCELERATE) {
            pauseButtonGO.SetActive(true);
            showFrontLiftButton(true);
        } else if (step == TutorialStep.FRONTLIFT) {
            pauseButtonGO.SetActive(false);
        } else {
            pauseButtonGO.SetActive(false);
            showFrontLiftButton(true);
        }
    }

    /// <summary>
    /// Applies state only if the player car has upgradedNitro above 0 and the game is not in a
    /// scenario; otherwise the button is hidden whatever state says. showNitroButton and
    /// showNitroBar use the same gate.
    /// </summary>
    private void showFrontLiftButton(bool state) {
        CarData car = ApplicationController.getCarWithModel(ApplicationController.playerCar);

        if (car.upgradedNitro > 0 && GameController.gameStatus != GameStatus.SCENARIO) {
            frontLiftButtonGO.SetActive(state);
        } else {
            frontLiftButtonGO.SetActive(false);    
        }
    }

    private void showNitroButton(bool state) {
        CarData car = ApplicationController.getCarWithModel(ApplicationController.playerCar);
        
        if (car.upgradedNitro > 0 && GameController.gameStatus != GameStatus.SCENARIO) {
            nitroButtonGO.SetActive(state);
        } else {
            nitroButtonGO.SetActive(false);
        }
    }

    private void showNitroBar(bool state) {
        CarData car = ApplicationController.getCarWithModel(ApplicationController.playerCar);
        
        if (car.upgradedNitro > 0 && GameController.gameStatus != GameStatus.SCENARIO) {
            nitroGO.SetActive(state);
        } else {
            nitroGO.SetActive(false);
        }
    }

    #endregion

    private void Update() {
        #region Keyboard input
        
        // Neither Escape nor joystick button 9 acts during a scenario. The checks go from the
        // topmost open screen down to pausing.
        if (GameController.gameStatus != GameStatus.SCENARIO && (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton9))) {
            if (TutorialController.isOpen) {
                TutorialController.closeActiveTutorial();
            } else if (RacingUIController.isOpen) {
                RacingUIController.instance.buttonContinueClicked();
            } else if (SettingsController.isOpen) {
                SettingsController.instance.hide();
            } else if (GameOverController.isOpen) {
                homeClicked();
            } else if (PauseController.isOpen) {
                resumeClicked();
            } else {
                pauseClicked();
            }
        }
        
        // Joystick mode polls devices each frame. Steering eases toward the Horizontal axis by a
        // factor of 2*sensitivity*deltaTime, which at sensitivity 6 and 60 fps closes about 0.2 of
        // the gap per frame.
        if (controlMode == ControlMode.JOYSTICK) {
            steeringAngle = Mathf.Lerp(steeringAngle, Input.GetAxis("Horizontal"), 2 * sensitivity * Time.deltaTime);
            
            if (Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(KeyCode.JoystickButton8)) {
                toggleCamera();
            }
            
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton0)) {
                frontLiftPointerDown();
            }
            
            if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.JoystickButton0)) {
                frontLiftPointerUp();
            }
            
            if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.JoystickButton2)) {
                nitroPointerDown();
            }
            
            if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.JoystickButton2)) {
                nitroPointerUp();
            }
            
            // Gas and brake are rewritten on every frame here, so a UI press never persists in
            // joystick mode, and AUTO acceleration keeps gas on whatever keys are held.
            if (accelerationMode == AccelerationMode.AUTO || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.JoystickButton3)) {
                isGasPressed = true;
            } else {
                isGasPressed = false;
            }
            
            if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.JoystickButton1)) {
                isBrakePressed = true;
            } else {
                isBrakePressed = false;
            }
        }

        #endregion
        
        #region Touch input
        
        else if (controlMode == ControlMode.ACCELEROMETER) {
            // Tilt maps to a target scaled by sensitivity*0.6 and then clamped; at sensitivity 6,
            // a tilt of 0.2 gives 0.72. The lerp factor deltaTime*20 closes about a third of the
            // gap per frame at 60 fps.
            float steerPos = Mathf.Clamp(Input.acceleration.x * sensitivity * 0.6f, -1, 1);
            
            steeringAngle = Mathf.Lerp(steeringAngle, steerPos, Time.deltaTime * 2f * 10f);
            
            // AUTO forces gas on. In manual mode the gas flag is left to gasPressed and
            // gasReleased, as it is in the two modes below.
            if (accelerationMode == AccelerationMode.AUTO) {
                isGasPressed = true;
            }
        }
        else if (controlMode == ControlMode.BUTTONS) {
            // steeringTemp moves toward full lock at sensitivity units per second and recenters
            // five times faster. At sensitivity 6 it reaches ±1 from center in about 0.17 s and
            // returns in about 0.03 s, and steeringAngle then trails it by a lerp factor of
            // sensitivity*deltaTime.
            if (isSteerLeftPressed)
                steeringTemp = Mathf.MoveTowards(steeringTemp, -1, sensitivity * Time.deltaTime);
            else if (isSteerRightPressed)
                steeringTemp = Mathf.MoveTowards(steeringTemp, 1, sensitivity * Time.deltaTime);
            else
                steeringTemp = Mathf.MoveTowards(steeringTemp, 0, sensitivity * Time.deltaTime * 5);
            
            steeringAngle = Mathf.Lerp(steeringAngle, steeringTemp, sensitivity * Time.deltaTime);
            
            if (accelerationMode == AccelerationMode.AUTO) {
                isGasPressed = true;
            }
        }
        else if (controlMode == ControlMode.STEERING_WHEEL) {
            // A released wheel recenters at 5 units per second whatever the sensitivity, so full
            // lock returns to center in 0.2 s.
            if (!isSteerPressed) {
                steeringAngle = Mathf.MoveTowards(steeringAngle, 0, 5f * Time.deltaTime);
            }
            if (accelerationMode == AccelerationMode.AUTO) {
                isGasPressed = true;
            }
        }
        
        #endregion
        
        #region Nitro state
        
        // nitroTimeLeft is divided by 8, so a value of 8 gives fraction 1 and fill 0.778, and 4
        // gives 0.5 and fill 0.389. Below half, the color blends from empty to half; from half up,
        // it blends from half to full, each blend spanning its own half of the range.
        nitroFG.fillAmount = 0.778f * GameController.nitroTimeLeft / 8;
        if (GameController.nitroTimeLeft / 8 < 0.5f) {
            nitroFG.color = Color.Lerp(frontLiftEmptyColor, frontLiftHalfColor, GameController.nitroTimeLeft / 8 * 2);
        } else {
            nitroFG.color = Color.Lerp(frontLiftHalfColor, frontLiftFullColor, GameController.nitroTimeLeft * 2 / 8 - 1);
        }
        
        #endregion
    }
}
