// Stand-in for the Unity engine's Input System (UnityEngine.InputSystem: Keyboard, Mouse and their controls): plain, driven by player commands.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>Held state, and the frames it went down / up (wasPressedThisFrame only on the frame it went down).</summary>
    public class ButtonControl
    {
        internal bool _down;
        internal int _pressedFrame = -1, _releasedFrame = -1;
        public virtual bool isPressed => _down;
        public virtual bool wasPressedThisFrame => _pressedFrame == Time.frameCount;
        public virtual bool wasReleasedThisFrame => _releasedFrame == Time.frameCount;
        public float ReadValue() => isPressed ? 1f : 0f;

        // Set between frames by the player: the next frame sees the change.
        internal void Press() { if (!_down) { _down = true; _pressedFrame = Time.frameCount + 1; } }
        internal void Release() { if (_down) { _down = false; _releasedFrame = Time.frameCount + 1; } }
        internal void Reset() { _down = false; _pressedFrame = _releasedFrame = -1; }
    }

    public class KeyControl : ButtonControl { }

    /// <summary>shiftKey: either shift key.</summary>
    internal sealed class EitherKey : KeyControl
    {
        readonly ButtonControl _a, _b;
        public EitherKey(ButtonControl a, ButtonControl b) { _a = a; _b = b; }
        public override bool isPressed => _a.isPressed || _b.isPressed;
        public override bool wasPressedThisFrame => _a.wasPressedThisFrame || _b.wasPressedThisFrame;
        public override bool wasReleasedThisFrame => (_a.wasReleasedThisFrame || _b.wasReleasedThisFrame) && !isPressed;
    }

    public class Vector2Control
    {
        internal Vector2 _value;
        public Vector2 ReadValue() => _value;
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        // Controls by Input System name (case-insensitive), for the player's press/hold/release.
        internal readonly Dictionary<string, ButtonControl> _buttons = new Dictionary<string, ButtonControl>(System.StringComparer.OrdinalIgnoreCase);
        internal ButtonControl B(string name) => _buttons.TryGetValue(name, out var b) ? b : _buttons[name] = new KeyControl();
        internal void ResetAll() { foreach (var b in _buttons.Values) b.Reset(); }
    }

    /// <summary>Always present.</summary>
    public sealed class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
        Keyboard()
        {
            for (char c = 'a'; c <= 'z'; c++) B(c + "Key");
            for (int d = 0; d <= 9; d++) B("digit" + d + "Key");
            foreach (var n in new[] { "space", "enter", "escape", "tab", "backspace", "leftShift", "rightShift", "leftCtrl", "rightCtrl",
                                      "leftAlt", "rightAlt", "upArrow", "downArrow", "leftArrow", "rightArrow" }) B(n + "Key");
            shiftKey = new EitherKey(B("leftShiftKey"), B("rightShiftKey"));
        }
        KeyControl K(string n) => (KeyControl)B(n);
        public KeyControl shiftKey { get; }
        public KeyControl wKey => K("wKey");
        public KeyControl aKey => K("aKey");
        public KeyControl sKey => K("sKey");
        public KeyControl dKey => K("dKey");
        public KeyControl eKey => K("eKey");
        public KeyControl iKey => K("iKey");
        public KeyControl cKey => K("cKey");
        public KeyControl spaceKey => K("spaceKey");
        public KeyControl enterKey => K("enterKey");
        public KeyControl escapeKey => K("escapeKey");
        public KeyControl tabKey => K("tabKey");
        public KeyControl leftShiftKey => K("leftShiftKey");
        public KeyControl rightShiftKey => K("rightShiftKey");
        public KeyControl upArrowKey => K("upArrowKey");
        public KeyControl downArrowKey => K("downArrowKey");
        public KeyControl leftArrowKey => K("leftArrowKey");
        public KeyControl rightArrowKey => K("rightArrowKey");
        public KeyControl digit1Key => K("digit1Key");
        public KeyControl digit2Key => K("digit2Key");
        public KeyControl digit3Key => K("digit3Key");
        public KeyControl digit4Key => K("digit4Key");
        public KeyControl digit5Key => K("digit5Key");
    }

    /// <summary>Always present; position in screen pixels (origin bottom-left).</summary>
    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        Mouse() { leftButton = B("leftButton"); rightButton = B("rightButton"); middleButton = B("middleButton"); }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control position { get; } = new Vector2Control { _value = new Vector2(Screen.width / 2f, Screen.height / 2f) };
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Empty here; Unity's module reads Input System actions and sends pointer, drag and navigation
    /// events through the EventSystem.
    /// </summary>
    public class InputSystemUIInputModule : EventSystems.BaseInputModule { }
}
