using MMORPG.Network;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MMORPG.UI
{
    // HUD + ação do estado "derrubado" (downed). Aparece só quando o servidor envia
    // DownedUpdate com active=true. Mostra contador, DHP e botão "Levantar".
    // Atalho: Espaço → envia StandUp.
    // Layout (Inspector):
    //   Root (Image fundo, centralizado)
    //     Title (TMP, "DERRUBADO")
    //     Timer (TMP)
    //     DhpBar (Slider)
    //     StandButton (Button → envia StandUp)
    public class DownedUI : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private TMP_Text   titleText;
        [SerializeField] private TMP_Text   timerText;
        [SerializeField] private Slider     dhpBar;
        [SerializeField] private Button     standButton;

        private bool  _active;
        private float _timer;
        private int   _dhp;
        private int   _dhpMax = 1;

        void OnEnable()
        {
            if (NetClient.Instance != null)
                NetClient.Instance.OnMessage += OnMessage;
            if (standButton != null)
                standButton.onClick.AddListener(RequestStandUp);
            // Starts hidden until the server reports active = true.
            Hide();
        }
        void OnDisable()
        {
            if (NetClient.Instance != null)
                NetClient.Instance.OnMessage -= OnMessage;
            if (standButton != null)
                standButton.onClick.RemoveListener(RequestStandUp);
        }

        void Update()
        {
            if (!_active) return;
            // Tick local do contador pra refresh visual fluido entre updates do servidor.
            _timer = Mathf.Max(0f, _timer - Time.deltaTime);
            Refresh();
            // Atalho: espaço pra levantar quando acabar o tempo (não enquanto digita no chat).
            var kb = Keyboard.current;
            // Same gate as the button: Space works only once the timer reaches 0 and the chat is
            // not focused.
            if (kb != null && !ChatUI.IsTyping && kb.spaceKey.wasPressedThisFrame && _timer <= 0f)
                RequestStandUp();
        }

        private void OnMessage(ServerMessage msg)
        {
            if (msg.type != "DownedUpdate") return;
            // Missing fields fall back to inactive, zero timer and zero DHP.
            _active  = msg.active ?? false;
            _timer   = msg.timer_s ?? 0f;
            _dhp     = msg.dhp ?? 0;
            // Floored at 1 so the bar division in Refresh never divides by zero.
            _dhpMax  = Mathf.Max(1, msg.dhp_max ?? 1);
            if (_active) Show(); else Hide();
            Refresh();
        }

        private void Refresh()
        {
            if (titleText != null)
                titleText.text = _timer > 0f ? "DERRUBADO" : "PRESSIONE ESPAÇO PARA LEVANTAR";
            if (timerText != null)
                timerText.text = _timer > 0f ? $"{_timer:F1}s" : "✓";
            if (dhpBar != null)
                dhpBar.value = (float)_dhp / _dhpMax;
            if (standButton != null)
                standButton.interactable = _timer <= 0f;
        }

        private void RequestStandUp()
        {
            if (NetClient.Instance != null) NetClient.Instance.SendStandUp();
        }

        private void Show() { if (root != null) root.SetActive(true); }
        private void Hide() { if (root != null) root.SetActive(false); }
    }
}
