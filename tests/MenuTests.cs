using System.Linq;
using System.Text.RegularExpressions;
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

                int from = bob.Count;
                bob.Do("click Leave");
                host.WaitFor("[Client Disconnected]");
                Assert.DoesNotContain("Bob", host.Show());
                bob.WaitFor("[Deleted player entry]", from);
                Settled(bob, "Full", "Room1");

                //the same player joins the same host again right away, and is listed once after the host's next search
                from = host.Count;
                bob.Do("click Join 2");
                host.WaitFor("Found local player", host.WaitFor("Sent connection confirmation", from));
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

    //the screen once the room list has settled: each room once, in order
    static string Settled(Game game, params string[] rooms)
    {
        game.ShowUntil(rooms.Last());
        game.Do("wait 30");
        string screen = game.Show();
        Assert.Equal(rooms.Select(room => $"RoomText \"{room}\""), Regex.Matches(screen, "RoomText \"[^\"]*\"").Cast<Match>().Select(match => match.Value));
        return screen;
    }
}
