// Stand-in for the game's server: one client connection — receives JSON text frames, sends queued ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace MMORPG.GameServer
{
    internal sealed class Session
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly WebSocket _ws;
        private readonly Channel<byte[]> _out = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });

        public Player Player;                            // null until logged in
        public bool StateSent;                           // full state goes out on the first Input
        public readonly List<ulong> Removed = new();     // entity ids removed since the last snapshot

        private Session(WebSocket ws) { _ws = ws; }

        /// <summary>Queues a message (serialized now); dropped once the session is closing.</summary>
        public void Send(object msg) => _out.Writer.TryWrite(JsonSerializer.SerializeToUtf8Bytes(msg, JsonOptions));

        /// <summary>Sends what is queued, then closes the socket.</summary>
        public void Close() => _out.Writer.TryComplete();

        public static async Task Serve(HttpContext ctx, World world, CancellationToken stopping)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                await ctx.Response.WriteAsync("Game server stand-in: connect with a WebSocket.");
                return;
            }
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(stopping, ctx.RequestAborted);
            var s = new Session(ws);
            var sending = s.SendLoop(cts);
            try { await s.ReceiveLoop(world, cts.Token); }
            catch (OperationCanceledException) { }
            catch (WebSocketException) { }
            finally
            {
                lock (world.Sync) world.Disconnected(s);
                s.Close();
                await sending;
            }
        }

        private async Task ReceiveLoop(World world, CancellationToken ct)
        {
            var buffer = new byte[16 * 1024];
            using var message = new MemoryStream();
            while (true)
            {
                var r = await _ws.ReceiveAsync(buffer, ct);
                if (r.MessageType == WebSocketMessageType.Close) return;
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                if (r.MessageType == WebSocketMessageType.Text)
                {
                    string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    lock (world.Sync)
                    {
                        try { world.Handle(this, text); }
                        catch (Exception e) { Console.WriteLine("message error: " + e.Message); }
                    }
                }
                message.SetLength(0);
            }
        }

        private async Task SendLoop(CancellationTokenSource cts)
        {
            try
            {
                await foreach (var bytes in _out.Reader.ReadAllAsync(cts.Token))
                    await _ws.SendAsync(bytes, WebSocketMessageType.Text, true, cts.Token);
                if (_ws.State is WebSocketState.Open or WebSocketState.CloseReceived)
                    await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", cts.Token);
            }
            catch (OperationCanceledException) { }
            catch (WebSocketException) { }
            catch (ObjectDisposedException) { }
            try { cts.CancelAfter(TimeSpan.FromSeconds(2)); }   // the receive loop stops even if the peer never answers the close
            catch (ObjectDisposedException) { }
        }
    }
}
