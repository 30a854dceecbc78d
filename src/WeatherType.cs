/// <summary>
/// Day is 0, so a default WeatherType is Day. Snow is the Winter weather that brings snow.
/// </summary>
public enum WeatherType {
    Day = 0,
    Evening,
    Night,
    Snow
}
