/*
 * Shows one tutorial panel at a time inside a shared container and reports when it closes. display
 * turns on the panel for the step, remembers the step in activeStep and announces it through
 * tutorialVisibilityChanged. closeActiveTutorial hides the container and announces ACCELERATE. For
 * the high speed, front lift and nitro steps it then clears that step's shouldDisplay flag in
 * DataController, and it raises the end event that belongs to the remembered step.
 */
using UnityEngine;

/// <summary>
/// In-game tutorials (controls, high speed, front lift, nitro), one at a time. Callers freeze time
/// before showing one; the listeners of the end events start the game again.
/// </summary>
public class TutorialController : MonoBehaviour {
    public GameObject container;
    public GameObject controlsPanel;
    public GameObject highSpeedPanel;
    public GameObject frontLiftPanel;
    public GameObject nitroPanel;

    public delegate void TutorialHandler();
    public delegate void TutorialStepHandler(TutorialStep step);
    public static event TutorialHandler tutorialEnded;
    public static event TutorialHandler highSpeedTutorialEnded;
    public static event TutorialHandler frontLiftTutorialEnded;
    public static event TutorialHandler nitroTutorialEnded;
    public static event TutorialStepHandler tutorialVisibilityChanged;

    /// <summary>
    /// Carries the shown step from display to closeActiveTutorial; it is NONE while no tutorial is
    /// open.
    /// </summary>
    private TutorialStep activeStep = TutorialStep.NONE;

    private static TutorialController _instance;

    public static TutorialController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<TutorialController>();
            }
            return _instance;
        }
    }

    public static bool isOpen {
        get {
            return instance.container.activeSelf;
        }
    }

    private void Awake() {
        _instance = this;
    }

    public static void displayControls() {
        instance.display(TutorialStep.CONTROLS);
    }

    public static void displayHighSpeed() {
        instance.display(TutorialStep.HIGHSPEED);
    }

    public static void displayfrontLift() {
        instance.display(TutorialStep.FRONTLIFT);
    }

    public static void displayNitro() {
        instance.display(TutorialStep.NITRO);
    }

    private void display(TutorialStep step) {
        // A request while another tutorial is open is dropped; time is frozen already.
        if (container.activeSelf) return;
        activeStep = step;
        controlsPanel.SetActive(step == TutorialStep.CONTROLS);
        highSpeedPanel.SetActive(step == TutorialStep.HIGHSPEED);
        frontLiftPanel.SetActive(step == TutorialStep.FRONTLIFT);
        nitroPanel.SetActive(step == TutorialStep.NITRO);
        container.SetActive(true);
        if (tutorialVisibilityChanged != null) tutorialVisibilityChanged(step);
    }

    public static void closeActiveTutorial() {
        // A second close finds the container already hidden and returns, so each shown tutorial
        // raises its end event at most once.
        if (!isOpen) return;
        TutorialStep step = instance.activeStep;
        // The step is cleared and the container hidden before any event fires, so a listener may
        // open the next tutorial: display's activeSelf check is false by then.
        instance.activeStep = TutorialStep.NONE;
        instance.container.SetActive(false);
        // On close, listeners are told ACCELERATE, not the step that just closed.
        if (tutorialVisibilityChanged != null) tutorialVisibilityChanged(TutorialStep.ACCELERATE);

        // The controls step raises tutorialEnded and clears no DataController flag here.
        if (step == TutorialStep.CONTROLS) {
            if (tutorialEnded != null) tutorialEnded();
        } else if (step == TutorialStep.HIGHSPEED) {
            // The flag is cleared before the event, so a listener that reads it already sees
            // false.
            DataController.instance.shouldDisplayTutorialForHighSpeed = false;
            if (highSpeedTutorialEnded != null) highSpeedTutorialEnded();
        } else if (step == TutorialStep.FRONTLIFT) {
            DataController.instance.shouldDisplayTutorialForFrontLift = false;
            if (frontLiftTutorialEnded != null) frontLiftTutorialEnded();
        } else if (step == TutorialStep.NITRO) {
            DataController.instance.shouldDisplayTutorialForNitro = false;
            if (nitroTutorialEnded != null) nitroTutorialEnded();
        }
    }

    public void buttonCloseClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        closeActiveTutorial();
    }
}
