/// <summary>
/// PLAYER is 0, so a car prefab that never sets it counts as the player.
/// </summary>
public enum CarType
{
    PLAYER = 0,
    OPPONENT
}
