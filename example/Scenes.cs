// Scene builders: loader and mainmenu in ScenesMenu.cs, game and scenario in ScenesGame.cs.
public static partial class Scenes
{
    public static void RegisterAll()
    {
        UnityEngine.Host.RegisterScene("loader", BuildLoader);
        UnityEngine.Host.RegisterScene("mainmenu", BuildMenu);
        UnityEngine.Host.RegisterScene("game", BuildGame);
        UnityEngine.Host.RegisterScene("scenario", BuildScenario);
    }
}
