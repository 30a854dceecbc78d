using System;
using UnityEngine;

/// <summary>
/// A weather of a map with its coin price; isUnlocked is filled in at runtime from DataController.
/// </summary>
[System.Serializable]
public class LevelWeatherData
{
    public WeatherType type;
    public int price;
    public Sprite sprite;
    [NonSerialized] public bool isUnlocked;
}
