/*
 * Holds the menu parts that several screens share: the top bar, the car area and the map backdrop.
 * Update rewrites the coin and ticket labels from DataController every frame, so they follow any
 * change without an event. Other screens turn the car area and backdrop on and off, and start the
 * reward particles through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu parts shared by the screens: top bar with coins and tickets, the car area, the map backdrop.
/// </summary>
public class SharedMenusController : MonoBehaviour {
    public GameObject container;
    public GameObject carArea;
    public GameObject maps;
    public Text coinLabel;
    public Text ticketLabel;
    public ParticleSystem coinParticles;
    public ParticleSystem ticketParticles;

    private static SharedMenusController _instance;

    public static SharedMenusController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<SharedMenusController>();
            }
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
    }

    private void Update() {
        // N0 adds group separators and drops decimals, so 12500 shows as 12,500 under a culture
        // that uses commas.
        coinLabel.text = DataController.instance.coins.ToString("N0");
        ticketLabel.text = DataController.instance.tickets.ToString();
    }

    public void displayMaps() {
        maps.SetActive(true);
    }

    public void hideMaps() {
        maps.SetActive(false);
    }

    public void displayCarArea() {
        carArea.SetActive(true);
    }

    public void hideCarArea() {
        carArea.SetActive(false);
    }

    /// <summary>
    /// Only the container is turned off; the car area and map backdrop keep their own active flags.
    /// </summary>
    public void hide() {
        container.SetActive(false);
    }

    public static void playCoinParticles() {
        instance.coinParticles.Play();
    }

    public static void playTicketParticles() {
        instance.ticketParticles.Play();
    }
}
