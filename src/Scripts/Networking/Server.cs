/*
 * Runs the server side of the game: it keeps a ClientConnection per client endpoint, receives UDP
 * movement on a background thread and relays it to all clients, and handles TCP messages that
 * ClientConnection threads queue to the main thread. New players arrive through
 * HandleClientConnection, which gives each the smallest free id above 100, replies with the full
 * roster and announces the newcomer to everyone else. Incoming data from both kinds of thread is
 * processed on the main thread through NetworkManager.AddJob. Close stops the listener loops,
 * kicks each client and releases sockets and threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class Server
{
    public bool isConnected = false;

    //raw listener thread
    private Thread tcpThread;
    private Thread udpThread;

    //raw listener sockets
    public Socket tcpSocket;
    UdpClient udpSocket;

    private NetworkManager networkManager;
    //Clients dict for quick data lookup
    public Dictionary<System.Net.EndPoint, ClientConnection> Clients { get; private set; } = new Dictionary<System.Net.EndPoint, ClientConnection>();

    /// <summary>
    /// The UDP listener binds this port.
    /// </summary>
    public static int PORT { get; private set; } = 50100;

    public Server(int serverPort, NetworkManager networkManager)
    {
        this.networkManager = networkManager;
    }

    public void StartGame()
    {
        Debug.Log("Start game!");

        networkManager.StartCoroutine(IEStartGame());
    }

    /// <summary>
    /// Clients receive flag 2 over TCP first, then the lobby room is deleted, then the first level
    /// loads.
    /// </summary>
    private IEnumerator IEStartGame()
    {
        NetworkWriter writer = new NetworkWriter();
        writer.Write(2);
        SendTCPAll(writer.AsArray());

        //Delete room
        yield return networkManager.StartCoroutine(Lobby.IEDeleteRoom(false));

        //Load scene
        yield return LoadingScreen.IELoadScene(Lobby.LobbyRoom.level1, "Starting game");
    }

    /// <summary>
    /// Must run before SendUDPAll or SendUDP, which use udpSocket.
    /// </summary>
    public void StartUDPListenThread()
    {
        udpSocket = new UdpClient(PORT);
        isConnected = true;
        Debug.Log("[Server Starting UDP] \nUDP socket: " + udpSocket + "\nMyIP: " + NetworkManager.MyIP);

        //create thread for UDP Listen
        udpThread = new Thread(delegate ()
        {
            Thread.CurrentThread.IsBackground = true;

            while (isConnected)
            {
                try
                {
                    // A fresh endpoint object for each datagram lets the queued lambda keep its
                    // own sender; exceptions are logged and the loop keeps going while isConnected
                    // is true.
                    IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] receivedBytes = udpSocket.Receive(ref remoteIpEndPoint);

                    NetworkManager.AddJob(() => ReadUDPMessage(receivedBytes, remoteIpEndPoint));
                }
                catch (System.Exception e)
                {
                    Debug.Log(e.ToString());
                }
            }
        });
        udpThread.Start();


    }

    private void SendTCPAll(byte[] data)
    {
        foreach (ClientConnection client in Clients.Values)
        {
            client.TCPSend(data);
        }
    }

    /// <summary>
    /// Sends to every client except the one whose player id equals exceptionID.
    /// </summary>
    private void SendTCPAll(byte[] data, int exceptionID)
    {
        if (data.Length < 0)
            return;

        foreach (IPEndPoint key in Clients.Keys)
        {
            if (Clients[key].player.id != exceptionID)
            {
                Clients[key].TCPSend(data);
            }
        }
    }

    public void SendUDPAll(byte[] data)
    {
        if (data.Length < 0)
            return;

        // UDP goes to the address and port that each client's TCP connection came from, which is
        // the port reported to the client in its connection confirmation.
        foreach (IPEndPoint key in Clients.Keys)
        {
            udpSocket.Send(data, data.Length, key);
        }
    }

    public void SendUDP(byte[] data, IPEndPoint endPoint)
    {
        udpSocket.Send(data, data.Length, endPoint);
    }

    /// <summary>
    /// Reads flags until the counted bytes run out: 0 handles a disconnect, 1 is only logged, and
    /// any other flag is read and skipped with no fields.
    /// </summary>
    public void ReadTCPMessage(byte[] data, int dataLength, System.Net.EndPoint sender)
    {
        NetworkReader reader = new NetworkReader(data, dataLength);
        Debug.Log("[MESSAGE] Lenght: " + data.Length);

        //Read bytes dependant of message flag
        while (reader.Length > 0)
        {

            switch (reader.ReadInt32())
            {
                case 0:         //Client disconnect attempt
                    Debug.Log("[Client Disconnected]");
                    HandleClientDisconnection((System.Net.IPEndPoint)sender);
                    break;
                case 1:         //Undefined message
                    Debug.Log("[Undefined message]");
                    break;
            }
        }
    }

    /// <summary>
    /// Parses a movement datagram into the sender's controller, then rebroadcasts the bytes it read
    /// to every client, the sender included. The sender is looked up by endpoint, so indexing
    /// Clients throws for an endpoint that is not registered.
    /// </summary>
    public void ReadUDPMessage(byte[] data, System.Net.EndPoint sender)
    {
        NetworkReader reader = new NetworkReader(data, data.Length);
        //Read bytes dependant of message type
        while (reader.Length > 0)
        {
            int flag = reader.ReadInt32();
            switch (flag)
            {
                case 0:         //Undefined message
                    Debug.Log("[Undefined message]");
                    break;
                case 1:         //Peer update 

                    // The id field is read past; the controller is chosen by sender endpoint
                    // instead.
                    reader.ReadInt32();
                    reader.ReadDatagram_Movement(Clients[sender].player.networkPlayerController);

                    // Holds flag, id and both vectors, because every read since the reader was
                    // created is recorded.
                    byte[] result = reader.DequeueReadBuffer();

                    SendUDPAll(result);
                    break;
            }
        }
    }

    /// <summary>
    /// Ignores a handler whose remote endpoint is already registered. The client's first bytes must
    /// be its length-prefixed name. The reply packs the confirmation, then an entry for the server
    /// (id 100, lobby name), then one entry for each other client.
    /// </summary>
    public void HandleClientConnection(Socket handler, byte[] data, int dataLength)
    {
        if (Clients.ContainsKey(handler.RemoteEndPoint)) return;

        NetworkWriter writer = new NetworkWriter();
        NetworkReader reader = new NetworkReader(data, dataLength);

        //collect client data
        Player player = new Player(reader.ReadString(), GetFreeID());

        ClientConnection clientConnection = new ClientConnection(handler, this, player);
        // Adding before building the roster means the loop below sees the newcomer, and the
        // endpoint comparison skips it.
        Clients.Add(handler.RemoteEndPoint, clientConnection);
        //send connection confirmation
        writer.WriteDatagram_ServerConnectionConfirmation(player.id, ((System.Net.IPEndPoint)clientConnection.endPoint).Port);
        //send server connection data
        writer.WriteDatagram_ServerConnection(100, Lobby.GetPlayerName());

        //send all other connected clients to new connected client
        foreach (System.Net.IPEndPoint key in Clients.Keys)
        {
            if (!NetworkManager.CompareIPEndPoints(key, (System.Net.IPEndPoint)handler.RemoteEndPoint))
            {
                writer.WriteDatagram_ServerConnection(Clients[key].player.id, Clients[key].player.name);
            }
        }
        clientConnection.TCPSend(writer.AsArray());

        Debug.Log("Done all clients");

        //send new connection info to all connected clients
        writer.Clear();
        writer.WriteDatagram_ServerConnection(player.id, player.name);
        // Everyone except the newcomer learns of it, and the newcomer already has its own id from
        // the confirmation.
        SendTCPAll(writer.AsArray(), player.id);


        Lobby.LobbyRoom.AddPlayer(player);

        Debug.Log("Sent connection confirmation");
    }

    /// <summary>
    /// The id is read before Close, because Close removes the entry from Clients; the notice then
    /// goes to the clients that remain.
    /// </summary>
    public void HandleClientDisconnection(System.Net.IPEndPoint sender)
    {
        int closedClientId = Clients[sender].player.id;

        //close the clientConnection
        Clients[sender].Close();

        NetworkWriter writer = new NetworkWriter();
        writer.WriteDatagram_ServerDisconnection(closedClientId);
        SendTCPAll(writer.AsArray());
    }

    /// <summary>
    /// Linear search from 101: with ids 101 and 103 taken it returns 102, and with no clients it
    /// returns 101.
    /// </summary>
    private int GetFreeID()
    {
        int id = 101;
        bool tryNext = false;

        //find smallest free id
        while (true)
        {
            tryNext = false;

            foreach (IPEndPoint key in Clients.Keys)
            {
                if (Clients.ContainsKey(key) && Clients[key].player.id == id)
                {
                    tryNext = true;
                    break;
                }
            }

            if (!tryNext) break;

            id++;
        }

        return id;
    }

    /// <summary>
    /// Iterates over a copy because Kick calls Close, which removes entries from Clients.
    /// </summary>
    public void Close()
    {
        //stop the listener loops
        isConnected = false;

        //kick all remaining clients
        foreach (ClientConnection clientConnection in new List<ClientConnection>(Clients.Values))
        {
            clientConnection.Kick();
        }

        //close the TCP listener
        if (tcpSocket != null)
        {
            tcpSocket.Close();
            tcpSocket = null;
        }
        if (tcpThread != null)
        {
            tcpThread.Abort();
            tcpThread = null;
        }

        //close the UDPThread
        if (udpThread != null)
        {
            udpThread.Abort();
            udpThread = null;
        }
        if (udpSocket != null)
        {
            udpSocket.Close();
            udpSocket = null;
        }
    }
}
