/*
 * Holds one car's serialized base stats, upgrade caps, visuals and camera offsets, and derives
 * upgraded stats, upgrade prices and a performance rating from upgrade levels. The levels,
 * purchase state and last chosen color, decal and tire are read from and written to
 * DataController, keyed by model, on every access; this object keeps none of that player state
 * itself. Each stat adds level × its factor × 0.03 to the base value, while nitro adds 1 per
 * level. Every upgrade price divides by the acceleration factor (100) and rounds down to a
 * multiple of 100: for price 10000 at level 2, max speed costs floor((1000 + 2 × 500) / 100) × 100
 * = 2000. After an increase method runs, the level-based properties return the new values on their
 * next read.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CarData
{
    public string model;
    /// <summary>
    /// Not serialized, so it keeps its default value unless code assigns it at runtime.
    /// </summary>
    [NonSerialized] public int index;
    public RiderType rider;
    public int price;
    public bool hasExtraLife;
    public float maxSpeed;
    public float braking;
    public float handling;
    public float acceleration;
    public float nitro;

    public int maxSpeedMaxUpgrades;
    public int brakingMaxUpgrades;
    public int handlingMaxUpgrades;
    public int accelerationMaxUpgrades;
    public int nitroMaxUpgrades;
    public float xRotationFactor = 20;
    public float riderFoldFactor = 1f;

    public string engineSoundID;
    public int maxEngineGear;

    public Vector2 size;
    public Vector3 hoodCameraOffset;
    public Vector3 backCameraOffset;
    public CarColor[] availableColors;
    public CarDecal[] availableDecals;
    public CarTire[] availableTires;

    /// <summary>
    /// Stat gained per level is factor × 0.03: 4.8 for max speed, 7.5 for braking and handling, 3
    /// for acceleration. Nitro has no factor and gains 1 per level.
    /// </summary>
    const float maxSpeedUpgradeFactor = 160;
    const float brakingUpgradeFactor = 250;
    const float handlingUpgradeFactor = 250;
    const float accelerationUpgradeFactor = 100;

    /// <summary>
    /// The five stats are summed as floats and truncated only once, at the end. currentPR makes
    /// five DataController lookups on every read.
    /// </summary>
    public int maxPR { get { return (int)(maxUpgradedAcceleration + maxUpgradedBraking + maxUpgradedHandling + maxUpgradedMaxSpeed + maxUpgradedNitro); } }
    public int currentPR { get { return (int)(upgradedAcceleration + upgradedBraking + upgradedHandling + upgradedMaxSpeed + upgradedNitro); } }

    /// <summary>
    /// purchased max speed upgrade level
    /// </summary>
    public int maxSpeedUpgradeLevel { get { return DataController.instance.getMaxSpeedUpgradeLevelForCar(model); } }
    /// <summary>
    /// purchased braking upgrade level
    /// </summary>
    public int brakingUpgradeLevel { get { return DataController.instance.getBrakingUpgradeLevelForCar(model); } }
    /// <summary>
    /// purchased handling upgrade level
    /// </summary>
    public int handlingUpgradeLevel { get { return DataController.instance.getHandlingUpgradeLevelForCar(model); } }
    /// <summary>
    /// purchased acceleration upgrade level
    /// </summary>
    public int accelerationUpgradeLevel { get { return DataController.instance.getAccelerationUpgradeLevelForCar(model); } }
    /// <summary>
    /// purchased nitro upgrade level
    /// </summary>
    public int nitroUpgradeLevel { get { return DataController.instance.getNitroUpgradeLevelForCar(model); } }

    /// <summary>
    /// Example: maxSpeed 200 at level 3 gives 200 + 3 × 160 × 0.03 = 214.4.
    /// </summary>
    public float upgradedMaxSpeed { get { return maxSpeed + ((maxSpeedUpgradeLevel) * maxSpeedUpgradeFactor * 0.03f); } }
    public float upgradedBraking { get { return braking + ((brakingUpgradeLevel) * brakingUpgradeFactor * 0.03f); } }
    public float upgradedHandling { get { return handling + ((handlingUpgradeLevel) * handlingUpgradeFactor * 0.03f); } }
    public float upgradedAcceleration { get { return acceleration + ((accelerationUpgradeLevel) * accelerationUpgradeFactor * 0.03f); } }
    public float upgradedNitro { get { return nitro + nitroUpgradeLevel; } }

    /// <summary>
    /// These use level + 1 to preview the value after the next purchase. Nothing here compares the
    /// level to the MaxUpgrades caps, so a car at its cap still reports a higher next value.
    /// </summary>
    public float nextUpgradedMaxSpeed { get { return maxSpeed + (((maxSpeedUpgradeLevel + 1) * maxSpeedUpgradeFactor * 0.03f)); } }
    public float nextUpgradedBraking { get { return braking + (((brakingUpgradeLevel + 1) * brakingUpgradeFactor * 0.03f)); } }
    public float nextUpgradedHandling { get { return handling + (((handlingUpgradeLevel + 1) * handlingUpgradeFactor * 0.03f)); } }
    public float nextUpgradedAcceleration { get { return acceleration + (((accelerationUpgradeLevel + 1) * accelerationUpgradeFactor * 0.03f)); } }
    public float nextUpgradedNitro { get { return nitro + (nitroUpgradeLevel + 1); } }

    /// <summary>
    /// These give each stat's value at its upgrade cap and feed maxPR.
    /// </summary>
    public float maxUpgradedMaxSpeed { get { return maxSpeed + (maxSpeedMaxUpgrades * maxSpeedUpgradeFactor * 0.03f); } }
    public float maxUpgradedBraking { get { return braking + (brakingMaxUpgrades * brakingUpgradeFactor * 0.03f); } }
    public float maxUpgradedHandling { get { return handling + (handlingMaxUpgrades * handlingUpgradeFactor * 0.03f); } }
    public float maxUpgradedAcceleration { get { return acceleration + (accelerationMaxUpgrades * accelerationUpgradeFactor * 0.03f); } }
    public float maxUpgradedNitro { get { return nitro + nitroMaxUpgrades; } }


    /// <summary>
    /// Price of One max speed upgrade
    /// </summary>
    public int upgradeMaxSpeedPrice { get { return Mathf.FloorToInt(((float)price / 10 + maxSpeedUpgradeLevel * price / 20f)/ accelerationUpgradeFactor) * 100; } }

    /// <summary>
    /// Price of One max acceleration upgrade
    /// </summary>
    public int upgradeAccelerationPrice { get { return Mathf.FloorToInt(((float)price / 10 + accelerationUpgradeLevel * price / 20f) / accelerationUpgradeFactor) * 100; } }

    /// <summary>
    /// Price of One max handling upgrade
    /// </summary>
    public int upgradeHandlingPrice { get { return Mathf.FloorToInt(((float)price / 10 + handlingUpgradeLevel * price / 20f) / accelerationUpgradeFactor) * 100; } }

    /// <summary>
    /// Price of One max braking upgrade
    /// </summary>
    public int upgradeBrakingPrice { get { return Mathf.FloorToInt(((float)price / 15 + brakingUpgradeLevel * price / 30f) / accelerationUpgradeFactor) * 100; } }

    /// <summary>
    /// Price of One max nitro upgrade
    /// </summary>
    public int upgradeNitroPrice { get { return Mathf.FloorToInt(((float)price / 5 + nitroUpgradeLevel * price / 10f) / accelerationUpgradeFactor) * 100; } }


    /// <summary>
    /// Each increase passes only the model name to DataController. Braking and handling go to its
    /// increaseBrakingSpeedUpgradeLevel and increaseStrafeSpeedUpgradeLevel. No cap check or coin
    /// charge happens in these methods.
    /// </summary>
    public void increaseMaxSpeedUpgradeLevel() {
        DataController.instance.increaseMaxSpeedUpgradeLevel(model);
    }
    public void increaseBrakingUpgradeLevel() {
        DataController.instance.increaseBrakingSpeedUpgradeLevel(model);
    }
    public void increaseHandlingUpgradeLevel() {
        DataController.instance.increaseStrafeSpeedUpgradeLevel(model);
    }
    public void increaseAccelerationUpgradeLevel() {
        DataController.instance.increaseAccelerationUpgradeLevel(model);
    }
    public void increaseNitroUpgradeLevel() {
        DataController.instance.increaseNitroUpgradeLevel(model);
    }

    /// <summary>
    /// The stored number is used directly as a position in availableColors, and the setter stores
    /// value.index. So each color's index must equal its position in the array for the value to
    /// round-trip. An out-of-range stored number throws.
    /// </summary>
    public CarColor lastSelectedColor {
        get {
            int index = DataController.instance.getLastSelectedColorForCar(model);
            return availableColors[index];
        }
        set {
            DataController.instance.setLastSelectedColorForCar(model, value.index);
        }
    }
    /// <summary>
    /// Same rule for decals: each CarDecal.index must match its position in availableDecals.
    /// </summary>
    public CarDecal lastSelectedDecal {
        get {
            int index = DataController.instance.getLastSelectedDecalForCar(model);
            return availableDecals[index];
        }
        set {
            DataController.instance.setLastSelectedDecalForCar(model, value.index);
        }
    }
    /// <summary>
    /// Same rule for tires: each CarTire.index must match its position in availableTires.
    /// </summary>
    public CarTire lastSelectedTire {
        get {
            int index = DataController.instance.getLastSelectedTiresForCar(model);
            return availableTires[index];
        }
        set {
            DataController.instance.setLastSelectedTiresForCar(model, value.index);
        }
    }

    /// <summary>
    /// A price of 0 makes the car count as owned whatever flag is stored. The setter still writes
    /// the flag, but for free cars the getter never reads it.
    /// </summary>
    public bool isPurchased {
        get {
            return (price == 0) || DataController.instance.isCarPurchased(model);
        }
        set {
            DataController.instance.setCarPurchased(model, value);
        }
    }
}
