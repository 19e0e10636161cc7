using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

//the datagrams as NetworkWriter writes them and Client and Server read them, in this process
public class DatagramTests
{
    [Fact]
    public void ConnectionDatagramsReadBackAsClientAndServerReadThem()
    {
        var writer = new NetworkWriter();
        writer.WriteDatagram_ClientConnection("Bob");
        Assert.Equal("Bob", new NetworkReader(writer.AsArray(), writer.Length).ReadString());

        writer.Clear();
        writer.WriteDatagram_ServerConnectionConfirmation(101, 50002);
        writer.WriteDatagram_ServerConnection(100, "Anna");
        writer.WriteDatagram_ServerDisconnection(102);
        var reader = new NetworkReader(writer.AsArray(), writer.Length);
        Assert.Equal(new[] { 1, 2, 101, 50002, 1, 1, 100 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
        Assert.Equal("Anna", reader.ReadString());
        Assert.Equal(new[] { 0, 102 }, new[] { reader.ReadInt32(), reader.ReadInt32() });
        Assert.Equal(0, reader.Length);

        //a datagram cut short reads zeros instead of throwing
        reader = new NetworkReader(new byte[] { 1, 0 }, 2);
        Assert.Equal(1, reader.ReadInt32());
        Assert.Equal(0, reader.Length);
    }

    [Fact]
    public void PackThenUnpackPutsAnObjectAtThePackedPosition()
    {
        var packed = new GameObject("Packed").AddComponent<NetworkObject>();
        packed.transform.position = new Vector3(1, 2, 3);
        var writer = new NetworkWriter();
        MovementDatagram.Pack(packed, writer);

        var unpacked = new GameObject("Unpacked").AddComponent<NetworkObject>();
        MovementDatagram.Unpack(unpacked, new NetworkReader(writer.AsArray(), writer.Length));
        Assert.Equal(packed.transform.position, unpacked.transform.position);
    }

    [Fact]
    public void HostPassesOnAClientsMovementDatagramWhole()
    {
        //the network players come from the level as the start builds it
        Scenes.Register();
        SceneManager.LoadSceneAsync("Level1");
        Engine.Frame();
        var prefabs = (NetworkPlayerController[])typeof(GameManager).GetField("networkPlayerPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Object.FindObjectOfType<GameManager>());
        NetworkPlayerController onHost = Object.Instantiate(prefabs[1], Vector3.zero, Quaternion.identity);
        NetworkPlayerController onOtherClient = Object.Instantiate(prefabs[1], Vector3.zero, Quaternion.identity);

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        Socket handler = listener.AcceptSocket();
        var clientUdp = new UdpClient((IPEndPoint)handler.RemoteEndPoint);
        clientUdp.Client.ReceiveTimeout = 5000;

        var server = new Server(Server.PORT, null);
        server.StartUDPListenThread();
        var player = new Player("Bob", 101);
        player.SetNetworkPlayer(onHost);
        server.Clients.Add(handler.RemoteEndPoint, new ClientConnection(handler, server, player));
        try
        {
            NetworkManager.MyID = 101;
            var writer = new NetworkWriter();
            writer.WriteUDPDatagram_Movement(new Vector3(0, 0, 2), new Vector3(1, 0, 0));
            server.ReadUDPMessage(writer.AsArray(), handler.RemoteEndPoint);

            IPEndPoint from = null;
            byte[] passedOn = clientUdp.Receive(ref from);
            Assert.Equal(writer.AsArray(), passedOn);
            var reader = new NetworkReader(passedOn, passedOn.Length);
            Assert.Equal(1, reader.ReadInt32());
            Assert.Equal(101, reader.ReadInt32());
            reader.ReadDatagram_Movement(onOtherClient);

            for (int i = 0; i < 90; i++, System.Threading.Thread.Sleep(16)) Engine.Frame();
            foreach (NetworkPlayerController moved in new[] { onHost, onOtherClient })
            {
                Assert.Equal(new Vector3(0, 0, 2), moved.transform.position);
                Assert.Equal(90, moved.transform.rotation.eulerAngles.y, 0);
            }
        }
        finally
        {
            server.Clients.Clear();
            server.Close();
            client.Close();
            handler.Close();
            clientUdp.Close();
            listener.Stop();
        }
    }
}
