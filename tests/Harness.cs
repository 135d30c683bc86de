/*
 * Shared test harness: one in-process game server on a free loopback port, used by every test
 * class in the "game" collection, plus helpers that act as the local player and as extra network
 * players. ServerFixture builds and starts the server and keeps its port and World in statics so
 * the static helpers can reach them. It also points PlayerPrefs at a per-port temp file and
 * registers the Login and Game scenes. Play drives the in-process client through Player commands
 * and polls with Until, running client frames until a condition holds; Bot is a raw WebSocket
 * client whose Expect runs those same frames while it waits. Parallel runs are disabled because
 * the port, the World, the PlayerPrefs file and the client singletons are all global.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MMORPG.Game;
using MMORPG.GameServer;
using Player = UnityEngine.Player;
using MMORPG.Scenes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MMORPG.Tests
{
    /// <summary>The server stand-in, in-process on a free port, and the scenes registered as the start does.</summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Static so that Play and Bot, which never receive the fixture, can find the server; it is
        /// set each time a fixture is constructed.
        /// </summary>
        public static int Port { get; private set; }
        /// <summary>
        /// Taken from the server's service container; Edit reaches into it by reflection.
        /// </summary>
        internal static World World { get; private set; }
        readonly WebApplication _app;

        /// <summary>
        /// xUnit runs this once for the whole "game" collection, before its first test, so every
        /// test shares one server and one set of scene registrations.
        /// </summary>
        public ServerFixture()
        {
            Port = FreePort();
            _app = GameServerApp.Build(new[] { "--urls", $"http://127.0.0.1:{Port}" });
            _app.StartAsync().GetAwaiter().GetResult();
            World = _app.Services.GetRequiredService<World>();
            // The file name carries the port, so each run writes window positions and other prefs
            // to its own temp file; the window test swaps this variable to force a re-read.
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), $"mmorpg-tests-{Port}.json"));
            SceneManager.Register("Login", LoginScene.Build);
            SceneManager.Register("Game", GameScene.Build);
        }

        /// <summary>
        /// Binds port 0 on loopback so the OS picks a free port, reads the port it was given and
        /// releases it, so the server (or a test's second server) can bind it.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Changes a character on the server (under its lock), to reach a state without playing there.</summary>
        internal static void Edit(string name, Action<Account> edit)
        {
            // World keeps accounts in a private field, read by reflection; through the non-generic
            // IDictionary indexer an unknown name yields null, so the callback would get a null
            // Account.
            var accounts = (IDictionary)typeof(World).GetField("_accounts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(World);
            // Holding World.Sync keeps the edit from interleaving with the server's own updates;
            // tests then see the change on the client by polling.
            lock (World.Sync) edit((Account)accounts[name]);
        }

        /// <summary>
        /// Stops the server after the collection's last test.
        /// </summary>
        public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Marking a test class with this collection makes xUnit create ServerFixture once and share it
    /// with that class.
    /// </summary>
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>The person at the keyboard: player commands, frames until something shows, logging in through the screen.</summary>
    public static class Play
    {
        /// <summary>
        /// Each command goes through Player.Command in order and the returned texts are joined, so
        /// the output of "show" commands can be asserted on as one string.
        /// </summary>
        public static string Do(params string[] commands) => string.Concat(commands.Select(Player.Command));

        /// <summary>
        /// Polls done, running one client frame and sleeping 5 ms between checks, and fails the
        /// test once more than seconds have passed; the condition is checked before the clock, so a
        /// condition that is already true returns without running a frame.
        /// </summary>
        public static void Until(Func<bool> done, string what, double seconds = 6)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed.TotalSeconds > seconds) throw new Xunit.Sdk.XunitException("timed out waiting for " + what);
                Player.Frame();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Null when the object at path is missing or has no TMP_Text, so callers can compare the
        /// result directly.
        /// </summary>
        public static string Text(string path) => Player.Find(path)?.GetComponent<TMP_Text>()?.text;

        /// <summary>
        /// Null until GameManager exists, which is what LogIn waits on.
        /// </summary>
        public static EntityRenderer Self => GameManager.Instance != null ? GameManager.Instance.SelfEntity : null;

        /// <summary>The entities GameManager shows now (its own table).</summary>
        public static ICollection<EntityRenderer> Entities =>
            ((Dictionary<ulong, EntityRenderer>)typeof(GameManager).GetField("_entities", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(GameManager.Instance)).Values;

        /// <summary>Types the server, name and password on the Login screen, clicks Entrar and waits for the world and the HUD.</summary>
        public static void LogIn(string name, string password = "pw", int port = 0)
        {
            Player.Start("Login");
            // Port 0 means the shared fixture's server; a test that starts its own server passes
            // that server's port.
            Do($"type ServerField 127.0.0.1:{(port == 0 ? ServerFixture.Port : port)}", $"type UsernameField {name}", $"type PasswordField {password}", "click LoginButton");
            Until(() => Self != null && Text("HPText") is string hp && hp.StartsWith("HP") && Text("STText") != "", "the game scene");
        }

        /// <summary>Walks the local player (held keys) until it stands near the point.</summary>
        public static void WalkTo(float x, float y, float near = 0.4f)
        {
            // Each poll measures the offset again and holds or releases one key per direction, so
            // overshooting an axis switches to the opposite key on the next frame.
            Until(() =>
            {
                var d = new Vector2(x, y) - (Vector2)Self.transform.position;
                // An axis that is within near of the target releases both of its keys.
                foreach (var (key, on) in new[] { ("d", d.x > near), ("a", d.x < -near), ("w", d.y > near), ("s", d.y < -near) })
                    Player.Command((on ? "hold " : "release ") + key);
                // The finish radius is 1.5 × near (0.6 by default), wider than the per-axis dead
                // band; an offset of (0.4, 0.4), about 0.57 long, ends the walk even though no key
                // is held.
                return d.magnitude <= near * 1.5f;
            }, $"walking to ({x},{y})", 10);
            // Releases every key afterwards, because the last poll can leave some held, then waits
            // 0.3 s.
            Do("release d", "release a", "release w", "release s", "wait 0.3");
        }
    }

    /// <summary>A second player: a bare WebSocket client speaking the protocol, for chat, party and kick.</summary>
    public sealed class Bot : IDisposable
    {
        readonly ClientWebSocket _ws = new();
        /// <summary>
        /// Filled by the receive loop on a pool thread and drained only inside Expect on the test
        /// thread, hence the concurrent queue.
        /// </summary>
        readonly ConcurrentQueue<JsonElement> _inbox = new();
        /// <summary>
        /// Messages received but not yet matched by Expect, kept in arrival order so a later Expect
        /// can still find them.
        /// </summary>
        public readonly List<JsonElement> Got = new();

        /// <summary>
        /// Connects to the fixture server and starts the receive loop before sending anything, so
        /// no reply is missed. It then logs in, waits for LoginOk and sends a single idle Input
        /// with zero movement, zero look direction and no buttons.
        /// </summary>
        public static Bot LogIn(string name, string password = "pw")
        {
            var bot = new Bot();
            bot._ws.ConnectAsync(new Uri($"ws://127.0.0.1:{ServerFixture.Port}/"), default).GetAwaiter().GetResult();
            Task.Run(bot.Receive);
            bot.Send(new { type = "Login", username = name, password });
            bot.Expect("LoginOk");
            bot.Send(new { type = "Input", move = new[] { 0f, 0f }, look_at = new[] { 0f, 0f }, buttons = 0 });
            return bot;
        }

        /// <summary>
        /// Serialised with the anonymous object's own property names, so fields such as look_at
        /// must be spelled exactly as the protocol expects; the call blocks until the message is
        /// sent.
        /// </summary>
        public void Send(object msg) =>
            _ws.SendAsync(JsonSerializer.SerializeToUtf8Bytes(msg), WebSocketMessageType.Text, true, default).GetAwaiter().GetResult();

        /// <summary>Waits (running the client's frames) for a message of that type that matches.</summary>
        public JsonElement Expect(string type, Func<JsonElement, bool> match = null)
        {
            // default(JsonElement) has ValueKind Undefined, which here means not found.
            JsonElement found = default;
            Play.Until(() =>
            {
                while (_inbox.TryDequeue(out var m)) Got.Add(m);
                // Every queued message must carry a string type property, or GetProperty throws
                // inside the poll; the first match in arrival order wins.
                found = Got.FirstOrDefault(m => m.GetProperty("type").GetString() == type && (match == null || match(m)));
                return found.ValueKind != JsonValueKind.Undefined;
            }, "the bot to get " + type);
            // Only the matched message is removed, so a second Expect for the same type needs a
            // new message.
            Got.Remove(found);
            return found;
        }

        async Task Receive()
        {
            // Frames of one message land in the 64 KiB buffer and are appended to ms until
            // EndOfMessage, so a message longer than the buffer is still parsed whole.
            var buf = new byte[1 << 16];
            var ms = new MemoryStream();
            try
            {
                while (_ws.State == WebSocketState.Open)
                {
                    var r = await _ws.ReceiveAsync(buf, default);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    ms.Write(buf, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    var doc = JsonDocument.Parse(ms.ToArray()).RootElement;
                    // Cleared so the next message starts empty.
                    ms.SetLength(0);
                    // World snapshots arrive continually and are dropped, so Got holds only the
                    // messages tests wait for.
                    if (doc.GetProperty("type").GetString() != "WorldSnapshot") _inbox.Enqueue(doc);
                }
            }
            catch (WebSocketException) { }
        }

        /// <summary>
        /// Abort drops the connection without a close handshake, and the receive loop ends on the
        /// resulting state or exception. The server sees the player leave, which several tests wait
        /// for.
        /// </summary>
        public void Dispose() => _ws.Abort();
    }
}
