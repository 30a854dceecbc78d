using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message box with up to buttons.Length buttons, added left to right. Uses no scaled time, so it
/// works while the game is paused.
/// </summary>
public class PopupController : MonoBehaviour {
    public GameObject container;
    public Text title;
    public Text message;
    public GameObject[] buttons;
    public Text[] buttonLabels;
    public Image[] buttonImages;
    public Sprite graySprite;
    public Sprite yellowSprite;

    private List<System.Action> actions = new List<System.Action>();

    private static PopupController _instance;

    public static PopupController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<PopupController>();
            }
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
    }

    public static void display(string title, string message) {
        instance.title.text = title;
        instance.message.text = message;
        instance.actions.Clear();
        for (int i = 0; i < instance.buttons.Length; i++) {
            instance.buttons[i].SetActive(false);
        }
        instance.container.SetActive(true);
    }

    public static void addButton(string label, System.Action onClick, PopupButtonColor color) {
        int i = instance.actions.Count;
        instance.actions.Add(onClick);
        instance.buttonLabels[i].text = label;
        instance.buttonImages[i].sprite = color == PopupButtonColor.YELLOW ? instance.yellowSprite : instance.graySprite;
        instance.buttons[i].SetActive(true);
    }

    /// <summary>
    /// Button i of the popup. It closes first, so the action may open a new popup.
    /// </summary>
    public void buttonClicked(int index) {
        System.Action action = actions[index];
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        container.SetActive(false);
        if (action != null) {
            action();
        }
    }
}
