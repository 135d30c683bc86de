/*
 * Shows a single item tooltip panel anchored near the bottom-right of its parent. Show fills the
 * name with the item's colour and writes a one-line description chosen by category. Hide only
 * deactivates the panel. Awake builds the panel and hides it, so it stays invisible until Show is
 * called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MMORPG.UI
{
    /// <summary>
    /// Tooltip de item: nome (na cor do item) e o que ele é. Aberto pelos slots do
    /// inventário ao passar o mouse; some ao sair, arrastar ou fechar o inventário.
    /// </summary>
    public class TooltipUI : MonoBehaviour
    {
        public static TooltipUI Instance { get; private set; }

        private GameObject _panel;
        private TMP_Text _nameText;
        private TMP_Text _descText;

        private void Awake()
        {
            Instance = this;
            Build();
            Hide();
        }

        public void Show(uint itemId)
        {
            if (_panel == null) return;
            _nameText.text = ItemInfo.NameOf(itemId);
            _nameText.color = ItemInfo.ColorOf(itemId);
            _descText.text = Describe(itemId);
            // Moving the panel to the last sibling keeps it drawn after any other children of this
            // object.
            _panel.transform.SetAsLastSibling();
            _panel.SetActive(true);
        }

        public void Hide()
        {
            if (_panel != null) _panel.SetActive(false);
        }

        private static string Describe(uint id)
        {
            // Item id 1 is matched first, so it is always labelled as currency, whatever the other
            // lookups would return.
            if (id == 1) return "Moeda";
            if (ItemInfo.IsConsumable(id)) return "Consumível — shift+clique para usar";
            switch (ItemInfo.EquipSlotOf(id))
            {
                case "Weapon": return $"Arma ({AttackName(ItemInfo.AttackAnimOf(id))}) — shift+clique para equipar";
                case "Armor": return "Armadura — shift+clique para equipar";
                case "Ring": return "Acessório — shift+clique para equipar";
                default: return "Material";
            }
        }

        /// <summary>
        /// Any animation other than Thrust or Shoot falls through to the slash label.
        /// </summary>
        private static string AttackName(ItemInfo.AttackAnim anim) => anim switch
        {
            ItemInfo.AttackAnim.Thrust => "estocada",
            ItemInfo.AttackAnim.Shoot => "tiro",
            _ => "corte",
        };

        private void Build()
        {
            _panel = new GameObject("TooltipPanel", typeof(RectTransform), typeof(Image));
            _panel.transform.SetParent(transform, false);
            PixelUI.Place(_panel, new Vector2(1, 0), new Vector2(1, 0), new Vector2(1, 0), new Vector2(-20, 120), new Vector2(280, 70));
            var bg = _panel.GetComponent<Image>();
            bg.color = PixelUI.BgNeutral;
            // Turning off raycastTarget stops the panel from blocking pointer events to the UI
            // beneath it.
            bg.raycastTarget = false;

            _nameText = PixelUI.Text(_panel.transform, "Name", "", 16, TextAlignmentOptions.TopLeft);
            _nameText.fontStyle = FontStyles.Bold;
            // Both texts stretch across the panel width, with a size.x of -20 giving a 20 px total
            // inset. They stack from the top at -8 and -32.
            PixelUI.Place(_nameText.gameObject, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, -8), new Vector2(-20, 22));
            _descText = PixelUI.Text(_panel.transform, "Desc", "", 13, TextAlignmentOptions.TopLeft);
            PixelUI.Place(_descText.gameObject, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, -32), new Vector2(-20, 32));
        }
    }
}
