using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// The multiplayer HUD: the opponent's name, score and multiplier bar while riding, then the ending panel with
/// who got to the target first and both finish times. GameController enables it in carReady.
/// </summary>
public class MultiplayerUIController : MonoBehaviour
{
    public GameObject container;
    public Text opponentNameLabel;
    public Text opponentScoreLabel;
    public GameObject opponentMultiplierContainer;
    public Image opponentMultiplierFG;
    public Text opponentMultiplierLabel;

    public GameObject endingContainer;
    public GameObject firstGO;
    public GameObject secondGO;
    public Text selfFinishTimeLabel;
    public Text opponentFinishTimeLabel;

    void OnEnable()
    {
        container.SetActive(true);
        endingContainer.SetActive(false);
        opponentNameLabel.text = MultiplayerConnection.GameData.Opponent.Name;
    }

    void Update()
    {
        opponentScoreLabel.text = GameController.opponentScore.ToString("N0");

        // Like the player's own bar: shown while the opponent's multiplier is above 1.
        opponentMultiplierContainer.SetActive(GameController.opponentScoreMultiplier > 1);
        if (GameController.opponentScoreMultiplier > 1)
        {
            opponentMultiplierFG.fillAmount = GameController.getOpponentScoreMultiplierTimeLeftPercent();
            opponentMultiplierLabel.text = "x" + GameController.opponentScoreMultiplier;
        }
    }

    // isFirst: this player reached the target before the opponent.
    public void DisplayEndingAnimation(bool isFirst)
    {
        container.SetActive(false);
        endingContainer.SetActive(true);
        firstGO.SetActive(isFirst);
        secondGO.SetActive(!isFirst);
        selfFinishTimeLabel.text = GameController.multiplayerSelfFinishTime.ToString("0.00") + " " + ScriptLocalization.seconds;
        if (GameController.multiplayerOpponentFinishTime > 0)
        {
            UpdateOpponentFinishTime();
        }
        else
        {
            opponentFinishTimeLabel.text = "-";
        }

        // The finished game is saved here; it is served as the next opponent.
        MultiplayerConnection.Instance.SaveGame(null, null, true, isFirst);
    }

    public void UpdateOpponentFinishTime()
    {
        opponentFinishTimeLabel.text = GameController.multiplayerOpponentFinishTime.ToString("0.00") + " " + ScriptLocalization.seconds;
    }
}
