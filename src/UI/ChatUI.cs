using System.Text;
using Cysharp.Threading.Tasks;
using MMORPG.Network;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MMORPG.UI
{
    // Chat in-game. Linha de digitacao + histórico scrollável.
    // Recebe mensagens via NetClient.OnMessage (tipos "Chat" e "Kick").
    // Quando input.isFocused = true, está digitando — o PlayerController deve
    // ignorar WASD enquanto isso (via flag estática IsTyping).
    public class ChatUI : MonoBehaviour
    {
        [SerializeField] private TMP_InputField input;
        [SerializeField] private TMP_Text       logText;
        [SerializeField] private ScrollRect     scroll;
        [SerializeField] private int            maxLines = 100;

        private readonly StringBuilder _buf = new StringBuilder();
        private int _lineCount;

        // Consultado pelo código de jogo pra ignorar input enquanto o jogador
        // digita no chat.
        public static bool IsTyping { get; private set; }

        public static ChatUI Instance { get; private set; }

        void Awake() { Instance = this; }

        void OnEnable()
        {
            // Subscribes only if NetClient already exists when this is enabled. A client created
            // later is not picked up until the next enable.
            if (NetClient.Instance != null)
                NetClient.Instance.OnMessage += OnMessage;
            if (input != null)
                input.onSubmit.AddListener(OnInputSubmit);
        }
        void OnDisable()
        {
            if (NetClient.Instance != null)
                NetClient.Instance.OnMessage -= OnMessage;
            if (input != null)
                input.onSubmit.RemoveListener(OnInputSubmit);
            // Reset here, because Update stops running while disabled and would otherwise leave
            // game input blocked.
            IsTyping = false;
        }

        void Update()
        {
            IsTyping = input != null && input.isFocused;
            // Atalho: Enter foca a entrada do chat se não estiver digitando.
            var kb = Keyboard.current;
            if (kb == null || input == null) return;
            if (!input.isFocused && kb.enterKey.wasPressedThisFrame)
            {
                input.ActivateInputField();
                input.Select();
            }
            else if (input.isFocused && kb.escapeKey.wasPressedThisFrame)
            {
                input.text = "";
                input.DeactivateInputField();
            }
        }

        private void OnInputSubmit(string text)
        {
            string msg = (text ?? "").Trim();
            if (msg.Length > 0 && NetClient.Instance != null)
                NetClient.Instance.SendChat(msg).Forget();
            // The field is cleared and closed even when the text is blank, so pressing Enter on an
            // empty line just leaves the chat.
            input.text = "";
            input.DeactivateInputField();
        }

        private void OnMessage(ServerMessage msg)
        {
            switch (msg.type)
            {
                case "Chat":
                    string from = msg.from ?? "?";
                    string txt  = msg.text ?? "";
                    // Lines from "SYS" or "SERVER" are shown as system lines, and their text is
                    // not passed through EscapeRichText.
                    if (from == "SYS" || from == "SERVER")
                        AppendLine($"<color=#ffd84d><b>[SYS]</b> {txt}</color>");
                    else
                        AppendLine($"<b>{EscapeRichText(from)}</b>: {EscapeRichText(txt)}");
                    break;
                case "Kick":
                    AppendLine($"<color=#ff5050><b>[KICK]</b> {msg.reason ?? "desconectado"}</color>");
                    break;
            }
        }

        // Texto de jogador é exibido literalmente: um espaço de largura zero após '<'
        // impede que o TMP interprete tags de rich text.
        private static string EscapeRichText(string s)
        {
            return s.Replace("<", "<\u200B");
        }

        // Adiciona mensagem de sistema direto da cliente (ex: "target adicionado").
        public static void AppendSystem(string text)
        {
            var c = Instance;
            // Returns silently when no ChatUI has woken yet.
            if (c == null) return;
            c.AppendLine($"<color=#ffd84d><b>[SYS]</b> {text}</color>");
        }

        private void AppendLine(string line)
        {
            _buf.AppendLine(line);
            _lineCount++;
            // Trim de linhas velhas
            while (_lineCount > maxLines)
            {
                // Only the oldest line is dropped per pass. idx + 1 includes the '\n', so a "\r\n"
                // ending is removed whole. Each pass rebuilds the full string to find it.
                int idx = _buf.ToString().IndexOf('\n');
                // No newline left means there is nothing more to trim. This guards against looping
                // forever if _lineCount and the buffer drift apart.
                if (idx < 0) break;
                _buf.Remove(0, idx + 1);
                _lineCount--;
            }
            if (logText != null) logText.text = _buf.ToString();
            if (scroll != null)
            {
                // The layout must be rebuilt for the new text height before scrolling. Otherwise
                // the position applies to the old content size and the newest line can stay
                // hidden.
                Canvas.ForceUpdateCanvases();
                // 0 is the bottom of the scroll view, where the newest line sits.
                scroll.verticalNormalizedPosition = 0f;
            }
        }
    }
}
