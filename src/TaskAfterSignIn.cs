/// <summary>
/// Four follow-up actions. NONE is 0, so a default value is NONE.
/// </summary>
public enum TaskAfterSignIn
{
    NONE,
    DISPLAYQUEST,
    DISPLAYLEADERBOARDS,
    DISPLAYACHIEVEMENTS
}
