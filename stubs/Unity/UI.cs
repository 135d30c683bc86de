// Stand-in for the Unity engine (UnityEngine.UI: Graphic, Image, Button, Toggle, Slider, ScrollRect, layout groups, GraphicRaycaster): plain, no rendering, no layout.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : UIBehaviour
{
    public Color color { get; set; } = Color.white;
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => transform as RectTransform;
}

public abstract class MaskableGraphic : Graphic { }

/// <summary>On a Canvas: lets the pointer reach that canvas's UI (Player checks for it).</summary>
public class GraphicRaycaster : BaseRaycaster { }

public class Image : MaskableGraphic
{
    public enum Type { Simple, Sliced, Tiled, Filled }
    public Sprite sprite { get; set; }
    public Type type { get; set; }
    public float pixelsPerUnitMultiplier { get; set; } = 1f;
}

[RequireComponent(typeof(RectTransform))]
public class Selectable : UIBehaviour
{
    public bool interactable { get; set; } = true;

    /// <summary>Interactable, and no enabled CanvasGroup above says otherwise.</summary>
    public bool IsInteractable()
    {
        if (!interactable) return false;
        for (var t = transform; t != null; t = t._parent)
            foreach (var c in t._go._components) if (c is CanvasGroup g && g.isActiveAndEnabled && !g.interactable) return false;
        return true;
    }
    public virtual void Select() => Player.Select(gameObject);
}

public class Button : Selectable, IPointerClickHandler
{
    [Serializable] public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
    }
}

public class Toggle : Selectable, IPointerClickHandler
{
    [Serializable] public class ToggleEvent : UnityEvent<bool> { }
    public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
    bool _isOn;
    /// <summary>Setting it raises onValueChanged when it changes.</summary>
    public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
    }
}

public class Slider : Selectable
{
    [Serializable] public class SliderEvent : UnityEvent<float> { }
    public SliderEvent onValueChanged { get; set; } = new SliderEvent();
    float _value, _min, _max = 1f;
    RectTransform _fillRect;
    public float minValue { get => _min; set { _min = value; Set(_value); } }
    public float maxValue { get => _max; set { _max = value; Set(_value); } }
    public float value { get => _value; set => Set(value); }
    public float normalizedValue => Mathf.Approximately(_min, _max) ? 0f : Mathf.InverseLerp(_min, _max, _value);
    public RectTransform fillRect { get => _fillRect; set { _fillRect = value; UpdateFill(); } }

    void Set(float v)
    {
        v = Mathf.Clamp(v, Mathf.Min(_min, _max), Mathf.Max(_min, _max));
        if (v == _value) return;
        _value = v;
        UpdateFill();
        onValueChanged.Invoke(v);
    }
    /// <summary>As Unity (left to right): the fill stretches from the left edge to the value.</summary>
    void UpdateFill()
    {
        if (_fillRect == null) return;
        _fillRect.anchorMin = Vector2.zero;
        _fillRect.anchorMax = new Vector2(normalizedValue, 1f);
    }
}

/// <summary>Holds its settings and normalized position; nothing scrolls.</summary>
[RequireComponent(typeof(RectTransform))]
public class ScrollRect : UIBehaviour
{
    public RectTransform content { get; set; }
    public bool horizontal { get; set; } = true;
    public bool vertical { get; set; } = true;
    public float verticalNormalizedPosition { get; set; } = 1f;
}

// ----- layout: the settings only (nothing is laid out) -----
[RequireComponent(typeof(RectTransform))]
public abstract class LayoutGroup : UIBehaviour
{
}
public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing { get; set; }
    public bool childForceExpandWidth { get; set; } = true;
    public bool childForceExpandHeight { get; set; } = true;
    public bool childControlWidth { get; set; } = true;
    public bool childControlHeight { get; set; } = true;
}
public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
