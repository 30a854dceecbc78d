/*
 * Shows a continue dialog after a crash with the player's ticket count, then hands the choice to
 * GameController. Continue resumes only while tickets remain; otherwise, and on decline, the game
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// After a crash, offers to continue for one ticket.
/// </summary>
public class ExtraLifeUIController : MonoBehaviour {
    public GameObject container;
    public Text ticketLabel;

    private static ExtraLifeUIController _instance;

    public static ExtraLifeUIController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<ExtraLifeUIController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Reads the container's own active flag, so it is true only between display and a button
    /// click.
    /// </summary>
    public static bool isOpen {
        get {
            return instance.container.activeSelf;
        }
    }

    private void Awake() {
        _instance = this;
    }

    public void display() {
        // The count is read when the dialog opens and is not refreshed while it stays open.
        ticketLabel.text = DataController.instance.tickets.ToString();
        container.SetActive(true);
    }

    public void buttonContinueClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        container.SetActive(false);
        // Tickets are checked again at click time; with none left, Continue ends the game just as
        // Decline does. This class never changes the ticket count.
        if (DataController.instance.tickets > 0) {
            GameController.instance.playerContinuesWithTicket();
        } else {
            GameController.instance.endGame();
        }
    }

    public void buttonDeclineClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        container.SetActive(false);
        GameController.instance.endGame();
    }
}
