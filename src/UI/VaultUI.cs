/*
 * Shows the vault contents the server sends and turns drags into vault requests. A VaultUpdate
 * message from NetClient.OnMessage replaces _slots and makes sure enough VaultSlotView objects
 * exist in a four-column grid. It then redraws each one and opens the panel, and nothing redraws
 * until the next such message. Dropping an inventory drag on the window sends a deposit for
 * InventoryDrag.SourceIndex, while dragging a filled vault slot starts InventoryDrag from its
 * vaultIndex. While IsOpen is true, Update closes the panel on Escape or once the player is no
 * longer near the vault entity.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using MMORPG.Game;
using MMORPG.Network;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MMORPG.UI
{
    /// <summary>
    /// Cofre: abre com VaultUpdate (E perto do NPC do cofre) e mostra os slots.
    /// Soltar um slot do inventário aqui deposita; arrastar um slot do cofre pro
    /// inventário saca (InventorySlotView.OnDrop). Fecha com Esc, ✕ ou ao se afastar do NPC.
    /// </summary>
    public class VaultUI : MonoBehaviour, IDropHandler
    {
        public static VaultUI Instance { get; private set; }
        /// <summary>
        /// Static and set only by Show and Hide, so other code can test it without a reference;
        /// Update does nothing while it is false.
        /// </summary>
        public static bool IsOpen { get; private set; }

        private const int Columns = 4;
        private const float SlotSize = 64f;
        private const float CloseDistance = 3.5f;

        private GameObject _panel;
        private readonly List<VaultSlotView> _views = new();
        /// <summary>
        /// Holds the last slot list from the server, and view i always draws _slots[i]; _views only
        /// grows, and extra views are hidden rather than destroyed.
        /// </summary>
        private readonly List<InventorySlot> _slots = new();

        private void Awake()
        {
            Instance = this;
            Build();
            // Build must run first, since Hide and later EnsureViews use _panel; the window then
            // starts closed until a VaultUpdate arrives.
            Hide();
        }

        private void OnEnable()
        {
            if (NetClient.Instance != null) NetClient.Instance.OnMessage += OnMessage;
        }

        private void OnDisable()
        {
            if (NetClient.Instance != null) NetClient.Instance.OnMessage -= OnMessage;
        }

        private void Update()
        {
            if (!IsOpen) return;
            var kb = Keyboard.current;
            // Escape is ignored while the chat is taking text, and the return skips the distance
            // check on the frame the window closes.
            if (kb != null && !ChatUI.IsTyping && kb.escapeKey.wasPressedThisFrame) { Hide(); return; }
            // Fecha quando o jogador se afasta do NPC do cofre.
            var gm = GameManager.Instance;
            if (gm == null || !gm.SelfNear(gm.FindVaultEntity(), CloseDistance)) Hide();
        }

        private void OnMessage(ServerMessage msg)
        {
            if (msg.type != "VaultUpdate") return;
            _slots.Clear();
            // A null slot list leaves the vault empty: EnsureViews(0) hides every view and sizes
            // the panel for zero rows, 60 pixels tall.
            if (msg.slots != null) _slots.AddRange(msg.slots);
            EnsureViews(_slots.Count);
            Refresh();
            Show();
        }

        public void OnDrop(PointerEventData ev)
        {
            // In Unity, OnDrop reaches the target before OnEndDrag reaches the dragged object, so
            // the drag's source index is still set here; a negative index sends nothing, and the
            // window is redrawn only by the server's next VaultUpdate.
            int idx = InventoryDrag.SourceIndex;
            if (idx >= 0 && NetClient.Instance != null)
                NetClient.Instance.SendVaultDeposit((ushort)idx).Forget();
        }

        private void Show()
        {
            _panel.SetActive(true);
            IsOpen = true;
        }

        private void Hide()
        {
            if (_panel != null) _panel.SetActive(false);
            IsOpen = false;
        }

        private void Refresh()
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                var s = _slots[i];
                // _views has at least _slots.Count entries because EnsureViews ran with this count
                // first; a null slot draws as item 0 with quantity 0.
                PixelUI.ShowItem(_views[i].icon, _views[i].qty, s?.item_id ?? 0, s?.qty ?? 0);
            }
        }

        private void EnsureViews(int count)
        {
            for (int i = _views.Count; i < count; i++)
            {
                // Slots sit 70 pixels apart (64 plus a 6-pixel gap), filled left to right, then
                // top to bottom; slot 5 is column 1, row 1, at (86, -114).
                var pos = new Vector2(16f + (i % Columns) * (SlotSize + 6f), -44f - (i / Columns) * (SlotSize + 6f));
                var slot = PixelUI.ItemSlot(_panel.transform, $"Vault_{i}", pos, SlotSize, out var icon, out var qty);
                var view = slot.AddComponent<VaultSlotView>();
                // The index is fixed when the view is made, so a view always stands for the same
                // vault slot.
                view.vaultIndex = i;
                view.icon = icon;
                view.qty = qty;
                _views.Add(view);
            }
            for (int i = 0; i < _views.Count; i++) _views[i].gameObject.SetActive(i < count); // cofre menor: esconde as sobras
            var rt = _panel.GetComponent<RectTransform>();
            // Rounds up: 10 slots give (10 + 3) / 4 = 3 rows, so the panel becomes 312 by 270; the
            // width is always 312, the same as in Build.
            int rows = (count + Columns - 1) / Columns;
            rt.sizeDelta = new Vector2(32f + Columns * (SlotSize + 6f), 60f + rows * (SlotSize + 6f));
        }

        private void Build()
        {
            _panel = new GameObject("VaultPanel", typeof(RectTransform), typeof(Image));
            _panel.transform.SetParent(transform, false);
            // Anchored to the left edge, vertically centred and 40 pixels in; EnsureViews replaces
            // the 312 by 300 size on the first update.
            PixelUI.Place(_panel, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(40, 0), new Vector2(312, 300));
            PixelUI.MakeWindow(_panel, "VaultUI", PixelUI.FrameColor.Gold, 8f);

            var title = PixelUI.Text(_panel.transform, "Title", "COFRE", 18, TextAlignmentOptions.Center);
            title.fontStyle = FontStyles.Bold;
            PixelUI.Place(title.gameObject, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, -10), new Vector2(0, 26));
            PixelUI.CloseButton(_panel, Hide);
        }
    }

    /// <summary>Slot do cofre: arrastar pro inventário saca o item.</summary>
    public class VaultSlotView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public int vaultIndex;
        public Image icon;
        public TMP_Text qty;

        public void OnBeginDrag(PointerEventData ev)
        {
            // A nearly transparent icon is taken as an empty slot, and no drag starts from it.
            if (icon.color.a < 0.01f) return; // slot vazio
            InventoryDrag.BeginFromVault(vaultIndex, icon.sprite, icon.color, ev);
        }

        public void OnDrag(PointerEventData ev) => InventoryDrag.Move(ev);
        /// <summary>
        /// End runs whether or not any target took the drop.
        /// </summary>
        public void OnEndDrag(PointerEventData ev) => InventoryDrag.End();
    }
}
