/// <summary>
/// NORMAL is 0, so a default CarStatus is NORMAL.
/// </summary>
public enum CarStatus
{
    NORMAL = 0,
    SMALL_HIT,
    CRASHED,
    BLINKING
}
