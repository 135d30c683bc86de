// Stand-in for the Unity engine (UnityEngine.Events: UnityEvent, UnityAction): plain.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

/// <summary>Runtime listeners only; Instantiate gives a clone fresh, empty events.</summary>
[Serializable]
public abstract class UnityEventBase
{
    internal readonly List<Delegate> _calls = new List<Delegate>();
    /// <summary>
    /// Removes only the last matching registration in this stub, unlike Unity, whose RemoveListener
    /// drops every registration of that method on that target.
    /// </summary>
    internal void Remove(Delegate d) { int i = _calls.LastIndexOf(d); if (i >= 0) _calls.RemoveAt(i); }
    public void RemoveAllListeners() => _calls.Clear();
}
[Serializable]
public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => _calls.Add(call);
    public void RemoveListener(UnityAction call) => Remove(call);
    public void Invoke() { foreach (UnityAction d in _calls.ToArray()) d(); }
}
[Serializable]
public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => _calls.Add(call);
    public void RemoveListener(UnityAction<T0> call) => Remove(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in _calls.ToArray()) d(arg0); }
}
