using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class LobbyTests : GameTest
{
    [Fact]
    public void ListsEachPublishedRoomWithItsHostCounted()
    {
        Sql("INSERT INTO Lobbies VALUES ('Alpha', '127.0.0.1', '127.0.0.1', 50100)");
        // One Players row plus the host makes the count 2 of 4.
        Sql("INSERT INTO Players VALUES ('Alpha', '127.0.0.2', '127.0.0.2', 50100)");
        Program.Execute("click refresh");
        Until(() => Program.lobby.lobbyContent.childCount == 1);
        Assert.Equal(new[] { "Alpha", "2/4" }, Texts(Program.lobby.lobbyContent));

        Sql("DELETE FROM Lobbies");
        Program.Execute("click refresh");
        // With no row left to wait for, a fixed twenty frames give the refresh time to clear the
        // list.
        Frames(20);
        Assert.Equal(0, Program.lobby.lobbyContent.childCount);
    }

    [Fact]
    public void CreatesARoomOnlyWithAName()
    {
        Program.Execute("click create");
        // Without a room name, create does nothing: the room screen stays hidden.
        Frames(10);
        Assert.False(Program.room.gameObject.activeSelf);

        Program.Execute("type room Beta");
        Program.Execute("click create");
        Assert.True(LoadingShown);
        Until(() => !LoadingShown);
        Assert.Equal("Beta", Program.room.lobbyRoomName.text);
        Assert.Equal(new[] { "Peter" }, Texts(Program.room.scrollContent));
        Assert.True(Program.room.startButton.interactable);
        // Rows come back as fields joined by <:> and ended by <|>: name, both addresses and port.
        Assert.Equal("Beta<:>127.0.0.1<:>127.0.0.1<:>50100<:><|>", Sql("SELECT * FROM Lobbies"));
        Until(() => NetworkManager.Server.isConnected);
    }

    [Fact]
    public void AFullRoomIsRefused()
    {
        Sql("INSERT INTO Lobbies VALUES ('Full', '127.0.0.2', '127.0.0.2', 50100)");
        // The host and three players make the room full at 4 of 4.
        for (int i = 0; i < 3; i++) Sql("INSERT INTO Players VALUES ('Full', '127.0.0.3', '127.0.0.3', 50100)");
        Program.Execute("click refresh");
        Until(() => Program.lobby.lobbyContent.childCount == 1);
        Program.Execute("join 0");
        Assert.True(LoadingShown);
        Until(() => !LoadingShown);
        Assert.False(Program.room.gameObject.activeSelf);
        // The refused join must add no Players row.
        Assert.Equal("3<:><|>", Sql("SELECT COUNT(*) FROM Players"));

        // A count that fails: the join is refused without an error and the loading screen goes.
        Sql("ALTER TABLE Players RENAME COLUMN lobbyname TO room");
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Program.Execute("join 0");
        Until(() => !LoadingShown);
        Console.SetOut(console);
        Sql("DROP TABLE Players");
        Assert.DoesNotContain("Exception", log.ToString());
        Assert.False(Program.room.gameObject.activeSelf);
    }

    [Fact]
    public void TheHostGreetsEachPublishedPlayerNotYetConnected()
    {
        // The socket is bound to the address and port of the Players row inserted below, so the
        // host's greeting to that row lands here.
        using (var player = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 50200)))
        {
            Program.Execute("type room Foxtrot");
            Program.Execute("click create");
            Sql("INSERT INTO Players VALUES ('Foxtrot', '127.0.0.2', '127.0.0.2', 50200)");
            Until(() => player.Client.Poll(0, SelectMode.SelectRead));
            var from = new IPEndPoint(IPAddress.Any, 0);
            // The greeting is a datagram with no payload.
            Assert.Empty(player.Receive(ref from));
        }
    }

    [Fact]
    public void TheHostReadsEachMessageOfAClientAsSent()
    {
        Program.Execute("type room Golf");
        Program.Execute("click create");
        Until(() => NetworkManager.IsServer && NetworkManager.Server.isConnected);
        using (var client = new TcpClient())
        {
            client.Connect(NetworkManager.GetLANIP(), Server.PORT);
            var writer = new NetworkWriter();
            writer.Write("Zed");
            // The writer's bytes for the name make up one message, after which the room list shows
            // Zed.
            client.Client.Send(writer.AsArray());
            Until(() => Texts(Program.room.scrollContent).Contains("Zed"));
            // A four-byte integer 1 on its own leaves Zed listed over ten frames; a four-byte 0
            // then removes Zed from the list.
            client.Client.Send(BitConverter.GetBytes(1));
            Frames(10);
            Assert.Contains("Zed", Texts(Program.room.scrollContent));
            client.Client.Send(BitConverter.GetBytes(0));
            Until(() => !Texts(Program.room.scrollContent).Contains("Zed"));
        }
    }
}
