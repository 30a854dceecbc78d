using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// The garage screen: browse, buy, select, upgrade and paint the bikes; its car list's drag handlers
/// set isScrollerDragging.
/// </summary>
public class GarageController : MonoBehaviour {
    public GameObject container;
    public RoadCameraController roadCameraController;
    public Text nameLabel;
    public Text prLabel;
    public Text priceLabel;
    public GameObject ownedGO;
    public GameObject buyButton;
    public GameObject selectButton;
    /// <summary>
    /// One entry a stat, in the order max speed, acceleration, handling, braking, nitro.
    /// </summary>
    public Text[] statValues;
    public Text[] statNextValues;
    public Text[] statPrices;
    public GameObject[] upgradeButtons;

    /// <summary>
    /// True while the garage list is dragged, so the drag does not also orbit the garage camera.
    /// </summary>
    public static bool isScrollerDragging;

    private CarData car;
    private CarController garageCar;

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

    /// <summary>
    /// Opens on the selected bike, seen by the garage camera while the road bike is hidden.
    /// </summary>
    public void display() {
        container.SetActive(true);
        GarageCameraController.instance.camera.enabled = true;
        roadCameraController.HideMoto();
        showCar(ApplicationController.getCarWithModel(DataController.instance.lastSelectedCarModel).index);
    }

    public void hide() {
        container.SetActive(false);
        isScrollerDragging = false;
        GarageCameraController.instance.camera.enabled = false;
    }

    public void buttonBackClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
        roadCameraController.ShowMoto();
    }

    /// <summary>
    /// Next (step 1) or previous (step -1) bike of the car list, wrapping around.
    /// </summary>
    public void buttonBrowseClicked(int step) {
        int count = ApplicationController.instance.cars.Length;
        buttonCarClicked((car.index + step + count) % count);
    }

    /// <summary>
    /// A car list entry: shows the bike at that index of ApplicationController's cars.
    /// </summary>
    public void buttonCarClicked(int index) {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        showCar(index);
    }

    void showCar(int index) {
        car = ApplicationController.instance.cars[index];
        // Loaded as RoadCameraController loads the road bike, standing where the garage camera looks.
        if (garageCar != null) Destroy(garageCar.gameObject);
        GameObject c = Instantiate(Resources.Load("Cars/" + car.model) as GameObject) as GameObject;
        c.transform.SetParent(GarageCameraController.instance.target, false);
        garageCar = c.GetComponent<CarController>();
        updateLabels();
    }

    void updateLabels() {
        nameLabel.text = car.model;
        prLabel.text = car.currentPR + " / " + car.maxPR;
        priceLabel.text = ScriptLocalization.buy + " " + car.price.ToString("N0");
        ownedGO.SetActive(car.isPurchased);
        buyButton.SetActive(!car.isPurchased);
        bool selected = car.model == DataController.instance.lastSelectedCarModel;
        selectButton.SetActive(car.isPurchased && !selected);

        float[] values = { car.upgradedMaxSpeed, car.upgradedAcceleration, car.upgradedHandling, car.upgradedBraking, car.upgradedNitro };
        float[] nextValues = { car.nextUpgradedMaxSpeed, car.nextUpgradedAcceleration, car.nextUpgradedHandling, car.nextUpgradedBraking, car.nextUpgradedNitro };
        int[] levels = { car.maxSpeedUpgradeLevel, car.accelerationUpgradeLevel, car.handlingUpgradeLevel, car.brakingUpgradeLevel, car.nitroUpgradeLevel };
        int[] maxLevels = { car.maxSpeedMaxUpgrades, car.accelerationMaxUpgrades, car.handlingMaxUpgrades, car.brakingMaxUpgrades, car.nitroMaxUpgrades };
        int[] prices = upgradePrices();
        for (int i = 0; i < values.Length; i++) {
            statValues[i].text = values[i].ToString("0.#");
            statNextValues[i].text = nextValues[i].ToString("0.#");
            statPrices[i].text = prices[i].ToString("N0");
            // Only the selected bike is upgraded, each stat up to its MaxUpgrades.
            upgradeButtons[i].SetActive(selected && levels[i] < maxLevels[i]);
        }

        garageCar.setColor(car.lastSelectedColor);
        garageCar.setDecal(car.lastSelectedDecal);
        garageCar.setTires(car.lastSelectedTire);
    }

    int[] upgradePrices() {
        return new int[] { car.upgradeMaxSpeedPrice, car.upgradeAccelerationPrice, car.upgradeHandlingPrice, car.upgradeBrakingPrice, car.upgradeNitroPrice };
    }

    public void buttonBuyClicked() {
        if (DataController.instance.coins >= car.price) {
            DataController.instance.removeCoins(car.price, CoinTransactionType.CARPURCHASE);
            car.isPurchased = true;
            selectCar();
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
        } else {
            displayNotEnoughCoins();
        }
    }

    public void buttonSelectClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        selectCar();
    }

    void selectCar() {
        // carChanged brings the new bike onto the road, which stays hidden while the garage shows.
        DataController.instance.lastSelectedCarModel = car.model;
        roadCameraController.HideMoto();
        updateLabels();
    }

    /// <summary>
    /// Upgrades one stat of the selected bike; stat is its entry in statValues.
    /// </summary>
    public void buttonUpgradeClicked(int stat) {
        int price = upgradePrices()[stat];
        if (DataController.instance.coins >= price) {
            DataController.instance.removeCoins(price, CoinTransactionType.CARUPGRADE);
            if (stat == 0) car.increaseMaxSpeedUpgradeLevel();
            else if (stat == 1) car.increaseAccelerationUpgradeLevel();
            else if (stat == 2) car.increaseHandlingUpgradeLevel();
            else if (stat == 3) car.increaseBrakingUpgradeLevel();
            else car.increaseNitroUpgradeLevel();
            updateLabels();
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
        } else {
            displayNotEnoughCoins();
        }
    }

    void displayNotEnoughCoins() {
        PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforitem);
        PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
        PopupController.addButton(ScriptLocalization.yes, () => {
            StoreController.instance.display(StoreTypes.Coin);
        }, PopupButtonColor.YELLOW);
    }

    public void buttonColorClicked(int index) {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        car.lastSelectedColor = car.availableColors[index];
        updateLabels();
    }

    public void buttonDecalClicked(int index) {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        car.lastSelectedDecal = car.availableDecals[index];
        updateLabels();
    }

    public void buttonTireClicked(int index) {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        car.lastSelectedTire = car.availableTires[index];
        updateLabels();
    }

    public void scrollBeginDrag() {
        isScrollerDragging = true;
    }

    public void scrollEndDrag() {
        isScrollerDragging = false;
    }
}
