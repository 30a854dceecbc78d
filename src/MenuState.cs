/// <summary>
/// PLAYNOWSCREEN is 0, the home screen of the menu.
/// </summary>
public enum MenuState
{
    PLAYNOWSCREEN = 0,
    MODESELECT,
    CUSTOMIZE,
    INGAME
}
