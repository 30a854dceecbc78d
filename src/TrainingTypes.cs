/// <summary>
/// Six training kinds, numbered from Scenario at 0 to NewMap at 5.
/// </summary>
public enum TrainingTypes {
    Scenario = 0,
    Map,
    Upgrade,
    Police,
    Boss,
    NewMap
}
