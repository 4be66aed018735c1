// The game's start, which does Unity's part (no scene files are written): it gives the Unity stand-in the
// contents of the scenes MainMenu_1 and Level 1, built in code with the objects and inspector values that the
// scripts use, loads MainMenu_1, runs the frames in real time, and between frames hands each typed command
// (listed in the README) to the scripts as a player's click, typing or input action would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // The loaded scene's objects that the commands reach.
    public static Lobby lobby;
    /// <summary>
    /// Each is set when MainMenu or Level builds its scene, and is replaced only when that scene is
    /// built again.
    /// </summary>
    public static LobbyRoom room;
    public static SettingsSlider settings;
    public static CustomToggle toggle;
    public static PlayerController player;

    /// <summary>
    /// Maps a button's name to the button and the action a click runs; it is emptied at each scene
    /// build, so only the loaded scene's buttons are found.
    /// </summary>
    static Dictionary<string, (Button button, Action press)> buttons = new Dictionary<string, (Button, Action)>();

    /// <summary>
    /// The command words each PlayerInput action map accepts: in Lockpicking only look, in UI only
    /// unpause.
    /// </summary>
    static readonly Dictionary<string, string[]> actionMaps = new Dictionary<string, string[]>
    {
        ["Moving"] = new[] { "move", "look", "interact", "use", "pause" },
        ["Lockpicking"] = new[] { "look" },
        ["UI"] = new[] { "unpause" },
    };

    // Gives the stand-in the game's scenes and loads the main menu.
    public static void StartGame()
    {
        // LoadSceneAsync only schedules the load, so the main menu is built during the first
        // Engine.Frame.
        SceneManager.scenes["MainMenu_1"] = MainMenu;
        SceneManager.scenes["Level 1"] = Level;
        SceneManager.LoadSceneAsync("MainMenu_1");
    }

    public static void Main()
    {
        StartGame();
        var commands = new BlockingCollection<string>();
        // Console reading has its own thread so a blocking ReadLine never stalls frames; the end
        // of input completes the collection.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = System.Diagnostics.Stopwatch.StartNew();
        float last = 0;
        // Stops when Application.Quit has run, or when input has ended and every command has been
        // taken, which is when IsCompleted turns true.
        while (Application.isPlaying && !commands.IsCompleted)
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            // Each frame gets the real seconds since the previous one: the 15 ms sleep plus the
            // time the work took.
            Engine.Frame(now - last);
            last = now;
            while (commands.TryTake(out string command)) Execute(command);
            Thread.Sleep(15);
        }
        // Exit ends the process even while non-background threads, such as a Client's TCP
        // listener, are still blocked.
        Environment.Exit(0);
    }

    public static void Execute(string line)
    {
        // Splits into at most three parts, so typed text keeps its spaces: "type room My room"
        // gives type, room and "My room".
        string[] words = line.Trim().Split(new[] { ' ' }, 3);
        try
        {
            switch (words[0])
            {
                case "type":
                    // room and name pick the lobby fields; any other word picks the sensitivity
                    // value field.
                    InputField field = words[1] == "room" ? lobby.input_roomName : words[1] == "name" ? lobby.input_playerName : settings.inputField;
                    // With no text given, the field is emptied.
                    field.text = words.Length > 2 ? words[2] : "";
                    // Only the sensitivity field pushes its new value into the settings straight
                    // away.
                    if (field == settings.inputField) settings.UpdateSettings_InputField();
                    break;
                case "click":
                    // Pressed only when interactable and active in the hierarchy, as a real click
                    // needs; the stored action runs, not an onClick list.
                    if (buttons.TryGetValue(words[1], out var b) && b.button.interactable && b.button.gameObject.activeInHierarchy) b.press();
                    else Console.WriteLine($"No button {words[1]} to press");
                    break;
                case "join":
                    // Joins the room at this 0-based place in the room list; a bad number throws
                    // and is logged below.
                    lobby.lobbyContent.GetChild(int.Parse(words[1])).GetComponent<LobbyEntry>().JoinRoom();
                    break;
                case "slider":
                    settings.slider.value = float.Parse(words[1]);
                    settings.UpdateSettings_Slider();
                    break;
                case "toggle":
                    // The word click clicks, enter hovers, and any other word counts as leaving.
                    if (words[1] == "click") ((IPointerClickHandler)toggle).OnPointerClick(new PointerEventData());
                    else if (words[1] == "enter") toggle.OnPointerEnter(new PointerEventData());
                    else toggle.OnPointerExit(new PointerEventData());
                    break;
                case "show":
                    Console.WriteLine("== screen ==");
                    foreach (GameObject g in Engine.Roots) Show(g, "");
                    Console.WriteLine("== end ==");
                    break;
                default:
                    // Any other word is an input action, taken only in the Level scene while the
                    // player's current action map lists it; unpause under the Moving map prints
                    // "No unpause here".
                    if (player && actionMaps[player.GetComponent<PlayerInput>().currentActionMap].Contains(words[0])) Act(words);
                    else Console.WriteLine($"No {words[0]} here");
                    break;
            }
        }
        catch (Exception e)
        {
            // Failures such as missing words or numbers that don't parse are logged, and the loop
            // goes on.
            Debug.Log(e);
        }
    }

    // The input actions, sent to the player as its PlayerInput would.
    static void Act(string[] words)
    {
        switch (words[0])
        {
            case "move":
                // x then y become the action's Vector2.
                player.OnMove(new InputValue(new Vector2(float.Parse(words[1]), float.Parse(words[2]))));
                break;
            case "look":
                // A mouse move lasts one frame.
                player.OnCameraMove(new InputValue(new Vector2(float.Parse(words[1]), float.Parse(words[2]))));
                // This extra 0.02 s frame is outside the real clock, so game time runs 0.02 s
                // further ahead for each look.
                Engine.Frame(0.02f);
                player.OnCameraMove(new InputValue(new Vector2()));
                break;
            case "interact":
                player.OnInteract();
                break;
            case "use":
                player.OnUse();
                break;
            case "pause":
                player.OnPause();
                break;
            case "unpause":
                player.OnUnpause();
                break;
        }
    }

    static void Show(GameObject g, string indent)
    {
        // An inactive object is left out together with all its children.
        if (!g.activeInHierarchy) return;
        var shown = new List<string>();
        // Lists the state of each component kind the scenes use; a button is mentioned only when
        // it cannot be clicked.
        if (g.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text) shown.Add($"\"{text.text}\"");
        if (g.GetComponent<InputField>() is InputField field) shown.Add($"[{field.text}]");
        if (g.GetComponent<Slider>() is Slider slider) shown.Add($"at {slider.value}");
        if (g.GetComponent<Image>() is Image image) shown.Add(image.color.ToString());
        if (g.GetComponent<Button>() is Button button && !button.interactable) shown.Add("(not interactable)");
        if (g.GetComponent<Light>() is Light light) shown.Add(light.enabled ? "on" : "off");
        if (g.GetComponent<PlayerController>() is PlayerController p) shown.Add($"{p.state} at {p.transform.position} facing {p.cam.transform.forward}");
        if (g.GetComponent<NetworkPlayerController>() is NetworkPlayerController avatar) shown.Add($"at {avatar.transform.position} facing {avatar.transform.forward}");
        Console.WriteLine(indent + g.name + (shown.Count > 0 ? ": " + string.Join(" ", shown) : ""));
        // Children are indented two more spaces.
        foreach (Transform child in g.transform) Show(child.gameObject, indent + "  ");
    }

    static void MainMenu()
    {
        buttons.Clear();
        Make("Panel", Make("LoadingScreen", null).AddComponent<LoadingScreen>().transform).AddComponent<TextMeshProUGUI>().text = "Loading...";
        // On later main menu loads, the persisting NetworkManager already exists, so this copy
        // destroys itself in Awake.
        Make("NetworkManager", null).AddComponent<NetworkManager>();

        Transform prefabs = Make("Prefabs", null).transform;
        // The templates sit under an inactive parent so they never wake; their clones keep
        // activeSelf true and come alive under an active parent.
        prefabs.gameObject.SetActive(false);
        var entry = Add<LobbyEntry>("Room", prefabs);
        entry.roomNameText = Text("Name", entry.transform);
        entry.playerCount = Text("Players", entry.transform);
        var lobbyPlayer = Add<LobbyPlayer>("Player", prefabs);
        lobbyPlayer.playerName = Text("Name", lobbyPlayer.transform);

        room = Add<LobbyRoom>("Lobby room", null);
        room.gameObject.SetActive(false);
        room.lobbyPlayerPrefab = lobbyPlayer;
        room.lobbyRoomName = Text("Room name", room.transform);
        room.scrollContent = Make("Players", room.transform).transform;
        room.startButton = AddButton("start", room.transform, room.StartGame);
        AddButton("exit", room.transform, room.Exit);

        lobby = Add<Lobby>("Lobby", null);
        lobby.input_roomName = Add<InputField>("Room name", lobby.transform);
        lobby.input_playerName = Add<InputField>("Player name", lobby.transform);
        lobby.lobbyContent = Make("Rooms", lobby.transform).transform;
        lobby.lobbyEntryPrefab = entry;
        lobby.lobbyRoom = room;
        AddButton("create", lobby.transform, lobby.CreateRoom);
        AddButton("refresh", lobby.transform, Lobby.RefreshLobbyList);
        AddButton("quit", lobby.transform, lobby.QuitGame);

        settings = Add<SettingsSlider>("Sensitivity", null);
        // Sensitivity runs from 1 to 200.
        settings.range = new Vector2(1, 200);
        settings.slider = Add<Slider>("Slider", settings.transform);
        settings.inputField = Add<InputField>("Value", settings.transform);
        toggle = Add<CustomToggle>("Fullscreen", null);
        toggle.targetText = Text("Label", toggle.transform);
        toggle.targetGraphic = Add<Image>("Background", toggle.transform);
        toggle.onText = "On";
        toggle.offText = "Off";
        // Green for on and red for off, each brighter while hovered.
        toggle.onColor = new Color(0, 0.8f, 0);
        toggle.hoverOnColor = new Color(0, 1, 0);
        toggle.offColor = new Color(0.8f, 0, 0);
        toggle.hoverOffColor = new Color(1, 0, 0);
    }

    static void Level()
    {
        buttons.Clear();
        Transform prefabs = Make("Prefabs", null).transform;
        prefabs.gameObject.SetActive(false);
        var avatar = Add<NetworkPlayerController>("Avatar", prefabs);

        player = Add<PlayerController>("Player", null);
        player.gameObject.AddComponent<CharacterController>();
        player.gameObject.AddComponent<PlayerInput>();
        player.sensitivity = 100;
        player.cameraVerticalClamp = new Vector2(-80, 80);
        player.cam = Add<Camera>("Camera", player.transform);
        player.cam.transform.localPosition = new Vector3(0, 1.6f, 0);
        player.torch = Add<Light>("Torch", player.cam.transform);
        player.torch.enabled = false;

        var padlock = Add<Padlock>("Padlock", null);
        // Straight ahead of the camera: with the player at the origin and no rotation, forward is
        // (0, 0, 1), so the lock is 1.5 units in front at eye height 1.6.
        padlock.transform.position = new Vector3(0, 1.6f, 1.5f);
        padlock.gameObject.AddComponent<AudioSource>();
        padlock.gameObject.AddComponent<SphereCollider>().radius = 0.2f;
        padlock.combination = new[] { 3, 7, 2 };
        padlock.maxValue = 9;
        padlock.step = 1;
        padlock.clickSound = new AudioClip { name = "click" };
        padlock.unlockSound = new AudioClip { name = "unlock" };
        padlock.lockSound = new AudioClip { name = "lock" };

        var pauseMenu = Add<PauseMenu>("PauseMenu", null);
        GameObject panel = Make("Paused", pauseMenu.transform);
        // The panel goes into PauseMenu's non-public pauseMenu field through reflection, where the
        // scripts expect it.
        typeof(PauseMenu).GetField("pauseMenu", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pauseMenu, panel);
        AddButton("mainmenu", panel.transform, pauseMenu.LeaveToMainMenu);
        AddButton("desktop", panel.transform, pauseMenu.LeaveToDesktop);

        var manager = Add<GameManager>("GameManager", null);
        manager.pauseMenu = pauseMenu;
        manager.player = player;
        // GameManager clones this template once for each other player when the game was started
        // from a room.
        manager.networkPlayerPrefab = avatar;
    }

    static GameObject Make(string name, Transform parent)
    {
        var g = new GameObject(name);
        // A null parent leaves the object at the root, where its constructor put it.
        if (parent) g.transform.SetParent(parent);
        return g;
    }

    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }

    static TextMeshProUGUI Text(string name, Transform parent)
    {
        return Add<TextMeshProUGUI>(name, parent);
    }

    static Button AddButton(string name, Transform parent, Action press)
    {
        var button = Add<Button>(name, parent);
        // A later button with the same name replaces the earlier one in the table.
        buttons[name] = (button, press);
        return button;
    }
}
