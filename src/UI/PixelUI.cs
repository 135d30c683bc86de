using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MMORPG.UI
{
    /// <summary>
    /// Carrega os sprites "ULTIMATE - PIXEL GAME PACK" da folha 02 (frames/janelas)
    /// e integra o arrastador de janela (DraggableWindow + DragHandle).
    /// </summary>
    public static class PixelUI
    {
        // ---------- Sprite resources ----------
        private const string Sheet02 = "UI/PixelPack3/02";
        private const string Sheet04 = "UI/PixelPack3/04";

        // Linha dos frames pixel art (y=115) nas 8 cores do pack.
        // Cada frame tem 26x26 px com borda de 6px.
        // x por indexação no array abaixo.
        private static readonly int[] FrameRowX = { 3, 35, 67, 99, 131, 163, 195, 227 };
        /// <summary>
        /// Sprite.Create measures rects from the texture's bottom-left, so y counts up from the
        /// bottom edge. FrameRowX entries are 32 px apart and indexed by FrameColor, so both must
        /// keep 8 entries.
        /// </summary>
        private const int FrameRowY = 115;
        private const int FrameSize = 26;
        private const int FrameBorder = 6;

        // Barras: 9-slice cortado direto do 04.png.
        private const int BarFrameX = 0;
        private const int BarFrameY = 225;
        private const int BarFrameW = 49;
        private const int BarFrameH = 13;

        // Barras de HP/MP estão em y=228 na 04.png, com w=44 h=7 em 6 tons saturados.
        private static readonly int[] BarFillX = { 50, 98, 146, 194, 242, 290 };
        /// <summary>
        /// BarFillX entries are 48 px apart and indexed by BarColor, so both must keep 6 entries.
        /// </summary>
        private const int BarFillY = 228;
        private const int BarFillW = 44;
        private const int BarFillH = 7;
        /// <summary>
        /// A 4 px top and bottom border on a 13 px bar leaves a 5 px stretchable middle.
        /// </summary>
        private const int BarFrameBorder = 4;

        // Paleta
        public static readonly Color BgNeutral = new Color(0.06f, 0.05f, 0.04f, 0.95f);

        /// <summary>
        /// Sprites are created once per color and kept for the app's lifetime. A failed load is not
        /// cached, so Resources.Load runs again on the next call.
        /// </summary>
        private static readonly Dictionary<int, Sprite> _frameCache = new();
        private static readonly Dictionary<int, Sprite> _barFillCache = new();
        private static Sprite _barFrame;

        // ---------- Sprite loading ----------

        /// Frame pixel-arte 9-slice (8 cores disponíveis no índice 0..7).
        public static Sprite Frame(FrameColor color = FrameColor.Gold)
        {
            // The enum value indexes FrameRowX directly. A cast value outside 0..7 throws
            // IndexOutOfRangeException after the cache miss and texture load.
            int key = (int)color;
            if (_frameCache.TryGetValue(key, out var cached)) return cached;

            var tex = Resources.Load<Texture2D>(Sheet02);
            if (tex == null)
            {
                Debug.LogWarning("[PixelUI] UI/PixelPack3/02 not found");
                return null;
            }
            var rect = new Rect(FrameRowX[key], FrameRowY, FrameSize, FrameSize);
            var border = new Vector4(FrameBorder, FrameBorder, FrameBorder, FrameBorder);
            // Uses 16 pixels per unit and a FullRect mesh. The border order is left, bottom,
            // right, top. A 6 px border on the 26 px frame leaves a 14 px center that stretches.
            var spr = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 16f, 0, SpriteMeshType.FullRect, border);
            _frameCache[key] = spr;
            return spr;
        }

        /// Barra vazia (9-slice).
        public static Sprite BarFrame()
        {
            // Only a successful load is cached; a missing sheet is retried on every call.
            if (_barFrame != null) return _barFrame;
            var tex = Resources.Load<Texture2D>(Sheet04);
            if (tex == null) { Debug.LogWarning("[PixelUI] UI/PixelPack3/04 not found"); return null; }
            var rect = new Rect(BarFrameX, BarFrameY, BarFrameW, BarFrameH);
            var border = new Vector4(BarFrameBorder, 4, BarFrameBorder, 4);
            _barFrame = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 16f, 0, SpriteMeshType.FullRect, border);
            return _barFrame;
        }

        /// Preenchimento de 44x7. Cor indexada em BarColor.
        public static Sprite BarFill(BarColor color = BarColor.Green)
        {
            int key = (int)color;
            if (_barFillCache.TryGetValue(key, out var cached)) return cached;

            var tex = Resources.Load<Texture2D>(Sheet04);
            // Unlike Frame and BarFrame, a missing sheet returns null here without a warning.
            if (tex == null) return null;
            // Border 2,0,2,0: pinça só as bordas esq/dire pra suportar resize horizontal
            // mantendo a espessura vertical intacta.
            var border = new Vector4(2, 0, 2, 0);
            var rect = new Rect(BarFillX[key], BarFillY, BarFillW, BarFillH);
            var spr = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 16f, 0, SpriteMeshType.FullRect, border);
            _barFillCache[key] = spr;
            return spr;
        }

        // ---------- Simple pixel UI helpers ----------

        /// Aplica a moldura pixel e o handler de arrastar em um painel.
        /// Usa Image Sliced para escalar o frame de 26x26 até qualquer tamanho.
        /// Cria um BG dentro do painel que deixa as bordas douradas visíveis.
        public static void MakeWindow(GameObject panel, string saveKey, FrameColor color = FrameColor.Gold, float bgMargin = 8f)
        {
            var glowPanel = panel.GetComponent<Image>();
            if (glowPanel == null) glowPanel = panel.AddComponent<Image>();
            // When the sheet is missing, Frame returns null and the Image renders as a plain white
            // rectangle.
            glowPanel.sprite = Frame(color);
            // Image.Type = Sliced usa as bordas do sprite no resize (modo 9-slice),
            // mantendo a borda pixel constante para qualquer tamanho.
            glowPanel.type = Image.Type.Sliced;
            // Multiplicador menor engrossa a borda do frame,
            // resultado em uma "janela de pixel" em vez de uma "borda mínima".
            glowPanel.pixelsPerUnitMultiplier = 0.4f;
            glowPanel.color = Color.white;
            glowPanel.raycastTarget = true;

            var dw = panel.GetComponent<DraggableWindow>();
            if (dw == null) dw = panel.AddComponent<DraggableWindow>();
            // Existing components are reused, so repeated calls add no second DraggableWindow or
            // DragHandle. Bg is not checked, though, so each call adds another Bg child.
            dw.saveKey = saveKey;

            if (panel.GetComponent<DragHandle>() == null)
                panel.AddComponent<DragHandle>();

            // BG do conteúdo dentro do frame.
            var bg = new GameObject("Bg", typeof(RectTransform), typeof(Image), typeof(DragHandle));
            bg.transform.SetParent(panel.transform, false);
            var bgRect = bg.GetComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = new Vector2(bgMargin, bgMargin);
            // Inset by bgMargin on all sides; the default of 8 leaves an 8 px band of frame
            // visible.
            bgRect.offsetMax = new Vector2(-bgMargin, -bgMargin);
            var bgImg = bg.GetComponent<Image>();
            bgImg.color = BgNeutral;
            bgImg.raycastTarget = true; // recebe drag sem perder hit-testing do frame
            // Index 0 draws Bg first, behind every other child, including ones added before this
            // call.
            bg.transform.SetSiblingIndex(0);
        }

        /// Posiciona um RectTransform (âncoras, pivô, posição e tamanho) num passo só.
        public static RectTransform Place(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 pos, Vector2 size)
        {
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
            return rt;
        }

        /// Texto TMP filho de parent, esticado no pai (reposicione com Place se precisar).
        public static TextMeshProUGUI Text(Transform parent, string name, string text, float fontSize, TextAlignmentOptions align)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // Stretched anchors with a zero size delta make the text fill its parent exactly.
            Place(go, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            var t = go.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = fontSize;
            t.alignment = align;
            t.color = Color.white;
            t.raycastTarget = false;
            return t;
        }

        /// Botão ✕ no canto superior direito da janela (mesmo visual do StatsPanelUI).
        public static Button CloseButton(GameObject window, UnityAction onClick)
        {
            var closeObj = new GameObject("CloseBtn", typeof(RectTransform), typeof(Image), typeof(Button));
            closeObj.transform.SetParent(window.transform, false);
            // Top-right anchor and pivot place the 26×26 button 6 px in from the window's corner.
            Place(closeObj, Vector2.one, Vector2.one, Vector2.one, new Vector2(-6, -6), new Vector2(26, 26));
            closeObj.GetComponent<Image>().color = new Color(0.70f, 0.20f, 0.20f, 0.9f);
            Text(closeObj.transform, "X", "✕", 14, TextAlignmentOptions.Center);
            var btn = closeObj.GetComponent<Button>();
            btn.onClick.AddListener(onClick);
            return btn;
        }

        /// Slot de item (fundo + ícone + quantidade) no canto superior esquerdo de parent, como os do InventoryUI.
        public static GameObject ItemSlot(Transform parent, string name, Vector2 pos, float size, out Image icon, out TMP_Text qty)
        {
            var slot = new GameObject(name, typeof(RectTransform), typeof(Image));
            slot.transform.SetParent(parent, false);
            Place(slot, new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1), pos, new Vector2(size, size));
            slot.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.4f);

            var iconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            iconGo.transform.SetParent(slot.transform, false);
            var iRt = iconGo.GetComponent<RectTransform>();
            iRt.anchorMin = Vector2.zero;
            iRt.anchorMax = Vector2.one;
            // A 6 px inset on every side means a 48 px slot shows a 36×36 icon.
            iRt.offsetMin = new Vector2(6, 6);
            iRt.offsetMax = new Vector2(-6, -6);
            icon = iconGo.GetComponent<Image>();
            // Alpha 0 keeps an empty slot from showing an icon.
            icon.color = new Color(1, 1, 1, 0f);
            icon.raycastTarget = false;

            qty = Text(slot.transform, "Qty", "", 14, TextAlignmentOptions.BottomRight);
            qty.fontStyle = FontStyles.Bold;
            return slot;
        }

        /// Mostra um item (ou nada) num slot criado por ItemSlot.
        public static void ShowItem(Image icon, TMP_Text qty, uint itemId, uint count)
        {
            // A count of 0 means empty whatever itemId holds. With no icon sprite, the slot falls
            // back to the item's tint color. The quantity shows only above 1: count 1 shows
            // nothing, count 5 shows "5".
            bool filled = count > 0;
            var sprite = filled ? ItemInfo.IconOf(itemId) : null;
            icon.sprite = sprite;
            icon.color = !filled ? new Color(1, 1, 1, 0f) : sprite != null ? Color.white : ItemInfo.ColorOf(itemId);
            qty.text = count > 1 ? count.ToString() : "";
        }

        // ---------- Enums ----------

        public enum FrameColor : byte
        {
            /// <summary>
            /// The values index FrameRowX, so they must stay contiguous from 0 to 7.
            /// </summary>
            Orange = 0,
            Gold = 1,
            Green = 2,
            Cyan = 3,
            Blue = 4,
            Purple = 5,
            Magenta = 6,
            Gray = 7,
        }

        public enum BarColor : byte
        {
            /// <summary>
            /// The values index BarFillX, so they must stay contiguous from 0 to 5.
            /// </summary>
            Red = 0,
            Orange = 1,
            Yellow = 2,
            Green = 3,
            Cyan = 4,
            Blue = 5,
        }
    }
}
