/*
 * Shows up to four quick slots, one per distinct consumable type in the inventory, each with the
 * total quantity of that type. Refresh rebuilds the mapping from InventoryUI.Instance.Slots. Each
 * quick slot stores the first inventory index holding its item. Pressing digit keys 1 to 4 asks
 * InventoryUI to use that index. Build must create the icons before Refresh can display anything.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MMORPG.UI
{
    /// <summary>
    /// Barra de atalhos: os consumíveis que o inventário tem (um por tipo, com a
    /// soma das quantidades), nas teclas 1–4. Atualizada pelo InventoryUI a cada
    /// InventoryUpdate; usar passa por InventoryUI.RequestUseByIndex.
    /// </summary>
    public class QuickSlotsUI : MonoBehaviour
    {
        public static QuickSlotsUI Instance { get; private set; }

        private const int SlotCount = 4;
        private const float SlotSize = 56f;

        private readonly Image[] _icons = new Image[SlotCount];
        private readonly TMP_Text[] _counts = new TMP_Text[SlotCount];
        private readonly int[] _invIndex = new int[SlotCount]; // primeiro slot do inventário com o item (-1 = vazio)

        private void Awake()
        {
            // InventoryUI.Instance may still be null at this point. In that case every slot shows
            // empty until the next Refresh.
            Instance = this;
            Build();
            Refresh();
        }

        private void Update()
        {
            var kb = Keyboard.current;
            // Keys are ignored while chat is being typed, so digits go into the message instead.
            if (kb == null || ChatUI.IsTyping) return;
            var keys = new[] { kb.digit1Key, kb.digit2Key, kb.digit3Key, kb.digit4Key };
            for (int i = 0; i < SlotCount; i++)
                if (keys[i].wasPressedThisFrame && _invIndex[i] >= 0)
                    InventoryUI.Instance?.RequestUseByIndex(_invIndex[i]);
        }

        public void Refresh()
        {
            var ids = new List<uint>();
            var counts = new uint[SlotCount];
            for (int i = 0; i < SlotCount; i++) _invIndex[i] = -1;

            var slots = InventoryUI.Instance != null ? InventoryUI.Instance.Slots : null;
            for (int i = 0; slots != null && i < slots.Count; i++)
            {
                var s = slots[i];
                if (s == null || s.qty == 0 || !ItemInfo.IsConsumable(s.item_id)) continue;
                // For example, consumables A×2 in slot 0, B×1 in slot 3 and A×5 in slot 7 give
                // quick slot 1 = A, count 7, index 0, and quick slot 2 = B, count 1, index 3. A
                // fifth distinct type is skipped.
                int k = ids.IndexOf(s.item_id);
                if (k < 0)
                {
                    if (ids.Count == SlotCount) continue;
                    ids.Add(s.item_id);
                    k = ids.Count - 1;
                    _invIndex[k] = i;
                }
                counts[k] += s.qty;
            }

            for (int i = 0; i < SlotCount; i++)
            {
                // Unused quick slots are drawn with item id 0 and count 0.
                if (_icons[i] == null) continue;
                PixelUI.ShowItem(_icons[i], _counts[i], i < ids.Count ? ids[i] : 0, counts[i]);
            }
        }

        private void Build()
        {
            var bar = new GameObject("QuickBar", typeof(RectTransform), typeof(Image));
            bar.transform.SetParent(transform, false);
            // Four 56 px slots with 6 px gaps on every side give 4*62 + 6 = 254 px.
            float w = SlotCount * (SlotSize + 6f) + 6f;
            PixelUI.Place(bar, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0, 12), new Vector2(w, SlotSize + 12f));
            bar.GetComponent<Image>().color = PixelUI.BgNeutral;

            for (int i = 0; i < SlotCount; i++)
            {
                var slot = PixelUI.ItemSlot(bar.transform, $"Quick_{i}", new Vector2(6f + i * (SlotSize + 6f), -6f), SlotSize, out _icons[i], out _counts[i]);
                var key = PixelUI.Text(slot.transform, "Key", (i + 1).ToString(), 12, TextAlignmentOptions.TopLeft);
                key.color = new Color(1, 1, 1, 0.6f);
            }
        }
    }
}
