using UnityEngine;

/// <summary>
/// The garage screen; its car list's drag handlers set isScrollerDragging.
/// </summary>
public class GarageController : MonoBehaviour {
    public GameObject container;

    /// <summary>
    /// True while the garage list is dragged, so the drag does not also orbit the garage camera.
    /// </summary>
    public static bool isScrollerDragging;

    private static GarageController _instance;

    public static GarageController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<GarageController>();
            }
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
        isScrollerDragging = false;
    }

    public void display() {
        container.SetActive(true);
    }

    public void hide() {
        container.SetActive(false);
        isScrollerDragging = false;
    }

    public void buttonBackClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    public void scrollBeginDrag() {
        isScrollerDragging = true;
    }

    public void scrollEndDrag() {
        isScrollerDragging = false;
    }
}
