using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// G1 boot and main menu, G2 start a new park
public class StartTests : GameTest
{
    [Fact]
    public void G1_BootSceneWakesTheMenuAndTheServices()
    {
        SceneManager.LoadScene(Player.Scenes.campaignMap);
        Frames(60);
        Assert.Empty(Errors);
        Assert.NotNull(CampaignMapController.Instance);
        Assert.True(CampaignMapController.Instance.splashMenu.visible);
        Assert.False(SteamManager.Initialized);
    }

    [Fact]
    public void G2_NewParkLoadsTheParkSceneAndRunsItsTime()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        Assert.Empty(Errors);
        Assert.NotNull(Park);
        int parkTime = ParkInfo.ParkTime;
        Seconds(2f);
        Assert.True(ParkInfo.ParkTime > parkTime);
    }
}
