/// <summary>
/// NONE is 0, and the steps then run 1 to 4. ACCELERATE (5) is raised when a tutorial closes and riding resumes.
/// </summary>
public enum TutorialStep
{
    NONE = 0,
    CONTROLS,
    HIGHSPEED,
    FRONTLIFT,
    NITRO,
    ACCELERATE
}
