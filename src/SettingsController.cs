/*
 * Shows the settings panel, first copying the current DataController values into its sliders and
 * toggles, then writing each later user change back to DataController. refresh raises the
 * refreshing flag for the length of that copy, and every change handler checks it. Mode toggles
 * are tied to enum values by GameObject name: setToggles switches on the toggle whose name equals
 * the value's ToString, and the handlers parse the toggled name back into the enum. display and
 * isOpen reach the panel through the static instance, which FindObjectOfType supplies if Awake has
 * not run yet.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings screen; its controls write DataController, whose events update the game. It opens over
/// the pause screen without closing it.
/// </summary>
public class SettingsController : MonoBehaviour {
    public GameObject container;
    public Slider qualitySlider;
    public Slider sfxSlider;
    public Slider musicSlider;
    public Slider sensitivitySlider;
    public Toggle speedUnitToggle;
    // Toggle names are the enum value names.
    public Toggle[] controlToggles;
    public Toggle[] accelerationToggles;
    public Toggle[] cameraToggles;

    /// <summary>
    /// True only while refresh copies values into the widgets; each change handler returns without
    /// writing while it is set.
    /// </summary>
    private bool refreshing;

    private static SettingsController _instance;

    public static SettingsController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<SettingsController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Reads the container's own active flag, so this is true even when a parent object is
    /// inactive.
    /// </summary>
    public static bool isOpen {
        get {
            return instance.container.activeSelf;
        }
    }

    private void Awake() {
        _instance = this;
    }

    public static void display() {
        // Values are copied before the panel appears, so it never shows stale settings from an
        // earlier opening.
        instance.refresh();
        instance.container.SetActive(true);
    }

    public void hide() {
        container.SetActive(false);
    }

    public void buttonCloseClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    private void refresh() {
        // The widgets raise their handlers when set; those writes are skipped here.
        refreshing = true;
        DataController data = DataController.instance;
        qualitySlider.value = data.qualityLevel;
        sfxSlider.value = data.sfxVolume;
        musicSlider.value = data.musicVolume;
        sensitivitySlider.value = data.sensitivity;
        speedUnitToggle.isOn = data.speedUnitKMH;
        // ToString gives the value's name, which must equal one toggle's name; when no toggle
        // matches, every toggle in the set ends up off.
        setToggles(controlToggles, data.controlMode.ToString());
        setToggles(accelerationToggles, data.accelerationMode.ToString());
        setToggles(cameraToggles, data.cameraMode.ToString());
        refreshing = false;
    }

    private void setToggles(Toggle[] toggles, string selected) {
        for (int i = 0; i < toggles.Length; i++) {
            toggles[i].isOn = toggles[i].name == selected;
        }
    }

    public void qualitySliderChanged(float value) {
        // The slider gives a float; Mathf.RoundToInt rounds halves to even, so 2.6 gives level 3
        // and 2.5 gives level 2.
        if (!refreshing) DataController.instance.qualityLevel = Mathf.RoundToInt(value);
    }

    public void sfxSliderChanged(float value) {
        if (!refreshing) DataController.instance.sfxVolume = value;
    }

    public void musicSliderChanged(float value) {
        if (!refreshing) DataController.instance.musicVolume = value;
    }

    public void sensitivitySliderChanged(float value) {
        if (!refreshing) DataController.instance.sensitivity = value;
    }

    public void speedUnitToggleChanged(bool isKMH) {
        if (!refreshing) DataController.instance.speedUnitKMH = isKMH;
    }

    public void controlToggleChanged(Toggle toggle) {
        // Handlers also fire for the toggle that turns off, so only the one turning on sets the
        // mode.
        if (!refreshing && toggle.isOn) {
            // Parse ignores case, so a toggle name that differs from the member name only in case
            // still finds it; a name that matches no member throws.
            DataController.instance.controlMode = (ControlMode)System.Enum.Parse(typeof(ControlMode), toggle.name, true);
        }
    }

    public void accelerationToggleChanged(Toggle toggle) {
        if (!refreshing && toggle.isOn) {
            DataController.instance.accelerationMode = (AccelerationMode)System.Enum.Parse(typeof(AccelerationMode), toggle.name, true);
        }
    }

    public void cameraToggleChanged(Toggle toggle) {
        if (!refreshing && toggle.isOn) {
            DataController.instance.cameraMode = (CameraMode)System.Enum.Parse(typeof(CameraMode), toggle.name, true);
        }
    }
}
