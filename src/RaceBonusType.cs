/// <summary>
/// None is 0: the race has no bonus.
/// </summary>
public enum RaceBonusType
{
    None = 0,
    WhenDoNotCrash,
    WhenNotUseNitro,
    WhenFinishInTime
}
