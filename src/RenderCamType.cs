/// <summary>
/// Two camera kinds: TOP is 0 and the default, and ORTHO is 1.
/// </summary>
public enum RenderCamType
{
    TOP,
    ORTHO
}
