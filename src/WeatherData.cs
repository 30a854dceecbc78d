using UnityEngine;

/// <summary>
/// Fog, light and reflections of one weather on a level prefab.
/// </summary>
[System.Serializable]
public class WeatherData
{
    public WeatherType weatherType;
    public Color fogColor;
    public FogMode fogMode;
    public float fogDensity;
    public Color ambientColor;
    public Texture2D lightmapTexture;
    public LightProbes lightprobes;
    public Texture ambientReflection;
    public Texture trafficReflection;
    public Transform skyLight;
    public Texture skyboxTexture;
}
