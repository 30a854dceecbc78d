/// <summary>
/// JOYSTICK is 0: keyboard and gamepad. The others are touch layouts.
/// </summary>
public enum ControlMode
{
    JOYSTICK = 0,
    ACCELEROMETER,
    BUTTONS,
    STEERING_WHEEL
}
