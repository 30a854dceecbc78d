using UnityEngine;

/// <summary>
/// How a racer is shown: portrait, small photo, flag, name and background colour.
/// </summary>
[System.Serializable]
public class AvatarData
{
    public Sprite avatar;
    public Sprite photo;
    public Sprite flag;
    public string name;
    public Color color;
}
