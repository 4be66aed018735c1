/*
 * Holds a networked player's name, the id the server assigned, and the controller attached later
 * through SetNetworkPlayer. ClientConnection.Close destroys that controller when one is set.
 */
using UnityEngine;

public class Player
{
    public string name;
    public int id;
    public NetworkPlayerController networkPlayerController { get; private set; }
    public Player(string name, int id)
    {
        this.name = name;
        this.id = id;
    }

    public void SetNetworkPlayer(NetworkPlayerController networkPlayerController)
    {
        this.networkPlayerController = networkPlayerController;
    }
}
