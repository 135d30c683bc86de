using System.Collections.Generic;
using MMORPG.Network;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

namespace MMORPG.UI
{
    /// <summary>
    /// Painel da party: mostra convites e membros ativos.
    /// Escuta PartyInviteReceived e PartyUpdate do servidor.
    /// </summary>
    public class PartyUI : MonoBehaviour
    {
        public static PartyUI Instance { get; private set; }

        // Membros SEMPRE GARANTIDOS via server snapshots.
        private static readonly HashSet<string> _members = new();
        /// <summary>
        /// The set is static, so it outlives any PartyUI instance and is shared by all of them.
        /// Each PartyUpdate replaces it wholesale. Members exposes the live set rather than a copy,
        /// so readers see later changes.
        /// </summary>
        public static IReadOnlyCollection<string> Members => _members;
        /// <summary>
        /// Null or empty names are never members. The lookup uses the default string comparer,
        /// which is ordinal and case-sensitive.
        /// </summary>
        public static bool IsMember(string name) => !string.IsNullOrEmpty(name) && _members.Contains(name);

        private RectTransform _listPanel;
        private Transform _listContent;
        private TMP_Text _headerText;
        private Button _leaveBtn;

        private RectTransform _invitePanel;
        private TMP_Text _inviteText;
        private string _pendingInviter;

        private void Awake()
        {
            // Only the last PartyUI to wake stays referenced here.
            Instance = this;
            BuildListPanel();
            BuildInvitePanel();
            // The panels must be built before hiding them, because the Hide methods do nothing
            // while their panel is null. HideInvite also clears _pendingInviter.
            HideList();
            HideInvite();
        }

        private void OnEnable()
        {
            // The subscription happens only here. If NetClient is created after this component is
            // enabled, no messages arrive until it is disabled and enabled again.
            if (NetClient.Instance != null) NetClient.Instance.OnMessage += OnMessage;
        }

        private void OnDisable()
        {
            // Mirrors OnEnable, so a disabled panel stops reacting to invites and updates.
            if (NetClient.Instance != null) NetClient.Instance.OnMessage -= OnMessage;
        }

        private void Update()
        {
            var kb = Keyboard.current;
            if (kb == null) return;
            // ESC declines only while the invite panel is showing and the chat is not being typed
            // in. This keeps ESC pressed inside the chat box from rejecting the invite.
            if (_invitePanel != null && _invitePanel.gameObject.activeSelf && kb.escapeKey.wasPressedThisFrame)
            {
                if (!ChatUI.IsTyping) OnDecline();
            }
        }

        private void OnMessage(ServerMessage msg)
        {
            switch (msg.type)
            {
                case "PartyInviteReceived":
                    // A missing sender shows as "?". A new invite overwrites the pending one, so
                    // only the latest inviter is kept.
                    _pendingInviter = msg.from ?? "?";
                    if (_inviteText != null) _inviteText.text = $"<b>{_pendingInviter}</b> te convidou para uma party.";
                    ShowInvite();
                    ChatUI.AppendSystem($"Convite de party de {_pendingInviter} (ESC para recusar).");
                    break;
                case "PartyUpdate":
                    // Clearing first makes each update a full snapshot, so anyone absent from it
                    // is dropped. A null list empties the party and hides the panel. Duplicate
                    // names collapse into one entry.
                    _members.Clear();
                    if (msg.members != null) foreach (var m in msg.members) _members.Add(m);
                    RefreshList();
                    break;
            }
        }

        private void ShowInvite() { if (_invitePanel != null) _invitePanel.gameObject.SetActive(true); }
        private void HideInvite() { if (_invitePanel != null) _invitePanel.gameObject.SetActive(false); _pendingInviter = null; }

        private void HideList() { if (_listPanel != null) _listPanel.gameObject.SetActive(false); }
        private void ShowList() { if (_listPanel != null) _listPanel.gameObject.SetActive(true); }

        private void RefreshList()
        {
            if (_listContent == null) return;
            // Destroy is deferred until the end of the frame, so the old rows stay in the
            // hierarchy this frame alongside the new ones.
            for (int i = _listContent.childCount - 1; i >= 0; i--)
                Destroy(_listContent.GetChild(i).gameObject);

            // An empty party hides the whole panel, including the leave button.
            if (_members.Count == 0) { HideList(); return; }

            // For example, three members show "Party (3)".
            if (_headerText != null) _headerText.text = $"Party ({_members.Count})";

            // HashSet enumeration order is not guaranteed to match the order the server sent.
            foreach (var name in _members)
            {
                var item = new GameObject("Member_" + name, typeof(RectTransform));
                item.transform.SetParent(_listContent, false);
                var rt = item.GetComponent<RectTransform>();
                // Width 0 is fine because the layout group controls child width. The height of 20
                // is kept because childControlHeight is false.
                rt.sizeDelta = new Vector2(0, 20);

                var t = item.AddComponent<TextMeshProUGUI>();
                t.text = $"<color=#88ff88>●</color> {name}";
                t.fontSize = 13;
                t.color = new Color(1f, 1f, 1f, 0.95f);
                t.alignment = TextAlignmentOptions.MidlineLeft;
                t.raycastTarget = false;
            }
            ShowList();
        }

        /// <summary>
        /// Accept and Decline hide the invite immediately. The send is not awaited, so the panel
        /// closes whatever the outcome, even with no NetClient.
        /// </summary>
        private void OnAccept() { if (NetClient.Instance != null) NetClient.Instance.SendPartyAccept().Forget(); HideInvite(); }
        private void OnDecline() { if (NetClient.Instance != null) NetClient.Instance.SendPartyDecline().Forget(); HideInvite(); }
        /// <summary>
        /// Leaving does not touch _members. The list changes only when the server sends a
        /// PartyUpdate.
        /// </summary>
        private void OnLeave() { if (NetClient.Instance != null) NetClient.Instance.SendPartyLeave().Forget(); }

        // ---------------- BUILD ----------------

        private void BuildListPanel()
        {
            var panel = new GameObject("PartyListPanel", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(transform, false);
            _listPanel = panel.GetComponent<RectTransform>();
            _listPanel.anchorMin = _listPanel.anchorMax = new Vector2(0, 1);
            _listPanel.pivot = new Vector2(0, 1);
            // Anchored at the top-left: 10 px in from the left and 128 px down from the top.
            _listPanel.anchoredPosition = new Vector2(10, -128);
            _listPanel.sizeDelta = new Vector2(200, 160);

            // MakeWindow puts its Bg child at sibling index 0, so it draws behind the header,
            // content and button added below.
            PixelUI.MakeWindow(panel, "PartyListUI", PixelUI.FrameColor.Gold, 8f);

            // Header
            var header = new GameObject("Header", typeof(RectTransform));
            header.transform.SetParent(panel.transform, false);
            var hrt = header.GetComponent<RectTransform>();
            hrt.anchorMin = new Vector2(0, 1); hrt.anchorMax = new Vector2(1, 1);
            hrt.pivot = new Vector2(0.5f, 1);
            hrt.anchoredPosition = new Vector2(0, -4);
            hrt.sizeDelta = new Vector2(0, 22);
            _headerText = header.AddComponent<TextMeshProUGUI>();
            _headerText.text = "Party";
            _headerText.fontSize = 14;
            _headerText.fontStyle = FontStyles.Bold;
            _headerText.alignment = TextAlignmentOptions.Center;
            _headerText.color = new Color(0.7f, 1f, 0.8f);
            _headerText.raycastTarget = false;

            // Content
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(panel.transform, false);
            var crt = content.GetComponent<RectTransform>();
            crt.anchorMin = new Vector2(0, 0); crt.anchorMax = new Vector2(1, 1);
            // The 34 px bottom inset clears the leave button (4 + 24 = 28, plus a 6 px gap). The
            // 28 px top inset clears the header (4 + 22 = 26, plus 2). That leaves 160 − 34 − 28 =
            // 98 px of rows.
            crt.offsetMin = new Vector2(8, 34); crt.offsetMax = new Vector2(-8, -28);
            var vlg = content.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = 2;
            vlg.childControlWidth = true;
            // Rows keep their own 20 px height with 2 px spacing. Four rows fit (4·20 + 3·2 = 86),
            // while a fifth would need 108 px and overflow the 98 px area.
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            _listContent = content.transform;

            // Leave button at bottom
            var btn = new GameObject("LeaveBtn", typeof(RectTransform), typeof(Image), typeof(Button));
            btn.transform.SetParent(panel.transform, false);
            var brt = btn.GetComponent<RectTransform>();
            brt.anchorMin = new Vector2(0, 0); brt.anchorMax = new Vector2(1, 0);
            brt.pivot = new Vector2(0.5f, 0);
            brt.anchoredPosition = new Vector2(0, 4);
            // With stretched anchors, a −16 width makes the button 184 px wide, inset 8 px on each
            // side.
            brt.sizeDelta = new Vector2(-16, 24);
            var bimg = btn.GetComponent<Image>();
            bimg.color = new Color(0.55f, 0.15f, 0.15f, 0.9f);

            var lbl = new GameObject("Lbl", typeof(RectTransform));
            lbl.transform.SetParent(btn.transform, false);
            var lrt = lbl.GetComponent<RectTransform>();
            lrt.anchorMin = Vector2.zero; lrt.anchorMax = Vector2.one;
            lrt.offsetMin = lrt.offsetMax = Vector2.zero;
            var t = lbl.AddComponent<TextMeshProUGUI>();
            t.text = "Sair da Party"; t.fontSize = 12; t.alignment = TextAlignmentOptions.Center;
            t.color = Color.white; t.raycastTarget = false;

            _leaveBtn = btn.GetComponent<Button>();
            _leaveBtn.onClick.AddListener(OnLeave);
        }

        private void BuildInvitePanel()
        {
            var panel = new GameObject("PartyInvitePanel", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(transform, false);
            _invitePanel = panel.GetComponent<RectTransform>();
            _invitePanel.anchorMin = _invitePanel.anchorMax = new Vector2(0.5f, 0.5f);
            _invitePanel.pivot = new Vector2(0.5f, 0.5f);
            // Centered on screen, 120 px above the middle.
            _invitePanel.anchoredPosition = new Vector2(0, 120);
            _invitePanel.sizeDelta = new Vector2(340, 120);

            PixelUI.MakeWindow(panel, "PartyInviteUI", PixelUI.FrameColor.Gold, 8f);

            var title = new GameObject("Title", typeof(RectTransform));
            title.transform.SetParent(panel.transform, false);
            var trt = title.GetComponent<RectTransform>();
            trt.anchorMin = new Vector2(0, 1); trt.anchorMax = new Vector2(1, 1);
            trt.pivot = new Vector2(0.5f, 1);
            trt.anchoredPosition = new Vector2(0, -8);
            trt.sizeDelta = new Vector2(0, 22);
            var ttext = title.AddComponent<TextMeshProUGUI>();
            ttext.text = "CONVITE DE PARTY";
            ttext.fontSize = 14;
            ttext.fontStyle = FontStyles.Bold;
            ttext.alignment = TextAlignmentOptions.Center;
            ttext.color = new Color(0.7f, 1f, 0.8f);
            ttext.raycastTarget = false;

            var msg = new GameObject("Msg", typeof(RectTransform));
            msg.transform.SetParent(panel.transform, false);
            var mrt = msg.GetComponent<RectTransform>();
            mrt.anchorMin = new Vector2(0, 0); mrt.anchorMax = new Vector2(1, 1);
            // The message sits between the buttons (8 + 28 = 36 px from the bottom, plus a gap)
            // and the title (8 + 22 = 30 px from the top, plus a gap).
            mrt.offsetMin = new Vector2(10, 40); mrt.offsetMax = new Vector2(-10, -32);
            _inviteText = msg.AddComponent<TextMeshProUGUI>();
            _inviteText.fontSize = 14;
            _inviteText.alignment = TextAlignmentOptions.Center;
            _inviteText.color = new Color(1f, 1f, 1f, 0.95f);
            _inviteText.raycastTarget = false;

            var accept = new GameObject("AcceptBtn", typeof(RectTransform), typeof(Image), typeof(Button));
            accept.transform.SetParent(panel.transform, false);
            var arect = accept.GetComponent<RectTransform>();
            arect.anchorMin = new Vector2(0, 0); arect.anchorMax = new Vector2(0.5f, 0);
            arect.pivot = new Vector2(0, 0);
            arect.anchoredPosition = new Vector2(10, 8);
            // Anchored to the left half (170 of 340 px) with a left pivot: width 170 − 14 = 156,
            // spanning x 10..166.
            arect.sizeDelta = new Vector2(-14, 28);
            var aimg = accept.GetComponent<Image>();
            aimg.color = new Color(0.2f, 0.55f, 0.25f, 0.9f);

            var aLbl = new GameObject("Lbl", typeof(RectTransform));
            aLbl.transform.SetParent(accept.transform, false);
            var arrt = aLbl.GetComponent<RectTransform>();
            arrt.anchorMin = Vector2.zero; arrt.anchorMax = Vector2.one;
            arrt.offsetMin = arrt.offsetMax = Vector2.zero;
            var at = aLbl.AddComponent<TextMeshProUGUI>();
            at.text = "Aceitar"; at.fontSize = 14; at.fontStyle = FontStyles.Bold;
            at.alignment = TextAlignmentOptions.Center; at.color = Color.white; at.raycastTarget = false;

            accept.GetComponent<Button>().onClick.AddListener(OnAccept);

            var decline = new GameObject("DeclineBtn", typeof(RectTransform), typeof(Image), typeof(Button));
            decline.transform.SetParent(panel.transform, false);
            var drect = decline.GetComponent<RectTransform>();
            drect.anchorMin = new Vector2(0.5f, 0); drect.anchorMax = new Vector2(1, 0);
            drect.pivot = new Vector2(0, 0);
            // Starts at 170 + 4 = 174 and is 156 px wide, ending at 330, which leaves a 10 px
            // right margin matching Accept's left margin.
            drect.anchoredPosition = new Vector2(4, 8);
            drect.sizeDelta = new Vector2(-14, 28);
            var dimg = decline.GetComponent<Image>();
            dimg.color = new Color(0.55f, 0.2f, 0.2f, 0.9f);

            var dLbl = new GameObject("Lbl", typeof(RectTransform));
            dLbl.transform.SetParent(decline.transform, false);
            var drrt = dLbl.GetComponent<RectTransform>();
            drrt.anchorMin = Vector2.zero; drrt.anchorMax = Vector2.one;
            drrt.offsetMin = drrt.offsetMax = Vector2.zero;
            var dt = dLbl.AddComponent<TextMeshProUGUI>();
            dt.text = "Recusar"; dt.fontSize = 14; dt.fontStyle = FontStyles.Bold;
            dt.alignment = TextAlignmentOptions.Center; dt.color = Color.white; dt.raycastTarget = false;

            decline.GetComponent<Button>().onClick.AddListener(OnDecline);
        }
    }
}
