using UnityEngine;

/// <summary>
/// A paint choice of a car; index must equal its position in CarData.availableColors.
/// </summary>
[System.Serializable]
public class CarColor
{
    public int index;
    public Color mainColor;
    public Color specColor;
    public float reflection;
}
