// Stand-in for the Unity engine (UnityEngine Object, GameObject, Component, Behaviour, MonoBehaviour, attributes): plain, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object
{
    static int _nextId;
    internal int _id = Interlocked.Increment(ref _nextId);
    internal bool _destroyed;
    string _name = "";

    public virtual string name { get => _name; set => _name = value ?? ""; }
    internal Object ShallowCopy() { var c = (Object)MemberwiseClone(); c._id = Interlocked.Increment(ref _nextId); return c; }

    // A destroyed object compares equal to null and is false, as in Unity.
    static bool Dead(Object o) => ReferenceEquals(o, null) || o._destroyed;
    public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);
    public override bool Equals(object o) => o is Object x ? this == x : o == null && _destroyed;
    public override int GetHashCode() => _id;
    public override string ToString() => $"{name} ({GetType().FullName})";

    /// <summary>Destroyed at the end of the frame (after t seconds when given).</summary>
    public static void Destroy(Object obj, float t = 0f) { if (!Dead(obj)) Engine.QueueDestroy(obj, t); }
    public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);
    public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, true);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Engine.Clone(original, parent, worldPositionStays);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> _components = new List<Component>();
    internal Transform _transform;
    internal bool _activeSelf = true;
    internal Engine.SceneState _scene;   // on roots: the scene the hierarchy belongs to

    public GameObject() : this("New Game Object") { }
    public GameObject(string name)
    {
        this.name = name;
        _scene = Engine.ActiveScene;
        _transform = new Transform { _go = this };
        _components.Add(_transform);
        Engine.AddRoot(this);
    }
    /// <summary>UI components (and RectTransform) give the object a RectTransform in place of its Transform.</summary>
    public GameObject(string name, params Type[] components) : this(name)
    {
        foreach (var t in components) AddComponent(t);
    }

    public Transform transform => _transform;
    public GameObject gameObject => this;
    /// <summary>
    /// Any string is accepted as a tag in this stub, while Unity throws when a tag is set that is
    /// not defined in the tag manager.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy { get { for (var t = _transform; t != null; t = t._parent) if (!t._go._activeSelf) return false; return true; } }
    public Scene scene => new Scene(Root._scene);
    internal GameObject Root { get { var t = _transform; while (t._parent != null) t = t._parent; return t._go; } }
    /// <summary>
    /// Only the strings are compared here, so an undefined tag simply gives false, while Unity also
    /// reports an error for a tag that is not defined.
    /// </summary>
    public bool CompareTag(string t) => tag == t;

    /// <summary>OnEnable/OnDisable (Awake on first activation) run through the children whose activity changes.</summary>
    public void SetActive(bool value)
    {
        if (_activeSelf == value || _destroyed) return;
        bool was = activeInHierarchy;
        _activeSelf = value;
        if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
    }

    public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));
    public Component AddComponent(Type type) => Engine.AddComponent(this, type);

    public T GetComponent<T>() { foreach (var c in _components) if (c is T t) return t; return default; }
    public Component GetComponent(Type type) { foreach (var c in _components) if (type.IsInstanceOfType(c)) return c; return null; }
    public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in _components) if (c is T t) l.Add(t); return l.ToArray(); }
    public T GetComponentInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(this, includeInactive, l, true); return l.Count > 0 ? l[0] : default; }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(this, includeInactive, l, false); return l.ToArray(); }
    static bool Collect<T>(GameObject go, bool inactive, List<T> into, bool first)
    {
        if (!inactive && !go.activeInHierarchy) return false;
        foreach (var c in go._components) if (c is T t) { into.Add(t); if (first) return true; }
        foreach (var ch in go._transform._children.ToArray()) if (Collect(ch._go, inactive, into, first) && first) return true;
        return false;
    }
    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (var t = _transform; t != null; t = t._parent)
            if (includeInactive || t._go.activeInHierarchy) { var c = t._go.GetComponent<T>(); if (c != null) return c; }
        return default;
    }

    /// <summary>The first active object with that name.</summary>
    public static GameObject Find(string name)
    {
        foreach (var go in Engine.AllObjects()) if (go.name == name) return go;
        return null;
    }
}

public class Component : Object
{
    internal GameObject _go;
    public GameObject gameObject => _go;
    public Transform transform => _go?._transform;
    public string tag { get => _go.tag; set => _go.tag = value; }
    public override string name { get => _go != null ? _go.name : base.name; set { if (_go != null) _go.name = value; else base.name = value; } }
    public bool CompareTag(string t) => _go.CompareTag(t);
    /// <summary>Once on its GameObject, before Awake / when finally destroyed.</summary>
    internal virtual void OnAttach() { }
    internal virtual void OnDetach() { }

    public T GetComponent<T>() => _go.GetComponent<T>();
    public Component GetComponent(Type type) => _go.GetComponent(type);
    public T[] GetComponents<T>() => _go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => _go.GetComponentInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool _enabled = true, _awoken, _onEnabled, _started;
    public bool enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value) return;
            _enabled = value;
            if (_go == null || _destroyed || !_awoken || !_go.activeInHierarchy) return;
            if (value) Engine.EnableBehaviour(this); else Engine.DisableBehaviour(this);
        }
    }
    public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy;
}

/// <summary>Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy are found by name (private too).</summary>
public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

// ----- attributes (there is no Inspector; they only have to exist, RequireComponent is honoured) -----
[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
/// <summary>
/// The header, tooltip and min arguments of these attributes are dropped in this stub, while
/// Unity's HeaderAttribute, TooltipAttribute and MinAttribute keep them in public readonly fields.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
[AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    /// <summary>
    /// Only one or two required types can be given in this stub, while Unity's RequireComponent
    /// also has a constructor that takes three types.
    /// </summary>
    internal readonly Type[] types;
    public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
}
