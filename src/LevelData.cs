using UnityEngine;

/// <summary>
/// A map of the map screen; racePoints is named after type and weathers line up with MapController.weathers.
/// </summary>
[System.Serializable]
public class LevelData
{
    public LevelType type;
    public GameObject racePoints;
    public Sprite mapSprite;
    public Sprite mapBossBgSprite;
    public LevelWeatherData[] weathers;
}
