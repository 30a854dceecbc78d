/// <summary>
/// STARTING is 0; GameController starts at INGAME.
/// </summary>
public enum GameStatus
{
    STARTING = 0,
    INGAME,
    PAUSED,
    GAMEOVER,
    SCENARIO
}
