/// <summary>
/// Remote settings: the starter pack offer and the rematch window (seconds) and chance (0 to 100).
/// </summary>
[System.Serializable]
public class SyncedData
{
    public StarterPackData starterPack;
    public float rematchMaxDiff;
    public float rematchPercent;
}

/// <summary>
/// The starter pack offer; duration is in seconds from the install time.
/// </summary>
[System.Serializable]
public class StarterPackData
{
    public string carModel;
    public int coins;
    public int tickets;
    public string price;
    public int duration;
}
