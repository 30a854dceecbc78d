/*
 * After a first Sim.Boot and two seconds of run time, the scenario level is loaded; after a second
 * boot, clearing shouldDisplayScenarioVideo, reloading preferences and loading "loader" leads to
 * the main menu with a MenuController.
 */
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void FirstRunBootsToTheIntroAndAReturningPlayerToTheMenu()
    {
        Sim.Boot();
        Host.Run(2f);
        Assert.Equal("scenario", Application.loadedLevelName);

        Sim.Boot();
        DataController.shouldDisplayScenarioVideo = false;
        Host.ReloadPlayerPrefs();
        Host.LoadScene("loader");
        Host.Run(2f);
        Assert.Equal("mainmenu", Application.loadedLevelName);
        Assert.NotNull(Sim.Find<MenuController>());
    }
}
