using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The weather card of the map screen.
/// </summary>
[System.Serializable]
public class WeatherUI
{
    public WeatherType type;
    public GameObject containerGO;
    public Image image;
    public GameObject lockGO;
    public Image icon;
    public Text score;
}
