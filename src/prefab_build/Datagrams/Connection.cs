/*
 * Holds a server's public address, its LAN address and the shared port.
 */
using System.Net;

public struct Connection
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
