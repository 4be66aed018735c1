using System.Linq;
using Xunit;

// Host and client on loopback: this test's game and another game process.
public class RoomTests : GameTest
{
    static OtherPlayer JoinOtherHost()
    {
        var host = new OtherPlayer("type name Hal", "type room Gamma", "click create");
        Until(() => Sql("SELECT * FROM Lobbies") != "0");
        Program.Execute("type name Bob");
        Program.Execute("click refresh");
        Until(() => Program.lobby.lobbyContent.childCount == 1);
        Program.Execute("join 0");
        // Two names, ours and the host's, show that the join went through.
        Until(() => Texts(Program.room.scrollContent).Length == 2);
        return host;
    }

    static OtherPlayer HostOtherClient()
    {
        Program.Execute("type room Delta");
        Program.Execute("click create");
        Until(() => Sql("SELECT * FROM Lobbies") != "0");
        var client = new OtherPlayer("type name Bob");
        // The client's lobby list shows the room with one player, 1/4, before it joins entry 0.
        Until(() => client.Screen().Contains("\"1/4\""));
        client.Do("join 0");
        Until(() => Texts(Program.room.scrollContent).Contains("Bob"));
        return client;
    }

    static OtherPlayer StartWithOtherClient()
    {
        var client = HostOtherClient();
        Program.Execute("click start");
        Until(() => Program.player);
        // "Player: Moving" on the client's screen means its level is loaded too.
        Until(() => client.Screen().Contains("Player: Moving"));
        return client;
    }

    [Fact]
    public void JoiningListsEveryPlayerOnBothSides()
    {
        using (var host = JoinOtherHost())
        {
            Assert.Equal(new[] { "Bob", "Hal" }, Texts(Program.room.scrollContent));
            // Only the host may start, so a joined client's button is disabled.
            Assert.False(Program.room.startButton.interactable);
            Assert.StartsWith("Gamma<:>127.0.0.1", Sql("SELECT * FROM Players"));
            Until(() => host.Screen().Contains("\"Bob\""));
        }
    }

    [Fact]
    public void AClientLeavingIsDroppedEverywhere()
    {
        using (var host = JoinOtherHost())
        {
            Until(() => host.Screen().Contains("\"Bob\""));
            Program.Execute("click exit");
            Assert.False(Program.room.gameObject.activeSelf);
            Until(() => Sql("SELECT * FROM Players") == "0");
            Until(() => !host.Screen().Contains("\"Bob\""));
        }
    }

    [Fact]
    public void TheHostLeavingUnpublishesTheRoomAndKicksItsClients()
    {
        using (var client = HostOtherClient())
        {
            Until(() => client.Screen().Contains("Lobby room"));
            Program.Execute("click exit");
            Assert.False(NetworkManager.IsServer);
            Until(() => Sql("SELECT * FROM Lobbies") == "0");
            Until(() => !client.Screen().Contains("Lobby room"));
        }
    }

    [Fact]
    public void StartingTheGameLoadsTheLevelForEveryone()
    {
        using (var client = StartWithOtherClient())
        {
            Assert.Equal("0", Sql("SELECT * FROM Lobbies"));
        }
    }

    [Fact]
    public void MovementReachesTheOtherPlayersAvatars()
    {
        using (var client = StartWithOtherClient())
        {
            client.Do("move 0 1");
            // Single also checks that exactly one other player is listed here.
            Until(() => NetworkManager.Players.Single().networkPlayerController.transform.position.z > 0);
            Program.Execute("move 1 0");
            // The client's avatar for us has moved once its shown x no longer reads 0.00.
            Until(() => client.Screen().Contains("Avatar: at (") && !client.Screen().Contains("Avatar: at (0.00"));
        }
    }
}
