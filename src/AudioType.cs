/// <summary>
/// Keys of the sound pools. Global, so it wins over UnityEngine.AudioType in files that use UnityEngine.
/// </summary>
public enum AudioType
{
    COIN_COUNTING,
    CRASH,
    HIT,
    NEAR_PASS,
    UI_CLICK,
    UI_HIGHSCORE,
    UI_PURCHASE
}
