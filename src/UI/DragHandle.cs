using UnityEngine;
using UnityEngine.EventSystems;

namespace MMORPG.UI
{
    // Atribui em sub-GO "Header" dentro da janela. Eventos forward pro parent
    // DraggableWindow (busca em hierarchy). Janela será arrastada via header.
    public class DragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private DraggableWindow _window;

        private DraggableWindow Window
        {
            get
            {
                // Found lazily and cached. GetComponentInParent also checks this object. If no
                // window exists, the drag calls below do nothing.
                if (_window == null) _window = GetComponentInParent<DraggableWindow>();
                return _window;
            }
        }

        public void OnBeginDrag(PointerEventData ev) { Window?.BeginDrag(ev); }
        public void OnDrag(PointerEventData ev)      { Window?.Drag(ev); }
        public void OnEndDrag(PointerEventData ev)   { Window?.EndDrag(ev); }
    }
}
