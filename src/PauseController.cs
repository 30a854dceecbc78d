using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pause screen with the current results. Its buttons go to InputController (resume, restart, home,
/// settings, garage). Hiding leaves Time.timeScale to the countdown.
/// </summary>
public class PauseController : MonoBehaviour {
    public GameObject container;
    public Text scoreLabel;
    public Text distanceLabel;

    private static PauseController _instance;

    public static PauseController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<PauseController>();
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

    public void display() {
        scoreLabel.text = GameController.getFinalScore().ToString("N0");
        distanceLabel.text = string.Format("{0} KM", GameController.getFinalDistance().ToString("0.0"));
        container.SetActive(true);
    }

    public void hide() {
        container.SetActive(false);
    }
}
