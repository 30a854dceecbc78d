/// <summary>
/// Map order: Travel 0, Desert 1, Winter 2, City 3. Names match the Theme prefabs and map toggles.
/// </summary>
public enum LevelType
{
    Travel = 0,
    Desert,
    Winter,
    City
}
