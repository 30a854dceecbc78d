/// <summary>
/// Labels the player as 0 and Racer1 to Racer20 as 1 to 20, giving 21 values.
/// </summary>
public enum RacerLabels
{
    Player = 0,
    Racer1,
    Racer2,
    Racer3,
    Racer4,
    Racer5,
    Racer6,
    Racer7,
    Racer8,
    Racer9,
    Racer10,
    Racer11,
    Racer12,
    Racer13,
    Racer14,
    Racer15,
    Racer16,
    Racer17,
    Racer18,
    Racer19,
    Racer20
}
