/// <summary>
/// AUTO is 0: gas stays on without input. MANUAL needs the gas pedal or key.
/// </summary>
public enum AccelerationMode
{
    AUTO = 0,
    MANUAL
}
