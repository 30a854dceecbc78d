using UnityEngine;

/// <summary>
/// A tyre choice of a car; index must equal its position in CarData.availableTires.
/// </summary>
[System.Serializable]
public class CarTire
{
    public int index;
    public Color mainColor;
    public Color specColor;
    public float reflection;
}
