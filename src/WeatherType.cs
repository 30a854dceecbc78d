/// <summary>
/// Day is 0, so a default WeatherType is Day.
/// </summary>
public enum WeatherType {
    Day = 0,
    Evening,
    Night
}
