/*
 * Publishes, lists and removes game lobbies and their players by posting forms to a remote
 * database endpoint, and drives the lobby menu UI. Creating or joining looks up the public IP,
 * sends an INSERT through IESend and, on success, starts the server or client and opens the
 * LobbyRoom view. Leaving or deleting sends a DELETE and then reloads the list. Responses are text
 * with rows split by "<|>" and fields by "<:>". Every static member goes through the single
 * Instance set in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Lobby : MonoBehaviour {
  private const string GET_URL = "http://lobbyhost.example/GetLobbyEntries.php";
  private const string SET_URL = "http://lobbyhost.example/SetLobbyEntries.php";
  private const string SQL_URL = "http://lobbyhost.example/LobbySQLinjection.php";

  /// <summary>
  /// Static members dereference this, so calling them before any Lobby has woken throws.
  /// </summary>
  private static Lobby Instance;

  public InputField input_roomName;

  [Space]
  public Transform lobbyContent;
  public LobbyEntry lobbyEntryPrefab;
  public InputField input_playerName;

  [Space]
  public LobbyRoom lobbyRoom;
  public static LobbyRoom LobbyRoom { get { return Instance.lobbyRoom; } }

  public static bool Exists { get; private set; }

  private void Awake() {
    // The first Lobby becomes the shared instance, and any later one destroys its own GameObject.
    if (!Instance) Instance = this;
    else Destroy(gameObject);
  }

  private void OnEnable() {
    RefreshLobbyList();
    Exists = true;
  }

  private void OnDisable() {
    Exists = false;
  }

  public void CreateRoom() {
    // Empty names are ignored. The callback can only run after the IP lookup and insert requests
    // finish, so the Show below comes before its Hide.
    if (input_roomName.text.Length < 1) return;

    // The same port is published in the database and used to start the server, and IEDeleteRoom
    // matches the row by Server.PORT.
    int port = Server.PORT;
    StartCoroutine(IECreateRoom(input_roomName.text, port, (hasCreated) => {
      if (hasCreated) {
        NetworkManager.StartServer(port);
        lobbyRoom.Enter(input_roomName.text);
        lobbyRoom.StartListen();
      } else {
        Debug.Log("Couldn't create lobby");
      }
      LoadingScreen.Hide();
    }));
    LoadingScreen.Show();
  }

  public static void DeleteRoom() {
    Instance.StartCoroutine(IEDeleteRoom(true));
  }

  public static void RefreshLobbyList() {
    Debug.Log("Refresh lobby");
    foreach(Transform child in Instance.lobbyContent) {
      Destroy(child.gameObject);
    }
    Instance.StartCoroutine(Instance.LoadLobbyEntries());
  }

  IEnumerator LoadLobbyEntries() {
    string result = "";
    yield return StartCoroutine(GetDatabaseData("lobbyname, ip, lan, port, playercount", "SELECT Lobbies.lobbyname, Lobbies.ip, Lobbies.lan, Lobbies.port, playercount FROM Lobbies LEFT JOIN(SELECT lobbyname, COUNT(*) AS playercount FROM Players GROUP BY lobbyname) Players ON Lobbies.lobbyname = Players.lobbyname;", (ctx) => {
      result = ctx;
    }));

    // If the query failed or returned "0", result stays empty and no entries are built.
    List<string> entries = new List<string>(result.Split(new string[] { "<|>" }, System.StringSplitOptions.RemoveEmptyEntries));
    
    for (int i = 0; i < entries.Count; i++) {
      string[] fields = entries[i].Split(new string[] { "<:>" }, System.StringSplitOptions.RemoveEmptyEntries);
      // The fields follow the SELECT order: name, public IP, LAN IP, port and count. With fewer
      // than five fields the count shows 1, for the host. Otherwise it shows the stored count plus
      // one, so "2" shows 3. A malformed address or number throws and ends the load.
      Instantiate(lobbyEntryPrefab, lobbyContent).Init(fields[0], new Connection(IPAddress.Parse(fields[1]), IPAddress.Parse(fields[2]), int.Parse(fields[3])), fields.Length < 5 ? 1 : int.Parse(fields[4]) + 1);
      yield return null;
    }
  }
  /// <summary>
  /// The callback runs only on a successful response other than "0", so callers must preset their
  /// result for failures.
  /// </summary>
  IEnumerator GetDatabaseData(string selection, string sql, System.Action<string> action) {
    List<IMultipartFormSection> form_data = new List<IMultipartFormSection>();
    form_data.Add(new MultipartFormDataSection("sel", selection));
    form_data.Add(new MultipartFormDataSection("sql", sql));

    UnityWebRequest uwr = UnityWebRequest.Post(SQL_URL, form_data);
    yield return uwr.SendWebRequest();
    if (uwr.isNetworkError || uwr.isHttpError) {
      Debug.Log(uwr.error);
    } else {
      if (uwr.downloadHandler.text == "0") {
        Debug.Log("[ERROR] 0 results.");
        yield break;
      }
      action.Invoke(uwr.downloadHandler.text);
    }
  }
  /// <summary>
  /// Posts selection, table and condition separately, and the read endpoint builds the query from
  /// them.
  /// </summary>
  IEnumerator GetDatabaseData(string selection, string table, string condition, System.Action<string> action) {
    List<IMultipartFormSection> form_data = new List<IMultipartFormSection>();
    form_data.Add(new MultipartFormDataSection("sel", selection));
    form_data.Add(new MultipartFormDataSection("table", table));
    form_data.Add(new MultipartFormDataSection("condition", condition));
    UnityWebRequest uwr = UnityWebRequest.Post(GET_URL, form_data);
    yield return uwr.SendWebRequest();

    if (uwr.isNetworkError || uwr.isHttpError) {
      Debug.Log(uwr.error);
    } else {
      if (uwr.downloadHandler.text == "0") {
        Debug.Log("[ERROR] 0 results.");
        yield break;
      }
      action.Invoke(uwr.downloadHandler.text);
    }
  }
  /// <summary>
  /// Doubles backslashes and single quotes so the value stays inside a quoted SQL literal, e.g.
  /// it's becomes it''s. Null passes through.
  /// </summary>
  private static string EscapeSql(string value) {
    if (value == null) return value;
    return value.Replace("\\", "\\\\").Replace("'", "''");
  }
  /// <summary>
  /// Joins only if IECountPlayers, which includes the host, reports fewer than 4, so at most three
  /// Players rows may already exist. A failed count reads as 1 and lets the join proceed. The
  /// callback gets false when the room is full or the insert fails.
  /// </summary>
  public static IEnumerator IEEnterRoom(string roomName, int port, System.Action<bool> hasEntered) {
    bool gotSent = false;
    int playerCount = 0;


    yield return Instance.StartCoroutine(IECountPlayers(roomName, (ctx) => {
      playerCount = ctx;
    }));

    if (playerCount < 4) {
      IPAddress myIp = NetworkManager.GetLANIP();
      // The public IP replaces the LAN IP only if the lookup succeeds.
      yield return Instance.StartCoroutine(IEGetPublicIP(ctx => myIp = ctx));

      string sql = $"INSERT INTO Players (lobbyname, ip, lan, port) VALUES ('{EscapeSql(roomName)}', '{myIp}', '{NetworkManager.GetLANIP()}', '{port}')";
      yield return Instance.StartCoroutine(IESend(sql, ctx => gotSent = ctx));
    }
    Debug.Log(gotSent ? "[Published Player]" : "[Player publish failed]");
    hasEntered?.Invoke(gotSent);
  }

  public static void LeaveRoom() {
    Instance.StartCoroutine(IELeaveRoom());
  }
  public static IEnumerator IELeaveRoom() {
    Debug.Log("Start leave");
    bool gotSent = false;

    // Matches on this machine's addresses alone, so this machine's Players rows are removed
    // whatever their room.
    string sql = $"DELETE FROM `Players` WHERE `Players`.`ip` = '{NetworkManager.MyIP.Address}' AND `Players`.`lan` = '{NetworkManager.GetLANIP()}'";
    yield return Instance.StartCoroutine(IESend(sql, ctx => gotSent = ctx));

    Debug.Log(gotSent ? "[Deleted player entry]" : "[Delete player entry failed]");
    RefreshLobbyList();
  }

  /// <summary>
  /// Keeps the text after the first ':' and before the next '&lt;'. ipRef is called only if that
  /// parses as an address. On a failed request or unparsable text the caller keeps its fallback.
  /// </summary>
  public static IEnumerator IEGetPublicIP(System.Action<IPAddress> ipRef) {
    UnityWebRequest myExtIPWWW = UnityWebRequest.Get("http://checkip.dyndns.org");
    yield return myExtIPWWW.SendWebRequest();
    if (myExtIPWWW.isNetworkError || myExtIPWWW.isHttpError) yield break;

    string myIP = myExtIPWWW.downloadHandler.text;
    myIP = myIP.Substring(myIP.IndexOf(":") + 1);
    // With no '<', Max turns -1 into 0, and the empty string then fails to parse.
    myIP = myIP.Substring(0, System.Math.Max(0, myIP.IndexOf("<")));
    if (IPAddress.TryParse(myIP.Trim(), out IPAddress ip)) ipRef(ip);
  }
  public static IEnumerator IEDeleteRoom(bool refreshList) {
    Debug.Log("Start delete");
    bool gotSent = false;

    IPAddress myIp = NetworkManager.GetLANIP();
    yield return Instance.StartCoroutine(IEGetPublicIP(ctx => myIp = ctx));

    string sql = $"DELETE FROM `Lobbies` WHERE `Lobbies`.`ip` = '{myIp}' AND `Lobbies`.`port` = '{Server.PORT}'";
    yield return Instance.StartCoroutine(IESend(sql, ctx => gotSent = ctx));

    Debug.Log(gotSent ? "[Deleted Lobby]" : "[Delete lobby failed]");
    if (refreshList) RefreshLobbyList();
  }
  /// <summary>
  /// The callback runs once: true only if the body is exactly "1", false on any other body or on an
  /// error.
  /// </summary>
  public static IEnumerator IESend(string sql, System.Action<bool> gotSent) {
    List<IMultipartFormSection> form_data = new List<IMultipartFormSection>();
    form_data.Add(new MultipartFormDataSection("sql", sql));

    UnityWebRequest uwr = UnityWebRequest.Post(SET_URL, form_data);
    yield return uwr.SendWebRequest();

    if (uwr.isNetworkError || uwr.isHttpError) {
      Debug.Log(uwr.error);
      Debug.Log("Returned NOTHING!");
      gotSent(false);
    } else {
      if (uwr.downloadHandler.text == "1") gotSent(true);
      else gotSent(false);
    }
  }
  public static IEnumerator IECreateRoom(string roomName, int port, System.Action<bool> onDone) {
    bool gotSent = false;

    IPAddress myIp = NetworkManager.GetLANIP();
    yield return Instance.StartCoroutine(IEGetPublicIP(ctx => myIp = ctx));

    string sql = $"INSERT INTO Lobbies (lobbyname, ip, lan, port) VALUES ('{EscapeSql(roomName)}', '{myIp}', '{NetworkManager.GetLANIP()}', '{port}')";
    yield return Instance.StartCoroutine(IESend(sql, ctx => gotSent = ctx));

    Debug.Log(gotSent ? "[Published Lobby]" : "[Lobby publish failed]");
    onDone?.Invoke(gotSent);
  }

  public static IEnumerator IECountPlayers(string roomName, System.Action<int> onDone) {
    string result = "";
    yield return Instance.StartCoroutine(Instance.GetDatabaseData("COUNT(*)", "Players", "lobbyname = '" + EscapeSql(roomName) + "'", (ctx) => {
      result = ctx;
    }));
    // Strips the separators from the one-row answer, e.g. "2<:><|>" becomes "2".
    result = result.Replace("<:><|>", "");
    Debug.Log("COUNT: " + result);
    // A failed or empty response parses as 0. One is added for the host, so 2 rows report 3.
    int.TryParse(result, out int count);
    onDone?.Invoke(count + 1);
  }
  public static IEnumerator IEGetPlayers(string roomName, System.Action<string> onDone) {
    string result = "";
    // Passes on the raw rows, or "" when the query failed or returned "0".
    yield return Instance.StartCoroutine(Instance.GetDatabaseData("ip, lan, port", "SELECT ip, lan, port FROM Players WHERE lobbyname = '" + EscapeSql(roomName) + "'", (ctx) => {
      result = ctx;
    }));
    Debug.Log("RESULT:" + result);
    onDone?.Invoke(result);
  }
  public static string GetPlayerName() {
    // Falls back to a fixed default name when the field is empty.
    return !string.IsNullOrEmpty(Instance.input_playerName.text) ? Instance.input_playerName.text : "Peter";
  }

  public void QuitGame() {
    Application.Quit();
  }
}
