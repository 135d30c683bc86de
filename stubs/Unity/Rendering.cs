// Stand-in for the Unity engine (UnityEngine Camera, Renderer, SpriteRenderer, SortingLayer, Gizmos, Collider2D, Canvas, CanvasGroup): plain, no rendering.
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>Orthographic camera over the 1280×720 screen (origin bottom-left).</summary>
public sealed class Camera : Behaviour
{
    static readonly List<Camera> _all = new List<Camera>();
    internal override void OnAttach() => _all.Add(this);
    internal override void OnDetach() => _all.Remove(this);

    /// <summary>The enabled camera tagged "MainCamera", else the first enabled one.</summary>
    public static Camera main
    {
        get
        {
            var on = _all.FindAll(c => c.isActiveAndEnabled);
            return on.Find(c => c.CompareTag("MainCamera")) ?? (on.Count > 0 ? on[0] : null);
        }
    }
    public bool orthographic { get; set; } = true;
    public float orthographicSize { get; set; } = 5f;
    float Aspect => (float)Screen.width / Screen.height;

    public Vector3 ScreenToWorldPoint(Vector3 p)
    {
        var c = transform.position;
        return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2f * orthographicSize * Aspect, c.y + (p.y / Screen.height - 0.5f) * 2f * orthographicSize, c.z + p.z);
    }
    public Vector3 WorldToScreenPoint(Vector3 w)
    {
        var c = transform.position;
        return new Vector3(((w.x - c.x) / (2f * orthographicSize * Aspect) + 0.5f) * Screen.width, ((w.y - c.y) / (2f * orthographicSize) + 0.5f) * Screen.height, w.z - c.z);
    }
}

/// <summary>Renderers only hold their settings; a disabled one shows as hidden.</summary>
public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public int sortingLayerID { get; set; }
    public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
    public int sortingOrder { get; set; }
}

public sealed class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
}

public sealed class MeshRenderer : Renderer { }

public struct SortingLayer
{
    static readonly List<string> _names = new List<string> { "Default" };
    /// <summary>Layers are numbered as they are first named ("Default" is 0).</summary>
    public static int NameToID(string name)
    {
        lock (_names)
        {
            int i = _names.IndexOf(name ?? "Default");
            if (i < 0) { _names.Add(name); i = _names.Count - 1; }
            return i;
        }
    }
    public static string IDToName(int id) { lock (_names) return id >= 0 && id < _names.Count ? _names[id] : "Default"; }
}

/// <summary>There is no Scene view: gizmos draw nothing.</summary>
public static class Gizmos
{
    public static Color color { get; set; } = Color.white;
    public static void DrawLine(Vector3 from, Vector3 to) { }
    public static void DrawWireSphere(Vector3 center, float radius) { }
    public static void DrawSphere(Vector3 center, float radius) { }
    public static void DrawCube(Vector3 center, Vector3 size) { }
    public static void DrawWireCube(Vector3 center, Vector3 size) { }
}

public class Collider2D : Behaviour { }

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

/// <summary>A root screen-space canvas is the screen (1280×720, world space = screen pixels).</summary>
[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public Camera worldCamera { get; set; }
    public int sortingOrder { get; set; }
    public Canvas rootCanvas
    {
        get
        {
            var root = this;
            for (var t = transform._parent; t != null; t = t._parent) root = t._go.GetComponent<Canvas>() ?? root;
            return root;
        }
    }
    public static void ForceUpdateCanvases() { }
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
}
