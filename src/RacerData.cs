using UnityEngine;

/// <summary>
/// A racer profile; vehicleName is the name of its racer AI in the traffic prefab.
/// </summary>
[System.Serializable]
public class RacerData
{
    public RacerLabels label;
    public AvatarData avatar;
    public Sprite stars;
    public int vehiclePR;
    public Sprite vehiclePhoto;
    public string vehicleName;
}
