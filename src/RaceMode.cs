/// <summary>
/// Normal is 0. Lower-cased names are the customize toggle names and localization keys.
/// </summary>
public enum RaceMode
{
    Normal = 0,
    NoTraffic,
    NoNitro,
    NoCrash,
    Timed,
    Elimination,
    Boss
}
