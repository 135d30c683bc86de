// Stand-in for the Unity engine (the player loop: lifecycle calls, Destroy, Instantiate, scenes, coroutines, Time, Debug): plain, no rendering.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine;

/// <summary>The engine's bookkeeping: hierarchy roots, lifecycle calls, deferred destroys, scenes, the frame.</summary>
internal static class Engine
{
    internal sealed class SceneState { public string name; public int buildIndex = -1; public bool loaded; }

    internal static SceneState ActiveScene = new SceneState { name = "Untitled", loaded = true };
    static readonly SceneState DdolScene = new SceneState { name = "DontDestroyOnLoad", loaded = true };
    static readonly List<GameObject> _roots = new List<GameObject>();
    static readonly List<Behaviour> _behaviours = new List<Behaviour>();
    static readonly List<(Object obj, float at)> _pendingDestroy = new List<(Object, float)>();
    static readonly List<Coroutine> _coroutines = new List<Coroutine>();
    static readonly Dictionary<string, (Action build, int index)> _scenes = new Dictionary<string, (Action, int)>();
    static string _pendingScene;
    static double _lastFrameAt = -1;
    internal static bool InFrame;
    internal static readonly FrameSyncContext Sync = new FrameSyncContext();
    internal static readonly Stopwatch Clock = Stopwatch.StartNew();

    // ----- roots, in hierarchy order: the loaded scene's, then DontDestroyOnLoad's -----
    internal static void AddRoot(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); }
    internal static void RemoveRoot(GameObject go) => _roots.Remove(go);
    internal static int RootIndex(GameObject go) => _roots.IndexOf(go);
    internal static void SetRootIndex(GameObject go, int index) { _roots.Remove(go); _roots.Insert(Math.Clamp(index, 0, _roots.Count), go); }
    internal static List<GameObject> Roots()
    {
        var l = _roots.FindAll(r => r._scene == ActiveScene);
        l.AddRange(_roots.FindAll(r => r._scene == DdolScene));
        return l;
    }
    /// <summary>Active objects, depth first.</summary>
    internal static List<GameObject> AllObjects()
    {
        var l = new List<GameObject>();
        void Walk(GameObject g) { if (!g._activeSelf) return; l.Add(g); foreach (var c in g._transform._children.ToArray()) Walk(c._go); }
        foreach (var r in Roots()) Walk(r);
        return l;
    }

    // ----- lifecycle methods, found by name (private ones too) and cached per type -----
    internal sealed class Methods { public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy; }
    /// <summary>
    /// Only seven messages are looked up here (Awake, OnEnable, Start, Update, LateUpdate,
    /// OnDisable and OnDestroy), so this stub never calls FixedUpdate, OnGUI, OnApplicationQuit,
    /// OnValidate or any physics or UI message. Unity sends all of these to a script that declares
    /// them.
    /// </summary>
    static readonly Dictionary<Type, Methods> _methods = new Dictionary<Type, Methods>();
    static Methods M(Object o)
    {
        var type = o.GetType();
        if (_methods.TryGetValue(type, out var m)) return m;
        MethodInfo F(string n)
        {
            for (var t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                var mi = t.GetMethod(n, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (mi != null) return mi;
            }
            return null;
        }
        return _methods[type] = new Methods
        {
            Awake = F("Awake"), OnEnable = F("OnEnable"), Start = F("Start"), Update = F("Update"), LateUpdate = F("LateUpdate"),
            OnDisable = F("OnDisable"), OnDestroy = F("OnDestroy")
        };
    }
    /// <summary>An exception is logged as [Error] and the frame goes on, as in Unity.</summary>
    static object Call(Object target, MethodInfo m)
    {
        if (m == null) return null;
        try { return m.Invoke(target, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        catch (Exception e) { Debug.LogException(e); }
        return null;
    }

    // ----- components -----
    internal static Component AddComponent(GameObject go, Type type)
    {
        if (go == null) throw new NullReferenceException("AddComponent on a destroyed GameObject");
        if (type == typeof(Transform)) return go._transform;
        if (type == typeof(RectTransform)) return EnsureRect(go);
        foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var req in rc.types)
                if (!req.IsAbstract && (req == typeof(RectTransform) ? !(go._transform is RectTransform) : go.GetComponent(req) == null))
                    AddComponent(go, req);
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(go, c);
        if (go.activeInHierarchy) EnableComponent(c);
        return c;
    }
    static void Attach(GameObject go, Component c)
    {
        c._go = go;
        go._components.Add(c);
        if (c is Behaviour b) _behaviours.Add(b);
        c.OnAttach();
    }
    /// <summary>A RectTransform replaces the plain Transform, keeping its place, local values and children.</summary>
    internal static RectTransform EnsureRect(GameObject go)
    {
        if (go._transform is RectTransform r) return r;
        var old = go._transform;
        var n = new RectTransform { _go = go, _localRotation = old._localRotation, _localScale = old._localScale, _parent = old._parent, _children = old._children };
        foreach (var ch in n._children) ch._parent = n;
        if (old._parent != null) { var l = old._parent._children; l[l.IndexOf(old)] = n; }
        go._transform = n;
        go._components[0] = n;
        n.LocalPos = old._localPosition;
        old._destroyed = true;
        return n;
    }

    /// <summary>go's activeInHierarchy just became `active`: Awake/OnEnable or OnDisable down the children it affects.</summary>
    internal static void ActivationChanged(GameObject go, bool active)
    {
        foreach (var c in go._components.ToArray())
            if (!c._destroyed && c._go == go) { if (active) EnableComponent(c); else DisableComponent(c); }
        foreach (var ch in go._transform._children.ToArray())
            if (!ch._destroyed && ch._go._activeSelf && ch._go.activeInHierarchy == active) ActivationChanged(ch._go, active);
    }
    static void EnableComponent(Component c)
    {
        if (!(c is Behaviour b) || b._destroyed || !b._go.activeInHierarchy) return;
        if (!b._awoken) { b._awoken = true; Call(b, M(b).Awake); }
        EnableBehaviour(b);
    }
    internal static void EnableBehaviour(Behaviour b)
    {
        if (b._enabled && !b._onEnabled && !b._destroyed && b._go.activeInHierarchy) { b._onEnabled = true; Call(b, M(b).OnEnable); }
    }
    internal static void DisableBehaviour(Behaviour b)
    {
        if (b._onEnabled) { b._onEnabled = false; Call(b, M(b).OnDisable); }
    }
    // The GameObject became inactive: OnDisable, and its coroutines stop.
    static void DisableComponent(Component c)
    {
        if (!(c is Behaviour b)) return;
        DisableBehaviour(b);
        if (b is MonoBehaviour mb) StopCoroutines(mb);
    }

    // ----- destroy: at the end of the frame, OnDisable then OnDestroy, children too -----
    internal static void QueueDestroy(Object o, float t) => _pendingDestroy.Add((o, t > 0f ? Time.time + t : -1f));
    static void DestroyNow(Object o)
    {
        switch (o)
        {
            case GameObject go: DestroyGameObject(go); break;
            case Transform t: Debug.LogError($"Can't destroy Transform component of '{t.name}'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
            case Component c:
                if (c._destroyed) break;
                if (c is Behaviour b) { DisableComponent(b); if (b._awoken) Call(b, M(b).OnDestroy); }
                c._go._components.Remove(c);
                c._destroyed = true;
                c.OnDetach();
                break;
            default: o._destroyed = true; break;
        }
    }
    static void Subtree(GameObject g, List<GameObject> into) { into.Add(g); foreach (var c in g._transform._children.ToArray()) Subtree(c._go, into); }
    static void DestroyGameObject(GameObject go)
    {
        if (go._destroyed) return;
        var all = new List<GameObject>(); Subtree(go, all);
        foreach (var g in all)
            if (g.activeInHierarchy) foreach (var c in g._components.ToArray()) DisableComponent(c);
        foreach (var g in all)
            foreach (var c in g._components.ToArray())
                if (c is Behaviour b && b._awoken && !b._destroyed) Call(b, M(b).OnDestroy);
        var t = go._transform;
        if (t._parent != null) t._parent._children.Remove(t); else RemoveRoot(go);
        all.Clear(); Subtree(go, all);
        foreach (var g in all)
        {
            g._destroyed = true;
            foreach (var c in g._components) { if (c is MonoBehaviour mb) StopCoroutines(mb); c._destroyed = true; c.OnDetach(); }
        }
    }
    static void ProcessDestroys()
    {
        for (int guard = 0; guard < 64; guard++)
        {
            var due = new List<Object>();
            for (int i = 0; i < _pendingDestroy.Count; i++)
                if (_pendingDestroy[i].at <= Time.time) { due.Add(_pendingDestroy[i].obj); _pendingDestroy.RemoveAt(i--); }
            if (due.Count == 0) return;
            foreach (var o in due) if (!o._destroyed) DestroyNow(o);
        }
    }
    internal static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?._go;
        if (go == null) return;
        if (go._transform._parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        else go._scene = DdolScene;
    }
    /// <summary>The player's reset: every object destroyed at once, DontDestroyOnLoad ones too.</summary>
    internal static void DestroyAll()
    {
        ActiveScene.loaded = false;
        foreach (var r in _roots.ToArray()) DestroyGameObject(r);
        _roots.Clear(); _behaviours.Clear(); _pendingDestroy.Clear(); _coroutines.Clear();
        _pendingScene = null;
        Sync.Clear();
    }

    // ----- Instantiate: the hierarchy and its components, with references inside it remapped into the clone -----
    static readonly object Skip = new object();
    internal static T Clone<T>(T original, Transform parent, bool worldStays) where T : Object
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        var src = original as GameObject ?? (original as Component)?._go;
        if (src == null) { var copy = (T)original.ShallowCopy(); copy.name = original.name + "(Clone)"; return copy; }
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        var root = CloneTree(src, map);
        foreach (var kv in map)
            if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map, 0);
        root.name = src.name + "(Clone)";
        var rt = root._transform;
        if (parent != null) { RemoveRoot(root); rt._parent = parent; parent._children.Add(rt); }
        if (parent == null || worldStays) { rt.position = src._transform.position; rt.rotation = src._transform.rotation; }
        if (root.activeInHierarchy) ActivationChanged(root, true);
        return original is GameObject ? (T)(Object)root : (T)map[original];
    }
    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var g = new GameObject(src.name) { _activeSelf = src._activeSelf, tag = src.tag, layer = src.layer };
        var st = src._transform;
        if (st is RectTransform s)
        {
            var d = EnsureRect(g);
            d._anchorMin = s._anchorMin; d._anchorMax = s._anchorMax; d._pivot = s._pivot;
            d._sizeDelta = s._sizeDelta; d._anchoredPosition = s._anchoredPosition; d._z = s._z;
        }
        else g._transform._localPosition = st._localPosition;
        g._transform._localRotation = st._localRotation; g._transform._localScale = st._localScale;
        map[src] = g; map[st] = g._transform;
        for (int i = 1; i < src._components.Count; i++)
        {
            var sc = src._components[i];
            var c = (Component)Activator.CreateInstance(sc.GetType(), true);
            if (sc is Behaviour sb) ((Behaviour)c)._enabled = sb._enabled;
            Attach(g, c);
            map[sc] = c;
        }
        foreach (var ch in st._children)
        {
            var cg = CloneTree(ch._go, map);
            RemoveRoot(cg);
            cg._transform._parent = g._transform; g._transform._children.Add(cg._transform);
        }
        return g;
    }
    static bool Core(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object) || t == typeof(ValueType);
#pragma warning disable SYSLIB0050 // Unity's serialization rules are what is wanted here
    /// <summary>The stand-in's own components copy all their state; a script's, what Unity serializes (public or [SerializeField]).</summary>
    static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
    {
        for (var t = src.GetType(); !Core(t); t = t.BaseType)
            foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (fi.IsNotSerialized) continue;
                if (fi.DeclaringType.Assembly != typeof(Engine).Assembly &&
                    (fi.IsInitOnly || !(fi.IsPublic || fi.IsDefined(typeof(SerializeField))))) continue;
                var v = CopyValue(fi.GetValue(src), map, depth);
                if (v != Skip) fi.SetValue(dst, v);
            }
    }
    static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
    {
        switch (v)
        {
            case null: return null;
            case Object o: return map.TryGetValue(o, out var m) ? m : o;
            case Events.UnityEventBase _: return Activator.CreateInstance(v.GetType(), true);   // runtime listeners aren't cloned
            case string _: return v;
            case Delegate _: return Skip;
            case Array arr:
                var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { var e = CopyValue(arr.GetValue(i), map, depth + 1); na.SetValue(e == Skip ? null : e, i); }
                return na;
        }
        var vt = v.GetType();
        // A struct comes back as a bitwise copy, so an Object reference held inside it still
        // points into the original hierarchy. A struct of a type Unity does not serialize is
        // copied too. Unity would serialize a [Serializable] struct field by field, remapping its
        // references into the clone, and would leave any other struct at its initial value.
        if (vt.IsValueType) return v;
        if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
        {
            var nl = (IList)Activator.CreateInstance(vt);
            foreach (var e in (IList)v) { var x = CopyValue(e, map, depth + 1); nl.Add(x == Skip ? null : x); }
            return nl;
        }
        if (vt.IsSerializable && vt.Assembly != typeof(object).Assembly && depth < 10)
        {
            var n = RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
        return Skip;   // not serialized: the clone keeps its initial value
    }
#pragma warning restore SYSLIB0050

    // ----- coroutines: yield null (next frame), WaitForSeconds, a nested IEnumerator, another Coroutine -----
    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
        if (!owner._go.activeInHierarchy)
        { Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!"); return null; }
        var co = new Coroutine { _owner = owner };
        co._stack.Push(routine);
        _coroutines.Add(co);
        Step(co);
        return co;
    }
    internal static void StopCoroutines(MonoBehaviour owner) { foreach (var co in _coroutines) if (co._owner == (object)owner) co._done = true; }
    static void Step(Coroutine co)
    {
        co._lastFrame = Time.frameCount;
        while (!co._done)
        {
            if (co._stack.Count == 0) { co._done = true; return; }
            var e = co._stack.Peek();
            bool moved;
            try { moved = e.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); co._done = true; return; }
            if (!moved) { co._stack.Pop(); continue; }
            switch (e.Current)
            {
                case WaitForSeconds w: co._waitUntil = Time.time + w._seconds; return;
                case Coroutine c: if (c._done) continue; co._waitFor = c; return;
                case IEnumerator ie: co._stack.Push(ie); continue;
                // WaitForEndOfFrame and WaitForFixedUpdate land here, so they resume on the next
                // frame in this stub. In Unity, WaitForEndOfFrame resumes at the end of the same
                // frame, after rendering, and WaitForFixedUpdate resumes after the next physics
                // step.
                default: return;   // null and anything else: the next frame
            }
        }
    }
    static void RunCoroutines()
    {
        foreach (var co in _coroutines.ToArray())
        {
            if (co._done || co._lastFrame == Time.frameCount || co._waitUntil > Time.time) continue;
            if (co._owner._destroyed || !co._owner._go.activeInHierarchy) { co._done = true; continue; }
            if (co._waitFor != null) { if (!co._waitFor._done) continue; co._waitFor = null; }
            Step(co);
        }
        _coroutines.RemoveAll(c => c._done);
    }

    // ----- scenes -----
    internal static void RegisterScene(string name, Action build) => _scenes[name] = (build, _scenes.TryGetValue(name, out var s) ? s.index : _scenes.Count);
    internal static void RequestLoad(string name)
    {
        if (name != null && _scenes.ContainsKey(name)) _pendingScene = name;
        else Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings (SceneManager.Register).");
    }
    /// <summary>The loaded scene's objects are destroyed (isLoaded false meanwhile), then the new one is built.</summary>
    internal static void LoadSceneNow(string name)
    {
        if (!_scenes.TryGetValue(name ?? "", out var entry)) { RequestLoad(name); return; }
        var old = ActiveScene;
        old.loaded = false;
        ActiveScene = new SceneState { name = name, buildIndex = entry.index };
        foreach (var r in _roots.ToArray()) if (r._scene == old) DestroyGameObject(r);
        ActiveScene.loaded = true;
        try { entry.build(); } catch (Exception e) { Debug.LogException(e); }
    }

    // ----- the frame -----
    internal static void ResetClock()
    {
        Time.time = Time.deltaTime = 0f;
        Time.frameCount = 0;
        _lastFrameAt = -1;
    }
    /// <summary>Continuations, Start, Update, coroutines, LateUpdate; then destroys and a pending scene load.</summary>
    internal static void RunFrame()
    {
        if (InFrame) return;
        InFrame = true;
        var prev = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(Sync);
        try
        {
            double now = Clock.Elapsed.TotalSeconds;
            Time.deltaTime = _lastFrameAt < 0 ? 1f / 60f : (float)Math.Min(now - _lastFrameAt, 1.0 / 3.0);
            _lastFrameAt = now;
            Time.frameCount++;
            Time.time += Time.deltaTime;

            Sync.RunPending();
            var arr = _behaviours.ToArray();
            foreach (var b in arr)
                if (b is MonoBehaviour mb && !b._destroyed && b._onEnabled && !b._started)
                {
                    b._started = true;
                    if (Call(b, M(b).Start) is IEnumerator e && b._go.activeInHierarchy) StartCoroutine(mb, e);
                }
            foreach (var b in arr) if (!b._destroyed && b._onEnabled && b._started) Call(b, M(b).Update);
            RunCoroutines();
            foreach (var b in _behaviours.ToArray()) if (!b._destroyed && b._onEnabled && b._started) Call(b, M(b).LateUpdate);

            Player.EndOfFrame();
            ProcessDestroys();
            if (_pendingScene != null) { var name = _pendingScene; _pendingScene = null; LoadSceneNow(name); }
            _behaviours.RemoveAll(b => b._destroyed);
        }
        finally
        {
            InFrame = false;
            SynchronizationContext.SetSynchronizationContext(prev);
        }
    }
    internal static void Quit()
    {
        DestroyAll();
        PlayerPrefs.Save();
    }
}

/// <summary>`await` continuations posted here run at the start of the next frame, on the frame loop's thread.</summary>
internal sealed class FrameSyncContext : SynchronizationContext
{
    readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
    public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
    public override void Send(SendOrPostCallback d, object state)
    {
        if (Current == this) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(s => { try { d(s); } finally { done.Set(); } }, state);
        done.Wait();
    }
    public override SynchronizationContext CreateCopy() => this;
    internal void RunPending()
    {
        for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
        {
            try { item.cb(item.state); } catch (Exception e) { Debug.LogException(e); }
        }
    }
    internal void Clear() { while (_queue.TryDequeue(out _)) { } }
}

public class YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction { internal readonly float _seconds; public WaitForSeconds(float seconds) { _seconds = seconds; } }
public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour _owner;
    internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
    internal bool _done;
    internal float _waitUntil;
    internal Coroutine _waitFor;
    internal int _lastFrame;
    internal Coroutine() { }
}

/// <summary>
/// There is no timeScale in this stub, so time and deltaTime always follow the real clock. Unity
/// scales both by Time.timeScale, which can slow or pause them.
/// </summary>
public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float realtimeSinceStartup => (float)Engine.Clock.Elapsed.TotalSeconds;
}

public static class Screen
{
    /// <summary>
    /// The size is fixed at 1280 by 720 here. Unity returns the current size of the window or
    /// display.
    /// </summary>
    public static int width => 1280;
    public static int height => 720;
}

public static class Debug
{
    static readonly object _lock = new object();
    static void Write(string kind, object message) { lock (_lock) Console.Out.WriteLine($"[{kind}] {message ?? "Null"}"); }
    public static void Log(object message) => Write("Log", message);
    public static void LogWarning(object message) => Write("Warning", message);
    public static void LogError(object message) => Write("Error", message);
    /// <summary>`[Error] Type: message` and the first lines of the stack.</summary>
    public static void LogException(Exception e)
    {
        var stack = (e.StackTrace ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Only the first three lines of the stack are written here, whereas Unity logs the
        // exception's whole stack trace.
        Write("Error", $"{e.GetType().Name}: {e.Message}" + string.Concat(Array.ConvertAll(stack[..Math.Min(3, stack.Length)], l => "\n  " + l)));
    }
}
