using System;
using Cysharp.Threading.Tasks;
using MMORPG.Network;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MMORPG.UI
{
    /// <summary>
    /// Tela de login simples:
    ///   - Campos Username/Password + botão "Entrar"
    ///   - Conecta via NetClient e faz o login
    ///   - Se LoginOk → carrega scene "Game"
    ///   - Se LoginDenied/Kick/erro → mostra mensagem e reabilita o botão
    /// </summary>
    public class LoginUI : MonoBehaviour
    {
        [SerializeField] private TMP_InputField usernameField;
        [SerializeField] private TMP_InputField passwordField;
        [SerializeField] private Button loginButton;
        [SerializeField] private TMP_Text statusText;
        [SerializeField] private Toggle rememberToggle;
        [SerializeField] private TMP_InputField serverField; // host:porta(/path)

        // Persistência "lembrar de mim" — versão simples via PlayerPrefs.
        // Web salva em IndexedDB.
        const string PrefRemember = "login.remember";
        const string PrefUsername = "login.username";
        const string PrefPassword = "login.password";

        void Awake()
        {
            // TryLogin catches its own failures; Forget only detaches the UniTaskVoid from the
            // click handler.
            loginButton.onClick.AddListener(() => TryLogin().Forget());

            // Restaura credenciais salvas (se "lembrar" estiver ligado)
            if (PlayerPrefs.GetInt(PrefRemember, 0) == 1)
            {
                if (rememberToggle != null) rememberToggle.isOn = true;
                usernameField.text = PlayerPrefs.GetString(PrefUsername, "");
                passwordField.text = PlayerPrefs.GetString(PrefPassword, "");
            }

            // Se o projeto não tiver o campo serverField no Inspector, cria um
            // programaticamente a partir do campo de usuário.
            if (serverField == null) serverField = CreateServerField();
            // CreateServerField returns null when there is no username field or it has no parent.
            // Server editing is then unavailable and the current NetClient server is used.
            if (serverField != null)
            {
                serverField.onEndEdit.AddListener(OnServerEdited);
            }
        }

        TMP_InputField CreateServerField()
        {
            if (usernameField == null) return null;
            var parent = usernameField.transform.parent;
            if (parent == null) return null;
            // Duplica usernameField como servidor (mesmo padrão visual)
            var go = UnityEngine.Object.Instantiate(usernameField.gameObject, parent);
            go.name = "ServerField";
            var rt = usernameField.GetComponent<RectTransform>();
            var goRt = go.GetComponent<RectTransform>();
            goRt.anchoredPosition = rt.anchoredPosition + new Vector2(0, 60);  // acima do user

            var f = go.GetComponent<TMP_InputField>();
            // The clone copies the username field's state, so its listeners and text are cleared
            // to keep it independent.
            f.onEndEdit.RemoveAllListeners();
            f.onValueChanged.RemoveAllListeners();
            f.contentType = TMP_InputField.ContentType.Standard;
            f.text = "";
            // Placeholder customizado
            var ph = f.placeholder as TMP_Text;
            if (ph != null) ph.text = "Servidor (ex: 192.168.1.4:9000)";
            return f;
        }

        string FormatServerString()
        {
            var c = NetClient.Instance;
            // With no client, this shows the unprefixed form, which parses back to port 9000.
            if (c == null) return "127.0.0.1:9000";
            string proto = c.UseTls ? "wss://" : "";
            // Sem prefixo a porta padrão é 9000: ws na 80 precisa mostrar a porta.
            string portPart = c.UseTls && c.Port == 443 ? "" : $":{c.Port}";
            return proto + c.Host + portPart + c.Path;
        }

        void OnServerEdited(string value) => ParseAndApplyServer(value);

        /// <summary>
        /// Aceita formatos: "host" | "host:port" | "ws://host:port/path" | "wss://host:port/path"
        /// TLS só com prefixo wss://. Porta padrão: 443 (wss), 80 (ws://), 9000 (sem prefixo).
        /// </summary>
        void ParseAndApplyServer(string value)
        {
            // Null, empty or whitespace input leaves the current server unchanged.
            value = (value ?? "").Trim();
            if (value.Length == 0) return;

            bool tls = false;
            bool prefixed = false;
            if (value.StartsWith("wss://")) { tls = true; prefixed = true; value = value.Substring(6); }
            else if (value.StartsWith("ws://")) { tls = false; prefixed = true; value = value.Substring(5); }

            // path?
            string path = "";
            // The path is cut first so a colon inside it isn't read as the port. For example,
            // "host:9000/ws" gives path "/ws" and value "host:9000".
            int slash = value.IndexOf('/');
            if (slash >= 0) { path = value.Substring(slash); value = value.Substring(0, slash); }

            int defaultPort = tls ? 443 : (prefixed ? 80 : 9000);

            int port = defaultPort;
            string host = value;
            // colon > 0 ignores a leading colon, so ":9000" becomes the host with the default
            // port. A bad or non-positive port like "h:abc" keeps host "h" and uses the default.
            int colon = value.LastIndexOf(':');
            if (colon > 0)
            {
                host = value.Substring(0, colon);
                if (!int.TryParse(value.Substring(colon + 1), out port) || port <= 0)
                    port = defaultPort;
            }
            // This does nothing when there is no NetClient.
            NetClient.Instance?.SetServer(host, port, tls, path);
        }

        void Start()
        {
            NetClient.Instance.OnMessage += OnMessage;
            // Mostra o servidor atual no campo do servidor
            if (serverField != null) serverField.text = FormatServerString();
        }

        void OnDestroy()
        {
            // NetClient.Instance outlives this scene, so unsubscribe to stop it calling into the
            // destroyed UI.
            if (NetClient.Instance != null) NetClient.Instance.OnMessage -= OnMessage;
        }

        async UniTaskVoid TryLogin()
        {
            Debug.Log("[LoginUI] TryLogin click");
            // Only a failure, LoginDenied or Kick re-enables the button. A LoginOk leaves this
            // scene instead.
            loginButton.interactable = false;
            statusText.text = "Conectando...";

            // Aplica o server escolhido pelo usuário antes de tentar.
            if (serverField != null) ParseAndApplyServer(serverField.text);

            var net = NetClient.Instance;
            if (net == null)
            {
                Debug.LogError("[LoginUI] NetClient.Instance == null!");
                statusText.text = "Erro: NetClient ausente";
                loginButton.interactable = true;
                return;
            }
            Debug.Log($"[LoginUI] Conectando em {(net.UseTls ? "wss" : "ws")}://{net.Host}:{net.Port}{net.Path}");

            try
            {
                // The username is trimmed the same way as when it is saved. The password is sent
                // exactly as typed.
                await net.ConnectAndLogin(usernameField.text.Trim(), passwordField.text);
                Debug.Log("[LoginUI] ConnectAndLogin retornou sem exceção");
                // LoginOk chega via OnMessage em outro momento, abaixo.
            }
            catch (Exception e)
            {
                Debug.LogError($"[LoginUI] Conexão falhou: {e.GetType().Name}: {e.Message}\n{e.StackTrace}");
                // After the await, the scene may have changed. Unity's overloaded == reports a
                // destroyed component as null, so skip touching its UI.
                if (this == null) return;
                statusText.text = "Erro: " + e.Message;
                loginButton.interactable = true;
            }
        }

        void OnMessage(ServerMessage msg)
        {
            switch (msg.type)
            {
                case "LoginOk":
                    statusText.text = "OK!";
                    // This must run before LoadScene, because loading the scene tears down this
                    // component and its fields.
                    SaveOrClearCredentials();
                    // Carrega a Game scene.
                    SceneManager.LoadScene("Game");
                    break;
                case "LoginDenied":
                    statusText.text = "Erro: " + msg.reason;
                    loginButton.interactable = true;
                    break;
                case "Kick":
                    statusText.text = "Kick: " + msg.reason;
                    loginButton.interactable = true;
                    break;
            }
        }

        /// <summary>
        /// Persiste ou apaga o usuário com base no toggle "Lembrar de mim"
        /// (a senha não é salva; apaga a que versões antigas gravaram).
        /// Salva só depois de login bem-sucedido — assim typo na senha não
        /// grava lixo no prefs.
        /// </summary>
        void SaveOrClearCredentials()
        {
            if (rememberToggle != null && rememberToggle.isOn)
            {
                PlayerPrefs.SetInt(PrefRemember, 1);
                PlayerPrefs.SetString(PrefUsername, usernameField.text.Trim());
                PlayerPrefs.DeleteKey(PrefPassword); // senha não fica salva em texto puro
            }
            else
            {
                PlayerPrefs.DeleteKey(PrefRemember);
                PlayerPrefs.DeleteKey(PrefUsername);
                PlayerPrefs.DeleteKey(PrefPassword);
            }
            PlayerPrefs.Save(); // em WebGL: precisa Save pra flushar IndexedDB
        }
    }
}
