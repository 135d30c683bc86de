/*
 * Keeps one WebSocket connection across scene loads and exchanges JSON text frames over it. A
 * background task reads each frame, builds it into a whole message, turns it into a ServerMessage
 * and queues it. Update drains that queue on the main thread and raises OnMessage. Outgoing
 * commands are anonymous objects turned into JSON and sent one at a time under a semaphore.
 * ConnectAndLogin has to open the socket first, because Send silently drops anything while no open
 * socket exists.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace MMORPG.Network
{
    /// <summary>
    /// Conexão com o servidor: WebSocket com frames JSON de texto.
    /// Singleton que sobrevive à troca de cena. Recebe numa task de fundo e
    /// dispara OnMessage no Update (thread principal). Conexão que cai depois
    /// do login vira um Kick sem motivo.
    /// </summary>
    public class NetClient : MonoBehaviour
    {
        public static NetClient Instance { get; private set; }

        [SerializeField] private string host = "127.0.0.1";
        [SerializeField] private int port = 9000;
        [SerializeField] private string path = "";
        [SerializeField] private bool useTls = false;

        public string Host => host;
        public int Port => port;
        public string Path => path;
        public bool UseTls => useTls;

        public event Action<ServerMessage> OnMessage;

        private ClientWebSocket _ws;
        private readonly ConcurrentQueue<ServerMessage> _inbox = new();
        private readonly SemaphoreSlim _sendLock = new(1, 1);

        private void Awake()
        {
            // A second instance destroys itself, so only the first one survives scene loads. Its
            // OnDestroy then sees it is not Instance and leaves the live connection alone.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance != this) return;
            Instance = null;
            Close();
        }

        private void Update()
        {
            // Delivers everything the receive task queued since the last frame. OnMessage handlers
            // therefore run on the main thread, in arrival order.
            while (_inbox.TryDequeue(out var msg))
                OnMessage?.Invoke(msg);
        }

        public void SetServer(string host, int port, bool tls, string path)
        {
            this.host = host;
            this.port = port;
            useTls = tls;
            this.path = path ?? "";
        }

        /// <summary>Abre uma conexão nova (fecha a anterior) e manda o Login. A resposta chega por OnMessage.</summary>
        public async UniTask ConnectAndLogin(string username, string password)
        {
            Close();
            var ws = new ClientWebSocket();
            _ws = ws;
            var uri = new Uri($"{(useTls ? "wss" : "ws")}://{host}:{port}{path}");
            await ws.ConnectAsync(uri, CancellationToken.None);
            // The loop receives this socket instance rather than reading the field. After a
            // reconnect, it can compare against _ws to tell that it belongs to a replaced
            // connection.
            _ = Task.Run(() => ReceiveLoop(ws));
            await Send(new { type = "Login", username, password });
        }

        private void Close()
        {
            // _ws is cleared before the abort. A receive loop that fails because of this abort
            // then sees ws != _ws, so it neither logs nor queues a synthetic Kick.
            var ws = _ws;
            _ws = null;
            if (ws == null) return;
            try { ws.Abort(); } catch (Exception) { }
            ws.Dispose();
        }

        private async Task ReceiveLoop(ClientWebSocket ws)
        {
            bool loggedIn = false, kicked = false;
            var buf = new byte[16 * 1024];
            try
            {
                using var ms = new MemoryStream();
                while (ws.State == WebSocketState.Open)
                {
                    var r = await ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    // Fragments collect in ms until EndOfMessage, so a message larger than the 16
                    // KiB buffer simply takes several reads.
                    ms.Write(buf, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    // GetBuffer can be longer than the data, so only ms.Length bytes are decoded.
                    // SetLength(0) then empties the stream for reuse by the next message.
                    var msg = JsonConvert.DeserializeObject<ServerMessage>(Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length));
                    ms.SetLength(0);
                    if (msg == null) continue;
                    if (msg.type == "LoginOk") loggedIn = true;
                    if (msg.type == "Kick") kicked = true;
                    _inbox.Enqueue(msg);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is JsonException)
            {
                // A malformed JSON message also lands here. It ends the loop the same way a socket
                // error does.
                if (ws == _ws) Debug.LogWarning("[NetClient] conexão caiu: " + e.Message);
            }
            // Queda depois do login (e não fechada por nós): trata como Kick sem motivo.
            if (loggedIn && !kicked && ws == _ws) _inbox.Enqueue(new ServerMessage { type = "Kick" });
        }

        private async UniTask Send(object msg)
        {
            var ws = _ws;
            // Messages sent while no socket is open are dropped, and send errors are swallowed, so
            // callers get no delivery signal.
            if (ws == null || ws.State != WebSocketState.Open) return;
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(msg));
            // ClientWebSocket allows only one send in progress at a time, so the semaphore makes
            // concurrent callers wait their turn.
            await _sendLock.WaitAsync();
            try { await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException) { }
            finally { _sendLock.Release(); }
        }

        /// <summary>
        /// The anonymous type's property names become the JSON keys, giving
        /// {"type":"Input","move":[x,y],"look_at":[x,y],"buttons":n}.
        /// </summary>
        public UniTask SendInput(Vector2 move, Vector2 lookAt, uint buttons) =>
            Send(new { type = "Input", move = new[] { move.x, move.y }, look_at = new[] { lookAt.x, lookAt.y }, buttons });

        public UniTask SendInteract() => Send(new { type = "Interact" });
        public UniTask SendStandUp() => Send(new { type = "StandUp" });
        public UniTask SendPing() => Send(new { type = "Ping" });
        public UniTask SendChat(string text) => Send(new { type = "Chat", text });
        public UniTask SendInventorySwap(InvSpotRaw a, InvSpotRaw b) => Send(new { type = "InventorySwap", a, b });
        public UniTask SendUseItem(ushort index) => Send(new { type = "UseItem", index });
        public UniTask SendAllocStatPoint(byte stat) => Send(new { type = "AllocStatPoint", stat });
        public UniTask SendPartyAccept() => Send(new { type = "PartyAccept" });
        public UniTask SendPartyDecline() => Send(new { type = "PartyDecline" });
        public UniTask SendPartyLeave() => Send(new { type = "PartyLeave" });
        public UniTask SendVaultDeposit(ushort index) => Send(new { type = "VaultDeposit", index });
        public UniTask SendVaultWithdraw(ushort index) => Send(new { type = "VaultWithdraw", index });
        public UniTask SendShopBuy(ushort index) => Send(new { type = "ShopBuy", index });
        public UniTask SendShopSell(ushort index) => Send(new { type = "ShopSell", index });
    }
}
