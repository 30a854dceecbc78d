/// <summary>
/// NONE is 0, and the steps then run 1 to 4.
/// </summary>
public enum TutorialStep
{
    NONE = 0,
    CONTROLS,
    HIGHSPEED,
    FRONTLIFT,
    NITRO
}
