/// <summary>
/// DEFAULT is 0, the chase view; toggling cycles DEFAULT, HOOD, FRONT, BACK.
/// </summary>
public enum CameraMode
{
    DEFAULT = 0,
    HOOD,
    FRONT,
    BACK
}
