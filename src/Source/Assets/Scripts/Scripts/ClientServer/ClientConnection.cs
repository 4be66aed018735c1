/*
 * Serves one accepted client on the server side. The constructor starts a thread that blocks on
 * the TCP socket, reads up to 1024 bytes at a time, and queues each chunk through
 * NetworkManager.AddJob, so Server.ReadTCPMessage runs later when that job runs. The loop ends
 * when the peer closes (zero bytes), when isConnected is cleared, or when an exception is logged.
 * Close destroys the player's controller, removes the lobby entry and the Server.Clients entry,
 * and then closes the socket. Kick sends a disconnection datagram before calling Close.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using UnityEngine;


public class ClientConnection
{
    public bool isConnected;

    Thread thread;
    Socket tcpSocket;
    Server server;

    public EndPoint endPoint;

    public Player player;

    public ClientConnection(Socket handler, Server server, Player player)
    {
        this.tcpSocket = handler;
        this.server = server;
        this.player = player;
        endPoint = handler.RemoteEndPoint;

        StartTCPListenThread();
    }

    private void StartTCPListenThread()
    {
        isConnected = true;

        thread = new Thread(() =>
        {
            Debug.Log("Server started a new ClientConnection thread");

            try
            {
                while (isConnected)
                {
                    // A new buffer is made for each receive because the queued job reads it later,
                    // possibly after this loop has already received the next chunk.
                    byte[] data = new byte[1024];
                    Debug.Log("Waiting to recieve message from " + player.name);
                    int dataLength = tcpSocket.Receive(data);
                    if (dataLength == 0) break;

                    Debug.Log("Recieved message from: " + player.name);

                    NetworkManager.AddJob(() => {
                        server.ReadTCPMessage(data, dataLength, tcpSocket.RemoteEndPoint);
                    });
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }

        });
        thread.Start();
    }

    public void TCPSend(byte[] data)
    {
        if (data.Length == 0 || tcpSocket == null) return;

        tcpSocket.Send(data);
    }

    /// <summary>
    /// Close removes this connection from Server.Clients, so callers that are iterating Clients
    /// must iterate a copy.
    /// </summary>
    public void Close()
    {
        if (player.networkPlayerController != null)
        {
            player.networkPlayerController.Destroy();
        }

        if (Lobby.Exists)
        {
             Lobby.LobbyRoom.RemovePlayer(player.id);
        }

        NetworkManager.Server.Clients.Remove(endPoint);

        tcpSocket.Shutdown(SocketShutdown.Both);
        tcpSocket.Close();

        thread.Abort();

        isConnected = false;
    }
    public void Kick()
    {
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.WriteDatagram_ServerDisconnection();
        TCPSend(networkWriter.AsArray());

        Close();
    }
}
