/*
 * Hosts the game over TCP and UDP. A TCP listener thread accepts each client, reads its first
 * message (the player name) and queues the handshake. A UDP thread receives movement datagrams and
 * relays them to every client. Both threads hand their work to NetworkManager.AddJob instead of
 * acting on the socket thread. HandleClientConnection registers the player, sends it its id and
 * the players already present, and announces it to the others. StartUDPListenThread must run after
 * the TCP listener has set isConnected, or the UDP loop exits at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class Server
{
    public static int PORT { get; private set; } = 50100;

    public bool isConnected = false;

    Thread tcpThread;
    Thread udpThread;

    Socket tcpSocket;
    UdpClient udpSocket;

    public Dictionary<EndPoint, ClientConnection> Clients { get; private set; } = new Dictionary<EndPoint, ClientConnection>();

    NetworkManager networkManager;

    /// <summary>
    /// Both sockets bind the static PORT (50100), which is not the serverPort argument.
    /// </summary>
    public Server(int serverPort, NetworkManager networkManager)
    {
        StartTCPListenThread();
        this.networkManager = networkManager;
        udpSocket = new UdpClient(PORT);
    }

    public void StartGame()
    {
        Debug.Log("Start game!");
        networkManager.StartCoroutine(IEStartGame());
    }

    IEnumerator IEStartGame()
    {
        NetworkWriter writer = new NetworkWriter();
        // A bare message id 2 goes to every client before the lobby room is deleted and "Level 1"
        // loads behind the loading screen.
        writer.Write(2);
        SendTCPAll(writer.AsArray());
        
        yield return networkManager.StartCoroutine(Lobby.IEDeleteRoom(false));
        yield return LoadingScreen.IELoadScene("Level 1");
    }

    private void StartTCPListenThread()
    {
        tcpThread = new Thread(() =>
       {
           IPAddress hostIP = NetworkManager.GetLANIP();
           IPEndPoint hostEP = new IPEndPoint(hostIP, PORT);

           Debug.Log($"My (server) IP: {hostEP}");

           try
           {
               tcpSocket = new Socket(hostIP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

               tcpSocket.Bind(hostEP);
               // Backlog of 10. The loop handles one client at a time: it blocks in Receive for
               // that client's first message before it accepts the next connection.
               tcpSocket.Listen(10);
               isConnected = true;

               while (isConnected)
               {
                   Debug.Log("[Server] Waiting for a new connection...");

                   Socket handler = tcpSocket.Accept();
                   // Only this first receive, up to 1024 bytes, is read as the connection message.
                   // Later traffic on this socket is read by the ClientConnection that the
                   // handshake creates.
                   byte[] data = new byte[1024];
                   int dataLength = handler.Receive(data);

                   Debug.Log($"Length {dataLength}, {data.Length}");

                   NetworkManager.AddJob(() => {
                       HandleClientConnection(handler, data, dataLength);
                   });

                   Debug.Log("[Server] Made a connection with: " + handler.RemoteEndPoint);
               }
           }
           catch (System.Exception e)
           {
               Debug.Log(e.ToString());
           }
       });

        tcpThread.Start();
    }
    public void StartUDPListenThread()
    {
        Debug.Log($"[Server Starting UDP] \nUDP socket: {udpSocket}\nMyIP: {NetworkManager.MyIP}");

        udpThread = new Thread(() =>
        {
            // A background thread, so this blocking Receive does not keep the process alive when
            // it exits.
            Thread.CurrentThread.IsBackground = true;
            while (isConnected)
            {
                // Receive fills in the sender's address and port. ReadUDPMessage uses that as the
                // key into Clients, which is keyed by TCP endpoints, so the lookup only matches a
                // datagram sent from the same address and port as that client's TCP connection.
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                byte[] receivedBytes = udpSocket.Receive(ref remoteIpEndPoint);

                NetworkManager.AddJob(() => {
                    ReadUDPMessage(receivedBytes, remoteIpEndPoint);
                });
            }
        });

        udpThread.Start();
    }

    void SendTCPAll(byte[] data)
    {
        foreach (var cc in Clients.Values)
        {
            cc.TCPSend(data);
        }
    }

    void SendTCPAll(byte[] data, int exceptionID)
    {
        if (data.Length < 0) return;

        // Skips only the client whose player id matches exceptionID.
        foreach (var e in Clients.Keys)
        {
            if (Clients[e].player.id != exceptionID)
            {
                Clients[e].TCPSend(data);
            }
        }
    }

    public void SendUDPAll(byte[] data)
    {
        if (data.Length < 0) return;

        // Each key is cast to IPEndPoint, and the same bytes go to every client, including the one
        // the data came from.
        foreach (IPEndPoint e in Clients.Keys)
        {
            udpSocket.Send(data, data.Length, e);
        }
    }

    public void SendUDP(byte[] data, IPEndPoint endPoint)
    {
        udpSocket.Send(data, data.Length, endPoint);
    }

    public void ReadTCPMessage(byte[] data, int dataLength, EndPoint sender)
    {
        NetworkReader reader = new NetworkReader(data, dataLength);
        Debug.Log("[MESSAGE] Lenght: " + data.Length);
        // Reads int message ids until the reader is empty. Id 0 disconnects the sender, id 1 is
        // only logged, and any other id reads nothing further.
        while (reader.Length > 0)
        {
            int messageType = reader.ReadInt32();
            switch (messageType)
            {
                case 0:
                    Debug.Log("[Client Disconnected]");

                    HandleClientDisconnection((IPEndPoint)sender);

                    break;
                case 1:
                    Debug.Log("[Undefined message]");
                    break;
            }
        }
    }

    public void ReadUDPMessage(byte[] data, EndPoint sender)
    {
        Debug.Log("[UDP MESSAGE] Lenght: " + data.Length);
        NetworkReader reader = new NetworkReader(data, data.Length);
        while (reader.Length > 0)
        {
            int messageType = reader.ReadInt32();
            switch (messageType)
            {
                case 0:
                    Debug.Log("[Undefined message]");
                    break;
                case 1://Client sends his own movements
                    Debug.Log("[MSG] Movement Datagram");
                    // DequeueReadBuffer is called before and after the movement read, and the
                    // bytes returned by the second call are relayed to all clients. A sender
                    // missing from Clients makes the indexer throw inside the job.
                    reader.DequeueReadBuffer();
                    reader.ReadInt32();

                    reader.ReadDatagram_Movement(Clients[sender].player.networkPlayerController);
                    byte[] sendData = reader.DequeueReadBuffer();

                    SendUDPAll(sendData);
                    break;
            }
        }
    }
    private void HandleClientConnection(Socket handler, byte[] data, int dataLength)
    {
        // A second connection from an endpoint already in Clients is ignored.
        if (Clients.ContainsKey(handler.RemoteEndPoint)) return;

        NetworkWriter writer = new NetworkWriter();

        NetworkReader reader = new NetworkReader(data, dataLength);
        // Connection msg
        string playerName = reader.ReadString(); //Player name!

        // GetFreeID hands out ids from 101 upward, so they never collide with the host's id of 100
        // used below.
        Player player = new Player(playerName, GetFreeID());
        ClientConnection clientConnection = new ClientConnection(handler, this, player);      
        Clients.Add(handler.RemoteEndPoint, clientConnection);

        // The new client receives, in order: its id and its TCP port, then the host as id 100 with
        // the lobby player name, then every other client. NetworkManager.CompareIP is used to skip
        // the new client's own entry.
        writer.WriteDatagram_ServerConnectionConfirmation(player.id, ((IPEndPoint)clientConnection.endPoint).Port);

        writer.WriteDatagram_ServerConnection(100, Lobby.GetPlayerName());
        foreach (IPEndPoint e in Clients.Keys)
        {
            if (!NetworkManager.CompareIP(e, (IPEndPoint)handler.RemoteEndPoint))
            {
                writer.WriteDatagram_ServerConnection(Clients[e].player.id, Clients[e].player.name);
            }
        }

        clientConnection.TCPSend(writer.AsArray());
        Debug.Log("Done all clients");

        // The writer is reused, so it must be emptied before the announcement for the other
        // clients is built.
        writer.Clear();

        //Other clients
        writer.WriteDatagram_ServerConnection(player.id, player.name);
        SendTCPAll(writer.AsArray(), player.id);

        Lobby.LobbyRoom.AddPlayer(player);

        Debug.Log("Sent connection confirmation");
    }
    private void HandleClientDisconnection(IPEndPoint sender)
    {
        // The id is read before Close, because Close removes this entry from Clients. The notice
        // then goes to the remaining clients.
        int senderID = Clients[sender].player.id;
        Clients[sender].Close();

        NetworkWriter writer = new NetworkWriter();
        writer.WriteDatagram_ServerDisconnection(senderID);

        SendTCPAll(writer.AsArray());
    }

    private int GetFreeID()
    {
        // Returns the lowest unused id from 101 upward. For example, with 101 and 103 taken it
        // tests 101 (used), then returns 102.
        int id = 101;
        bool isUsed = false;

        while (true)
        {
            isUsed = false;

            foreach (var endpoint in Clients.Keys)
            {
                if (Clients.ContainsKey(endpoint) && Clients[endpoint].player.id == id)
                {
                    isUsed = true;
                    break;
                }
            }

            if (!isUsed)
                return id;

            id++;
        }
    }

    public void Close()
    {   
        isConnected = false;
        // Kick ends in ClientConnection.Close, which removes the client from Clients, so the loop
        // iterates a copy to avoid changing the dictionary during enumeration.
        foreach (var cc in new List<ClientConnection>(Clients.Values))
        {
            cc.Kick();
        }

        tcpThread.Abort();
        tcpSocket.Close();

        if (udpThread != null)
        {
            udpThread.Abort();
        }

        if (udpSocket != null)
        {
            udpSocket.Close();
        }
    }
}
