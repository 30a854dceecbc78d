using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game the way the example does: a fresh world and data folder, the example's scenes and prefabs.
public static class Sim
{
    public static void Boot()
    {
        Host.dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Host.dataPath);
        Start();
    }

    // A program start on the current data folder: a fresh world and statics, PlayerPrefs read from disk, the loader scene.
    public static void Start()
    {
        Host.Reset();
        ResetStatics();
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

    // The game scene for a game of that type, as the map screen saves it; the in-game tutorials (which freeze time) are
    // off unless `before` turns them on. One step, so that the static gameStatus is this game's.
    public static void Load(GameType type, Action before = null)
    {
        Boot();
        DataController.shouldDisplayScenarioVideo = false;
        DataController d = DataController.instance;
        d.selectedGameType = type;
        d.shouldDisplayTutorialForHighSpeed = d.shouldDisplayTutorialForFrontLift = d.shouldDisplayTutorialForNitro = false;
        AudioListener.volume = 1f;
        if (before != null) before();
        Host.LoadScene("game");
        Host.Step();
    }

    // That game, run until the countdown has ended; the player's bike.
    public static CarController Game(GameType type, Action before = null)
    {
        Load(type, before);
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
        return GameController.carController;
    }

    // The game's statics as a new program has them: values and references (events' subscribers, singletons) as they
    // were before the first test ran. Collections made at start keep their object; those empty at start are emptied.
    static readonly List<KeyValuePair<FieldInfo, object>> start = new List<KeyValuePair<FieldInfo, object>>();
    static readonly List<System.Collections.IList> emptyLists = new List<System.Collections.IList>();
    static readonly List<System.Collections.IDictionary> emptyDictionaries = new List<System.Collections.IDictionary>();

    static Sim()
    {
        foreach (Type t in typeof(GameController).Assembly.GetTypes())
            if (!t.ContainsGenericParameters)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    object v = f.GetValue(null);
                    if (v == null || f.FieldType.IsValueType || v is string) start.Add(new KeyValuePair<FieldInfo, object>(f, v));
                    else if (v is System.Collections.IList l && l.Count == 0 && !l.IsFixedSize) emptyLists.Add(l);
                    else if (v is System.Collections.IDictionary d && d.Count == 0) emptyDictionaries.Add(d);
                }
    }

    static void ResetStatics()
    {
        foreach (KeyValuePair<FieldInfo, object> s in start) s.Key.SetValue(null, s.Value);
        foreach (System.Collections.IList l in emptyLists) l.Clear();
        foreach (System.Collections.IDictionary d in emptyDictionaries) d.Clear();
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
