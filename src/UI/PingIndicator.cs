/*
 * Measures round-trip time to the server and shows it as colored text. Update sends a ping when
 * the interval has passed and no ping is still waiting. OnMessage, subscribed while enabled, times
 * the Pong and clears _sentAt so the next ping can go out.
 */
using MMORPG.Network;
using TMPro;
using UnityEngine;

namespace MMORPG.UI
{
    /// Envia Ping a cada intervalo e mostra o ping atual.
    public class PingIndicator : MonoBehaviour
    {
        [SerializeField] private TMP_Text pingText;
        [SerializeField] private float sendIntervalSec = 1f;

        private float _nextSend;
        /// <summary>
        /// A value of -1 means no ping is in flight. Update and OnMessage both check it.
        /// </summary>
        private float _sentAt = -1f;
        private int _lastPingMs = -1;

        private void OnEnable()
        {
            _sentAt = -1f; // Pong que chegou desligado não trava os próximos pings
            if (NetClient.Instance != null) NetClient.Instance.OnMessage += OnMessage;
        }

        private void OnDisable()
        {
            if (NetClient.Instance != null) NetClient.Instance.OnMessage -= OnMessage;
        }

        private void Update()
        {
            if (NetClient.Instance == null) return;

            if (Time.time >= _nextSend && _sentAt < 0f) // um ping por vez: Pong não diz a qual responde
            {
                _nextSend = Time.time + sendIntervalSec;
                // Real time is used, so time scale does not skew the measurement.
                _sentAt = Time.realtimeSinceStartup;
                NetClient.Instance.SendPing();
            }
        }

        private void OnMessage(ServerMessage msg)
        {
            if (msg.type != "Pong") return;
            if (_sentAt < 0) return;

            // Example: sent at 10.000 s, Pong at 10.085 s gives 85 ms, shown yellow (80 to 179).
            float rtt = (Time.realtimeSinceStartup - _sentAt) * 1000f;
            _sentAt = -1f;
            _lastPingMs = Mathf.RoundToInt(rtt);

            if (pingText != null)
            {
                var color = _lastPingMs < 80 ? new Color(0.4f, 1f, 0.4f)
                          : _lastPingMs < 180 ? new Color(1f, 0.9f, 0.3f)
                          : new Color(1f, 0.4f, 0.4f);
                pingText.color = color;
                pingText.text = $"{_lastPingMs} ms";
            }
        }
    }
}
