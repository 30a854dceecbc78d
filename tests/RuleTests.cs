using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    static void Custom(float traffic, float police)
    {
        Play.Game(GameType.Customizable, () => {
            DataController d = DataController.instance;
            d.customizableModeIsRacing = false;
            d.customizableModeTrafficRate = traffic;
            d.customizableModeTrafficMobility = 0.5f;
            d.customizableModeTrafficSpeed = 0.5f;
            d.customizableModePoliceRate = police;
        });
    }

    // J9 traffic rules: the custom traffic rate caps the cars on the road; a lane is free only clear of cars and the player.
    [Fact]
    public void TrafficKeepsToItsCapAndLanesAreClearedBeforeUse()
    {
        Custom(0.25f, 0);
        TrafficController traffic = TrafficController.instance;
        int most = 0;
        for (int i = 0; i < 600; i++) {
            Host.Step();
            most = Math.Max(most, traffic.activeAI.Count);
        }
        Assert.Equal(3, most);

        AIController car = traffic.activeAI[0], probe = traffic.usableNormalAI[0];
        probe.positionZ = car.aiTransform.position.z;
        Assert.False(traffic.checkLaneAvailable(car.currentLaneIndex, probe));
        probe.positionZ = Play.Car.getPosition().z;
        Assert.False(traffic.checkLaneAvailable(Play.Car.currentLaneIndex, probe));
        probe.positionZ = Play.Car.getPosition().z + 2000;
        Assert.True(traffic.checkLaneAvailable(Play.Car.currentLaneIndex, probe));
        Sim.NoErrors();
    }

    // J19 police caps: never more police than floor(difficulty * 10), and only level-1 police below difficulty 0.5; in a
    // race with police 0.1, one police car at a time, also after a crash has put the bike back and taken the police away.
    [Fact]
    public void PoliceStayWithinTheCapOfTheirDifficulty()
    {
        Custom(0.1f, 0.3f);
        Assert.Equal(GameType.Police, ApplicationController.currentGameType);
        Assert.True(MostPolice(900) >= 2);
        Sim.NoErrors();

        Play.Race(0, 2, () => RacingController.instance.currentRace.policeRate = 0.1f);
        Assert.True(Host.RunUntil(() => TrafficController.instance.activeAI.Any(a => a.type == AIType.POLICE), 30f));
        GameController.instance.playerMadeCrash(CollisionType.BACK);
        Assert.Equal(1, MostPolice(600));
        Sim.NoErrors();
    }

    static int MostPolice(int steps)
    {
        TrafficController traffic = TrafficController.instance;
        int most = 0;
        for (int i = 0; i < steps; i++) {
            Host.Step();
            AIController[] police = traffic.activeAI.Where(a => a.type == AIType.POLICE).ToArray();
            Assert.True(police.Length <= Mathf.FloorToInt(traffic.policeDifficulty * 10));
            Assert.All(police, p => Assert.Equal(1, p.level));
            most = Math.Max(most, police.Length);
        }
        return most;
    }

    // J18 race positions and elimination: the HUD position follows the distances; the timer knocks out the last racer.
    [Fact]
    public void RacePositionsFollowDistanceAndTheLastRacerIsEliminated()
    {
        Play.Race(2, 0);
        RacingUIController ui = RacingUIController.instance;
        RaceData race = RacingController.instance.currentRace;
        float z = Play.Car.getPosition().z;
        Play.Spread(z + 100, z + 60, z - 60);
        Host.Step();
        Assert.Equal("3", ui.playerPosition.text);
        Play.Spread(z + 100, z - 60, z - 100);
        Host.Step();
        Assert.Equal("2", ui.playerPosition.text);

        Host.Run(27f);
        z = Play.Car.getPosition().z;
        Play.Spread(z + 100, z - 60, z - 100);
        Assert.True(Host.RunUntil(() => ui.messageLabel.text != "", 5f));
        RacerData last = RacingController.instance.getRacerDataFromName(race.racers[2]);
        Assert.StartsWith(last.avatar.name, ui.messageLabel.text);
        Assert.False(RacingController.instance.getAiControllerForRacer(race.racers[2]).isActive);
        Assert.True(RacingController.instance.getAiControllerForRacer(race.racers[1]).isActive);
        Assert.NotEqual(GameStatus.GAMEOVER, GameController.gameStatus);
        Sim.NoErrors();
    }

    // J23 custom race prize: a racing setup's prize follows its settings, police raising it.
    [Fact]
    public void CustomRacePrizeFollowsItsSettings()
    {
        Sim.Menu();
        CustomizeUIController c = CustomizeUIController.instance;
        c.display();
        c.raceModeChanged("normal");
        c.weatherChanged("rain");
        c.trafficRateChanged(0.5f);
        c.trafficMobilityChanged(0.5f);
        c.trafficSpeedChanged(1f);
        c.racerCountChanged(2);
        c.raceDifficultyChanged(0.5f);
        c.raceDistanceChanged(10);
        c.policeRateChanged(0);
        Assert.Equal("8,250C", c.prizeText.text);
        c.policeRateChanged(5);
        Assert.Equal("12,375C", c.prizeText.text);
        Sim.NoErrors();
    }
}
