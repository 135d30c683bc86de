// Stand-in for the Unity engine (UnityEngine.EventSystems: EventSystem, PointerEventData, handler interfaces): plain, driven by player commands.
using System.Collections.Generic;

namespace UnityEngine.EventSystems;

public interface IEventSystemHandler { }
public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

public abstract class UIBehaviour : MonoBehaviour
{
    public virtual bool IsActive() => isActiveAndEnabled;
}

public class BaseEventData
{
    /// <summary>
    /// The event system is dropped here; Unity keeps it and uses it for the event's input module
    /// and selected object.
    /// </summary>
    public BaseEventData(EventSystem eventSystem) { }
    public bool used { get; private set; }
}

public class PointerEventData : BaseEventData
{
    public enum InputButton { Left = 0, Right = 1, Middle = 2 }
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    public InputButton button { get; set; }
    public Vector2 position { get; set; }
    public Vector2 pressPosition { get; set; }
    public Vector2 delta { get; set; }
    public int clickCount { get; set; }
    public bool dragging { get; set; }
    public GameObject pointerEnter { get; set; }
    public GameObject pointerPress { get; set; }
    public GameObject pointerDrag { get; set; }
    /// <summary>Overlay canvases: no camera.</summary>
    public Camera pressEventCamera => null;
}

/// <summary>EventSystem.current is the enabled one. The pointer is over UI after a click/hover/drag/type on a UI object, until `mouse` or `hover` moves it off.</summary>
public class EventSystem : UIBehaviour
{
    static readonly List<EventSystem> _systems = new List<EventSystem>();
    public static EventSystem current => _systems.Find(s => s.isActiveAndEnabled);
    public int pixelDragThreshold { get; set; } = 10;
    public bool IsPointerOverGameObject() => Player.PointerOverUI;
    /// <summary>
    /// The pointer id is ignored here, while Unity answers for that pointer only.
    /// </summary>
    public bool IsPointerOverGameObject(int pointerId) => Player.PointerOverUI;
    void OnEnable() { if (!_systems.Contains(this)) _systems.Add(this); }
    void OnDisable() => _systems.Remove(this);
}

public abstract class BaseInputModule : UIBehaviour { }
public class StandaloneInputModule : BaseInputModule { }
public abstract class BaseRaycaster : UIBehaviour { }
