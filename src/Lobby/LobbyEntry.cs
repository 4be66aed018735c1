/*
 * Shows one room's name, its "n/4" count and connection in the lobby list. JoinRoom registers the
 * player for that room before connecting as a client.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class LobbyEntry : MonoBehaviour {
  [Space]
  public TextMeshProUGUI roomNameText;
  public TextMeshProUGUI playerCount;

  Connection connection;

  public void Init(string roomName, Connection connection, int playerCount) {
    this.roomNameText.text = roomName;
    this.connection = connection;
    this.playerCount.text = playerCount + "/4";
  }

  public void JoinRoom() {
    // The client starts and the room view opens only after the Players insert is acknowledged.
    StartCoroutine(Lobby.IEEnterRoom(roomNameText.text, connection.port, (hasEntered) => {
      if (hasEntered) {
        NetworkManager.StartClient(connection);
        Lobby.LobbyRoom.Enter(roomNameText.text);
      } else {
        Debug.Log("Cloudn't join");
      }
      LoadingScreen.Hide();
    }));
    LoadingScreen.Show();
  }
}
