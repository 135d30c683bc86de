/*
 * Runs the client-side inventory window. It builds a 24-slot grid and three equipment slots in
 * code, keeps the server's slot list and equipment from NetClient messages, and redraws icons,
 * quantities and the gold total from that copy. Player actions never edit the cached data
 * directly. Dragging, dropping on equipment and shift-clicking only send swap, equip, use or
 * deposit requests, or hand the slot to ShopUI, and the grid changes when the server's next
 * InventoryUpdate or StatsUpdate arrives. InventoryDrag keeps one static ghost in Current that
 * records where a drag began, and the drop handlers read it to choose which request to send.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using MMORPG.Network;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MMORPG.UI
{
    /// <summary>Inventário do jogador: grade 6x4 com drag-and-drop entre slots,
    /// painel de equipamento e shift+clique para depositar, vender, usar ou equipar. Atualiza ao vivo com InventoryUpdate.</summary>
    public class InventoryUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the component that woke most recently wins. Static so the slot views
        /// and other windows can reach the inventory without a reference.
        /// </summary>
        public static InventoryUI Instance { get; private set; }
        /// <summary>
        /// Static, so other code can check whether the window is visible. Only Show and Hide change
        /// it.
        /// </summary>
        public static bool IsOpen { get; private set; }

        [SerializeField] private GameObject root;
        [SerializeField] private Transform grid;
        [SerializeField] private TMP_Text goldText;
        [SerializeField] private Transform equipGrid;

        /// <summary>
        /// Grid position i is both the view index and the server slot index sent in requests, so
        /// the layout order must match the server's slot order.
        /// </summary>
        private const int SlotCount = 24; // 6 colunas x 4 linhas
        private const int Columns = 6;
        /// <summary>
        /// Slots are 84 px with an 8 px gap, which is hard-coded as 8f in the position maths. The
        /// window edge uses Padding, also 8 px.
        /// </summary>
        private const float SlotSize = 84f;
        private const float Padding = 8f;

        /// <summary>
        /// The last slot list received from the server. It can be shorter than SlotCount, and any
        /// view past its end is drawn empty.
        /// </summary>
        private readonly List<InventorySlot> _cache = new();
        private readonly List<InventorySlotView> _views = new();
        private readonly Dictionary<string, EquipSlotView> _equipViews = new();
        /// <summary>
        /// This order sets the top-to-bottom order of the equipment column and the keys of
        /// _equipViews. The switch in RefreshEquip must use the same names.
        /// </summary>
        private static readonly string[] _equipNames = { "Weapon", "Armor", "Ring" };
        /// <summary>
        /// One white square sprite, created lazily and shared by all slots and instances. It is
        /// tinted through Image.color.
        /// </summary>
        private static Sprite _slotSprite;
        /// <summary>
        /// Null until the first StatsUpdate that carries equipment. Until then every equipment slot
        /// shows as empty.
        /// </summary>
        private Equipment _equipment;

        private void Awake()
        {
            Instance = this;
            if (root != null) PixelUI.MakeWindow(root, "InventoryUI", PixelUI.FrameColor.Gold, 8f);
        }

        private void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so disabling and re-enabling never leaves
            // two handlers on the event.
            if (NetClient.Instance != null) NetClient.Instance.OnMessage += OnMessage;
            // Both builders return early once their views exist, so a repeated OnEnable never
            // duplicates slots. Hide runs last, so the window always starts closed.
            BuildSlots();
            BuildEquipSlots();
            Hide();
        }

        private void OnDisable()
        {
            if (NetClient.Instance != null) NetClient.Instance.OnMessage -= OnMessage;
        }

        private void Update()
        {
            var kb = Keyboard.current;
            if (kb == null) return;
            // Skips input while chat has focus, so typing the letter i in a message does not
            // toggle the inventory.
            if (ChatUI.IsTyping) return;
            if (kb.iKey.wasPressedThisFrame) Toggle();
            else if (kb.escapeKey.wasPressedThisFrame && IsOpen) Hide();
        }

        private void Toggle()
        {
            if (IsOpen) Hide();
            else Show();
        }

        private void Show()
        {
            if (root != null) root.SetActive(true);
            IsOpen = true;
            // A redraw is needed on open because InventoryUpdate skips the grid while the window
            // is closed.
            Refresh();
        }

        private void Hide()
        {
            if (root != null) root.SetActive(false);
            IsOpen = false;
            // Closes any tooltip left open by a slot the pointer was over.
            TooltipUI.Instance?.Hide();
        }

        private void BuildSlots()
        {
            // An unassigned grid builds nothing, and every later Refresh loop then runs zero
            // times.
            if (grid == null || _views.Count > 0) return;
            if (_slotSprite == null) _slotSprite = MakeSquareSprite();
            for (int i = 0; i < SlotCount; i++)
            {
                // Example: i = 13 gives col 1 and row 2, so the slot sits at x = 8 + 1·92 = 100
                // and y = -(8 + 2·92) = -192 from the top-left anchor.
                int col = i % Columns;
                int row = i / Columns;

                // Fundo do slot (borda + cor)
                var slot = new GameObject($"Slot_{i}", typeof(RectTransform), typeof(Image));
                slot.transform.SetParent(grid, false);
                var bgRt = slot.GetComponent<RectTransform>();
                bgRt.anchorMin = new Vector2(0, 1);
                bgRt.anchorMax = new Vector2(0, 1);
                bgRt.pivot = new Vector2(0, 1);
                bgRt.sizeDelta = new Vector2(SlotSize, SlotSize);
                bgRt.anchoredPosition = new Vector2(Padding + col * (SlotSize + 8f), -(Padding + row * (SlotSize + 8f)));
                var bg = slot.GetComponent<Image>();
                bg.sprite = _slotSprite;
                // Translucent black background. The background Image is the raycast target that
                // receives the slot's pointer events.
                bg.color = new Color(0f, 0f, 0f, 0.4f);

                // Ícone do item (criado como filho do slot)
                var iconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                iconGo.transform.SetParent(slot.transform, false);
                var iRt = iconGo.GetComponent<RectTransform>();
                iRt.anchorMin = new Vector2(0, 0);
                iRt.anchorMax = new Vector2(1, 1);
                // Insets the icon 8 px on every side, leaving a 68×68 area inside the 84 px slot.
                iRt.offsetMin = new Vector2(8, 8);
                iRt.offsetMax = new Vector2(-8, -8);
                var icon = iconGo.GetComponent<Image>();
                icon.sprite = _slotSprite;
                // Alpha 0 marks an empty slot. OnBeginDrag tests alpha below 0.01 to refuse
                // dragging empty slots, so Refresh must keep this convention.
                icon.color = new Color(1, 1, 1, 0f);
                // With raycasts off, clicks and drops pass through the icon and text to the slot
                // background, where InventorySlotView sits.
                icon.raycastTarget = false;

                // Quantidade (criado como filho do slot)
                var qtyGo = new GameObject("Qty", typeof(RectTransform));
                qtyGo.transform.SetParent(slot.transform, false);
                var qRt = qtyGo.GetComponent<RectTransform>();
                qRt.anchorMin = new Vector2(0, 0);
                qRt.anchorMax = new Vector2(1, 0);
                qRt.pivot = new Vector2(1, 0);
                qRt.offsetMin = new Vector2(0, 0);
                // A 20 px strip along the bottom edge, inset 4 px from the right, for the stack
                // count.
                qRt.offsetMax = new Vector2(-4, 20);
                var qText = qtyGo.AddComponent<TextMeshProUGUI>();
                qText.fontSize = 16f;
                qText.color = Color.white;
                qText.alignment = TextAlignmentOptions.BottomRight;
                qText.fontStyle = FontStyles.Bold;
                qText.raycastTarget = false;

                var view = slot.AddComponent<InventorySlotView>();
                view.inventoryIndex = i;
                view.bg = bg;
                view.icon = icon;
                view.qty = qText;
                _views.Add(view);
            }
        }

        private void OnMessage(ServerMessage msg)
        {
            switch (msg.type)
            {
                case "InventoryUpdate":
                    // A message with no slot list keeps the old cache but still runs the redraws
                    // below.
                    if (msg.slots != null) { _cache.Clear(); _cache.AddRange(msg.slots); }
                    // The grid redraws only while open. Gold, equipment and quick slots update
                    // even while it is closed.
                    if (IsOpen) Refresh();
                    UpdateGold();
                    RefreshEquip();
                    QuickSlotsUI.Instance?.Refresh();
                    break;
                case "StatsUpdate":
                    // Only replaced when the message carries equipment. Other StatsUpdates leave
                    // the equipment slots as they are.
                    if (msg.equipment != null) { _equipment = msg.equipment; RefreshEquip(); }
                    break;
            }
        }

        public void Refresh()
        {
            for (int i = 0; i < _views.Count; i++)
            {
                var view = _views[i];
                // Views past the end of the cache are treated as empty.
                var slot = i < _cache.Count ? _cache[i] : null;
                // Filled means non-null with a non-zero quantity. A stack with qty 0 is drawn as
                // empty.
                bool filled = slot is { qty: not 0 };
                if (filled) {
                    var icon = ItemInfo.IconOf(slot.item_id);
                    // If an item has no icon, the plain square is tinted with the item's colour,
                    // so it still shows as filled.
                    view.icon.sprite = icon != null ? icon : _slotSprite;
                    view.icon.color = icon != null ? Color.white : ItemInfo.ColorOf(slot.item_id);
                } else {
                    view.icon.sprite = _slotSprite;
                    view.icon.color = new Color(1, 1, 1, 0f);
                }
                // Only stacks of 2 or more show a number. A single item and an empty slot both
                // show blank text.
                view.qty.text = filled && slot.qty > 1 ? slot.qty.ToString() : "";
            }
            UpdateGold();
        }

        private void UpdateGold()
        {
            if (goldText == null) return;
            // Gold is the sum of every stack whose item id is 1. For example, stacks of 100 and 50
            // display "Ouro: 150".
            uint total = 0;
            foreach (var s in _cache)
                if (s != null && s.item_id == 1u) total += s.qty;
            goldText.text = $"Ouro: {total}";
        }

        public void RequestSwap(int aIdx, int bIdx)
        {
            // Dropping a slot on itself sends nothing.
            if (aIdx == bIdx || NetClient.Instance == null) return;
            // Only asks the server to swap. The grid changes when the resulting InventoryUpdate
            // comes back.
            NetClient.Instance.SendInventorySwap(InvSpotRaw.Inv(aIdx), InvSpotRaw.Inv(bIdx));
        }

        public void RequestEquip(int invIdx, string slotName)
        {
            if (NetClient.Instance == null) return;
            // Equipping is a swap from an inventory spot to a named equipment spot. The server
            // decides whether the item fits that slot.
            NetClient.Instance.SendInventorySwap(InvSpotRaw.Inv(invIdx), InvSpotRaw.Equip(slotName));
        }

        public void RequestUnequip(string slotName, int invIdx)
        {
            if (NetClient.Instance == null) return;
            // The reverse swap, from the equipment spot into inventory position invIdx.
            NetClient.Instance.SendInventorySwap(InvSpotRaw.Equip(slotName), InvSpotRaw.Inv(invIdx));
        }

        public void RequestUseByIndex(int idx)
        {
            // Out-of-range, empty and non-consumable slots send nothing. The index is sent as a
            // ushort.
            if (idx < 0 || idx >= _cache.Count) return;
            var s = _cache[idx];
            if (s == null || s.qty == 0) return;
            if (ItemInfo.IsConsumable(s.item_id) && NetClient.Instance != null)
                NetClient.Instance.SendUseItem((ushort)idx);
        }

        private void BuildEquipSlots()
        {
            // Same one-time guard as BuildSlots, keyed on the equipment dictionary.
            if (equipGrid == null || _equipViews.Count > 0) return;
            if (_slotSprite == null) _slotSprite = MakeSquareSprite();
            for (int i = 0; i < _equipNames.Length; i++)
            {
                string name = _equipNames[i];
                var slot = new GameObject($"Equip_{name}", typeof(RectTransform), typeof(Image));
                slot.transform.SetParent(equipGrid, false);
                var bgRt = slot.GetComponent<RectTransform>();
                bgRt.anchorMin = new Vector2(0, 1);
                bgRt.anchorMax = new Vector2(0, 1);
                bgRt.pivot = new Vector2(0, 1);
                bgRt.sizeDelta = new Vector2(SlotSize, SlotSize);
                // A single column at x = Padding. For example, Ring (i = 2) sits at y = -(8 +
                // 2·92) = -192.
                bgRt.anchoredPosition = new Vector2(Padding, -(Padding + i * (SlotSize + 8f)));
                var bg = slot.GetComponent<Image>();
                bg.sprite = _slotSprite;
                // A brown tint that sets equipment slots apart from the black grid slots.
                bg.color = new Color(0.15f, 0.1f, 0.05f, 0.6f);

                var iconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                iconGo.transform.SetParent(slot.transform, false);
                var iRt = iconGo.GetComponent<RectTransform>();
                iRt.anchorMin = new Vector2(0, 0);
                iRt.anchorMax = new Vector2(1, 1);
                iRt.offsetMin = new Vector2(8, 8);
                iRt.offsetMax = new Vector2(-8, -8);
                var icon = iconGo.GetComponent<Image>();
                icon.sprite = _slotSprite;
                icon.color = new Color(1, 1, 1, 0f);
                icon.raycastTarget = false;

                var labelGo = new GameObject("Label", typeof(RectTransform));
                labelGo.transform.SetParent(slot.transform, false);
                var lRt = labelGo.GetComponent<RectTransform>();
                lRt.anchorMin = new Vector2(0, 0);
                lRt.anchorMax = new Vector2(1, 0);
                // A 14 px label centred along the bottom edge, raised 2 px, showing the slot name.
                lRt.pivot = new Vector2(0.5f, 0);
                lRt.anchoredPosition = new Vector2(0, 2);
                lRt.sizeDelta = new Vector2(0, 14);
                var lText = labelGo.AddComponent<TextMeshProUGUI>();
                lText.text = name;
                lText.fontSize = 10f;
                lText.color = new Color(1, 1, 1, 0.5f);
                lText.alignment = TextAlignmentOptions.Center;
                lText.raycastTarget = false;

                var view = slot.AddComponent<EquipSlotView>();
                view.slotName = name;
                view.icon = icon;
                // Stored by slot name so RefreshEquip can look up each slot's equipped item by
                // key.
                _equipViews[name] = view;
            }
        }

        private void RefreshEquip()
        {
            foreach (var kv in _equipViews)
            {
                // 0 means empty. It stays 0 for every slot while no equipment has been received.
                uint itemId = 0;
                if (_equipment != null)
                {
                    // The equipment fields are nullable, and null maps to 0. A name outside the
                    // three known slots also maps to 0.
                    itemId = kv.Key switch
                    {
                        "Weapon" => _equipment.weapon ?? 0,
                        "Armor" => _equipment.armor ?? 0,
                        "Ring" => _equipment.ring ?? 0,
                        _ => 0
                    };
                }
                // Stored on the view so its click and drag handlers can tell whether anything is
                // equipped.
                kv.Value.itemId = itemId;
                if (itemId > 0)
                {
                    var icon = ItemInfo.IconOf(itemId);
                    kv.Value.icon.sprite = icon != null ? icon : _slotSprite;
                    kv.Value.icon.color = icon != null ? Color.white : ItemInfo.ColorOf(itemId);
                }
                else
                {
                    kv.Value.icon.sprite = _slotSprite;
                    kv.Value.icon.color = new Color(1, 1, 1, 0f);
                }
            }
        }

        /// <summary>
        /// Returns the first null or zero-quantity cache entry, or -1. Positions past the cache
        /// length are never considered.
        /// </summary>
        public int FindEmptySlot()
        {
            for (int i = 0; i < _cache.Count; i++)
            {
                if (_cache[i] == null || _cache[i].qty == 0) return i;
            }
            return -1;
        }

        /// <summary>
        /// A read-only view of the live cache. Its contents change with the next InventoryUpdate.
        /// </summary>
        public IReadOnlyList<InventorySlot> Slots => _cache;
        public Equipment Equipment => _equipment;

        /// <summary>
        /// A 4×4 point-filtered white texture at 4 pixels per unit, giving a one-unit square that
        /// any Image tints through its colour.
        /// </summary>
        private static Sprite MakeSquareSprite()
        {
            var tex = new Texture2D(4, 4);
            tex.filterMode = FilterMode.Point;
            var pixels = new Color[16];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            tex.SetPixels(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4);
        }
    }

    /// <summary>Slot de equipamento: recebe drop de um slot do grid.</summary>
    public class EquipSlotView : MonoBehaviour, IDropHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// slotName is one of _equipNames. itemId is written by RefreshEquip, and 0 means nothing
        /// is equipped.
        /// </summary>
        public string slotName;
        public uint itemId;
        public Image icon;

        public void OnDrop(PointerEventData ev)
        {
            var drag = InventoryDrag.Current;
            if (drag == null) return;
            if (drag.isEquipSource || drag.isVaultSource) return; // no swap entre equipamentos por drop simples; do cofre, saca primeiro
            // Uses the inventory index recorded when the drag began. The server decides whether
            // that item can go in this slot.
            InventoryUI.Instance?.RequestEquip(drag.inventoryIndex, slotName);
        }

        public void OnPointerClick(PointerEventData ev)
        {
            if (ev.button != PointerEventData.InputButton.Left) return;
            var kb = Keyboard.current;
            // Plain clicks do nothing; only shift plus the left button unequips.
            if (kb == null || !kb.shiftKey.isPressed) return;
            if (itemId == 0) return;
            // The item goes to the first empty inventory slot. When there is no free slot or no
            // InventoryUI, empty is -1, so nothing is sent and the unguarded Instance below is
            // never reached.
            int empty = InventoryUI.Instance?.FindEmptySlot() ?? -1;
            if (empty < 0) return;
            InventoryUI.Instance.RequestUnequip(slotName, empty);
        }

        public void OnBeginDrag(PointerEventData ev)
        {
            // An empty equipment slot starts no drag, so Current stays null and drops elsewhere
            // ignore it.
            if (itemId == 0) return;
            InventoryDrag.BeginFromEquip(slotName, icon.sprite, icon.color, ev);
        }

        /// <summary>
        /// Unity's event system sends OnDrop to the target before OnEndDrag, so drop handlers can
        /// read Current before End clears it.
        /// </summary>
        public void OnDrag(PointerEventData ev) => InventoryDrag.Move(ev);
        public void OnEndDrag(PointerEventData ev) => InventoryDrag.End();
    }

    /// <summary>Slot individual do inventário. Handlers de drag/drop.</summary>
    public class InventorySlotView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public int inventoryIndex;
        public Image bg;
        public Image icon;
        public TMP_Text qty;

        /// <summary>
        /// Shift-click picks one action by priority: deposit if the vault is open, else add to the
        /// shop's sell list if the shop is open, else use a consumable, else equip into the item's
        /// slot.
        /// </summary>
        public void OnPointerClick(PointerEventData ev)
        {
            if (ev.button != PointerEventData.InputButton.Left) return;
            var kb = Keyboard.current;
            if (kb == null || !kb.shiftKey.isPressed) return;
            var ui = InventoryUI.Instance;
            // Slots past the cached list are treated as empty.
            if (ui == null || inventoryIndex >= ui.Slots.Count) return;
            var slot = ui.Slots[inventoryIndex];
            if (slot == null || slot.qty == 0) return;
            if (VaultUI.IsOpen && NetClient.Instance != null)
                NetClient.Instance.SendVaultDeposit((ushort)inventoryIndex).Forget();
            else if (ShopUI.IsOpen && ShopUI.Instance != null)
                ShopUI.Instance.AddSellFromInventory((ushort)inventoryIndex);
            else if (ItemInfo.IsConsumable(slot.item_id))
                ui.RequestUseByIndex(inventoryIndex);
            else
            {
                string equipSlot = ItemInfo.EquipSlotOf(slot.item_id);
                // An item with no equipment slot, where EquipSlotOf returns null, does nothing on
                // shift-click.
                if (equipSlot != null) ui.RequestEquip(inventoryIndex, equipSlot);
            }
        }

        public void OnPointerEnter(PointerEventData ev)
        {
            var ui = InventoryUI.Instance;
            if (ui == null) return;
            var slots = ui.Slots;
            if (inventoryIndex >= slots.Count) return;
            var slot = slots[inventoryIndex];
            // Tooltips only appear over filled slots. OnPointerExit hides them unconditionally.
            if (slot != null && slot.qty > 0) TooltipUI.Instance?.Show(slot.item_id);
        }

        public void OnPointerExit(PointerEventData ev)
        {
            TooltipUI.Instance?.Hide();
        }

        public void OnBeginDrag(PointerEventData ev)
        {
            if (icon.color.a < 0.01f) return; // slot vazio
            // Closes the hover tooltip so it does not follow the ghost around.
            TooltipUI.Instance?.Hide();
            InventoryDrag.Begin(inventoryIndex, icon.sprite, icon.color, ev);
        }

        public void OnDrag(PointerEventData ev) => InventoryDrag.Move(ev);

        public void OnEndDrag(PointerEventData ev) => InventoryDrag.End();

        public void OnDrop(PointerEventData ev)
        {
            var drag = InventoryDrag.Current;
            if (drag == null) return;
            // A vault drag only withdraws. This slot's index is not sent, so the server picks
            // where the item lands.
            if (drag.isVaultSource)
            {
                if (NetClient.Instance != null)
                    NetClient.Instance.SendVaultWithdraw((ushort)drag.vaultIndex).Forget();
                return;
            }
            if (drag.isEquipSource)
            {
                // Unequips straight into this slot, even if it is occupied.
                InventoryUI.Instance?.RequestUnequip(drag.equipSlotName, inventoryIndex);
                return;
            }
            // An ordinary grid-to-grid move. RequestSwap ignores a drop onto the source slot.
            InventoryUI.Instance?.RequestSwap(drag.inventoryIndex, inventoryIndex);
        }
    }

    /// <summary>Ghost (ícone que segue o cursor durante o drag). Marca a origem (inventário, slot de equip ou cofre).</summary>
    public class InventoryDrag : MonoBehaviour
    {
        /// <summary>
        /// Each field matters only for its source. inventoryIndex is left unchanged for equipment
        /// or vault drags, and SourceIndex guards against reading it then.
        /// </summary>
        public int inventoryIndex;
        public bool isEquipSource;
        public string equipSlotName;
        public bool isVaultSource;
        public int vaultIndex;

        /// <summary>
        /// Only one ghost exists at a time. Null means no drag is in progress.
        /// </summary>
        public static InventoryDrag Current { get; private set; }

        /// <summary>
        /// Returns -1 unless the drag started from an inventory slot.
        /// </summary>
        public static int SourceIndex => Current != null && !Current.isEquipSource && !Current.isVaultSource ? Current.inventoryIndex : -1;

        public static void Begin(int invIndex, Sprite sprite, Color color, PointerEventData ev)
        {
            var obj = Spawn(sprite, color);
            // Spawn returns null without a HUD object. No drag is recorded then, and every drop
            // handler returns early.
            if (obj == null) return;
            obj.inventoryIndex = invIndex;
            obj.isEquipSource = false;
            obj.isVaultSource = false;
            Move(ev);
        }

        public static void BeginFromEquip(string slotName, Sprite sprite, Color color, PointerEventData ev)
        {
            var obj = Spawn(sprite, color);
            if (obj == null) return;
            obj.isEquipSource = true;
            obj.isVaultSource = false;
            obj.equipSlotName = slotName;
            Move(ev);
        }

        public static void BeginFromVault(int vIndex, Sprite sprite, Color color, PointerEventData ev)
        {
            var obj = Spawn(sprite, color);
            if (obj == null) return;
            obj.isEquipSource = false;
            obj.isVaultSource = true;
            obj.vaultIndex = vIndex;
            Move(ev);
        }

        private static InventoryDrag Spawn(Sprite sprite, Color color)
        {
            // Starting a new drag destroys any earlier ghost, so at most one exists.
            if (Current != null) Destroy(Current.gameObject);
            // Finds the object named HUD on each drag and expects a Canvas on it for coordinate
            // conversion in Move.
            var hud = GameObject.Find("HUD");
            if (hud == null) return null;
            var canvas = hud.GetComponent<Canvas>();
            var go = new GameObject("DragGhost", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
            go.transform.SetParent(hud.transform, false);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(48, 48);
            var img = go.GetComponent<Image>();
            if (sprite != null) img.sprite = sprite;
            img.color = color;
            // The ghost ignores raycasts both on the Image and through the CanvasGroup, so the
            // slot under the cursor receives OnDrop instead of the ghost.
            img.raycastTarget = false;
            var group = go.GetComponent<CanvasGroup>();
            group.blocksRaycasts = false;
            // The ghost is drawn at 75% opacity at a fixed 48×48 size, whatever the slot size.
            group.alpha = 0.75f;
            var obj = go.AddComponent<InventoryDrag>();
            obj._ghost = img;
            obj._canvas = canvas;
            Current = obj;
            return obj;
        }

        public static void Move(PointerEventData ev)
        {
            if (Current == null) return;
            var canvas = Current._canvas;
            // Converts the pointer's screen position into the HUD canvas's local space and places
            // the ghost there.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, ev.position, canvas.worldCamera, out var local);
            (Current.transform as RectTransform).anchoredPosition = local;
        }

        public static void End()
        {
            if (Current == null) return;
            // Always destroys the ghost, whether or not a drop handler acted on it.
            Destroy(Current.gameObject);
            Current = null;
        }

        private Image _ghost;
        private Canvas _canvas;
    }
}
