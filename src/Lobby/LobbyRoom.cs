/*
 * Runs the in-room view. Enter clears the list, adds the local player and enables Start only on
 * the server. Exit shuts down networking and removes this machine's database entry. While
 * listening, a loop reads this room's Players rows every five seconds. It sends an empty UDP
 * datagram to each other machine's endpoint that isn't yet a server client.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LobbyRoom : MonoBehaviour {
  public LobbyPlayer lobbyPlayerPrefab;

  [Space]
  public Transform scrollContent;

  public TextMeshProUGUI lobbyRoomName;

  [Space]
  public Button startButton;

  /// <summary>
  /// Holds remote players by id. The local player is never stored here, and adding an existing id
  /// throws.
  /// </summary>
  Dictionary<int, LobbyPlayer> lobbyPlayers;

  Coroutine listenCoroutine;

  private void Awake() {
    lobbyPlayers = new Dictionary<int, LobbyPlayer>();
  }

  private void OnDisable() {
    StopListen();
  }

  public void StartListen() {
    StopListen();
    // Stopping first keeps at most one poll loop running.
    listenCoroutine = StartCoroutine(IEDatabaseListen());
  }
  public void StopListen() {
    if (listenCoroutine != null) StopCoroutine(listenCoroutine);
  }

  IEnumerator IEDatabaseListen() {
    string result = "";
    while (true) {
      yield return new WaitForSeconds(5);

      yield return StartCoroutine(Lobby.IEGetPlayers(lobbyRoomName.text, (ctx) => {
        result = ctx;
      }));
      List<string> entries = new List<string>(result.Split(new string[] { "<|>" }, System.StringSplitOptions.RemoveEmptyEntries));

      for (int i = 0; i < entries.Count; i++) {
        string[] fields = entries[i].Split(new string[] { "<:>" }, System.StringSplitOptions.RemoveEmptyEntries);
        // Rows are public IP, LAN IP and port. A malformed row throws and ends polling until
        // StartListen runs again.
        IPAddress ip = IPAddress.Parse(fields[0]);
        IPAddress lan = IPAddress.Parse(fields[1]);
        int port = int.Parse(fields[2]);
        if (ip.ToString().Equals(NetworkManager.MyIP.Address.ToString()) == false)
          if (NetworkManager.Server.Clients.ContainsKey(new IPEndPoint(ip, port)) == false)
            NetworkManager.SendUDPMessage(new byte[] { }, new IPEndPoint(ip, port));
        yield return null;
      }
    }
  }
  public void AddPlayer(Player player) {
    LobbyPlayer lp = Instantiate(lobbyPlayerPrefab, scrollContent);
    lp.Init(player.name);
    lobbyPlayers.Add(player.id, lp);
  }
  public void AddLocalPlayer(string myName) {
    LobbyPlayer lp = Instantiate(lobbyPlayerPrefab, scrollContent);
    lp.Init(myName);
  }
  public void Enter(string lobbyRoomName) {
    gameObject.SetActive(true);
    foreach (Transform child in scrollContent) {
      Destroy(child.gameObject);
    }
    this.lobbyRoomName.text = lobbyRoomName;
    AddLocalPlayer(Lobby.GetPlayerName());
    startButton.interactable = NetworkManager.IsServer;
  }
  public void Exit() {
    gameObject.SetActive(false);
    // Deactivating first stops polling through OnDisable. The delete or leave coroutine runs on
    // the Lobby object, so it still completes, and it refreshes the list again after the refresh
    // below.
    if (NetworkManager.IsServer)
      Lobby.DeleteRoom();
    else
      Lobby.LeaveRoom();

    NetworkManager.CloseConnections();
    lobbyPlayers.Clear();
    Lobby.RefreshLobbyList();
  }
  public void StartGame() {
    NetworkManager.Server.StartGame();
  }
  public void RemovePlayer(int id) {
    if (lobbyPlayers.ContainsKey(id) == false) {
      Debug.Log("Tried remove player that doesn't exist: " + id);
      return;
    }
    LobbyPlayer g = lobbyPlayers[id];
    lobbyPlayers.Remove(id);
    Destroy(g.gameObject);
  }
}
