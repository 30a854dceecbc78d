using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game the way the example does: a fresh world and data folder, the example's scenes and prefabs.
public static class Sim
{
    public static void Boot()
    {
        Host.Reset();
        Host.dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Host.dataPath);
        Host.ReloadPlayerPrefs();
        Example.RegisterAll();
        Host.LoadScene("loader");
    }

    // The menu of a returning player: intro seen and the trainer's scenario lesson done.
    public static void Menu()
    {
        Boot();
        DataController.shouldDisplayScenarioVideo = false;
        DataController.instance.shouldDisplayTrainerForScenario = false;
        Host.LoadScene("mainmenu");
        Host.Run(1f);
    }

    // A game of that type (as the map screen selects it) on the current level, run until the countdown has ended.
    public static void Game(GameType type, Action before = null)
    {
        Boot();
        DataController.shouldDisplayScenarioVideo = false;
        DataController.instance.selectedGameType = type;
        if (before != null) before();
        Host.LoadScene("game");
        Host.Step();
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
    }

    public static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    public static void NoErrors()
    {
        Assert.True(Host.errors.Count == 0, Host.errors.Count == 0 ? "" : Host.errors[0].ToString());
    }
}
