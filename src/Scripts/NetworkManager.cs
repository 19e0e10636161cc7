/*
 * Keeps one persistent manager that owns the game's Server or Client, runs a TCP connection
 * handshake on two background threads, and passes work from those threads back to Unity's main
 * thread. Background threads call AddJob, and Update drains that queue each frame, so callbacks
 * that touch Unity objects run on the main thread. StartConnectionThreads has an accepting socket
 * and a connecting socket share one local endpoint, and each hands its socket and first reply to
 * the caller through the job queue. The static members all go through Instance, so Awake must have
 * run before any of them are used.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies destroy their GameObject, so the static accessors below
    /// all read from this one object.
    /// </summary>
    private static NetworkManager Instance;

    //reference to local connection
    public static int MyID;

    //Connection type flag
    public static bool isLAN;

    //reference to public connection
    public static System.Net.IPEndPoint MyIP { get; private set; }

    //server and client references
    private Server server;
    private Client client;
    /// <summary>
    /// True only while a Server object exists; CloseConnections sets it back to null.
    /// </summary>
    public static bool IsServer => Instance.server != null;
    public static Server Server => Instance.server;
    public static Client Client => Instance.client;

    //one thread to send defined bytes and one to receive
    private Thread con_listenThread;
    private Thread con_sendThread;

    //store all the tasks scheduled on MainThread
    private ConcurrentQueue<System.Action> jobQueue = new ConcurrentQueue<System.Action>();

    private void Awake()
    {
        if (!Instance) Instance = this;
        else Destroy(this.gameObject);

        // The lookup runs as a coroutine, so MyIP stays null until the web request finishes; its
        // port comes from GetCustomPort, not from the service.
        StartCoroutine(IEGetPublicIP((ctx) => MyIP = new IPEndPoint(ctx, GetCustomPort())));

        DontDestroyOnLoad(this.gameObject);
    }

    private void Update()
    {
        // A job that throws ObjectDisposedException ends the drain for this frame, and the jobs
        // still queued behind it run on the next frame.
        try
        {
            //check for UnityObjects related operation -> execute on MainThread
            while (jobQueue.TryDequeue(out System.Action job))
                job.Invoke();
        }
        catch (ObjectDisposedException e)
        {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// The server's own id is fixed at 100; connected clients get ids from 101 upward through
    /// Server.GetFreeID.
    /// </summary>
    public static void StartServer(int port)
    {
        Debug.Log("Created server");
        Instance.server = new Server(port, Instance);
        MyID = 100;
    }

    public static void StartClient(Connection connection)
    {
        Debug.Log("Created client");
        Instance.client = new Client(connection, Instance);
    }

    public static void AddJob(System.Action job)
    {
        Instance.jobQueue.Enqueue(job);
    }

    /// <summary>
    /// The server broadcasts to every client endpoint, while a client sends only to its server;
    /// this relies on StartServer or StartClient having run first.
    /// </summary>
    public static void SendUDPMessage(byte[] data)
    {
        if (IsServer) Server.SendUDPAll(data);
        else Client.SendUDP(data);
    }

    /// <summary>
    /// Both threads send connectionMessage and then wait for a reply of up to 1024 bytes. The whole
    /// buffer is handed over, so the caller cannot tell from it how many bytes arrived. If both
    /// threads succeed, returnValues is queued twice, once for each socket.
    /// </summary>
    public static void StartConnectionThreads(
        System.Net.IPEndPoint localEndPoint,
        System.Net.IPEndPoint remoteEndPoint,
        byte[] connectionMessage,
        Action<Socket, byte[]> returnValues
    )
    {
        //the listen socket, closed once either thread is connected
        System.Net.Sockets.Socket listenSocket = null;

        //Start TCP handshake
        //Create TCP listen thread
        Instance.con_listenThread = new Thread(delegate ()
        {
            //make thread stopable
            Thread.CurrentThread.IsBackground = true;
            // Kept outside the try so the catch block can close the accepted socket if a later
            // step fails.
            Socket handler = null;

            try
            {
                //create socket
                listenSocket = new System.Net.Sockets.Socket(
                    remoteEndPoint.AddressFamily,
                    System.Net.Sockets.SocketType.Stream,
                    System.Net.Sockets.ProtocolType.Tcp
                );

                //bind to port and listen for connections, the send thread binds the same port
                listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // ReuseAddress is set before Bind so this socket and the send thread's socket can
                // both bind localEndPoint.
                Debug.Log("[ListenThread] Bind LocalEndPoint: " + localEndPoint);
                listenSocket.Bind(localEndPoint);

                // Backlog of 10 pending connections, though only the first one is accepted.
                listenSocket.Listen(10);
                Debug.Log("[ListenThread] Waiting for a new connection...");

                //accept connection attempt and get the socket
                handler = listenSocket.Accept();
                // Closing the listener right after Accept stops any further connections on this
                // port.
                listenSocket.Close();
                Debug.Log("[ListenThread] Connected to: " + handler.RemoteEndPoint);

                //send request to connect
                handler.Send(connectionMessage);
                Debug.Log("[ListenThread] Sent message to connect: " + remoteEndPoint);

                //listen to reply
                byte[] data = new byte[1024];
                // Blocks until the peer sends something.
                handler.Receive(data);
                Debug.Log("[ListenThread] Got a message");

                // returnValues runs later on the main thread inside Update, not on this thread.
                AddJob(() => returnValues.Invoke(handler, data));
            }
            catch (System.Exception e)
            {
                // This catch also ends the thread when the send thread closes listenSocket,
                // because the blocked Accept then throws.
                Debug.Log(e.ToString());
                listenSocket?.Close();
                handler?.Close();
            }
        });

        //start the ListenThread
        Instance.con_listenThread.Start();

        //Create TCP send thread
        Instance.con_sendThread = new Thread(delegate ()
        {
            //make runnable on another thread
            Thread.CurrentThread.IsBackground = true;
            System.Net.Sockets.Socket tcpSocket = null;

            try
            {
                //create socket
                tcpSocket = new System.Net.Sockets.Socket(
                    remoteEndPoint.AddressFamily,
                    System.Net.Sockets.SocketType.Stream,
                    System.Net.Sockets.ProtocolType.Tcp
                );

                //bind to NIC
                if (!CompareIPs(remoteEndPoint.Address, GetLANIP()))
                {
                    // Binding to localEndPoint happens only when the remote address differs from
                    // this machine's LAN address; otherwise the OS picks the local port.
                    Debug.Log("[SendThread] tries to bind to " + localEndPoint);
                    tcpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    tcpSocket.Bind(localEndPoint);
                }

                //connect
                Debug.Log("[SendThread] tries to connect to " + remoteEndPoint);
                // Blocks until the connection succeeds or throws, and a throw ends the thread
                // through the catch below.
                tcpSocket.Connect(remoteEndPoint);
                Debug.Log("[SendThread] Connected to: " + tcpSocket.RemoteEndPoint);

                //send data on successful TCP connection
                tcpSocket.Send(connectionMessage);
                Debug.Log("[SendThread] Sent message to connect: " + remoteEndPoint);

                //listen for response
                byte[] data = new byte[1024];
                tcpSocket.Receive(data);
                Debug.Log("[SendThread] Got a message");
                // Once this side has its reply, closing the shared listen socket makes the listen
                // thread's blocked Accept throw, which ends that thread.
                listenSocket?.Close();

                // The handshake socket stays open and is passed to the caller on the main thread.
                AddJob(() => returnValues.Invoke(tcpSocket, data));
            }
            catch (System.Exception e)
            {
                Debug.Log(e.ToString());
                tcpSocket?.Close();
            }
        });

        //starts the SendThread
        Instance.con_sendThread.Start();
    }

    public static void CloseConnectionThreads()
    {
        Instance.con_sendThread.Abort();
        Instance.con_listenThread.Abort();
    }


    public static int GetCustomPort()
    {
        string[] ip = GetLANIP().ToString().Split('.');
        return int.Parse(ip[ip.Length - 1]) + 50000;
    }

    /// <summary>
    /// Downloads a page from a public IP check service and takes the text between the first colon
    /// and the next '&lt;' as the address.
    /// </summary>
    public static System.Collections.IEnumerator IEGetPublicIP(Action<System.Net.IPAddress> ipRef)
    {
        UnityWebRequest myExtIPWWW = UnityWebRequest.Get("http://checkip.dyndns.org");
        yield return myExtIPWWW.SendWebRequest();

        // If the request failed and the text is empty, IndexOf below returns -1 for both searches,
        // so the result falls back to the LAN address.
        string data = myExtIPWWW.downloadHandler.text;

        //format of output: <html><head><title>Current IP Check</title></head><body>Current IP Address: 203.0.113.10</body></html>
        data = data.Substring(data.IndexOf(":") + 1);
        // With no '<' after the colon, or with text that doesn't parse as an address, ipRef
        // receives GetLANIP() instead.
        int end = data.IndexOf("<");

        //the LAN address when the check fails or can't be read
        ipRef.Invoke(end >= 0 && IPAddress.TryParse(data.Substring(0, end).Trim(), out IPAddress ip) ? ip : GetLANIP());
    }

    /// <summary>
    /// Returns the first IPv4 address the host name resolves to and skips IPv6 entries; if none is
    /// found it returns loopback.
    /// </summary>
    public static System.Net.IPAddress GetLANIP()
    {
        foreach (System.Net.IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
        {
            if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                return ip;
        }
        return System.Net.IPAddress.Parse("127.0.0.1");
    }

    /// <summary>
    /// Nulling both references afterwards makes IsServer false, and later calls see no Server or
    /// Client.
    /// </summary>
    public static void CloseConnections()
    {
        if (Server != null) Server.Close();
        if (Client != null) Client.Close();

        Instance.client = null;
        Instance.server = null;
    }

    /// <summary>
    /// Compares text forms, so address and port must match as written; an IPv4 endpoint and its
    /// IPv4-mapped IPv6 form compare unequal.
    /// </summary>
    public static bool CompareIPEndPoints(System.Net.IPEndPoint first, System.Net.IPEndPoint second)
    {
        bool result = first.ToString().Equals(second.ToString());
        Debug.Log("Compare endpoints: " + first.ToString() + " to " + second + " = " + result);
        return result;
    }

    public static bool CompareIPs(System.Net.IPAddress first, System.Net.IPAddress second)
    {
        bool result = first.ToString().Equals(second.ToString());
        Debug.Log("Compare: " + first.ToString() + " to " + second + " = " + result);
        return result;
    }

    private void OnApplicationQuit()
    {
        CloseConnections();
    }
}
