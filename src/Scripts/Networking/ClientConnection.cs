/*
 * Represents one accepted client on the server: it wraps the client's TCP socket and a background
 * thread that blocks on Receive and forwards each chunk to Server.ReadTCPMessage through the
 * main-thread job queue. When the loop ends, through a zero-length read or an exception, the
 * thread queues HandleClientDisconnection. Close removes the player from the lobby, the server's
 * client table and the scene, then shuts the socket.
 */
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class ClientConnection
{
    public bool isConnected = false;

    private Thread thread;

    private Socket tcpSocket;

    private Server server;
    public System.Net.EndPoint endPoint;
    public Player player;

    public ClientConnection(Socket handler, Server server, Player player)
    {
        this.tcpSocket = handler;
        this.server = server;

        this.player = player;
        // The endpoint captured here is the key under which Server.Clients stores this connection.
        this.endPoint = handler.RemoteEndPoint;

        StartTCPListenThread();
    }

    private void StartTCPListenThread()
    {
        byte[] data = null;
        isConnected = true;

        thread = new Thread(() =>
        {
            Debug.Log("Server started a new ClientConnection thread");
            try
            {
                // Checked once per message, so the loop ends only after the blocking Receive
                // returns or throws.
                while (isConnected)
                {
                    data = new byte[1024];
                    Debug.Log("Waiting to recieve message from " + player.name);
                    //listen for client messages
                    int dataLength = tcpSocket.Receive(data);
                    Debug.Log("Recieved message from: " + player.name);
                    //the client closed the connection
                    if (dataLength == 0) break;

                    // The lambda captures this local instead of data, which the next loop
                    // iteration reassigns to a new buffer.
                    byte[] message = data;
                    NetworkManager.AddJob(() => server.ReadTCPMessage(message, dataLength, endPoint));
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
            //the client is gone: remove it, unless it was closed already
            NetworkManager.AddJob(() => { if (isConnected) server.HandleClientDisconnection((System.Net.IPEndPoint)endPoint); });
        });

        thread.Start();
    }

    /// <summary>
    /// Empty data and a missing socket are ignored without sending.
    /// </summary>
    public void TCPSend(byte[] data)
    {
        if ((data.Length == 0) || (tcpSocket == null))
            return;

        tcpSocket.Send(data);
    }

    public void Close()
    {
        //remove player from server and clear entity data
        if (player.networkPlayerController != null)
        {
            player.networkPlayerController.Destroy();
        }

        if (Lobby.Exists)
        {
            Lobby.LobbyRoom.RemovePlayer(player.id);
        }

        // Removes this connection from the server's table by the same endpoint key it was added
        // under.
        NetworkManager.Server.Clients.Remove(endPoint);

        //close tcp socket, a reset connection is no longer connected
        if (tcpSocket.Connected)
            tcpSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
        tcpSocket.Close();

        //stop tcp thread
        thread.Abort();
        // Once this is false, a disconnection job still queued for this connection does nothing.
        isConnected = false;
    }

    /// <summary>
    /// Sends flag 0 with server id 100 so the client learns it was disconnected, then closes the
    /// connection.
    /// </summary>
    public void Kick()
    {
        NetworkWriter writer = new NetworkWriter();
        writer.WriteDatagram_ServerDisconnection();
        TCPSend(writer.AsArray());

        Close();
    }
}
