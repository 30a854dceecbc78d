using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class GameFlowTests
{
    ITestOutputHelper o;
    public GameFlowTests(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Probe()
    {
        Sim.Boot();
        DataController.shouldDisplayScenarioVideo = false;
        DataController.instance.selectedGameType = GameType.Police;
        DataController.instance.shouldDisplayTutorialForHighSpeed = false;
        DataController.instance.shouldDisplayTutorialForFrontLift = false;
        DataController.instance.shouldDisplayTutorialForNitro = false;
        Host.LoadScene("game");
        Host.Step();
        o.WriteLine("after step " + GameController.gameStatus);
        Assert.True(Host.RunUntil(() => GameController.gameStatus == GameStatus.INGAME, 20f));
        o.WriteLine("t " + Time.time);
        o.WriteLine("type " + ApplicationController.currentGameType + " car " + ApplicationController.playerCar + " extra " + GameController.carController.hasExtraLife);
        Host.SetKey(KeyCode.UpArrow, true);
        for (int i = 0; i < 10; i++) {
            Host.Run(2f);
            o.WriteLine("t " + Time.time + " ts " + Time.timeScale + " status " + GameController.gameStatus + " speed " + GameController.carController.currentSpeed + " dist " + GameController.carController.getDistance() + " tut " + TutorialController.isOpen + " active " + TrafficController.instance.activeAI.Count + " err " + Host.errors.Count);
        }
        foreach (var e in Host.errors) o.WriteLine(e.ToString());
    }
}
