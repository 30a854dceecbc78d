/// <summary>
/// Reason tag of a coin change.
/// </summary>
public enum CoinTransactionType
{
    SINGLEPLAYER,
    DAILYBONUS,
    STARTERPACK,
    LEVELPURCHASE,
    MULTIPLAYERBET,
    CARPURCHASE,
    CARUPGRADE
}
