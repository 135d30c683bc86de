// Stand-in for the Unity engine (UnityEngine.SceneManagement: Scene, SceneManager): plain, no rendering.
using System;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    readonly Engine.SceneState _s;
    internal Scene(Engine.SceneState s) { _s = s; }
    public string name => _s?.name;
    public bool isLoaded => _s != null && _s.loaded;
    public int buildIndex => _s?.buildIndex ?? -1;
}

public static class SceneManager
{
    /// <summary>The build settings: a scene's name and the code that builds its objects (the start registers them).</summary>
    public static void Register(string name, Action build) => Engine.RegisterScene(name, build);
    /// <summary>At the end of the frame the loaded scene's objects (not DontDestroyOnLoad ones) are destroyed, then the scene is built.</summary>
    public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);
}
