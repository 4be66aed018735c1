/*
 * Each test starts in Level 1 with the player free to move, drives the player through
 * Program.Execute commands, and checks position, view, torch, padlock state, pause menu and
 * cursor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
        float walked = Program.player.transform.position.z;
        // Ten frames of 0.025 s equal the five of 0.05 s before, so at a steady speed the distance
        // walked doubles, checked to three decimals.
        for (int i = 0; i < 10; i++) Engine.Frame(0.025f);
        Program.Execute("move 0 0");
        Assert.True(walked > 0);
        Assert.Equal(2 * walked, Program.player.transform.position.z, 3);
        Program.Execute("look 10 0");
        Assert.True(Program.player.cam.transform.forward.x > 0);
        Program.Execute("use");
        Assert.True(Program.player.torch.enabled);
        Program.Execute("use");
        Assert.False(Program.player.torch.enabled);
    }

    static void Turn(int direction, int times)
    {
        // Each call is one horizontal look of 2 units, signed by direction: 1 turns one way, -1
        // the other.
        for (int i = 0; i < times; i++) Program.Execute($"look {2 * direction} 0");
    }

    [Fact]
    public void PicksThePadlockByItsCombination()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // Output is captured to read the lock's step and click lines, then restored.
        Console.SetOut(log);
        Program.Execute("interact");
        Assert.Equal(PlayerController.State.Lockpicking, Program.player.state);
        Turn(1, 3);
        // Three turns reach step 1 of 3; a fourth in the same direction resets the lock, as both
        // log lines show.
        Turn(1, 1);
        Assert.Contains("Unlock step: 1/3", log.ToString());
        Assert.Contains("Reset lock", log.ToString());

        Turn(1, 9);
        Turn(-1, 6);
        Turn(1, 4);
        Assert.Equal(PlayerController.State.Lockpicking, Program.player.state);
        // Nine turns, then six the other way, then four leave the lock unopened; one more turn
        // opens it and returns the player to Moving.
        Turn(1, 1);
        Console.SetOut(console);
        Assert.Equal(PlayerController.State.Moving, Program.player.state);
        // The click's pitch follows the distance to the next number, the way round past 0 too.
        string pitches = string.Join(" ", Regex.Matches(log.ToString(), @"click at pitch (\S+)").Cast<Match>().Select(m => m.Groups[1].Value));
        Assert.Equal("0.40 0.20 1.00 1.00 1.00 1.00 0.80 0.60 0.40 0.20 1.00 0.80 0.60 0.40 0.20 0.80 0.60 0.40 0.20", pitches);
        Program.Execute("interact");
        Assert.Equal(PlayerController.State.Moving, Program.player.state);
    }

    [Fact]
    public void PausesUnpausesAndLeaves()
    {
        Program.Execute("pause");
        Assert.Equal(PlayerController.State.Paused, Program.player.state);
        Assert.True(GameManager.PauseMenu.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(Cursor.visible);
        // Movement given while paused must be dropped: after unpausing, the input's forward axis
        // is still 0.
        Program.Execute("move 0 1");
        Program.Execute("unpause");
        Assert.False(GameManager.PauseMenu.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(0, Program.player.movementInput.y);

        Program.Execute("pause");
        Program.Execute("click desktop");
        Assert.False(Application.isPlaying);
        // Even after leaving to the desktop, the main menu button still loads the lobby.
        Program.Execute("click mainmenu");
        Until(() => Lobby.Exists);
    }
}
