/// <summary>
/// Snapshot of a car's upgraded stats, so driving code does not ask DataController every frame.
/// </summary>
public class CachedCarData
{
    public float upgradedMaxSpeed;
    public float upgradedBraking;
    public float upgradedAcceleration;
    public int maxEngineGear;

    public CachedCarData(CarData carData) {
        upgradedMaxSpeed = carData.upgradedMaxSpeed;
        upgradedBraking = carData.upgradedBraking;
        upgradedAcceleration = carData.upgradedAcceleration;
        maxEngineGear = carData.maxEngineGear;
    }
}
