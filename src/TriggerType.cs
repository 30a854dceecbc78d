/// <summary>
/// Two trigger kinds: AI is 0 and the default, and EXTRA_TIME is 1.
/// </summary>
public enum TriggerType
{
    AI = 0,
    EXTRA_TIME
}
