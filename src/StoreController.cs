using GarnodorTools;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The store screen with its coin, ticket and free tabs, and the customizable mode purchase.
/// </summary>
public class StoreController : MonoBehaviour {
    private const string customizableModeProductId = "rfm.customizable_mode";

    public GameObject container;
    public GameObject coinTab;
    public GameObject ticketTab;
    public GameObject freeTab;

    public delegate void PurchaseHandler();
    /// <summary>
    /// Raised once the customizable mode is bought, after DataController unlocked it.
    /// </summary>
    public static event PurchaseHandler customModePurchased;

    private static StoreController _instance;

    public static StoreController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<StoreController>();
            }
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
    }

    public void display(StoreTypes type) {
        coinTab.SetActive(type == StoreTypes.Coin);
        ticketTab.SetActive(type == StoreTypes.Ticket);
        freeTab.SetActive(type == StoreTypes.Free);
        container.SetActive(true);
    }

    public void hide() {
        container.SetActive(false);
    }

    public void buttonCloseClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    /// <summary>
    /// Static, so the game-over screen's buy button works without a store in the scene.
    /// </summary>
    public static void buyCustomizableMode() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        // The loading overlay covers the screen until the billing callback.
        LoadingController.display(false);
        IAB.purchaseProduct(customizableModeProductId, "nonconsume", delegate(bool success, string message) {
            LoadingController.hide();
            if (success) {
                DataController.instance.customizableModeLocked = false;
                if (customModePurchased != null) customModePurchased();
            } else {
                PopupController.display(ScriptLocalization.error, message);
                PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.GRAY);
            }
        });
    }
}
