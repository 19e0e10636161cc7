/*
 * The tests drive a running game program through text commands (click, type, input, wait, hover,
 * slide) and check the text screen it shows and the log lines it writes. Solo puts one host alone
 * into a started level, and most tests begin from it. Screen checks often read one object's row
 * through Line, which keeps its indentation. Log checks take an index from Count or WaitFor and
 * then look only at lines written after it, so earlier sounds or messages cannot satisfy them.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

//the level, reached as a player reaches it: a room created, then started
public class LevelTests
{
    /// <summary>
    /// resets the lobby server, hosts and starts with no one else, so the spawn count is 0, then
    /// waits 5 frames before the first Show
    /// </summary>
    static Game Solo()
    {
        LobbyServer.Reset();
        Game host = Game.Host();
        host.Do("click Start");
        host.WaitFor("SPAWNING THIS MANY PLAYERS: 0");
        host.Do("wait 5");
        return host;
    }

    /// <summary>
    /// the space after the name stops a longer name that begins with it from matching, the
    /// indentation is kept, and First throws when no row matches, which fails the test
    /// </summary>
    static string Line(string screen, string name) => screen.Split('\n').First(l => l.TrimStart().StartsWith(name + " "));

    [Fact]
    public void PlayerSpawnsWalksLooksAndLightsTheTorch()
    {
        using (Game host = Solo())
        {
            string screen = host.Show();
            Assert.Contains("Player at (0.00, 0.00, 0.00)", screen);
            Assert.Contains("light off", screen);
            Assert.Contains("cursor Locked visible False", screen);

            host.Do("input Use");
            Assert.Contains("light on", host.Show());
            host.Do("input Use");
            Assert.Contains("light off", host.Show());

            host.Do("input Move 0 1", "wait 30", "input Move 0 0");
            // the z coordinate must reach between 0.1 and just under 10, so a few frames of
            // walking forward pass and standing still does not
            host.ShowUntil(@"Player at \(0\.00, 0\.00, (0\.[1-9]|[1-9]\.)");

            //the camera pitches up to its clamp, and the arms sway while it turns
            host.Do("input CameraMove 0 1000", "wait 10");
            // the screen is taken before the turn input stops, while the arms still sway, so their
            // row differs from the camera's clamped 300
            screen = host.Show();
            host.Do("input CameraMove 0 0");
            Assert.Contains("turned (300.00, 0.00, 0.00)", Line(screen, "Camera"));
            Assert.DoesNotContain("turned (300.00, 0.00, 0.00)", Line(screen, "Arms"));
        }
    }

    [Fact]
    public void LookedAtPropsHighlightAndTheKeyIsCarried()
    {
        using (Game host = Solo())
        {
            Assert.Contains("highlight=1", Line(host.Show(), "Padlock"));

            // 57 frames of turning right take the look off the padlock and onto the key; 2 more
            // frames let the highlight update
            host.Do("input CameraMove 1 0", "wait 57", "input CameraMove 0 0", "wait 2");
            string screen = host.Show();
            Assert.Contains("highlight=0", Line(screen, "Padlock"));
            Assert.Contains("highlight=1 canInteract=1", Line(screen, "Key"));

            host.Do("input Interact", "wait 2");
            // a carried key is listed indented by eight spaces, under another row
            Assert.StartsWith("        Key at", Line(host.Show(), "Key"));

            host.Do("input Interact", "wait 1");
            string dropped = Line(host.Show(), "Key");
            Assert.StartsWith("Key at", dropped);
            Assert.Contains("highlight=0", dropped);
            // the \n anchors the match to an unindented Key row, so the highlight has to come back
            // on the dropped key
            host.ShowUntil(@"\nKey at .*highlight=1");
        }
    }

    [Fact]
    public void PadlockClicksTellTheDistanceEvenPastTheWrapAndUnlock()
    {
        using (Game host = Solo())
        {
            //combination 3, 7, 1 of 0..9, a step every six frames: up to 3, down past 0 to 7, up past 9 to 1
            int from = host.Count;
            // each step clicks at 0.20 times the steps still left, counted across the wrap, and
            // reaching the number plays Unlock: 0→3 gives 0.40, 0.20; 3 down through 2,1,0,9,8 to
            // 7 gives 1.00 to 0.20; 7 up through 8,9,0 to 1 gives 0.60, 0.40, 0.20
            host.Do("input Interact", "input CameraMove 1 0", "wait 18", "input CameraMove -1 0", "wait 36", "input CameraMove 1 0", "wait 24", "input CameraMove 0 0");
            int end = host.WaitFor("Unlock!", from);
            // Substring(8) drops the "[sound] " prefix
            var sounds = Enumerable.Range(from, end - from).Select(i => host.Line(i)).Where(l => l.StartsWith("[sound]")).Select(l => l.Substring(8));
            Assert.Equal(new[]
            {
                "Click pitch 0.40", "Click pitch 0.20", "Unlock pitch 1.00",
                "Click pitch 1.00", "Click pitch 0.80", "Click pitch 0.60", "Click pitch 0.40", "Click pitch 0.20", "Unlock pitch 1.00",
                "Click pitch 0.60", "Click pitch 0.40", "Click pitch 0.20", "Unlock pitch 1.00",
            }, sounds);

            //back to walking, and the padlock is no longer picked
            host.Do("wait 5", "input Interact", "input CameraMove 1 0", "wait 12", "input CameraMove 0 0");
            host.WaitFor("Interact! Moving", end);
            // once out of lockpicking, turning plays no sound
            Assert.Equal(0, Enumerable.Range(end, host.Count - end).Count(i => host.Line(i).StartsWith("[sound]")));
        }
    }

    [Fact]
    public void WrongTurnResetsTheLockAndInteractLeavesIt()
    {
        using (Game host = Solo())
        {
            //a slow turn steps too, then the turn back resets the lock
            int from = host.Count;
            // a half-speed turn for 12 frames still makes one step, 0 to 1, heard as 0.40
            host.Do("input Interact", "input CameraMove 0.5 0", "wait 12", "input CameraMove 0 0");
            host.WaitFor("[sound] Click pitch 0.40", from);
            host.Do("input CameraMove -1 0", "wait 6", "input CameraMove 0 0", "input Interact", "input Move 0 1", "wait 10", "input Move 0 0");
            host.WaitFor("Reset lock", from);
            host.WaitFor("[sound] Lock pitch 1.00", from);
            host.WaitFor("Interact! Lockpicking", from);
            host.ShowUntil(@"Player at \(0\.00, 0\.00, (0\.[1-9]|[1-9]\.)");
        }
    }

    [Fact]
    public void PauseMenuSettingsToggleAndLeavingToTheDesktop()
    {
        using (Game host = Solo())
        {
            host.Do("input Pause", "wait 1");
            string screen = host.ShowUntil("MainMenu");
            Assert.Contains("cursor None visible True", screen);
            Assert.Contains("\"Off\"", screen);
            Assert.Contains("colour RGBA(1.00, 0.00, 0.00, 1.00)", Line(screen, "Toggle"));

            // slider and field differ by a factor of ten: 0.5 shows 5, typing 7 gives 0.70
            host.Do("slide Setting 0.5");
            screen = host.Show();
            Assert.Contains("SettingField [5]", screen);
            host.Do("type Setting 7");
            Assert.Contains("slider 0.70", Line(host.Show(), "SettingSlider"));

            host.Do("click Toggle");
            screen = host.Show();
            Assert.Contains("\"On\"", screen);
            Assert.Contains("colour RGBA(0.00, 1.00, 0.00, 1.00)", Line(screen, "Toggle"));
            host.Do("hover Toggle");
            Assert.Contains("colour RGBA(0.50, 1.00, 0.50, 1.00)", Line(host.Show(), "Toggle"));

            host.Do("input Unpause");
            screen = host.Show();
            Assert.DoesNotContain("MainMenu", screen);
            Assert.Contains("cursor Locked visible False", screen);

            // Desktop ends the program itself, not just the level
            host.Do("input Pause", "click Desktop");
            Assert.True(host.Ended());
        }
    }

    [Fact]
    public void BothPlayersStartSeeEachOtherMoveAndTheHostLeavesToTheMenu()
    {
        LobbyServer.Reset();
        using (Game host = Game.Host())
        using (Game bob = Game.Player("Bob"))
        {
            host.WaitFor("Sent connection confirmation");

            host.Do("click Start");
            host.WaitFor("SPAWNING THIS MANY PLAYERS: 1");
            bob.WaitFor("Start udp port");
            // after the start, no lobby or player rows remain on the lobby server
            Assert.Equal("", LobbyServer.Sql("SELECT * FROM Lobbies; SELECT * FROM Players;"));
            host.ShowUntil(@"NetworkPlayer2 at \(-3\.00, 0\.00, 0\.00\)");
            string screen = bob.Show();
            Assert.Contains("Player at (-3.00, 0.00, 0.00)", screen);
            Assert.Contains("NetworkPlayer1 at (0.00, 0.00, 0.00)", screen);

            bob.Do("input Move 0 1", "wait 30", "input Move 0 0", "input CameraMove 1 0", "wait 57", "input CameraMove 0 0");
            // Bob's row must show x just off -3, z moved forward and a yaw of 70 to 109.99 after
            // 57 frames of turning
            host.ShowUntil(@"NetworkPlayer2 at \(-3\.\d\d, 0\.00, (0\.[1-9]|[1-9]\.)\d+\) turned \(0\.00, (7\d|8\d|9\d|10\d)\.\d\d, 0\.00\) Vertical=");
            host.Do("input Move 1 0", "wait 30", "input Move 0 0");
            bob.ShowUntil(@"NetworkPlayer1 at \((0\.[1-9]|[1-9]\.)");

            int from = bob.Count;
            // a host going back to the menu takes the other player with it, which the player logs
            // as a lobby refresh
            host.Do("input Pause", "click MainMenu");
            host.ShowUntil("Create");
            bob.WaitFor("Refresh lobby", from);
            bob.ShowUntil("Create");
        }
    }
}
