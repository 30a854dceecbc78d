/// <summary>
/// Oneway is 0 and the default.
/// </summary>
public enum LaneType
{
    Oneway = 0,
    Twoway
}
