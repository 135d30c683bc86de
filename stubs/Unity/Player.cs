// Stand-in for the Unity engine (the Unity player: the frame loop, player commands from stdin, the screen as text): plain, no rendering.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine;

/// <summary>
/// Plays the Unity player's part. Run: 60 frames a second in real time, player commands read from stdin (one a line,
/// one applied between two frames). Tests drive the same machinery with Start, Frame and Command.
/// Commands: wait s · press|hold|release key · mouse x y · click path · drag from to · hover [path] ·
/// type path text · submit path text · toggle path · show [path] · quit.
/// </summary>
public static class Player
{
    const double FrameTime = 1.0 / 60.0;
    internal static GameObject Hovered;           // the object under the pointer
    static bool _overUI;
    internal static TMP_InputField Focused;       // the input field being typed in
    internal static GameObject Selected;          // EventSystem selection
    static readonly List<ButtonControl> _pressedOnce = new List<ButtonControl>();
    static volatile bool _quit;

    internal static bool PointerOverUI => _overUI && Hovered != null && Hovered.activeInHierarchy;

    /// <summary>Resets the engine (every object destroyed at once; keys, pointer and focus cleared) and loads the scene.</summary>
    public static void Start(string firstScene)
    {
        using (new Ctx())
        {
            Engine.DestroyAll();
            Keyboard.current.ResetAll(); Mouse.current.ResetAll();
            Mouse.current.position._value = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Hovered = null; _overUI = false; Focused = null; Selected = null; _pressedOnce.Clear(); _quit = false;
            Engine.ResetClock();
            Engine.LoadSceneNow(firstScene);
        }
    }

    /// <summary>One frame, with the real time since the last one as deltaTime.</summary>
    public static void Frame() => Engine.RunFrame();

    /// <summary>Applies one player command (`wait` runs frames in real time first). Returns what `show` prints, else "".</summary>
    public static string Command(string line) { using (new Ctx()) return Apply(line); }

    /// <summary>Loads the scene, then runs frames at 60/s applying stdin commands until `quit` or the end of input.</summary>
    public static void Run(string firstScene)
    {
        var prev = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(Engine.Sync);
        try
        {
            Start(firstScene);
            Engine.RunFrame(); // Start() of the scene runs before the first command, as in Unity
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                try { for (string l; (l = Console.In.ReadLine()) != null;) lines.Add(l); }
                finally { lines.CompleteAdding(); }
            }) { IsBackground = true }.Start();
            double holdUntil = 0, next = Engine.Clock.Elapsed.TotalSeconds;
            while (!_quit)
            {
                double now = Engine.Clock.Elapsed.TotalSeconds;
                if (now >= holdUntil)
                {
                    if (lines.TryTake(out var line))
                    {
                        var rest = line.Trim();
                        var cmd = Token(ref rest);
                        if (cmd == "quit") break;
                        if (cmd != "wait") Apply(line);
                        else if (TryFloat(rest, out var s)) holdUntil = now + s;
                        else Debug.LogWarning($"wait: bad seconds '{rest}'");
                    }
                    else if (lines.IsCompleted) break;
                }
                Engine.RunFrame();
                Pace(ref next);
            }
            Engine.Quit();
        }
        finally { SynchronizationContext.SetSynchronizationContext(prev); }
    }

    static void Pace(ref double next)
    {
        next += FrameTime;
        double wait = next - Engine.Clock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        else if (wait < -0.25) next = Engine.Clock.Elapsed.TotalSeconds;   // fell behind: don't race to catch up
    }

    // Callbacks run with the frame loop's SynchronizationContext, so their awaits come back to the frame loop.
    sealed class Ctx : IDisposable
    {
        readonly SynchronizationContext _prev = SynchronizationContext.Current;
        public Ctx() => SynchronizationContext.SetSynchronizationContext(Engine.Sync);
        public void Dispose() => SynchronizationContext.SetSynchronizationContext(_prev);
    }

    /// <summary>A key pressed with `press` is released at the end of the frame that saw it go down.</summary>
    internal static void EndOfFrame()
    {
        for (int i = 0; i < _pressedOnce.Count; i++)
            if (_pressedOnce[i]._pressedFrame <= Time.frameCount) { _pressedOnce[i].Release(); _pressedOnce.RemoveAt(i--); }
    }

    // ----- commands -----

    static string Apply(string line)
    {
        try { return Exec(line); }
        catch (Exception e) { Debug.LogException(e); return ""; }
    }

    static string Exec(string line)
    {
        var rest = (line ?? "").Trim();
        if (rest.Length == 0 || rest.StartsWith("#")) return "";
        var cmd = Token(ref rest);
        switch (cmd)
        {
            case "wait":
                if (!TryFloat(rest, out var secs) || Engine.InFrame) { Debug.LogWarning($"wait: can't wait '{rest}' here"); break; }
                double end = Engine.Clock.Elapsed.TotalSeconds + secs, next = Engine.Clock.Elapsed.TotalSeconds;
                while (Engine.Clock.Elapsed.TotalSeconds < end) { Engine.RunFrame(); Pace(ref next); }
                break;
            case "press":
            case "hold":
            case "release":
                var key = Control(rest);
                if (key == null) Debug.LogWarning($"{cmd}: unknown key '{rest}'");
                else if (cmd == "release") { key.Release(); _pressedOnce.Remove(key); }
                else { key.Press(); if (cmd == "press" && !_pressedOnce.Contains(key)) _pressedOnce.Add(key); }
                break;
            case "mouse":
                var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (xy.Length == 2 && TryFloat(xy[0], out var x) && TryFloat(xy[1], out var y)) MoveTo(null, new Vector2(x, y));
                else Debug.LogWarning($"mouse: expected 'mouse <x> <y>', got '{rest}'");
                break;
            case "hover":
                if (rest.Length == 0) MoveTo(null, Mouse.current.position.ReadValue());
                else if (Resolve(cmd, Whole(rest)) is GameObject h) MoveTo(h, Centre(h));
                break;
            case "click":
                if (Resolve(cmd, Whole(rest)) is GameObject c) Click(c);
                break;
            case "toggle":
                if (Resolve(cmd, Whole(rest)) is GameObject tg)
                {
                    var toggle = tg.GetComponentInParent<Toggle>();
                    if (toggle != null) Click(toggle.gameObject); else Debug.LogWarning($"toggle: '{tg.name}' has no Toggle");
                }
                break;
            case "drag":
                if (Resolve(cmd, Token(ref rest)) is GameObject from && Resolve(cmd, Token(ref rest)) is GameObject to) Drag(from, to);
                break;
            case "type":
            case "submit":
                // The text is the rest of the line after the path and one space.
                var path = Token(ref rest, false);
                if (Resolve(cmd, path) is GameObject fg) Type(cmd, fg, rest.Length > 0 ? rest.Substring(1) : "");
                break;
            case "show":
                var shown = Show(Whole(rest));
                Console.Out.Write(shown);
                return shown;
            case "quit":
                _quit = true;
                break;
            default:
                Debug.LogWarning($"unknown command '{cmd}' (wait press hold release mouse click drag hover type submit toggle show quit)");
                break;
        }
        return "";
    }

    /// <summary>The next word, or "a quoted one" (names with spaces).</summary>
    static string Token(ref string rest, bool trimAfter = true)
    {
        rest = rest.TrimStart();
        int end; string tok;
        if (rest.StartsWith("\"") && (end = rest.IndexOf('"', 1)) > 0) { tok = rest.Substring(1, end - 1); end++; }
        else { end = rest.IndexOf(' '); if (end < 0) end = rest.Length; tok = rest.Substring(0, end); }
        rest = trimAfter ? rest.Substring(end).TrimStart() : rest.Substring(end);
        return tok;
    }
    /// <summary>A path that is the whole rest of the line (names may have spaces), quotes optional.</summary>
    static string Whole(string rest) => rest.Length > 1 && rest[0] == '"' && rest[^1] == '"' ? rest[1..^1] : rest;
    static bool TryFloat(string s, out float f) => float.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f);

    /// <summary>
    /// The named object gets the pointer events even when something covers it or no Graphic on it
    /// is a raycast target; Unity's raycast hits only the topmost raycast target under the pointer.
    /// </summary>
    static GameObject Resolve(string cmd, string path)
    {
        var go = Find(path);
        if (go == null) Debug.LogWarning($"{cmd}: no active object matches '{path}'");
        else if (cmd != "show" && go.transform is RectTransform && !Raycastable(go))
        {
            Debug.LogWarning($"{cmd}: '{path}' gets no pointer events (needs an EventSystem with an input module and a GraphicRaycaster on its Canvas)");
            return null;
        }
        return go;
    }

    /// <summary>As in Unity, the pointer reaches UI only through the EventSystem's input module and its canvas's GraphicRaycaster.</summary>
    static bool Raycastable(GameObject go)
    {
        var module = EventSystem.current?.GetComponent<BaseInputModule>();
        var raycaster = go.GetComponentInParent<Canvas>()?.GetComponent<GraphicRaycaster>();
        return module != null && module.isActiveAndEnabled && raycaster != null && raycaster.isActiveAndEnabled;
    }

    /// <summary>The first active object (depth first, scene then DontDestroyOnLoad) named as the path's last name,
    /// with the path's other names among its parents in that order (`InventoryUI/Slot_3` skips InventoryWindow/Grid).</summary>
    public static GameObject Find(string path)
    {
        var want = (path ?? "").Trim('/').Split('/');
        var chain = new List<string>();
        bool EndsWithWanted()
        {
            if (chain[^1] != want[^1]) return false;
            int k = want.Length - 2;
            for (int i = chain.Count - 2; i >= 0 && k >= 0; i--) if (chain[i] == want[k]) k--;
            return k < 0;
        }
        GameObject Walk(GameObject g)
        {
            if (!g._activeSelf) return null;
            chain.Add(g.name);
            if (EndsWithWanted()) return g;
            foreach (var c in g._transform._children.ToArray()) { var r = Walk(c._go); if (r != null) return r; }
            chain.RemoveAt(chain.Count - 1);
            return null;
        }
        foreach (var r in Engine.Roots()) { chain.Clear(); if (Walk(r) is GameObject hit) return hit; }
        return null;
    }

    /// <summary>Keys by Input System name (w, space, leftShift, upArrow, 1 …) and the mouse's leftButton/rightButton.</summary>
    static ButtonControl Control(string name)
    {
        name = name.Trim();
        if (name.Length == 0) return null;
        if (Mouse.current._buttons.TryGetValue(name, out var b)) return b;
        if (char.IsDigit(name[0])) name = "digit" + name;
        var keys = Keyboard.current._buttons;
        return keys.TryGetValue(name + "Key", out b) || keys.TryGetValue(name, out b) ? b : null;
    }

    // ----- the pointer -----

    /// <summary>The screen pixel at an object's centre: a UI object's rect, a world object through the main camera.</summary>
    static Vector2 Centre(GameObject go)
    {
        if (go.transform is RectTransform rt) return rt.TransformPoint(rt.rect.center);
        var cam = Camera.main;
        return cam != null ? cam.WorldToScreenPoint(go.transform.position) : go.transform.position;
    }

    static PointerEventData Event(Vector2 pos) =>
        new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = pos, pressPosition = pos, pointerEnter = Hovered };

    /// <summary>Unity's dispatch: every enabled handler on the object.</summary>
    static bool Send<T>(GameObject go, PointerEventData ev, Action<T, PointerEventData> f)
    {
        var handlers = new List<T>();
        if (go != null && go.activeInHierarchy)
            foreach (var c in go._components) if (c is T t && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(t);
        foreach (var h in handlers)
        {
            try { f(h, ev); } catch (Exception e) { Debug.LogException(e); }
        }
        return handlers.Count > 0;
    }
    /// <summary>The object itself or its nearest parent with a handler of that kind.</summary>
    static GameObject HandlerOf<T>(GameObject go)
    {
        for (var t = go.transform; t != null; t = t._parent)
            foreach (var c in t._go._components) if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t._go;
        return null;
    }

    /// <summary>Moves the pointer: exit up the old object's parents and enter up the new one's, to their common parent.</summary>
    static void MoveTo(GameObject target, Vector2 pos)
    {
        Mouse.current.position._value = pos;
        _overUI = target != null && target.transform is RectTransform;
        var old = Hovered;
        if (ReferenceEquals(old, target)) return;
        Hovered = target;
        var ev = Event(pos);
        var oldChain = new List<GameObject>(); var newChain = new List<GameObject>();
        if (old != null) for (var t = old.transform; t != null; t = t._parent) oldChain.Add(t._go);
        if (target != null) for (var t = target.transform; t != null; t = t._parent) newChain.Add(t._go);
        foreach (var g in oldChain) { if (newChain.Contains(g)) break; Send<IPointerExitHandler>(g, ev, (h, e) => h.OnPointerExit(e)); }
        foreach (var g in newChain) { if (oldChain.Contains(g)) break; Send<IPointerEnterHandler>(g, ev, (h, e) => h.OnPointerEnter(e)); }
    }

    /// <summary>Pressing on an object selects its Selectable; an input field takes focus, else the focused field loses it.</summary>
    static void SelectFrom(GameObject go)
    {
        var sel = go.GetComponentInParent<Selectable>();
        // Any Selectable is selected here, whatever its navigation mode or interactability;
        // Unity's Selectable.OnPointerDown selects only interactable ones whose navigation is not
        // None.
        if (sel is TMP_InputField f && f.IsInteractable()) Focus(f); else Select(sel != null ? sel.gameObject : null);
    }

    /// <summary>Down, up and click on the handlers Unity would pick: click only on the object the press went to.</summary>
    static void Click(GameObject go)
    {
        var pos = Centre(go);
        MoveTo(go, pos);
        var ev = Event(pos);
        ev.clickCount = 1;
        var down = HandlerOf<IPointerDownHandler>(go);
        Send<IPointerDownHandler>(down, ev, (h, e) => h.OnPointerDown(e));
        var click = HandlerOf<IPointerClickHandler>(go);
        ev.pointerPress = down ?? click;
        SelectFrom(go);
        Send<IPointerUpHandler>(ev.pointerPress, ev, (h, e) => h.OnPointerUp(e));
        if (click != null && click == ev.pointerPress) Send<IPointerClickHandler>(click, ev, (h, e) => h.OnPointerClick(e));
    }

    /// <summary>Begin drag / drag on from's drag handler, pointer to `to`, drag, drop on `to` (or its parents), end drag.</summary>
    static void Drag(GameObject from, GameObject to)
    {
        Vector2 a = Centre(from), b = Centre(to);
        MoveTo(from, a);
        var ev = Event(a);
        ev.pointerPress = HandlerOf<IPointerDownHandler>(from) ?? HandlerOf<IPointerClickHandler>(from);
        Send<IPointerDownHandler>(ev.pointerPress, ev, (h, e) => h.OnPointerDown(e));
        SelectFrom(from);
        // Unity also sends IInitializePotentialDragHandler on press, and begins the drag only once
        // the pointer passes the drag threshold; here the drag begins at once.
        var drag = HandlerOf<IDragHandler>(from);
        if (drag == null) { Debug.LogWarning($"drag: nothing draggable at '{from.name}'"); return; }
        ev.pointerDrag = drag; ev.dragging = true;
        Send<IBeginDragHandler>(drag, ev, (h, e) => h.OnBeginDrag(e));
        Send<IDragHandler>(drag, ev, (h, e) => h.OnDrag(e));
        MoveTo(to, b);
        ev.position = b; ev.delta = b - a; ev.pointerEnter = to;
        Send<IDragHandler>(drag, ev, (h, e) => h.OnDrag(e));
        Send<IPointerUpHandler>(ev.pointerPress, ev, (h, e) => h.OnPointerUp(e));
        Send<IDropHandler>(HandlerOf<IDropHandler>(to), ev, (h, e) => h.OnDrop(e));
        Send<IEndDragHandler>(drag, ev, (h, e) => h.OnEndDrag(e));
        ev.dragging = false; ev.pointerDrag = null;
    }

    /// <summary>type: focus the field and set its text. submit: then Enter in it (onSubmit; the focus stays until code deactivates it).</summary>
    static void Type(string cmd, GameObject go, string text)
    {
        var field = go.GetComponentInParent<TMP_InputField>();
        if (field == null || !field.IsActive() || !field.IsInteractable() || field.readOnly) { Debug.LogWarning($"{cmd}: '{go.name}' is not an input field that takes text"); return; }
        MoveTo(field.gameObject, Centre(field.gameObject));
        Focus(field);
        field.text = text;
        // Submits whatever the field's lineType; in TMP a MultiLineNewline field takes Enter as a
        // newline, not a submit.
        if (cmd == "submit" && field.isFocused) field.onSubmit.Invoke(field.text);
    }

    // ----- focus and selection -----

    internal static void Focus(TMP_InputField field)
    {
        if (Focused == (object)field) return;
        Focused?.DeactivateInputField();
        Focused = field;
        Selected = field.gameObject;
    }
    internal static void Select(GameObject go)
    {
        var f = go != null ? go.GetComponent<TMP_InputField>() : null;
        if (f != null) { f.ActivateInputField(); return; }
        Focused?.DeactivateInputField();
        Selected = go;
    }

    // ----- show -----

    /// <summary>One line per active object, indented two spaces per depth: the name, then what it shows.</summary>
    static string Show(string path)
    {
        var sb = new StringBuilder();
        if (path.Length == 0) foreach (var r in Engine.Roots()) Describe(r, 0, sb);
        else if (Resolve("show", path) is GameObject go) Describe(go, 0, sb);
        return sb.ToString();
    }

    static void Describe(GameObject g, int depth, StringBuilder sb)
    {
        if (!g._activeSelf) return;
        sb.Append(' ', depth * 2).Append(g.name);
        if (!(g.transform is RectTransform)) { var p = g.transform.position; sb.Append($" @({Mathf.F(p.x)},{Mathf.F(p.y)})"); }
        foreach (var c in g._components)
            switch (c)
            {
                case TMP_InputField f: sb.Append($" input=\"{Esc(f.Shown)}\"").Append(f.isFocused ? " [focus]" : "").Append(f.IsInteractable() ? "" : " (disabled)"); break;
                case TMP_Text t: sb.Append(t.enabled ? $" \"{Esc(t.GetParsedText())}\"{ColorOf(t.color)}" : " hidden"); break;
                case Slider s: sb.Append(" slider=").Append(Mathf.F(s.value)); break;
                case Toggle t: sb.Append(t.isOn ? " toggle=on" : " toggle=off"); break;
                case Button b: sb.Append(b.IsInteractable() ? " button" : " button(disabled)"); break;
                case Image i: sb.Append(i.enabled ? SpriteOf(i.sprite) + ColorOf(i.color) : " hidden"); break;
                case SpriteRenderer r: sb.Append(r.enabled ? SpriteOf(r.sprite) + ColorOf(r.color) : " hidden"); break;
                case Renderer r: sb.Append(r.enabled ? "" : " hidden"); break;
                case Tilemaps.Tilemap m: sb.Append(" tiles=").Append(m.Count); break;
            }
        sb.Append('\n');
        foreach (var ch in g._transform._children.ToArray()) Describe(ch._go, depth + 1, sb);
    }

    static string ColorOf(Color c) => c == Color.white ? "" : " color=#" + c.Hex;
    /// <summary>sprite=texture name (a Resources path, or "(generated WxH)")[x,y,w,h].</summary>
    static string SpriteOf(Sprite s)
    {
        if (s == null) return "";
        var t = s.texture; var r = s.rect;
        var name = string.IsNullOrEmpty(t.name) ? $"(generated {t.width}x{t.height})" : t.name;
        return FormattableString.Invariant($" sprite={name}[{r.x:0.##},{r.y:0.##},{r.width:0.##},{r.height:0.##}]");
    }
    static string Esc(string s) => s.Replace("\u200B", "").Replace("\r", "").Replace("\n", "\\n").Replace("\"", "\\\"");
}
