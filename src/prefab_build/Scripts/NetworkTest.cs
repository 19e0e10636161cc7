/*
 * Runs standalone test tooling for the networking layer. At Start it writes two datagrams and
 * feeds them to its own protocol parser. Buttons can start TCP and UDP listeners on a port from
 * the UI and send typed text to an address over both protocols. Listener threads never touch UI
 * directly: they queue actions on JobQueue, and Update runs them on the main thread. It can also
 * fetch a web page and cut the public IP address out of it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

public class NetworkTest : MonoBehaviour
{
    public InputField ipInput;
    public InputField portInput;
    public InputField messageInput;
    public InputField myIpInput;
    public InputField myPortInput;
    public TextMeshProUGUI messageBoard;
    bool isConnected;
    private byte[] data = new byte[1024];
    /// <summary>
    /// A concurrent queue, so the listener threads can enqueue while Update dequeues.
    /// </summary>
    private ConcurrentQueue<Action> JobQueue = new ConcurrentQueue<Action>();
    UdpClient udpSocket;
    TcpClient tcpClient;

    Socket tcpSocket;

    Thread tcpListenThread;
    Thread udpListenThread;

    private void Start()
    {
        HandleClientConnection();
    }

    /// <summary>
    /// Drains every queued job each frame, including jobs added while it runs.
    /// </summary>
    private void Update()
    {
        while (JobQueue.TryDequeue(out Action job))
        {
            job.Invoke();
        }
    }

    /// <summary>
    /// Parses the same message types as the client's TCP reader but only logs them; type 2 shows
    /// the loading screen.
    /// </summary>
    private void ReadMessage(byte[] data, int dataLength)
    {
        NetworkReader reader = new NetworkReader(data, dataLength);

        while(reader.Length > 0)
        {
            int messageType = reader.ReadInt32();
            switch (messageType)
            {
                case 0: // Disconnection
                    int clientID = reader.ReadInt32();
                    if (clientID == 100)
                    {
                        Debug.Log("Server disconnected");
                    }
                    else
                    {
                        Debug.Log("Remove player: " + clientID);
                    }
                    break;
                case 1: // Connection
                    Debug.Log("[MSG] Connection");
                    int connectionType = reader.ReadInt32();
                    clientID = reader.ReadInt32();
                    if (connectionType == 1) // Notify
                    {
                        string playerName = reader.ReadString();
                        Debug.Log("[CLIENT] Player Connected: " + playerName);
                    }
                    else // Confirmation
                    {
                        Debug.Log("[CLIENT] Server confirmed connection");
                        Debug.Log("My ID is: " + clientID);
                    }
                    break;
                case 2:
                    LoadingScreen.Show();
                    break;
            }
        }
    }

    /// <summary>
    /// Covers both connection branches: a confirmation first, then, after Clear, a
    /// server-connection datagram for ID 100.
    /// </summary>
    private void HandleClientConnection()
    {
        NetworkWriter writer = new NetworkWriter();

        // [CLIENT] Send connection confirmation to server 
        Player clientPlayer = new Player("clientName", 100);
        writer.WriteDatagram_ServerConnectionConfirmation(clientPlayer.id, 1234);
        Debug.Log("[SERVER] Connection Confirmation length: " + writer.Length);
        ReadMessage(writer.AsArray(), writer.Length);
        writer.Clear();

        // [SERVER] Add server to connected players
        writer.WriteDatagram_ServerConnection(100, "ServerPlayerName");
        Debug.Log("[SERVER] Add server length: " + writer.Length);
        ReadMessage(writer.AsArray(), writer.Length);
    }
    public void StartListening()
    {
        // Accepts connections one at a time and reads a single buffer from each before waiting for
        // the next.
        tcpListenThread = new Thread(() =>
        {
            IPAddress ipAddress = NetworkManager.GetLANIP();
            IPEndPoint endPoint = new IPEndPoint(ipAddress, int.Parse(myPortInput.text));
            isConnected = true;
            Thread.CurrentThread.IsBackground = true;
            Debug.Log("My (server) IP: " + endPoint);
            try
            {
                tcpSocket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                tcpSocket.Bind(endPoint);
                tcpSocket.Listen(10);
                isConnected = true;
                while (isConnected)
                {
                    Debug.Log("[TCP] Waiting for a new connection...");
                    Socket clientConnection = tcpSocket.Accept();
                    Debug.Log("[TCP] Accepted");
                    // Data buffer 
                    byte[] bytes = new byte[1024];
                    clientConnection.Receive(bytes);
                    // The whole 1024-byte buffer goes to the reader, not just the received byte
                    // count.
                    ReadMessage(bytes);
                    Debug.Log("[TCP] Message from: " + clientConnection.RemoteEndPoint);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        });
        tcpListenThread.Start();
        StartListeningUDP();
    }

    public void StartListeningUDP(){
        // Binds to the same port number as the TCP listener.
        udpSocket = new UdpClient(int.Parse(myPortInput.text));
        udpListenThread = new Thread(() =>
        {
            isConnected = true;
            Thread.CurrentThread.IsBackground = true;
            while (isConnected)
            {
                IPEndPoint receivedIPEndpoint = new IPEndPoint(IPAddress.Any, 0);
                // Receive blocks the thread, and the endpoint is filled with the sender's address.
                ReadMessage(udpSocket.Receive(ref receivedIPEndpoint));
                Debug.Log("[UDP] + Message from: " + receivedIPEndpoint);
            }
        });
        udpListenThread.Start();
    }

    private void OnApplicationQuit() {
        if (udpSocket != null){
            udpSocket.Close();
        }
        if (tcpListenThread != null){
            tcpListenThread.Abort();
        }
    }

    /// <summary>
    /// Reads one string only, and the read happens inside the queued job on the main thread.
    /// </summary>
    private void ReadMessage(byte[] data)
    {
        NetworkReader reader = new NetworkReader(data, data.Length);
        AddJob(() => PrintMessage(reader.ReadString()));
    }

    public void SendMessage()
    {
        NetworkWriter writer = new NetworkWriter();
        writer.Write(messageInput.text);
        messageInput.text = "";

        byte[] bytes = writer.AsArray();
        // Sending over UDP needs udpSocket from StartListeningUDP; if it is null, this throws.
        if (bytes.Length > 1)
        {
            // A new TCP connection is opened for each message sent.
            tcpClient = new TcpClient(ipInput.text, int.Parse(portInput.text));
            tcpClient.Client.Send(bytes);
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ipInput.text), int.Parse(portInput.text));
            udpSocket.Send(bytes, bytes.Length, ep);
        }
    }

    IEnumerator GetPublicIP()
    {
        UnityWebRequest myExtIPWWW = UnityWebRequest.Get("http://checkip.dyndns.org");
        yield return myExtIPWWW.SendWebRequest();

        string myExtIP = myExtIPWWW.downloadHandler.text;

        Debug.Log(myExtIP);
        // Keeps the text after the first ':' and before the next '<', then trims it and parses it
        // as an address.
        myExtIP = myExtIP.Substring(myExtIP.IndexOf(":") + 1);
        myExtIP = myExtIP.Substring(0, myExtIP.IndexOf("<"));
        Debug.Log(myExtIP);
        Debug.Log(IPAddress.Parse(myExtIP.Trim()));
    }

    private void AddJob(Action job)
    {
        JobQueue.Enqueue(job);
    }

    private void PrintMessage(string message)
    {
        // Newest messages go on top.
        messageBoard.text = "[] " + message + "\n" + messageBoard.text;
    }
}
