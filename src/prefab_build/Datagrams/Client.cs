/*
 * Connects to a game server, then keeps one background thread on the TCP socket and later one on a
 * UDP socket, each receiving raw bytes. The threads do not parse anything: they hand each received
 * buffer to NetworkManager.AddJob, and ReadTCPMessage or ReadUDPMessage parses it when that job
 * runs. TCP carries disconnections, connection notices and the game-start signal, while UDP
 * carries movement updates for the players kept in Players. The server's confirmation sets
 * NetworkManager.MyID and MyIP.Port, and StartUDPListenThread binds to that port, so it must run
 * after the confirmation. Close sends a disconnection notice and then tears both channels down.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class Client
{
    /// <summary>
    /// Both listen loops run while this is true; the TCP thread sets it, and Close clears it.
    /// </summary>
    public bool isConnected = false;
    /// <summary>
    /// Known remote players by client ID, filled by connection notices and emptied by
    /// disconnections.
    /// </summary>
    public Dictionary<int, Player> Players { get; private set; } = new Dictionary<int, Player>();

    private Thread tcpThread;
    private Socket tcpSocket;
    private Thread udpThread;
    private UdpClient udpSocket;
    private IPEndPoint server;

    private NetworkManager networkManager;

    public Client(Connection connection, NetworkManager networkManager)
    {
        ConnectToServer(connection);
        this.networkManager = networkManager;
    }

    private void StartTCPListenThread(Socket socket)
    {
        tcpSocket = socket;
        tcpThread = new Thread( () =>
        {
            // The flag is raised inside the thread, so the UDP loop only keeps running if this
            // thread has already started.
            isConnected = true;
            Thread.CurrentThread.IsBackground = true;

            try
            {
                while(isConnected)
                {
                    // Data buffer 
                    byte[] bytes = new byte[1024];
                    // Receive blocks until data arrives, and each call yields at most 1024 bytes,
                    // which are parsed as one chunk.
                    int nBytes = tcpSocket.Receive(bytes);

                    // The buffer is cloned so the queued job keeps its own copy of these bytes.
                    NetworkManager.AddJob(() => ReadTCPMessage((byte[])bytes.Clone(), nBytes));

                    Debug.Log("[CLIENT] Recieved message! " + "Length: " + nBytes);
                }

                // This is reached only once isConnected turns false; an exception skips it and
                // ends the thread after logging.
                tcpSocket.Shutdown(SocketShutdown.Both);
                tcpSocket.Close();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        });

        tcpThread.Start();
    }

    public void StartUDPListenThread()
    {
        // Binds to the port the server assigned in its confirmation message.
        udpSocket = new UdpClient(NetworkManager.MyIP.Port);
        Debug.Log("Start udp port: " + NetworkManager.MyIP.Port);
        Debug.Log("[Starting UDP] \nServer: " + server + "\nMyIP: " + NetworkManager.MyIP);

        udpThread = new Thread(() =>
        {
            Thread.CurrentThread.IsBackground = true;
            // A SocketException is logged and the loop keeps receiving, so only clearing
            // isConnected ends the thread.
            while (isConnected)
            {
                try
                {
                    IPEndPoint receivedIPEndpoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] receivedBytes = udpSocket.Receive(ref receivedIPEndpoint);

                    NetworkManager.AddJob(() => ReadUDPMessage(receivedBytes, receivedBytes.Length));
                }
                catch (SocketException e)
                {
                    Debug.Log("[Client failed UDP reception] " + e);
                }
            }
        });

        udpThread.Start();
    }

    private void ReadTCPMessage(byte[] data, int dataLength)
    {
        NetworkReader reader = new NetworkReader(data, dataLength);

        // Reads records while reader.Length stays above zero, so one buffer can carry several
        // messages back to back.
        while (reader.Length > 0)
        {
            int messageType = reader.ReadInt32();
            switch (messageType)
            {
                case 0: // Disconnection
                    Debug.Log("[MSG] Disconnection");
                    int clientID = reader.ReadInt32();
                    // ID 100 is the server's own ID here. The client leaves the lobby if one is
                    // open; otherwise it closes its sockets and returns to the main menu.
                    if (clientID == 100)
                    {
                        if (Lobby.LobbyRoom != null)
                        {
                            Lobby.LobbyRoom.Exit();
                        }
                        else
                        {
                            Close();
                            LoadingScreen.LoadScene("MainMenu_1", "Leaving game");
                        }
                        
                    }
                    else
                    {
                        // Any other ID is a remote player who left and is removed from both the
                        // lobby and Players.
                        RemovePlayer(clientID);
                    }
                    break;
                case 1: // Connection
                    Debug.Log("[MSG] Connection");
                    HandleConnectionMessage(ref reader);
                    break;
                case 2:
                    StartGame();
                    break;
                default:
                    break;
            }
        }
    }
    
    private void ReadUDPMessage(byte[] data, int dataLength) 
    {
        NetworkReader reader = new NetworkReader(data, dataLength);

        while (reader.Length > 0)
        {
            int messageType = reader.ReadInt32();
            switch (messageType)
            {
                case 0: // Undefined
                    Debug.Log("[MSG] UNDEFINED");
                    break;
                case 1: // Movement updates
                    int clientID = reader.ReadInt32();
                    if (clientID != NetworkManager.MyID)
                    {
                        // Updates from our own ID are skipped. An ID that is missing from Players
                        // makes the dictionary indexer throw.
                        reader.ReadDatagram_Movement(Players[clientID].networkPlayerController);
                    }
                    break;
                default:
                    break;
            }
        }
    }
    
    private void StartGame()
    {
        // Leaving the room runs as a coroutine on networkManager, while the scene load is started
        // straight away.
        networkManager.StartCoroutine(Lobby.IELeaveRoom());
        LoadingScreen.LoadScene(Lobby.LobbyRoom.level1, "Starting game");
    }
    
    private void HandleConnectionMessage(ref NetworkReader reader)
    {
        // Field order is the connection type, then the client ID, then either a name for a notice
        // or a port for a confirmation.
        int connectionType = reader.ReadInt32();
        int clientID = reader.ReadInt32();

        // Any type other than 1 is treated as a confirmation.
        if (connectionType == 1) // Notify
        {
            string playerName = reader.ReadString();
            Debug.Log("[CLIENT] Player Connected: " + playerName);
            AddPlayer(clientID, playerName);
        }
        else // Confirmation
        {
            Debug.Log("[CLIENT] Server confirmed connection");
            // These two values are what SpawnPlayer's spawn index and StartUDPListenThread's port
            // binding read later.
            NetworkManager.MyID = clientID;
            NetworkManager.MyIP.Port = reader.ReadInt32();
            Debug.Log("My ID is: " + clientID + " and my port is: " + NetworkManager.MyIP.Port);
        }
    }

    private void ConnectToServer(Connection connection)
    {
        // If the client's IP Address is the same as its server's IP Address, we are trying to connect on a LAN.
        // If not, we are trying to connect on the internet.
        if (connection.ip.ToString().Equals(NetworkManager.MyIP.Address.ToString()))
        {
            // When the public addresses match, the client uses the server's LAN address instead.
            // If they differ, it uses the public one.
            server = new IPEndPoint(connection.lan, connection.port);
            NetworkManager.isLAN = true;
            Debug.Log("Connecting to a LAN server: " + connection.lan + ":" + connection.port);
        }
        else
        {
            server = new IPEndPoint(connection.ip, connection.port);
            NetworkManager.isLAN = false;
            Debug.Log("Connecting to an internet server. " + connection.ip + ":" + connection.port + " | " + NetworkManager.MyIP.Address);
        }

        // The first message carries this player's name in the client-connection datagram.
        NetworkWriter writer = new NetworkWriter();

        string username = Lobby.GetPlayerName();
        writer.WriteDatagram_ClientConnection(username);

        // The callback gets the connected socket and the server's first reply, and must start the
        // TCP thread before the connection threads are closed.
        NetworkManager.StartConnectionThreads(new IPEndPoint(NetworkManager.GetLANIP(), NetworkManager.MyIP.Port), server, writer.AsArray(),
        (Socket handler, byte[] message) => // Do this once we have a connection to the server
        {
            StartTCPListenThread(handler);
            // The first reply is parsed right away instead of being queued, so the confirmation
            // sets MyID before later messages arrive.
            ReadTCPMessage(message, message.Length);
            NetworkManager.CloseConnectionThreads();
            LoadingScreen.Hide();
        });
    }

    /// <summary>
    /// Nothing is sent while no TCP socket is held.
    /// </summary>
    private void SendTCP(byte[] data)
    {
        if (tcpSocket != null)
        {
            tcpSocket.Send(data);
        }
    }

    /// <summary>
    /// Nothing is sent until StartUDPListenThread has created the UDP socket. Every datagram goes
    /// to the server endpoint.
    /// </summary>
    public void SendUDP(byte[] data)
    {
        if (udpSocket != null)
        {
            Debug.Log("Send UDP to: " + server);
            udpSocket.Send(data, data.Length, server);
        }
    }

    private void AddPlayer(int id, string name)
    {
        Player newPlayer = new Player(name, id);
        Debug.Log("Try adding player: " + id + ", " + name);
        // Dictionary.Add throws ArgumentException if this ID is already present, and then the
        // lobby is not updated.
        Players.Add(id, newPlayer);
        Lobby.LobbyRoom.AddPlayer(newPlayer);
    }

    private void RemovePlayer(int id)
    {
        // Dictionary.Remove on an unknown ID just returns false.
        Lobby.LobbyRoom.RemovePlayer(id);
        Players.Remove(id);
    }

    /// <summary>
    /// The notice goes out first, while the TCP socket is still open. Clearing isConnected then
    /// stops both listen loops.
    /// </summary>
    public void Close()
    {
        // Send a disconnection message
        NetworkWriter writer = new NetworkWriter();
        writer.WriteDatagram_ClientDisconnection();
        SendTCP(writer.AsArray());

        isConnected = false;
        //** TCP
        tcpSocket.Close();
        tcpSocket = null;
        // Kill listen thread
        tcpThread.Abort();
        tcpThread = null;

        //** UDP
        // Kill UDP listen thread
        if (udpThread != null)
        {
            // The UDP parts are null-checked because UDP only starts once a game scene is loaded.
            udpThread.Abort();
            udpThread = null;
        }
        // Close UDP socket
        if (udpSocket != null)
        {
            udpSocket.Close();
            udpSocket = null;
        }
    }
}
