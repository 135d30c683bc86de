// Stand-in for the Unity engine (UnityEngine Transform, RectTransform, RectTransformUtility): plain, no rendering.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    internal Transform _parent;
    internal List<Transform> _children = new List<Transform>();
    internal Vector3 _localPosition;
    internal Quaternion _localRotation = Quaternion.identity;
    internal Vector3 _localScale = Vector3.one;
    internal Transform() { }

    // A RectTransform derives its local position from its anchors and the parent's rect.
    internal virtual Vector3 LocalPos { get => _localPosition; set => _localPosition = value; }

    public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
    public Vector3 localScale { get => _localScale; set => _localScale = value; }
    public Vector3 position
    {
        get => _parent == null ? LocalPos : _parent.TransformPoint(LocalPos);
        set => LocalPos = _parent == null ? value : _parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
        set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }
    public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

    public Vector3 TransformPoint(Vector3 p)
    {
        var q = LocalPos + _localRotation * Vector3.Scale(_localScale, p);
        return _parent == null ? q : _parent.TransformPoint(q);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        var q = Quaternion.Inverse(_localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - LocalPos);
        return Div(q, _localScale);
    }
    static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x != 0 ? a.x / s.x : 0, s.y != 0 ? a.y / s.y : 0, s.z != 0 ? a.z / s.z : 0);

    // ----- hierarchy (children in sibling order) -----
    public Transform parent { get => _parent; set => SetParent(value, true); }
    public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
    public int childCount => _children.Count;
    public Transform GetChild(int index) => _children[index];
    public void SetSiblingIndex(int index)
    {
        if (_parent == null) { Engine.SetRootIndex(_go, index); return; }
        _parent._children.Remove(this);
        _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
    }
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == _parent || _destroyed) return;
        for (var t = p; t != null; t = t._parent) if (t == this) { Debug.LogError("SetParent: a transform can't be its own parent"); return; }
        bool wasActive = _go.activeInHierarchy;
        Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
        var scene = _go.Root._scene;
        if (_parent != null) _parent._children.Remove(this); else Engine.RemoveRoot(_go);
        _parent = p;
        if (p != null) p._children.Add(this); else { _go._scene = scene; Engine.AddRoot(_go); }
        if (worldPositionStays)
        {
            rotation = wr;
            _localScale = Div(ws, p != null ? p.lossyScale : Vector3.one);
            position = wp;
        }
        if (wasActive != _go.activeInHierarchy) Engine.ActivationChanged(_go, !wasActive);
    }
}

/// <summary>
/// Anchors, pivot, sizeDelta and anchoredPosition are kept; rect, offsets and localPosition follow from them and the
/// parent's rect, as in Unity. A root screen-space canvas is the screen, placed so world space is screen pixels.
/// </summary>
public sealed class RectTransform : Transform
{
    internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
    internal Vector2 _anchoredPosition, _sizeDelta = new Vector2(100, 100), _pivot = new Vector2(0.5f, 0.5f);
    internal float _z;
    internal RectTransform() { }

    /// <summary>
    /// ScreenSpaceCamera root canvases count as the screen here too, so they sit in screen pixels,
    /// while Unity places such a canvas in front of its camera at the plane distance, scaled to
    /// fill the camera's view.
    /// </summary>
    bool IsScreen
    {
        get
        {
            var c = _parent == null ? _go?.GetComponent<Canvas>() : null;
            return c != null && c.renderMode != RenderMode.WorldSpace;
        }
    }
    static Vector2 ScreenSize => new Vector2(Screen.width, Screen.height);
    Rect ParentRect => _parent is RectTransform p ? p.rect : default;

    public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
    public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
    public Vector2 pivot { get => _pivot; set => _pivot = value; }
    public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
    public Vector2 sizeDelta { get => IsScreen ? ScreenSize : _sizeDelta; set => _sizeDelta = value; }
    public Vector2 offsetMin
    {
        get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
        set { var d = value - offsetMin; _sizeDelta -= d; _anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot); }
    }
    public Vector2 offsetMax
    {
        get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
        set { var d = value - offsetMax; _sizeDelta += d; _anchoredPosition += Vector2.Scale(d, _pivot); }
    }
    public Rect rect
    {
        get
        {
            var size = IsScreen ? ScreenSize : Vector2.Scale(ParentRect.size, _anchorMax - _anchorMin) + _sizeDelta;
            return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
        }
    }
    internal override Vector3 LocalPos
    {
        get
        {
            if (IsScreen) return new Vector3(_pivot.x * Screen.width, _pivot.y * Screen.height, _z);
            var r = AnchorReference();
            return new Vector3(r.x + _anchoredPosition.x, r.y + _anchoredPosition.y, _z);
        }
        set
        {
            _z = value.z;
            if (!IsScreen) _anchoredPosition = (Vector2)value - AnchorReference();
        }
    }
    // The point in the parent's rect the anchors put the pivot at when anchoredPosition is zero.
    Vector2 AnchorReference()
    {
        var pr = ParentRect;
        var a = new Vector2(_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x, _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y);
        return pr.min + Vector2.Scale(pr.size, a);
    }
}

public static class RectTransformUtility
{
    /// <summary>Overlay canvases: world space is screen pixels, so the camera is not needed.</summary>
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        // The cam argument is never read in this stub, so every canvas maps as an overlay would,
        // while Unity casts a ray through a given camera for camera-space and world-space
        // canvases.
        localPoint = rect != null ? (Vector2)rect.InverseTransformPoint(screenPoint) : Vector2.zero;
        return rect != null;
    }
}
