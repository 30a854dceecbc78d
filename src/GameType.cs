/// <summary>
/// Names equal the mode toggle names. Missions, the endless mode, is 0 and the first-run default.
/// </summary>
public enum GameType
{
    Missions = 0,
    Racing,
    Police,
    Customizable,
    Multiplayer
}
