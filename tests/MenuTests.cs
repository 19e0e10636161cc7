using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

//the menu and the lobby room, two programs on this machine over the lobby server's stand-in
public class MenuTests
{
    /// <summary>
    /// this is a room already at four of four: the lobby row plus three player rows.
    /// </summary>
    const string FullRoom = "INSERT INTO Lobbies VALUES ('Full', '127.0.0.9', '127.0.0.9', 50100); INSERT INTO Players VALUES ('Full', '127.0.0.2', '127.0.0.2', 1), ('Full', '127.0.0.3', '127.0.0.3', 1), ('Full', '127.0.0.4', '127.0.0.4', 1);";

    [Fact]
    public void HostListsCreatesLeavesAndQuits()
    {
        LobbyServer.Reset();
        LobbyServer.Sql(FullRoom);
        using (var host = new Game())
        {
            Assert.Contains("RoomText \"Full\"\n      Count \"4/4\"", host.ShowUntil("Full"));

            // Create without a room name opens no room, even after 30 frames.
            host.Do("click Create", "wait 30");
            Assert.DoesNotContain("Title", host.Show());

            host.Do("type RoomName Room1", "click Create");
            host.WaitFor("Created server");
            string room = host.ShowUntil("Title \"Room1\"");
            Assert.Contains("LobbyPlayer \"Peter\"", room);
            Assert.Contains("Start (enabled)", room);
            // the lobby row records the loopback address and Server.PORT.
            Assert.Equal($"Room1\t127.0.0.1\t{Server.PORT}", LobbyServer.Sql("SELECT lobbyname, ip, port FROM Lobbies WHERE lobbyname = 'Room1'"));

            //a player at another address is tried at each search, binding the port that the host listens on
            LobbyServer.Sql("INSERT INTO Players VALUES ('Room1', '127.0.0.5', '127.0.0.5', 50002)");
            // this waits for the search after the next one, so at least one whole search runs
            // after the row is inserted.
            int search = host.WaitFor("Found network player", host.WaitFor("Found network player") + 1);
            host.WaitFor("[SendThread] tries to connect to 127.0.0.5:50002", search);

            int from = host.Count;
            host.Do("click Leave");
            host.WaitFor("[Deleted Lobby]", from);
            Assert.Equal("", LobbyServer.Sql("SELECT * FROM Lobbies WHERE lobbyname = 'Room1'"));
            Assert.DoesNotContain("Title", Settled(host, "Full"));

            host.Do("click Quit");
            Assert.True(host.Ended());
        }
    }

    [Fact]
    public void PlayersJoinSeeEachOtherLeaveAndRejoin()
    {
        LobbyServer.Reset();
        LobbyServer.Sql(FullRoom);
        using (Game host = Game.Host())
        {
            using (var bob = new Game())
            {
                bob.ShowUntil("Room1");
                // rooms list in order, so Join 1 is the full room and Join 2 is Room1.
                bob.Do("click Join 1");
                bob.WaitFor("Couldn't join");

                bob.Do("type PlayerName Bob", "click Join 2");
                bob.ShowUntil(@"""Joining Lobby\.\.\.""");
                host.WaitFor("Sent connection confirmation");
                // the host reaches bob as player 100, named Anna.
                bob.WaitFor("Try adding player: 100, Anna");
                Assert.Contains("LobbyPlayer \"Bob\"", host.ShowUntil("LobbyPlayer \"Anna\""));
                string joined = bob.ShowUntil("LobbyPlayer \"Anna\"");
                Assert.Contains("LobbyPlayer \"Bob\"", joined);
                Assert.Contains("Start (disabled)", joined);

                int from = bob.Count;
                bob.Do("click Leave");
                host.WaitFor("[Client Disconnected]");
                Assert.DoesNotContain("Bob", host.Show());
                bob.WaitFor("[Deleted player entry]", from);
                Settled(bob, "Full", "Room1");

                //the same player joins the same host again right away, and is listed once after the host's next search
                from = host.Count;
                bob.Do("click Join 2");
                // the rejoin is confirmed, and then the host's next search runs before the count
                // is checked.
                host.WaitFor("Found local player", host.WaitFor("Sent connection confirmation", from));
                // a quick rejoin must not leave a second entry for bob.
                Assert.Single(Regex.Matches(host.Show(), "LobbyPlayer \"Bob\""));
                Assert.Single(Regex.Matches(bob.ShowUntil("LobbyPlayer \"Anna\""), "LobbyPlayer \"Bob\""));

                //the host that leaves sends the player back to the room list
                from = bob.Count;
                host.Do("click Leave");
                bob.WaitFor("[Deleted player entry]", from);
                Assert.DoesNotContain("Title", Settled(bob, "Full"));
                Assert.Equal("", LobbyServer.Sql("SELECT * FROM Lobbies WHERE lobbyname = 'Room1'"));
            }
        }
    }

    [Fact]
    public void WithoutTheAddressCheckPlayersJoinAndThoseWhoVanishAreDropped()
    {
        LobbyServer.Reset();
        IPAddress lan = NetworkManager.GetLANIP();
        //the address check answers nothing: both programs go by their LAN address
        using (Game host = Game.Host("127.0.0.1:9"))
        using (Game bob = Game.Player("Bob", "127.0.0.1:9"))
        {
            // nothing answers at port 9, so both sides fall back to their LAN address.
            host.ShowUntil("LobbyPlayer \"Bob\"");
            //once connected the host no longer listens
            Assert.Throws<SocketException>(() => new TcpClient(lan.ToString(), Server.PORT));

            //a player whose connection is reset is dropped, and the others are told
            var listener = new TcpListener(lan, 51002);
            listener.Start();
            // the row carries the listener's address and port, so the host's next search connects
            // to it.
            LobbyServer.Sql($"INSERT INTO Players VALUES ('Room1', '{lan}', '{lan}', 51002)");
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(20000));
            // only the one connection is wanted, so the listener stops after it.
            listener.Stop();
            Socket eve = accept.Result.Client;
            var writer = new NetworkWriter();
            // the connection datagram names Eve, and the others list her from it.
            writer.WriteDatagram_ClientConnection("Eve");
            eve.Send(writer.AsArray());
            bob.ShowUntil("LobbyPlayer \"Eve\"");
            // a zero linger makes Close reset the connection instead of closing it in order.
            eve.LingerState = new LingerOption(true, 0);
            eve.Close();
            host.Do("wait 30");
            Assert.DoesNotContain("Eve", host.Show());
            bob.Do("wait 30");
            Assert.DoesNotContain("Eve", bob.Show());

            //a player whose program ends is dropped
            bob.Dispose();
            host.Do("wait 30");
            Assert.DoesNotContain("Bob", host.Show());
        }
    }

    //the screen once the room list has settled: each room once, in order
    static string Settled(Game game, params string[] rooms)
    {
        // after the last room appears, 30 frames let late updates arrive. Each room must then be
        // listed once, in the given order, so a duplicate fails.
        game.ShowUntil(rooms.Last());
        game.Do("wait 30");
        string screen = game.Show();
        Assert.Equal(rooms.Select(room => $"RoomText \"{room}\""), Regex.Matches(screen, "RoomText \"[^\"]*\"").Cast<Match>().Select(match => match.Value));
        return screen;
    }
}
