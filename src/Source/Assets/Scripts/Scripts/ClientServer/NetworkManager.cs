/*
 * Keeps one persistent MonoBehaviour that owns this machine's network role: a Server for the host,
 * or a Client. Every frame it drains a thread-safe job queue, so work handed over by network
 * threads runs on the main thread. Static members let any script send UDP, read ids and players,
 * or close both roles without holding a reference.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class NetworkManager : MonoBehaviour
{
    static NetworkManager Instance;

    static Client client;

    static ConcurrentQueue<Action> jobs = new ConcurrentQueue<Action>();

    public static Server Server { get; private set; }

    public static bool IsServer { get { return Server != null; } }

    // Address: this machine's public address.
    public static IPEndPoint MyIP { get; private set; }

    /// <summary>
    /// The host always has id 100; a client has its server-given id, or 0 before confirmation or
    /// when there is no client.
    /// </summary>
    public static int MyID { get { return IsServer ? 100 : client?.id ?? 0; } }

    // The other players of the running game, null when there is none.
    public static IEnumerable<Player> Players
    {
        get
        {
            if (IsServer) return Server.Clients.Values.Select(c => c.player);
            return client != null ? client.Players.Values : null;
        }
    }

    void Awake()
    {
        // The first instance stays; a later copy, built when a scene containing one loads again,
        // destroys itself.
        if (!Instance)
        {
            Instance = this;
            // Starts with the LAN address; the coroutine later replaces it with the public one,
            // keeping the port Server.PORT.
            MyIP = new IPEndPoint(GetLANIP(), Server.PORT);
            StartCoroutine(Lobby.IEGetPublicIP(ip => MyIP.Address = ip));
        }
        else
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    // Runs the network threads' jobs on the main thread.
    void Update()
    {
        // Runs every queued job, including ones enqueued while the queue is being drained.
        while (jobs.TryDequeue(out Action job))
        {
            job();
        }
    }

    public static void AddJob(Action job)
    {
        jobs.Enqueue(job);
    }

    public static void StartServer(int port)
    {
        Server = new Server(port, Instance);
        // UDP starts only once the server reports isConnected, which is checked once a frame.
        Instance.StartCoroutine(IEStartUDP());
    }

    static IEnumerator IEStartUDP()
    {
        while (!Server.isConnected)
        {
            yield return null;
        }
        Server.StartUDPListenThread();
    }

    public static void StartClient(Connection connection)
    {
        // A room whose public address equals ours is on the same network, so its LAN address is
        // used instead.
        client = new Client(connection.ip.Equals(MyIP.Address) ? connection.lan : connection.ip, connection.port);
    }

    public static void CloseConnections()
    {
        if (IsServer) Server.Close();
        if (client != null) client.Close();
        Server = null;
        client = null;
    }

    public static void SendUDPMessage(byte[] data)
    {
        if (IsServer)
        {
            // The host's own movement, in the form that the server relays: without the message type.
            Server.SendUDPAll(data.Skip(4).ToArray());
        }
        else if (client != null)
        {
            client.UDPSend(data);
        }
    }

    public static void SendUDPMessage(byte[] data, IPEndPoint endPoint)
    {
        // Host only: with no Server this throws NullReferenceException.
        Server.SendUDP(data, endPoint);
    }

    // This machine's address, found from its host name, or from the host that the LAN_HOST setting names.
    public static IPAddress GetLANIP()
    {
        // First throws InvalidOperationException when the host has no IPv4 address.
        return Dns.GetHostEntry(Environment.GetEnvironmentVariable("LAN_HOST") ?? Dns.GetHostName()).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
    }

    public static bool CompareIP(IPEndPoint a, IPEndPoint b)
    {
        return a.Address.Equals(b.Address) && a.Port == b.Port;
    }
}
