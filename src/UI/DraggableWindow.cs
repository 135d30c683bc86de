/*
 * Makes a UI window draggable by pointer events that a child handle forwards to it, keeps the
 * window on the root canvas, and can store its anchored position in PlayerPrefs. Awake caches the
 * window, parent and root canvas RectTransforms and settles the save key. Start then restores any
 * saved position. BeginDrag records where the pointer grabbed the window, Drag moves the window by
 * that offset and clamps it, and EndDrag saves the result.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MMORPG.UI
{
    // Atribui em Window GO. Habilita drag pelo header (DragHandle filho).
    // Persiste posição em PlayerPrefs (chave única = name GO ou saveKey override).
    public class DraggableWindow : MonoBehaviour
    {
        [Tooltip("Chave única em PlayerPrefs pra persistir posição. Default = name do GO.")]
        public string saveKey;

        [Tooltip("Habilita persistência. Off = só drag, sem save.")]
        public bool persist = true;

        private RectTransform _window;
        private RectTransform _parent;
        private RectTransform _canvasRt;
        private Vector2 _dragOffset;

        void Awake()
        {
            _window = GetComponent<RectTransform>();
            // If the parent is not a RectTransform this is null, and BeginDrag and Drag then do
            // nothing.
            _parent = _window.parent as RectTransform;
            var canvas = GetComponentInParent<Canvas>();
            if (canvas != null) _canvasRt = canvas.rootCanvas.GetComponent<RectTransform>();
            // Windows that share a GameObject name and have no explicit saveKey read and write the
            // same PlayerPrefs keys.
            if (string.IsNullOrEmpty(saveKey)) saveKey = gameObject.name;
        }

        void Start()
        {
            if (persist) LoadPosition();
        }

        // Chamado por DragHandle.
        public void BeginDrag(PointerEventData ev)
        {
            if (_window == null || _parent == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parent, ev.position, ev.pressEventCamera, out var local);
            // The grab offset is kept in the parent's local space, so the window keeps its place
            // under the pointer instead of snapping its anchor point to it.
            _dragOffset = _window.anchoredPosition - local;
        }

        public void Drag(PointerEventData ev)
        {
            if (_window == null || _parent == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parent, ev.position, ev.pressEventCamera, out var local);
            var newPos = local + _dragOffset;
            _window.anchoredPosition = ClampInside(newPos);
        }

        public void EndDrag(PointerEventData _)
        {
            if (persist) SavePosition();
        }

        // Mantém janela inteira dentro do canvas (com margem pequena).
        private Vector2 ClampInside(Vector2 pos)
        {
            if (_canvasRt == null || _parent == null) return pos;
            Vector2 window = _window.rect.size;
            Vector2 pivot  = _window.pivot;
            Vector2 canvas = _canvasRt.rect.size;

            // Posição esquerda-inferior no canvas root (anchoredPosition conta a partir da âncora).
            Vector2 anchor = _parent.rect.min + Vector2.Scale(_parent.rect.size, _window.anchorMin);
            // The bottom-left corner is anchor + pos - pivot * size in parent space, and it goes
            // through world space into the root canvas's space.
            Vector3 worldBL = _parent.TransformPoint(new Vector3(
                anchor.x + pos.x - pivot.x * window.x,
                anchor.y + pos.y - pivot.y * window.y, 0));
            Vector2 localBL = _canvasRt.InverseTransformPoint(worldBL);

            const float margin = 60f;
            // The corner may leave the canvas until only 60 units of the window remain visible.
            // For a 1920-wide canvas and a 400-wide window, x is held between -1300 and 900,
            // measured from the canvas's local origin.
            float minX = -canvas.x * 0.5f + margin - window.x;
            float maxX =  canvas.x * 0.5f - margin;
            float minY = -canvas.y * 0.5f + margin - window.y;
            float maxY =  canvas.y * 0.5f - margin;
            float cx = Mathf.Clamp(localBL.x, minX, maxX);
            float cy = Mathf.Clamp(localBL.y, minY, maxY);
            // Aplica o mesmo offset na posição do anchoredPosition (não no BL).
            float dx = cx - localBL.x;
            float dy = cy - localBL.y;
            // The clamp is worked out in canvas space, but only its shift is added to pos, so the
            // result is still an anchoredPosition.
            return new Vector2(pos.x + dx, pos.y + dy);
        }

        private void LoadPosition()
        {
            string kx = "WinPos." + saveKey + ".x";
            string ky = "WinPos." + saveKey + ".y";
            // Both keys must exist, otherwise the window keeps its Inspector position.
            if (!PlayerPrefs.HasKey(kx) || !PlayerPrefs.HasKey(ky)) return;
            var pos = new Vector2(PlayerPrefs.GetFloat(kx), PlayerPrefs.GetFloat(ky));
            // Clamping again pulls back a position that was saved on a larger screen.
            _window.anchoredPosition = ClampInside(pos);
        }

        private void SavePosition()
        {
            Vector2 p = _window.anchoredPosition;
            PlayerPrefs.SetFloat("WinPos." + saveKey + ".x", p.x);
            PlayerPrefs.SetFloat("WinPos." + saveKey + ".y", p.y);
            PlayerPrefs.Save();
        }

        // Apaga a posição salva (próximo load usa a posição default do Inspector).
        public void ResetPosition()
        {
            // This does not move the window now; it only affects the next LoadPosition.
            PlayerPrefs.DeleteKey("WinPos." + saveKey + ".x");
            PlayerPrefs.DeleteKey("WinPos." + saveKey + ".y");
        }
    }
}
