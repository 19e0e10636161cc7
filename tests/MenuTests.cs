using Xunit;

//the menu and the lobby room, two programs on this machine over the lobby server's stand-in
public class MenuTests
{
    const string FullRoom = "INSERT INTO Lobbies VALUES ('Full', '127.0.0.9', '127.0.0.9', 50100); INSERT INTO Players VALUES ('Full', '127.0.0.2', '127.0.0.2', 1), ('Full', '127.0.0.3', '127.0.0.3', 1), ('Full', '127.0.0.4', '127.0.0.4', 1);";

    [Fact]
    public void HostListsCreatesLeavesAndQuits()
    {
        LobbyServer.Reset();
        LobbyServer.Sql(FullRoom);
        using (var host = new Game())
        {
            Assert.Contains("RoomText \"Full\"\n      Count \"4/4\"", host.ShowUntil("Full"));

            host.Do("click Create", "wait 30");
            Assert.DoesNotContain("Title", host.Show());

            host.Do("type RoomName Room1", "click Create");
            host.WaitFor("Created server");
            string room = host.ShowUntil("Title \"Room1\"");
            Assert.Contains("LobbyPlayer \"Peter\"", room);
            Assert.Contains("Start (enabled)", room);
            Assert.Equal("Room1\t127.0.0.1\t50100", LobbyServer.Sql("SELECT lobbyname, ip, port FROM Lobbies WHERE lobbyname = 'Room1'"));

            int from = host.Count;
            host.Do("click Leave");
            host.WaitFor("[Deleted Lobby]", from);
            Assert.Equal("", LobbyServer.Sql("SELECT * FROM Lobbies WHERE lobbyname = 'Room1'"));
            Assert.DoesNotContain("Title", host.ShowUntil("Full"));

            host.Do("click Quit");
            Assert.True(host.Ended());
        }
    }

    [Fact]
    public void PlayersJoinSeeEachOtherAndLeave()
    {
        LobbyServer.Reset();
        LobbyServer.Sql(FullRoom);
        using (Game host = Game.Host())
        {
            using (var bob = new Game())
            {
                bob.ShowUntil("Room1");
                bob.Do("click Join 1");
                bob.WaitFor("Couldn't join");

                bob.Do("type PlayerName Bob", "click Join 2");
                bob.ShowUntil(@"""Joining Lobby\.\.\.""");
                host.WaitFor("Sent connection confirmation");
                bob.WaitFor("Try adding player: 100, Anna");
                Assert.Contains("LobbyPlayer \"Bob\"", host.ShowUntil("LobbyPlayer \"Anna\""));
                string joined = bob.ShowUntil("LobbyPlayer \"Anna\"");
                Assert.Contains("LobbyPlayer \"Bob\"", joined);
                Assert.Contains("Start (disabled)", joined);

                bob.Do("click Leave");
                host.WaitFor("[Client Disconnected]");
                Assert.DoesNotContain("Bob", host.Show());
            }
        }
        //the host that leaves, in a room of its own
        using (Game host = Game.Host())
        {
            using (Game cleo = Game.Player("Cleo", 2))
            {
                int from = cleo.Count;
                host.Do("click Leave");
                cleo.WaitFor("[Deleted player entry]", from);
                Assert.DoesNotContain("Title", cleo.ShowUntil("Rooms"));
                Assert.Equal("", LobbyServer.Sql("SELECT * FROM Lobbies WHERE lobbyname = 'Room1'"));
            }
        }
    }
}
