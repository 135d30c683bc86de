/*
 * Keeps the HP, MP, stamina and XP bars in step with server messages, listening to
 * NetClient.OnMessage only while the component is enabled. The latest value of each stat is
 * cached, and each message type redraws only the bar it touches. HP current and max come from the
 * player's own entity in WorldSnapshot, HP and MP maxima from StatsUpdate, current MP and stamina
 * from their own updates, and XP and level from ProgressUpdate. The stamina maximum stays at 100,
 * and current stamina is also copied into a static for other UI.
 */
using MMORPG.Network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MMORPG.UI
{
    public class HUDController : MonoBehaviour
    {
        [Header("HP")]
        [SerializeField] private Slider   hpBar;
        [SerializeField] private TMP_Text hpText;
        [Header("MP")]
        [SerializeField] private Slider   mpBar;
        [SerializeField] private TMP_Text mpText;
        [Header("Stamina")]
        [SerializeField] private Slider   stBar;
        [SerializeField] private TMP_Text stText;
        [Header("XP")]
        [SerializeField] private Slider   xpBar;
        [SerializeField] private TMP_Text xpText;

        /// <summary>
        /// Maxima start at 1 so RefreshBar never divides by zero before the first StatsUpdate
        /// arrives.
        /// </summary>
        private int _hp, _hpMax = 1;
        private int _mp, _mpMax = 1;
        /// <summary>
        /// No message changes this stamina maximum.
        /// </summary>
        private int _st, _stMax = 100;
        private uint _level = 1;
        private ulong _xp;

        // Cache da stamina atual, pra consulta por outras partes da UI.
        public static int CurrentStamina { get; private set; } = 100;

        void OnEnable()
        {
            if (NetClient.Instance != null)
                NetClient.Instance.OnMessage += HandleMessage;
        }

        void OnDisable()
        {
            if (NetClient.Instance != null)
                NetClient.Instance.OnMessage -= HandleMessage;
        }

        private void HandleMessage(ServerMessage msg)
        {
            switch (msg.type)
            {
                case "StatsUpdate":
                    if (msg.stats != null)
                    {
                        // StatsUpdate sets only the HP and MP maxima, clamped to at least 1, and
                        // Refresh then redraws every bar with the cached current values.
                        _hpMax = Mathf.Max(1, msg.stats.hp_max);
                        _mpMax = Mathf.Max(1, msg.stats.mp_max);
                        Refresh();
                    }
                    break;
                case "ManaUpdate":
                    // An update without current is ignored and leaves the cached value as it was.
                    if (msg.current.HasValue)
                    {
                        _mp = msg.current.Value;
                        RefreshBar(mpBar, mpText, _mp, _mpMax, "MP");
                    }
                    break;
                case "StaminaUpdate":
                    if (msg.current.HasValue)
                    {
                        _st = msg.current.Value;
                        CurrentStamina = _st;
                        RefreshBar(stBar, stText, _st, _stMax, "ST");
                    }
                    break;
                case "ProgressUpdate":
                    // Each field is optional, and a missing one keeps its cached value.
                    if (msg.xp.HasValue) _xp = msg.xp.Value;
                    if (msg.level.HasValue) _level = msg.level.Value;
                    RefreshXP();
                    break;
                case "WorldSnapshot":
                    if (msg.snapshot != null)
                    {
                        foreach (var e in msg.snapshot.entities)
                        {
                            // is_self is nullable, so only an explicit true matches. Any self
                            // entity that lacks hp or hp_max leaves the HP bar unchanged.
                            if (e.is_self == true && e.hp.HasValue && e.hp_max.HasValue)
                            {
                                _hp = e.hp.Value;
                                _hpMax = Mathf.Max(1, e.hp_max.Value);
                                RefreshBar(hpBar, hpText, _hp, _hpMax, "HP");
                            }
                        }
                    }
                    break;
            }
        }

        private void Refresh()
        {
            RefreshBar(hpBar, hpText, _hp, _hpMax, "HP");
            RefreshBar(mpBar, mpText, _mp, _mpMax, "MP");
            RefreshBar(stBar, stText, _st, _stMax, "ST");
            RefreshXP();
        }

        private static void RefreshBar(Slider bar, TMP_Text label, int cur, int max, string prefix)
        {
            // The bar gets a ratio while the label shows raw numbers: 45 of 120 gives 0.375 and
            // "HP 45/120".
            if (bar != null) bar.value = (float)cur / max;
            if (label != null) label.text = $"{prefix} {cur}/{max}";
        }

        private void RefreshXP()
        {
            ulong nextNeeded = XpForLevel(_level + 1);
            ulong prev       = XpForLevel(_level);
            ulong span       = nextNeeded - prev;
            // XP is shown relative to the current level. For level 3 with 1250 XP: prev 900, next
            // 1600, span 700, delta 350, so the bar is at 0.5 and the text reads "Lv 3  350/700
            // XP". If XP is below prev, the cast to long makes delta negative, and it shows as 0.
            long delta = (long)(_xp - prev);
            float t = span > 0 ? Mathf.Clamp01((float)delta / span) : 1f;
            long display = System.Math.Max(0L, delta);
            if (xpBar != null) xpBar.value = t;
            if (xpText != null) xpText.text = $"Lv {_level}  {display}/{span} XP";
        }

        // Mesma fórmula do servidor: level * level * 100 (cumulativo).
        private static ulong XpForLevel(uint lv) => lv * lv * 100;
    }
}
