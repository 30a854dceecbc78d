using UnityEngine;

/// <summary>
/// A decal choice of a car; folder "0" means no decal, else Resources "Decals/folder/decal".
/// </summary>
[System.Serializable]
public class CarDecal
{
    public int index;
    public string folder;
    public Color color;
}
