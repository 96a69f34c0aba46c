/*
 * Plays the board scene against a Node server script started on a free loopback port, with the
 * second seat driven by a socket.io client that queues every event it receives. The constructor
 * waits for the server to print "listening", points the game at it, and sends the game's console
 * output into gameLog so tests can assert on logged exceptions. Each test first calls
 * AliceAndBobInTheLobby, which sets state and bob. Wait and Bob.Got both poll with timeouts,
 * because server events arrive asynchronously while frames are stepped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The board against the server stand-in, the second seat played by a plain socket.io client.</summary>
public class OnlineTests : World
{
    /// <summary>
    /// Started in the constructor and killed in Dispose.
    /// </summary>
    readonly Process server;
    /// <summary>
    /// Appended from the process output callback on another thread, so every read and write locks
    /// on it.
    /// </summary>
    readonly StringBuilder serverLog = new StringBuilder();
    readonly string url;
    readonly StringWriter gameLog = new StringWriter();
    /// <summary>
    /// Saved before redirection so Dispose can put the real console back.
    /// </summary>
    readonly TextWriter console = Console.Out;
    /// <summary>
    /// Set only by AliceAndBobInTheLobby, so Dispose null-checks bob.
    /// </summary>
    Bob bob;
    StateManager state;

    public OnlineTests()
    {
        // Binding port 0 lets the OS pick a free port; the listener is stopped at once so the
        // server can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string dir = AppContext.BaseDirectory;
        // Walks up from the test output directory until a folder holding stubs/server/server.js is
        // found.
        while (!File.Exists(Path.Combine(dir, "stubs", "server", "server.js"))) { dir = Path.GetDirectoryName(dir); }
        var start = new ProcessStartInfo("node", Path.Combine(dir, "stubs", "server", "server.js")) { RedirectStandardOutput = true };
        start.Environment["PORT"] = port.ToString();
        server = Process.Start(start);
        // The handler is attached before BeginOutputReadLine so no early output line is missed.
        server.OutputDataReceived += (_, e) => { lock (serverLog) { serverLog.AppendLine(e.Data); } };
        server.BeginOutputReadLine();
        url = "http://localhost:" + port;
        // Polls for up to 5000 ms until the server prints "listening".
        Assert.True(SpinWait.SpinUntil(() => ServerSaid("listening"), 5000));
        // Set before any scene loads, so the board connects to this server.
        Scenes.ServerAddress = url;
        Console.SetOut(gameLog);
    }

    public override void Dispose()
    {
        // The game world is torn down before Bob's socket closes and the console is restored; the
        // server is killed last and WaitForExit blocks until the process is gone.
        base.Dispose();
        bob?.Dispose();
        Console.SetOut(console);
        server.Kill();
        server.WaitForExit();
    }

    /// <summary>
    /// Searches the whole accumulated log, so a phrase printed at any point since start-up counts.
    /// </summary>
    bool ServerSaid(string text) { lock (serverLog) { return serverLog.ToString().Contains(text); } }

    /// <summary>Steps frames in real time, as network events take real time to arrive.</summary>
    static bool Wait(Func<bool> condition, float seconds = 5f)
    {
        // Checks the condition before every frame and returns true as soon as it holds, even
        // before the first step; otherwise it steps one frame, sleeps 5 ms and gives up after the
        // given wall-clock seconds.
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) { return false; }
            Host.Step(Frame);
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>A lobby with Alice named and online, and Bob connected under his name.</summary>
    void AliceAndBobInTheLobby()
    {
        Host.LoadScene(Scenes.Board);
        state = UnityEngine.Object.FindFirstObjectByType<StateManager>();
        // The status icon turns green once the board has connected to the server.
        Assert.True(Wait(() => Get<Image>("Network Status").color == Color.green));
        Player.Hover("Network Status");
        Assert.True(Wait(() => Player.Find("Tip Window").activeSelf));
        Assert.Equal("Server Online", TextOf("Tip Text"));
        bob = new Bob(url);
        bob.Send("updateusername", ("updateto", "Bob"));
        Player.Type("Username Field", "Alice");
        // Slot 2 shows Bob only after the server has passed his rename on to Alice.
        Assert.True(Wait(() => TextOf("Player Slot 2 Name") == "Bob" && Player.Find("Player Slot 2").activeSelf));
        Assert.Equal("Alice", TextOf("Player Slot 1 Name"));
        // In this event's map the entry for Bob is "None" here; after the invitation the test
        // expects Alice's entry to read "Bob".
        Assert.True(bob.Got("connectedplayers", d => d.ContainsKey("Alice") && d["Bob"] == "None") != null);
    }

    [Fact]
    public void TwoPlayersMeetRollMoveAndOneForfeits()
    {
        AliceAndBobInTheLobby();
        Player.Click("Player Slot 2");
        Assert.True(Player.Click("Play Button"));
        var invitation = bob.Got("broughtintogame");
        // Alice invited, so she is inviter with id "0" and Bob is invitee with id "1".
        Assert.Equal(("Alice", "Bob", "0", "1"), (invitation["inviter"], invitation["invitee"], invitation["inviterid"], invitation["inviteeid"]));
        Assert.True(state.PlayOnline() && state.MyTurn());
        Assert.True(Wait(() => bob.Got("connectedplayers", d => d["Alice"] == "Bob") != null));

        // Alice rolls (the dice come from the server, to both) until she can move; Bob rolls on his turns.
        PlayerStone moved = null;
        // Caps the exchange at 12 turns; the loop ends early once Alice has moved a stone.
        for (int turn = 0; turn < 12 && moved == null; turn++)
        {
            Assert.True(Wait(() => state.IsWaitingForRoll() || (!state.MyTurn() && state.IsWaitingForMove())));
            if (!state.MyTurn())
            {
                // Bob asks the server for four dice; the local board learns the roll from the same
                // broadcast.
                bob.Send("requestdiceroll", ("numberofdice", "4"));
                var roll = bob.Got("dicerolled", d => d["uuid"] == Bob.Id);
                // Either the board shows Bob's total (e.g. dice "1,0,1,0" sum to 2), or a zero
                // roll has already passed the turn back to Alice.
                Assert.True(Wait(() => state.GetDiceValue() == roll["dice"].Split(',').Sum(int.Parse) || state.MyTurn()));
                if (state.GetDiceValue() > 0)
                {
                    // Bob's player index "1" is the board's Stone(2, 1).
                    bob.Send("registerpotentialmove", ("wasbumped", "False"), ("player", "1"), ("stone", "1"));
                    Assert.True(Wait(() => Stone(2, 1).GetCurrentTile() != null));
                }
                continue;
            }
            Player.Key("space");
            // The server sends Alice's roll to both seats, so Bob's copy gives the expected total.
            var dice = bob.Got("dicerolled", d => d["name"] == "Alice");
            int total = dice["dice"].Split(',').Sum(int.Parse);
            // The board's dice value is compared only after its roll animation has finished.
            Assert.True(Wait(() => !state.IsWaitingForRollToFinish()));
            Assert.Equal(total, state.GetDiceValue());
            // A zero total leaves Alice nothing to move, so the loop continues to the next turn.
            if (total > 0)
            {
                moved = Stone(1, 1);
                Assert.True(Player.Click("Player 1 Stones/Stone 1"));
                // Clicking the stone makes the server relay the move to Bob as player "0", stone
                // "1".
                Assert.NotNull(bob.Got("moverequested", d => d["player"] == "0" && d["stone"] == "1"));
                Assert.True(Wait(() => moved.GetCurrentTile() != null && moved.IsDoneMoving()));
            }
        }
        Assert.NotNull(moved);
        Assert.True(Wait(() => ServerSaid("syncgamestate")));
        // Given a longer 7 s limit than the default 5 s.
        Assert.True(Wait(() => ServerSaid("playerpong"), 7f));

        // Bob's disconnect is what the board announces as his forfeit.
        bob.Dispose();
        Assert.True(Wait(() => TextOf("Annotation Message Good News") == "Bob Forfeits!"));
        Host.Quit();
        // After Quit no frames are stepped, so this waits on the server log with SpinWait instead
        // of Wait.
        Assert.True(SpinWait.SpinUntil(() => ServerSaid("unregister: removed Alice"), 3000));
    }

    [Fact]
    public void MalformedInvitationsAndMovesAreLoggedAndIgnored()
    {
        AliceAndBobInTheLobby();
        // The inviter id "x" is not a number; the board logs a FormatException and stays paused in
        // the lobby with the default player name.
        bob.Send("bringintogame", ("inviter", "Bob"), ("invitee", "Alice"), ("inviterid", "x"), ("inviteeid", "1"));
        Assert.True(Wait(() => gameLog.ToString().Contains("FormatException")));
        Assert.True(state.IsPaused());
        Assert.True(Wait(() => Get<CanvasGroup>("Lobby Canvas").alpha == 1f));
        Assert.Equal("Player 1", TextOf("Player 1 Name"));

        bob.Send("registerpotentialmove", ("wasbumped", "perhaps"), ("player", "0"), ("stone", "1"));
        // The message Boolean.Parse gives for a string other than True or False.
        Assert.True(Wait(() => gameLog.ToString().Contains("String 'perhaps' was not recognized")));
        // Gives a dropped move a full second to show up, so a null tile afterwards is meaningful.
        Run(1f);
        Assert.Null(Stone(1, 1).GetCurrentTile());
        Assert.False(state.IsAnActiveStone(Stone(1, 1)));
    }


    /// <summary>The second player: a plain socket.io client.</summary>
    sealed class Bob : IDisposable
    {
        /// <summary>
        /// Sent as uuid with every message; tests pick out Bob's own dice rolls by it.
        /// </summary>
        public const string Id = "bob-uuid";
        readonly SocketIOClient.SocketIO socket;
        /// <summary>
        /// Filled from the socket.io callback thread and drained by Got.
        /// </summary>
        readonly BlockingCollection<(string name, Dictionary<string, string> data)> received = new BlockingCollection<(string, Dictionary<string, string>)>();

        public Bob(string url)
        {
            // Engine.IO protocol 4 over WebSocket only.
            socket = new SocketIOClient.SocketIO(url, new SocketIOClient.SocketIOOptions { EIO = 4, Transport = SocketIOClient.Transport.TransportProtocol.WebSocket });
            // Keeps the first argument when it is a JSON object, read as a string-to-string map;
            // any other payload is stored as an empty map.
            socket.OnAny((name, response) => received.Add((name, response.Count > 0 && response.GetValue(0).ValueKind == System.Text.Json.JsonValueKind.Object
                ? response.GetValue<Dictionary<string, string>>(0) : new Dictionary<string, string>())));
            Assert.True(socket.ConnectAsync().Wait(5000));
        }

        public void Send(string name, params (string key, string value)[] fields)
        {
            // uuid and name are written after the caller's fields, so they replace any fields with
            // those keys; the emit is awaited before returning.
            var payload = fields.ToDictionary(f => f.key, f => f.value);
            payload["uuid"] = Id;
            payload["name"] = "Bob";
            socket.EmitAsync(name, payload).Wait();
        }

        /// <summary>The next event of that name (and kind), waiting for it up to 5 s.</summary>
        public Dictionary<string, string> Got(string name, Func<Dictionary<string, string>, bool> kind = null)
        {
            // Takes events in 100 ms slices for up to 5 s in total and returns null on timeout.
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 5;)
            {
                // Non-matching events are taken and dropped, not put back, so a later Got cannot
                // see anything an earlier call skipped.
                if (received.TryTake(out var e, 100) && e.name == name && (kind == null || kind(e.data))) { return e.data; }
            }
            return null;
        }

        /// <summary>
        /// Waits at most 2 s for the disconnect.
        /// </summary>
        public void Dispose() => socket.DisconnectAsync().Wait(2000);
    }
}
