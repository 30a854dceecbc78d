using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class RideTests
{
    readonly ITestOutputHelper o;
    public RideTests(ITestOutputHelper o) { this.o = o; }

    static void Play(GameType type, Action setup = null)
    {
        Sim.Boot();
        DataController.shouldDisplayScenarioVideo = false;
        DataController d = DataController.instance;
        d.selectedGameType = type;
        d.shouldDisplayTutorialForHighSpeed = d.shouldDisplayTutorialForFrontLift = d.shouldDisplayTutorialForNitro = false;
        if (setup != null) setup();
        Host.LoadScene("game");
        Host.Step();
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
    }

    [Fact]
    public void Probe()
    {
        Play(GameType.Missions);
        var car = GameController.carController;
        o.WriteLine(car.name + " speed " + car.currentSpeed + " gear " + car.currentGear + " dist " + car.getDistance() + " t=" + Time.time);
        Host.Run(3f);
        o.WriteLine(car.name + " speed " + car.currentSpeed + " gear " + car.currentGear + " dist " + car.getDistance() + " gas " + InputController.isGasPressed);
        o.WriteLine("lvl " + LevelController.instance.levelLength + " tiles " + string.Join(",", LevelController.instance.GetComponentsInChildren<LevelTile>().Select(t => t.name + "@" + t.transform.position.z + "/" + t.tileLength)));
        o.WriteLine("active AI " + TrafficController.instance.activeAI.Count);
        o.WriteLine("errors " + Host.errors.Count + " " + (Host.errors.Count > 0 ? Host.errors[0].ToString() : ""));
    }
}
