/// <summary>
/// One race: id is zero-based within its map, distance in metres, times in seconds; racers are the opponents.
/// </summary>
[System.Serializable]
public class RaceData
{
    public int id;
    public RaceMode raceMode;
    public RacingType racingType;
    public WeatherType weatherType;
    public bool rain;
    public bool snow;
    public float distance;
    public float time;
    public float difficulty;
    public float policeRate;
    public float trafficRate;
    public float trafficMobility;
    public int prizeCoin;
    public int prizeXP;
    public int bonusCoin;
    public RaceBonusType bonusType;
    public float bonusTime;
    public RacerLabels[] racers;
}
