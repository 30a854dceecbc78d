/// <summary>
/// GRAY is 0.
/// </summary>
public enum PopupButtonColor
{
    GRAY = 0,
    YELLOW
}
