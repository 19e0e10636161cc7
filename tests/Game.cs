using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//one program started as the README starts it, driven by typed commands, its output read line by line
public sealed class Game : IDisposable
{
    //the lobby server's stand-in, which also answers the address check unless a test points that elsewhere
    const string LobbyAddress = "127.0.0.1:8089";

    readonly Process process;
    readonly List<string> lines = new List<string>();

    public Game(string scene = "MainMenu_1", string checkip = LobbyAddress)
    {
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameHost.exe")}\" {scene}")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.EnvironmentVariables["WEB_HOSTS"] = "lobby.example=" + LobbyAddress + " checkip.dyndns.org=" + checkip;
        process = Process.Start(start);
        process.OutputDataReceived += (sender, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Line(int index) { lock (lines) return lines[index]; }

    //a host named Anna in the room Room1 that it created
    public static Game Host(string checkip = LobbyAddress)
    {
        var host = new Game(checkip: checkip);
        host.Do("type PlayerName Anna", "type RoomName Room1", "click Create");
        host.WaitFor("Created server");
        return host;
    }

    //a player who joins Room1, the first room listed
    public static Game Player(string name, string checkip = LobbyAddress)
    {
        var player = new Game(checkip: checkip);
        player.Do("type PlayerName " + name);
        player.ShowUntil("Room1");
        player.Do("click Join 1");
        player.WaitFor("Try adding player: 100, Anna");
        return player;
    }

    public int Count { get { lock (lines) return lines.Count; } }

    public void Do(params string[] commands)
    {
        foreach (string command in commands) process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    //the index of the first line from 'from' on that holds the text
    public int WaitFor(string text, int from = 0, int seconds = 20)
    {
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(50))
            lock (lines)
                for (int i = from; i < lines.Count; i++)
                    if (lines[i].Contains(text)) return i;
        lock (lines) throw new Xunit.Sdk.XunitException($"no '{text}' in:\n" + string.Join("\n", lines.Skip(from).Reverse().Take(60).Reverse()));
    }

    //the screen as the show command prints it
    public string Show()
    {
        int from = Count;
        Do("show");
        int end = WaitFor("cursor ", from);
        lock (lines) return string.Join("\n", lines.GetRange(from, end - from + 1));
    }

    //the screen once it matches the pattern
    public string ShowUntil(string pattern, int seconds = 20)
    {
        string screen = "";
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds && !Regex.IsMatch(screen, pattern); Thread.Sleep(200)) screen = Show();
        Assert.Matches(pattern, screen);
        return screen;
    }

    public bool Ended(int seconds = 10) => process.WaitForExit(seconds * 1000);

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
        process.WaitForExit();
    }
}

//the lobby server's stand-in, started through stubs/lobby/serve, its tables emptied for each test
public static class LobbyServer
{
    static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

    public static void Reset()
    {
        Run(Path.Combine(Root, "stubs/lobby/serve"), "");
        Sql("DELETE FROM Players; DELETE FROM Lobbies;");
    }

    public static string Sql(string sql) => Run("mysql", "-N lobby -e \"" + sql + "\"").Trim();

    static string Run(string file, string args)
    {
        var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output;
    }
}
