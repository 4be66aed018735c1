using System;
using System.IO;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
    public LevelTests()
    {
        LoadingScreen.LoadScene("Level 1");
        Until(() => Program.player && Program.player.state == PlayerController.State.Moving);
    }

    [Fact]
    public void WalksTurnsAndSwitchesTheTorch()
    {
        Program.Execute("move 0 1");
        Frames(5);
        Program.Execute("move 0 0");
        Assert.True(Program.player.transform.position.z > 0);
        Program.Execute("look 10 0");
        Assert.True(Program.player.cam.transform.forward.x > 0);
        Program.Execute("use");
        Assert.True(Program.player.torch.enabled);
        Program.Execute("use");
        Assert.False(Program.player.torch.enabled);
    }

    static void Turn(int direction, int times)
    {
        for (int i = 0; i < times; i++) Program.Execute($"look {2 * direction} 0");
    }

    [Fact]
    public void PicksThePadlockByItsCombination()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Program.Execute("interact");
        Assert.Equal(PlayerController.State.Lockpicking, Program.player.state);
        Turn(1, 3);
        Turn(1, 1);
        Console.SetOut(console);
        Assert.Contains("[Sound] click at pitch 0.40", log.ToString());
        Assert.Contains("[Sound] click at pitch 0.20", log.ToString());
        Assert.Contains("Unlock step: 1/3", log.ToString());
        Assert.Contains("Reset lock", log.ToString());

        Turn(1, 9);
        Turn(-1, 6);
        Turn(1, 4);
        Assert.Equal(PlayerController.State.Lockpicking, Program.player.state);
        Turn(1, 1);
        Assert.Equal(PlayerController.State.Moving, Program.player.state);
    }

    [Fact]
    public void PausesUnpausesAndLeaves()
    {
        Program.Execute("pause");
        Assert.Equal(PlayerController.State.Paused, Program.player.state);
        Assert.True(GameManager.PauseMenu.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(Cursor.visible);
        Program.Execute("move 0 1");
        Program.Execute("unpause");
        Assert.False(GameManager.PauseMenu.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(0, Program.player.movementInput.y);

        Program.Execute("pause");
        Program.Execute("click desktop");
        Assert.False(Application.isPlaying);
        Program.Execute("click mainmenu");
        Until(() => Lobby.Exists);
    }
}
