using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Police HUD: nearest police behind (100 when none is near), police per level and eliminated
/// police. GameController.carReady enables it in Police games.
/// </summary>
public class PoliceUIController : MonoBehaviour {
    public GameObject container;
    public Text distanceLabel;
    public Text level1Label;
    public Text level2Label;
    public Text level3Label;
    public Text eliminatedLabel;

    private void Start() {
        if (ApplicationController.currentGameType != GameType.Police) {
            enabled = false;
        }
    }

    private void OnEnable() {
        container.SetActive(true);
    }

    private void OnDisable() {
        container.SetActive(false);
    }

    private void Update() {
        int level1Count, level2Count, level3Count;
        float distance = TrafficController.instance.getPoliceDistance(out level1Count, out level2Count, out level3Count);
        distanceLabel.text = Mathf.RoundToInt(distance).ToString();
        level1Label.text = level1Count.ToString();
        level2Label.text = level2Count.ToString();
        level3Label.text = level3Count.ToString();
        eliminatedLabel.text = GameController.eliminatedPolice.ToString();
    }
}
