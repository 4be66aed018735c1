using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The lobby stand-in, started for each test class and ended after it.
public sealed class LobbyHost : IDisposable
{
    readonly Process php;

    public LobbyHost()
    {
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:8089");
        Environment.SetEnvironmentVariable("LAN_HOST", "localhost");
        // Each fixture gets a fresh temporary file, and the variables set here are inherited by
        // the php process started below.
        Environment.SetEnvironmentVariable("LOBBY_DB", Path.GetTempFileName());
        string page = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/lobbyhost/index.php");
        php = Process.Start(new ProcessStartInfo("php", "-S 127.0.0.1:8089 " + page) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        // Polls for up to about 5 seconds, 100 tries 50 ms apart; if the server never answers, the
        // constructor still returns and the tests fail later.
        for (int tries = 0; tries < 100; tries++)
        {
            try
            {
                new TcpClient("127.0.0.1", 8089).Close();
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
    }

    public void Dispose()
    {
        php.Kill();
        php.WaitForExit();
    }
}

// Each test starts at the game's main menu, with the lobby stand-in emptied and no connection.
public abstract class GameTest : IClassFixture<LobbyHost>
{
    static GameTest() => Program.StartGame();

    protected GameTest()
    {
        NetworkManager.CloseConnections();
        Sql("DELETE FROM Lobbies");
        Sql("DELETE FROM Players");
        SceneManager.LoadSceneAsync("MainMenu_1");
        // Twenty frames, one simulated second, give the asynchronous scene load time to finish.
        Frames(20);
    }

    protected static bool LoadingShown => Engine.Roots.First(g => g.name == "LoadingScreen").transform.GetChild(0).gameObject.activeSelf;

    protected static string[] Texts(Transform list) => list.Cast<Transform>().SelectMany(t => t.Cast<Transform>()).Select(t => t.GetComponent<TextMeshProUGUI>().text).ToArray();

    // Runs the lobby stand-in's SetLobbyEntries.php, or LobbySQLinjection.php for a select.
    protected static string Sql(string sql)
    {
        // The prefix check is case-sensitive, so only queries written with an upper-case SELECT go
        // to the select page.
        string page = sql.StartsWith("SELECT") ? "LobbySQLinjection.php" : "SetLobbyEntries.php";
        var form = new NameValueCollection { ["sql"] = sql, ["sel"] = "" };
        return Encoding.UTF8.GetString(new WebClient().UploadValues("http://lobbyhost.example/" + page, form));
    }

    // Runs frames until done, as the game's loop would.
    protected static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            // The condition is checked before each frame, so one that is already true runs no
            // frame; twenty seconds of real time fail the test.
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
            Frames(1);
        }
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(0.05f);
            // Game time advances a fixed 0.05 s per frame; the short real pause lets the other
            // game process and socket traffic proceed between frames.
            Thread.Sleep(10);
        }
    }

    // Another player: the game's start in a process of its own, driven by typed commands.
    protected sealed class OtherPlayer : IDisposable
    {
        readonly Process game;
        readonly StringBuilder output = new StringBuilder();

        public OtherPlayer(params string[] commands)
        {
            game = Process.Start(new ProcessStartInfo("mono", "Game.exe") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            // Output lines arrive on another thread, so every read and write of the buffer takes
            // the same lock.
            game.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            game.BeginOutputReadLine();
            Array.ForEach(commands, Do);
        }

        public void Do(string command) => game.StandardInput.WriteLine(command);

        public bool Ends() => game.WaitForExit(10000);

        public string Screen()
        {
            int start;
            lock (output) start = output.Length;
            Do("show");
            string shown = "";
            // Only output after the recorded start is searched, so an older screen dump can't
            // satisfy the wait; Until also runs this game's frames meanwhile.
            Until(() => { lock (output) shown = output.ToString(start, output.Length - start); return shown.Contains("== end =="); });
            return shown;
        }

        // We leave first, then the other game ends.
        public void Dispose()
        {
            NetworkManager.CloseConnections();
            if (!game.HasExited) game.Kill();
        }
    }
}
