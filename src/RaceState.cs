/// <summary>
/// None is 0 while the race runs.
/// </summary>
public enum RaceState
{
    None = 0,
    Win,
    Lost
}
