/// <summary>
/// One recorded position sample of a multiplayer car: the five floats CarController.recordData appends
/// (gameTime, x, z, pitch, score).
/// </summary>
public class CarPositionData
{
    public float Time;
    public float PosX;
    public float PosZ;
    public float RotationX;
    public float Score;

    public CarPositionData Clone()
    {
        return (CarPositionData)MemberwiseClone();
    }
}
