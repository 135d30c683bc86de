/*
 * Builds a character panel entirely in code when the component wakes, then fills it from a local
 * cache of values that arrive as NetClient messages: stats, unspent and allocated stat points,
 * fame, aura and proficiency XP. Each message updates the cache and redraws the panel through
 * Refresh only while it is open; Show calls Refresh itself, so anything cached while closed
 * appears on the next open. The C key toggles the panel and Escape closes it, both ignored while
 * ChatUI reports typing. Plus buttons send a stat-allocation request, and the shown counts change
 * only when a later StatPointsUpdate message arrives.
 */
using MMORPG.Network;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MMORPG.UI
{
    public class StatsPanelUI : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it refers to the most recently woken StatsPanelUI.
        /// </summary>
        public static StatsPanelUI Instance { get; private set; }
        /// <summary>
        /// Static, so it holds one shared open flag that other code can read without a reference;
        /// Awake, Show and Hide keep it matched to the panel's active state.
        /// </summary>
        public static bool IsOpen { get; private set; }

        private RectTransform _panel;
        private TMP_Text _pointsHeader;
        /// <summary>
        /// All four six-slot arrays share one index: slot i of the stat arrays matches
        /// _statNames[i], and slot i of the proficiency arrays matches _profNames[i].
        /// </summary>
        private readonly StatRow[] _statRows = new StatRow[6];
        private readonly ProfRow[] _profRows = new ProfRow[6];
        /// <summary>
        /// Points the player has placed in each stat, as last reported by StatPointsUpdate; shown
        /// as a green "(+n)" suffix and never changed locally.
        /// </summary>
        private readonly uint[] _allocated = new uint[6];
        /// <summary>
        /// Cumulative XP per proficiency; Refresh turns it into a level and the progress within
        /// that level.
        /// </summary>
        private readonly ulong[] _profXp = new ulong[6];
        /// <summary>
        /// Stays null until a StatsUpdate carries stats, and Refresh shows 0 for every stat until
        /// then.
        /// </summary>
        private PlayerStats _stats;
        private ulong _fame;
        private ulong _aura;
        /// <summary>
        /// Controls whether plus buttons are visible and whether RequestAlloc sends anything.
        /// </summary>
        private uint _unspent;
        private TMP_Text _repText;

        private static readonly string[] _profNames = { "Espada", "Cajado", "Adaga", "Arco", "Varinha", "Desarmado" };
        /// <summary>
        /// The order must match the fullStats array built in Refresh and the byte index sent by
        /// RequestAlloc; "Res" displays the defense field.
        /// </summary>
        private static readonly string[] _statNames = { "HP", "MP", "Atk", "Dex", "Wis", "Res" };
        private static readonly Color[] _statColors =
        {
            new Color(1.00f, 0.43f, 0.43f),
            new Color(0.44f, 0.69f, 1.00f),
            new Color(1.00f, 0.78f, 0.39f),
            new Color(0.63f, 1.00f, 0.63f),
            new Color(0.82f, 0.63f, 1.00f),
            new Color(0.63f, 0.82f, 1.00f),
        };

        /// <summary>
        /// Build runs first so _panel exists before it is hidden, and the panel starts closed.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Build();
            if (_panel != null)
            {
                _panel.gameObject.SetActive(false);
            }
            IsOpen = false;
        }

        /// <summary>
        /// Subscribes only if NetClient.Instance already exists when this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            if (NetClient.Instance != null)
            {
                NetClient.Instance.OnMessage += OnMessage;
            }
        }

        /// <summary>
        /// Mirrors OnEnable so a disabled panel stops receiving messages.
        /// </summary>
        private void OnDisable()
        {
            if (NetClient.Instance != null)
            {
                NetClient.Instance.OnMessage -= OnMessage;
            }
        }

        private void Update()
        {
            var kb = Keyboard.current;
            // Keyboard.current is null when no keyboard device is present.
            if (kb == null)
            {
                return;
            }
            // Keeps a "c" typed into chat from toggling the panel.
            if (ChatUI.IsTyping)
            {
                return;
            }
            if (kb.cKey.wasPressedThisFrame)
            {
                Toggle();
            }
            else if (kb.escapeKey.wasPressedThisFrame && IsOpen)
            {
                Hide();
            }
        }

        private void Toggle()
        {
            if (IsOpen)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        private void Show()
        {
            if (_panel != null)
            {
                _panel.gameObject.SetActive(true);
            }
            IsOpen = true;
            // Needed because OnMessage skips redrawing while closed, so labels may be stale until
            // this call.
            Refresh();
        }

        private void Hide()
        {
            if (_panel != null)
            {
                _panel.gameObject.SetActive(false);
            }
            IsOpen = false;
        }

        /// <summary>
        /// Every case updates only the fields the message actually carries, so absent values keep
        /// their earlier cache, then redraws if open. Unrecognised message types are ignored.
        /// </summary>
        private void OnMessage(ServerMessage msg)
        {
            switch (msg.type)
            {
                case "StatsUpdate":
                    if (msg.stats != null)
                    {
                        _stats = msg.stats;
                    }
                    if (IsOpen)
                    {
                        Refresh();
                    }
                    break;
                case "FameUpdate":
                    if (msg.fame.HasValue)
                    {
                        _fame = msg.fame.Value;
                    }
                    if (IsOpen)
                    {
                        Refresh();
                    }
                    break;
                case "AuraUpdate":
                    if (msg.aura.HasValue)
                    {
                        _aura = msg.aura.Value;
                    }
                    if (IsOpen)
                    {
                        Refresh();
                    }
                    break;
                case "ProficienciesUpdate":
                    if (msg.proficiency_xp != null)
                    {
                        // Copies at most six entries; a shorter array leaves the remaining slots
                        // at their previous values, and extra entries are dropped.
                        for (int i = 0; i < 6 && i < msg.proficiency_xp.Length; i++)
                        {
                            _profXp[i] = msg.proficiency_xp[i];
                        }
                    }
                    if (IsOpen)
                    {
                        Refresh();
                    }
                    break;
                case "StatPointsUpdate":
                    if (msg.unspent.HasValue)
                    {
                        _unspent = msg.unspent.Value;
                    }
                    if (msg.allocated != null)
                    {
                        // Same bounded copy as for proficiency XP: a shorter array updates only
                        // the leading stats.
                        for (int i = 0; i < 6 && i < msg.allocated.Length; i++)
                        {
                            _allocated[i] = msg.allocated[i];
                        }
                    }
                    if (IsOpen)
                    {
                        Refresh();
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends the stat index as a byte. It checks _unspent locally but does not decrement it, so
        /// repeated clicks before a StatPointsUpdate each send a request. Forget discards the
        /// returned asynchronous operation without awaiting it.
        /// </summary>
        private void RequestAlloc(int statIdx)
        {
            if (NetClient.Instance == null)
            {
                return;
            }
            if (_unspent == 0)
            {
                return;
            }
            NetClient.Instance.SendAllocStatPoint((byte)statIdx).Forget();
        }

        /// <summary>
        /// Rewrites every label from the cached fields. It is called from Show and from OnMessage
        /// while open, and it reads only cached state.
        /// </summary>
        private void Refresh()
        {
            if (_pointsHeader != null)
            {
                // Highlights the header in yellow when points are available and greys it at zero.
                _pointsHeader.text = _unspent > 0
                    ? $"<color=#ffd84d>Pontos livres: {_unspent}</color>"
                    : "<color=#888>Pontos livres: 0</color>";
            }

            // Order is HP, MP, Atk, Dex, Wis, Res to line up with _statNames and _allocated; a
            // null _stats makes every row show 0.
            int[] fullStats = _stats == null
                ? null
                : new[]
                  {
                      _stats.hp_max,
                      _stats.mp_max,
                      _stats.attack_damage,
                      _stats.dex,
                      _stats.wis,
                      _stats.defense,
                  };
            for (int i = 0; i < _statRows.Length; i++)
            {
                StatRow r = _statRows[i];
                // Rows are null only if Build has not filled them.
                if (r == null)
                {
                    continue;
                }
                int fullValue = fullStats != null ? fullStats[i] : 0;
                uint alloc = _allocated[i];
                if (alloc > 0)
                {
                    // For example, hp_max 120 with 3 allocated shows "120  (+3)", with the suffix
                    // smaller and green.
                    r.valueLbl.text = $"{fullValue}  <size=11><color=#9aff9a>(+{alloc})</color></size>";
                }
                else
                {
                    r.valueLbl.text = fullValue.ToString();
                }
                // Plus buttons are all shown or all hidden together, depending only on whether any
                // unspent points remain.
                r.plusBtn.gameObject.SetActive(_unspent > 0);
            }

            if (_repText != null)
            {
                _repText.text = $"Fame  <color=#ffd84d>{_fame}</color>\n" +
                               $"Aura  <color=#b080ff>{_aura}</color>";
            }

            for (int i = 0; i < _profRows.Length; i++)
            {
                ProfRow r = _profRows[i];
                if (r == null)
                {
                    continue;
                }
                // Worked example: xp = 120 gives level 2, floor XpForLevel(2) = 50 and next floor
                // XpForLevel(3) = 150, so span = 100, into = 70, the label reads "70/100" and the
                // bar is 70% full.
                ulong xp = _profXp[i];
                int lvl = ProficiencyLevel(xp);
                ulong lvlFloor = XpForLevel(lvl);
                ulong nextFloor = XpForLevel(lvl + 1);
                // Forcing span to at least 1 avoids a divide by zero; the floors always grow with
                // level, so the guard is a fallback.
                ulong span = nextFloor > lvlFloor ? nextFloor - lvlFloor : 1;
                // into is zero when xp sits exactly on the floor.
                ulong into = xp > lvlFloor ? xp - lvlFloor : 0;
                // Clamp01 keeps the bar within 0..1. This matters at the level-100 cap, where
                // ProficiencyLevel stops rising but XP can keep growing past the next floor.
                float pct = Mathf.Clamp01((float)into / span);
                r.nameLbl.text = $"{_profNames[i]}  <size=12><color=#d0d0d0>Lv {lvl}</color></size>";
                r.xpLbl.text = $"{into}/{span}";
                // The fill is anchored from the left with zero offsets, so anchorMax.x alone sets
                // its width as a fraction of the bar background.
                r.fill.anchorMax = new Vector2(pct, 1f);
            }
        }

        /// <summary>
        /// Starts at level 1 and subtracts the cost of each next level, where going from level n to
        /// n+1 costs 50·n XP. So 0–49 XP is level 1, 50–149 is level 2 and 150–299 is level 3. The
        /// loop stops at level 100 regardless of XP left over.
        /// </summary>
        private static int ProficiencyLevel(ulong xp)
        {
            int lvl = 1;
            ulong nextThreshold = 50UL;
            ulong remaining = xp;
            while (remaining >= nextThreshold)
            {
                remaining -= nextThreshold;
                lvl++;
                nextThreshold = 50UL * (ulong)lvl;
                if (lvl >= 100)
                {
                    break;
                }
            }
            return lvl;
        }

        /// <summary>
        /// Returns the cumulative XP at which lvl begins: the sum of 50·i for i = 1..lvl−1, which
        /// equals 50·(lvl−1)·lvl/2. For example XpForLevel(3) = 50 + 100 = 150, consistent with
        /// ProficiencyLevel. Levels of 1 or below return 0.
        /// </summary>
        private static ulong XpForLevel(int lvl)
        {
            if (lvl <= 1)
            {
                return 0UL;
            }
            ulong sum = 0UL;
            for (int i = 1; i < lvl; i++)
            {
                sum += 50UL * (ulong)i;
            }
            return sum;
        }

        // ---------------------------------------------------------------
        // Build UI
        // ---------------------------------------------------------------
        private void Build()
        {
            // Creates a 440×560 window centred on this object's RectTransform. Every section below
            // is anchored to the top edge with a fixed negative y offset (title −10, points −38,
            // attributes −62, stat rows from −88, reputation −232/−252, proficiencies −306, rows
            // from −330). Resizing one section therefore means shifting the offsets of all the
            // sections below it by hand.
            var root = new GameObject("StatsPanel", typeof(RectTransform), typeof(Image));
            root.transform.SetParent(transform, false);
            _panel = root.GetComponent<RectTransform>();
            _panel.anchorMin = new Vector2(0.5f, 0.5f);
            _panel.anchorMax = new Vector2(0.5f, 0.5f);
            _panel.pivot = new Vector2(0.5f, 0.5f);
            _panel.sizeDelta = new Vector2(440, 560);
            _panel.anchoredPosition = Vector2.zero;
            // Receives the root object with a gold frame option and the value 8.
            PixelUI.MakeWindow(root, "StatsPanelUI", PixelUI.FrameColor.Gold, 8);

            // Title
            var titleObj = new GameObject("Title", typeof(RectTransform));
            titleObj.transform.SetParent(root.transform, false);
            var titleRT = titleObj.GetComponent<RectTransform>();
            titleRT.anchorMin = new Vector2(0, 1);
            titleRT.anchorMax = new Vector2(1, 1);
            titleRT.pivot = new Vector2(0.5f, 1);
            titleRT.anchoredPosition = new Vector2(0, -10);
            titleRT.sizeDelta = new Vector2(0, 28);
            var title = titleObj.AddComponent<TextMeshProUGUI>();
            title.text = "PERSONAGEM";
            title.fontSize = 20;
            title.fontStyle = FontStyles.Bold;
            title.alignment = TextAlignmentOptions.Center;
            title.color = new Color(0.85f, 0.80f, 1.00f);
            // Turning off raycastTarget on text lets clicks reach the controls underneath; the
            // same is done for every label in the panel.
            title.raycastTarget = false;

            // Close X
            var closeObj = new GameObject("CloseBtn", typeof(RectTransform), typeof(Image), typeof(Button));
            closeObj.transform.SetParent(root.transform, false);
            var closeRT = closeObj.GetComponent<RectTransform>();
            closeRT.anchorMin = new Vector2(1, 1);
            closeRT.anchorMax = new Vector2(1, 1);
            closeRT.pivot = new Vector2(1, 1);
            closeRT.anchoredPosition = new Vector2(-6, -6);
            closeRT.sizeDelta = new Vector2(26, 26);
            closeObj.GetComponent<Image>().color = new Color(0.70f, 0.20f, 0.20f, 0.9f);
            var closeInner = new GameObject("X", typeof(RectTransform));
            closeInner.transform.SetParent(closeObj.transform, false);
            var closeInnerRT = closeInner.GetComponent<RectTransform>();
            closeInnerRT.anchorMin = Vector2.zero;
            closeInnerRT.anchorMax = Vector2.one;
            closeInnerRT.offsetMin = closeInnerRT.offsetMax = Vector2.zero;
            var closeText = closeInner.AddComponent<TextMeshProUGUI>();
            closeText.text = "✕";
            closeText.fontSize = 14;
            closeText.alignment = TextAlignmentOptions.Center;
            closeText.raycastTarget = false;
            // Clicking the close button takes the same path as Escape.
            closeObj.GetComponent<Button>().onClick.AddListener(() => Hide());

            // Points counter
            var pointsObj = new GameObject("PointsHeader", typeof(RectTransform));
            pointsObj.transform.SetParent(root.transform, false);
            var pointsRT = pointsObj.GetComponent<RectTransform>();
            pointsRT.anchorMin = new Vector2(0, 1);
            pointsRT.anchorMax = new Vector2(1, 1);
            pointsRT.pivot = new Vector2(0.5f, 1);
            pointsRT.anchoredPosition = new Vector2(0, -38);
            // With stretched horizontal anchors, a width delta of −20 insets the text 10 px from
            // each side.
            pointsRT.sizeDelta = new Vector2(-20, 20);
            _pointsHeader = pointsObj.AddComponent<TextMeshProUGUI>();
            _pointsHeader.fontSize = 14;
            _pointsHeader.alignment = TextAlignmentOptions.Center;
            _pointsHeader.fontStyle = FontStyles.Bold;
            _pointsHeader.raycastTarget = false;

            // Stat grid header
            BuildStatsGrid(root.transform);

            // Reputation row
            var repHdrObj = new GameObject("RepHeader", typeof(RectTransform));
            repHdrObj.transform.SetParent(root.transform, false);
            var repHdrRT = repHdrObj.GetComponent<RectTransform>();
            repHdrRT.anchorMin = new Vector2(0, 1);
            repHdrRT.anchorMax = new Vector2(1, 1);
            repHdrRT.pivot = new Vector2(0, 1);
            repHdrRT.anchoredPosition = new Vector2(16, -232);
            repHdrRT.sizeDelta = new Vector2(-20, 18);
            var repHdr = repHdrObj.AddComponent<TextMeshProUGUI>();
            repHdr.text = "Reputação";
            repHdr.fontSize = 13;
            repHdr.fontStyle = FontStyles.Bold;
            repHdr.color = new Color(1, 1, 1, 0.7f);
            repHdr.raycastTarget = false;

            var repObj = new GameObject("RepBody", typeof(RectTransform));
            repObj.transform.SetParent(root.transform, false);
            var repRT = repObj.GetComponent<RectTransform>();
            repRT.anchorMin = new Vector2(0, 1);
            repRT.anchorMax = new Vector2(1, 1);
            repRT.pivot = new Vector2(0, 1);
            repRT.anchoredPosition = new Vector2(16 + 8, -252);
            repRT.sizeDelta = new Vector2(-30, 44);
            _repText = repObj.AddComponent<TextMeshProUGUI>();
            _repText.fontSize = 14;
            _repText.color = new Color(1, 1, 1, 0.95f);
            _repText.raycastTarget = false;

            // Proficiency header
            var profHdrObj = new GameObject("ProfHeader", typeof(RectTransform));
            profHdrObj.transform.SetParent(root.transform, false);
            var profHdrRT = profHdrObj.GetComponent<RectTransform>();
            profHdrRT.anchorMin = new Vector2(0, 1);
            profHdrRT.anchorMax = new Vector2(1, 1);
            profHdrRT.pivot = new Vector2(0, 1);
            profHdrRT.anchoredPosition = new Vector2(16, -306);
            profHdrRT.sizeDelta = new Vector2(-20, 18);
            var profHdr = profHdrObj.AddComponent<TextMeshProUGUI>();
            profHdr.text = "Proficiências";
            profHdr.fontSize = 13;
            profHdr.fontStyle = FontStyles.Bold;
            profHdr.color = new Color(1, 1, 1, 0.7f);
            profHdr.raycastTarget = false;

            // Proficiency rows
            for (int i = 0; i < 6; i++)
            {
                // The row index matches _profNames and _profXp; labels stay empty until the first
                // Refresh.
                _profRows[i] = BuildProfRow(root.transform, i);
            }
        }

        /// <summary>
        /// Lays out the six stat rows as two columns of three: i / 3 picks the column and i % 3 the
        /// row. For example i = 4 is column 1, row 1, giving x = 16 + 200 + 4 = 220 and y = −88 −
        /// 30 = −118. The right column then ends at 420 of the 440 px width.
        /// </summary>
        private void BuildStatsGrid(Transform parent)
        {
            var hdrObj = new GameObject("StatsHeader", typeof(RectTransform));
            hdrObj.transform.SetParent(parent, false);
            var hdrRT = hdrObj.GetComponent<RectTransform>();
            hdrRT.anchorMin = new Vector2(0, 1);
            hdrRT.anchorMax = new Vector2(1, 1);
            hdrRT.pivot = new Vector2(0, 1);
            hdrRT.anchoredPosition = new Vector2(16, -62);
            hdrRT.sizeDelta = new Vector2(-20, 18);
            var hdr = hdrObj.AddComponent<TextMeshProUGUI>();
            hdr.text = "Atributos";
            hdr.fontSize = 13;
            hdr.fontStyle = FontStyles.Bold;
            hdr.color = new Color(1, 1, 1, 0.7f);
            hdr.raycastTarget = false;

            float rowH = 30;
            float colW = 200;
            for (int i = 0; i < 6; i++)
            {
                int col = i / 3;
                int row = i % 3;
                float x = 16 + col * colW + col * 4; // small gap between columns
                float y = -88 - row * rowH;
                _statRows[i] = BuildStatRow(parent, i, x, y, colW);
            }
        }

        /// <summary>
        /// Each row is split horizontally into name (0–40%), value (40–82%) and plus button
        /// (82–100%), positioned absolutely from the panel's top-left corner. The value label is
        /// left empty for Refresh to fill.
        /// </summary>
        private StatRow BuildStatRow(Transform parent, int index, float x, float y, float width)
        {
            var rowObj = new GameObject("Stat_" + _statNames[index], typeof(RectTransform));
            rowObj.transform.SetParent(parent, false);
            var rowRT = rowObj.GetComponent<RectTransform>();
            rowRT.anchorMin = new Vector2(0, 1);
            rowRT.anchorMax = new Vector2(0, 1);
            rowRT.pivot = new Vector2(0, 1);
            rowRT.anchoredPosition = new Vector2(x, y);
            rowRT.sizeDelta = new Vector2(width, 26);

            var nameObj = new GameObject("Name", typeof(RectTransform));
            nameObj.transform.SetParent(rowObj.transform, false);
            var nameRT = nameObj.GetComponent<RectTransform>();
            nameRT.anchorMin = new Vector2(0, 0);
            nameRT.anchorMax = new Vector2(0.4f, 1);
            nameRT.offsetMin = Vector2.zero;
            nameRT.offsetMax = Vector2.zero;
            var nameLabel = nameObj.AddComponent<TextMeshProUGUI>();
            nameLabel.text = _statNames[index];
            nameLabel.fontSize = 14;
            nameLabel.alignment = TextAlignmentOptions.MidlineLeft;
            nameLabel.color = _statColors[index];
            nameLabel.fontStyle = FontStyles.Bold;
            nameLabel.raycastTarget = false;

            var valObj = new GameObject("Value", typeof(RectTransform));
            valObj.transform.SetParent(rowObj.transform, false);
            var valRT = valObj.GetComponent<RectTransform>();
            valRT.anchorMin = new Vector2(0.4f, 0);
            valRT.anchorMax = new Vector2(0.82f, 1);
            valRT.offsetMin = Vector2.zero;
            valRT.offsetMax = Vector2.zero;
            var valLabel = valObj.AddComponent<TextMeshProUGUI>();
            valLabel.fontSize = 14;
            valLabel.alignment = TextAlignmentOptions.MidlineLeft;
            valLabel.color = new Color(1, 1, 1, 0.95f);
            valLabel.raycastTarget = false;

            var plusObj = new GameObject("Plus", typeof(RectTransform), typeof(Image), typeof(Button));
            plusObj.transform.SetParent(rowObj.transform, false);
            var plusRT = plusObj.GetComponent<RectTransform>();
            plusRT.anchorMin = new Vector2(0.82f, 0.1f);
            plusRT.anchorMax = new Vector2(1f, 0.9f);
            plusRT.offsetMin = new Vector2(0, 0);
            plusRT.offsetMax = new Vector2(-2, 0);
            plusObj.GetComponent<Image>().color = new Color(0.15f, 0.55f, 0.20f, 0.9f);
            var plusLabel = new GameObject("Lbl", typeof(RectTransform));
            plusLabel.transform.SetParent(plusObj.transform, false);
            var plusLabelRT = plusLabel.GetComponent<RectTransform>();
            plusLabelRT.anchorMin = Vector2.zero;
            plusLabelRT.anchorMax = Vector2.one;
            plusLabelRT.offsetMin = plusLabelRT.offsetMax = Vector2.zero;
            var plusText = plusLabel.AddComponent<TextMeshProUGUI>();
            plusText.text = "+";
            plusText.fontSize = 18;
            plusText.fontStyle = FontStyles.Bold;
            plusText.alignment = TextAlignmentOptions.Center;
            plusText.color = Color.white;
            plusText.raycastTarget = false;
            // index is this method's parameter, so each button's closure keeps its own stat index
            // rather than a shared loop variable.
            plusObj.GetComponent<Button>().onClick.AddListener(() => RequestAlloc(index));

            // Only the parts Refresh changes are kept; the name label and its colour are fixed at
            // build time.
            return new StatRow
            {
                valueLbl = valLabel,
                plusBtn = plusObj.GetComponent<Button>(),
            };
        }

        /// <summary>
        /// Stacks rows 26 px apart from y = −330, each 22 px tall, which leaves a 4 px gap; row 5
        /// ends at −482 inside the 560 px panel. The name label is text-only until Refresh writes
        /// the name and level.
        /// </summary>
        private ProfRow BuildProfRow(Transform parent, int index)
        {
            float rowH = 26;
            float y = -330 - index * rowH;
            var rowObj = new GameObject($"ProfRow_{index}", typeof(RectTransform));
            rowObj.transform.SetParent(parent, false);
            var rowRT = rowObj.GetComponent<RectTransform>();
            rowRT.anchorMin = new Vector2(0, 1);
            rowRT.anchorMax = new Vector2(1, 1);
            rowRT.pivot = new Vector2(0.5f, 1);
            rowRT.anchoredPosition = new Vector2(0, y);
            rowRT.sizeDelta = new Vector2(-20, rowH - 4);

            var nameObj = new GameObject("Name", typeof(RectTransform));
            nameObj.transform.SetParent(rowObj.transform, false);
            var nameRT = nameObj.GetComponent<RectTransform>();
            nameRT.anchorMin = new Vector2(0, 0);
            nameRT.anchorMax = new Vector2(0.35f, 1);
            nameRT.offsetMin = new Vector2(8, 0);
            nameRT.offsetMax = Vector2.zero;
            var nameLabel = nameObj.AddComponent<TextMeshProUGUI>();
            nameLabel.fontSize = 13;
            nameLabel.alignment = TextAlignmentOptions.MidlineLeft;
            nameLabel.color = new Color(1, 1, 1, 0.95f);
            nameLabel.raycastTarget = false;

            var barBgObj = new GameObject("BarBg", typeof(RectTransform), typeof(Image));
            barBgObj.transform.SetParent(rowObj.transform, false);
            var barBgRT = barBgObj.GetComponent<RectTransform>();
            barBgRT.anchorMin = new Vector2(0.35f, 0.15f);
            barBgRT.anchorMax = new Vector2(0.78f, 0.85f);
            barBgRT.offsetMin = barBgRT.offsetMax = Vector2.zero;
            barBgObj.GetComponent<Image>().color = new Color(1, 1, 1, 0.08f);
            var fillObj = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fillObj.transform.SetParent(barBgObj.transform, false);
            var fillRT = fillObj.GetComponent<RectTransform>();
            fillRT.anchorMin = new Vector2(0, 0);
            // anchorMax.x starts at 0, so the fill has no width until Refresh sets it.
            fillRT.anchorMax = new Vector2(0, 1);
            // Zero offsets make the fill's width depend only on its anchors, which is what Refresh
            // relies on.
            fillRT.offsetMin = fillRT.offsetMax = Vector2.zero;
            fillObj.GetComponent<Image>().color = new Color(0.40f, 0.90f, 0.50f, 0.85f);

            var xpObj = new GameObject("Xp", typeof(RectTransform));
            xpObj.transform.SetParent(rowObj.transform, false);
            var xpRT = xpObj.GetComponent<RectTransform>();
            xpRT.anchorMin = new Vector2(0.78f, 0);
            xpRT.anchorMax = new Vector2(1, 1);
            // A 4 px inset on each side keeps the right-aligned XP text off the bar and the panel
            // edge.
            xpRT.offsetMin = new Vector2(4, 0);
            xpRT.offsetMax = new Vector2(-4, 0);
            var xpLabel = xpObj.AddComponent<TextMeshProUGUI>();
            xpLabel.fontSize = 10;
            xpLabel.alignment = TextAlignmentOptions.MidlineRight;
            xpLabel.color = new Color(1, 1, 1, 0.7f);
            xpLabel.raycastTarget = false;

            return new ProfRow
            {
                nameLbl = nameLabel,
                xpLbl = xpLabel,
                fill = fillRT,
            };
        }

        /// <summary>
        /// Holds references to the two per-stat widgets that Refresh updates.
        /// </summary>
        private class StatRow
        {
            public TMP_Text valueLbl;
            public Button plusBtn;
        }

        /// <summary>
        /// Holds references to the per-proficiency widgets that Refresh updates: the name-and-level
        /// label, the XP label and the bar fill.
        /// </summary>
        private class ProfRow
        {
            public TMP_Text nameLbl;
            public TMP_Text xpLbl;
            public RectTransform fill;
        }
    }
}
