/*
 * Connects to the server over TCP, sends the player's name, then keeps a thread receiving TCP
 * bytes. Once the server confirms the connection, a second thread starts receiving UDP datagrams.
 * Neither thread parses anything: each hands its bytes to NetworkManager.AddJob, so ReadTCPMessage
 * and ReadUDPMessage, and with them every change to Players and to the lobby, run on Unity's main
 * thread. The confirmation (type 1) brings the id and the local UDP port, so UDPSend drops data
 * until it has arrived. Close sends type 0, then stops the threads and sockets.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

// The client's half of the network: TCP for lobby and game events, UDP for the others' movement.
public class Client
{
    /// <summary>
    /// The id the server assigned in its confirmation message; 0 until that message is read.
    /// </summary>
    public int id;

    /// <summary>
    /// Other players keyed by id: message type 3 adds one and type 4 removes one, both from
    /// main-thread jobs.
    /// </summary>
    public Dictionary<int, Player> Players { get; private set; } = new Dictionary<int, Player>();

    Thread tcpThread;
    Thread udpThread;

    Socket tcpSocket;
    UdpClient udpSocket;

    /// <summary>
    /// The server's address, used for the TCP connection and as the destination of every UDP send.
    /// </summary>
    IPEndPoint serverEP;

    public Client(IPAddress serverIP, int serverPort)
    {
        serverEP = new IPEndPoint(serverIP, serverPort);
        tcpSocket = new Socket(serverIP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        tcpSocket.Connect(serverEP);

        // The first bytes the server gets are the length-prefixed name alone, with no message type
        // in front.
        NetworkWriter writer = new NetworkWriter();
        writer.Write(Lobby.GetPlayerName());
        tcpSocket.Send(writer.AsArray());

        StartTCPListenThread();
    }

    private void StartTCPListenThread()
    {
        tcpThread = new Thread(() =>
        {
            try
            {
                while (true)
                {
                    // A fresh buffer for each receive, because the queued job keeps this array and
                    // parses it later on the main thread; reusing one array would let the next
                    // Receive overwrite bytes not yet parsed.
                    byte[] data = new byte[1024];
                    int dataLength = tcpSocket.Receive(data);
                    // Receive returning zero bytes means the server closed the connection, which
                    // ends the thread.
                    if (dataLength == 0) break;

                    NetworkManager.AddJob(() => {
                        ReadTCPMessage(data, dataLength);
                    });
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e.ToString());
            }
        });
        tcpThread.Start();
    }

    private void StartUDPListenThread(int port)
    {
        // Listens on the local port number that the server sent in its confirmation.
        udpSocket = new UdpClient(port);

        udpThread = new Thread(() =>
        {
            // A background thread, so it does not keep the process alive on exit.
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                byte[] receivedBytes = udpSocket.Receive(ref remoteIpEndPoint);

                NetworkManager.AddJob(() => {
                    ReadUDPMessage(receivedBytes);
                });
            }
        });
        udpThread.Start();
    }

    public void UDPSend(byte[] data)
    {
        // Data is dropped while udpSocket is still null, that is, before the confirmation message
        // started UDP.
        if (udpSocket != null) udpSocket.Send(data, data.Length, serverEP);
    }

    public void ReadTCPMessage(byte[] data, int dataLength)
    {
        NetworkReader reader = new NetworkReader(data, dataLength);
        // One received chunk can hold several messages back to back; each case reads exactly its
        // own fields, so the loop goes on at the next message's type.
        while (reader.Length > 0)
        {
            int messageType = reader.ReadInt32();
            switch (messageType)
            {
                case 0:
                    Debug.Log("[Kicked]");
                    // When kicked in the lobby, leaving the room handles the teardown; elsewhere
                    // the connections are closed directly. The return skips any bytes after the
                    // kick.
                    if (Lobby.Exists)
                        Lobby.LobbyRoom.Exit();
                    else
                        NetworkManager.CloseConnections();
                    return;
                case 1:
                    // Read in the order WriteDatagram_ServerConnectionConfirmation writes them:
                    // id, then UDP port.
                    id = reader.ReadInt32();
                    StartUDPListenThread(reader.ReadInt32());
                    Debug.Log("[Connected] My id: " + id);
                    break;
                case 2:
                    LoadingScreen.LoadScene("Level 1");
                    break;
                case 3:
                    // Id first, then name, as WriteDatagram_ServerConnection writes them;
                    // Dictionary.Add throws if the id is already present.
                    int playerID = reader.ReadInt32();
                    Player player = new Player(reader.ReadString(), playerID);
                    Players.Add(player.id, player);
                    if (Lobby.Exists) Lobby.LobbyRoom.AddPlayer(player);
                    break;
                case 4:
                    HandlePlayerDisconnection(reader.ReadInt32());
                    break;
            }
        }
    }

    public void ReadUDPMessage(byte[] data)
    {
        NetworkReader reader = new NetworkReader(data, data.Length);
        while (reader.Length > 0)
        {
            // Movement relayed by the server: the player's id, position and facing.
            int playerID = reader.ReadInt32();
            // The movement bytes are read even for an unknown id, with null as the controller, so
            // the reader stays aligned on the next record.
            reader.ReadDatagram_Movement(Players.ContainsKey(playerID) ? Players[playerID].networkPlayerController : null);
        }
    }

    private void HandlePlayerDisconnection(int playerID)
    {
        // Unknown ids, such as a second disconnection of the same player, are ignored.
        if (Players.ContainsKey(playerID) == false) return;

        if (Players[playerID].networkPlayerController != null)
        {
            Players[playerID].networkPlayerController.Destroy();
        }
        if (Lobby.Exists)
        {
            Lobby.LobbyRoom.RemovePlayer(playerID);
        }
        Players.Remove(playerID);
    }

    public void Close()
    {
        NetworkWriter writer = new NetworkWriter();
        // Type 0 tells the server this client is leaving, before the socket is shut down.
        writer.Write(0);
        tcpSocket.Send(writer.AsArray());

        tcpSocket.Shutdown(SocketShutdown.Both);
        tcpSocket.Close();
        tcpThread.Abort();

        // udpThread is null when the confirmation never arrived, and udpSocket is null then too.
        if (udpThread != null)
        {
            udpThread.Abort();
            udpSocket.Close();
        }
    }
}
