using System;

/// <summary>
/// The races of one map. Races below lastRaceId are won; lastRaceId is saved by RacingController.
/// </summary>
[System.Serializable]
public class RacingMapData
{
    public LevelType levelType;
    public RaceData[] races;
    [NonSerialized] public int lastRaceId;
    [NonSerialized] public int currentRaceId;
}
