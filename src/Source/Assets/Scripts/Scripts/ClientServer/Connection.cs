/*
 * Holds a peer's public and LAN addresses and its port, stored as passed.
 */
using System.Net;

public class Connection
{
    public IPAddress ip;
    public IPAddress lan;
    public int port;

    public Connection(IPAddress ip, IPAddress lan, int port)
    {
        this.ip = ip;
        this.lan = lan;
        this.port = port;
    }
}
