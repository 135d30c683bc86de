// Stand-in for the Unity engine (UnityEngine Texture2D, Sprite, Resources, PlayerPrefs): plain, no rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public enum FilterMode { Point, Bilinear, Trilinear }
public enum SpriteMeshType { FullRect, Tight }

/// <summary>Only the size is kept: pixels are accepted and dropped (nothing is drawn).</summary>
public class Texture2D : Object
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    public int width { get; }
    public int height { get; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public void SetPixel(int x, int y, Color color) { }
    public void SetPixels(Color[] colors) { }
    public void SetPixels32(Color32[] colors) { }
    /// <summary>
    /// Returns a new array of default, transparent black entries sized width by height, whereas
    /// Unity returns the texture's own pixels.
    /// </summary>
    public Color32[] GetPixels32() => new Color32[width * height];
    public void Apply() { }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    /// <summary>As given to Sprite.Create (normalized).</summary>
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Vector4 border { get; private set; }
    Sprite() { }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
                                SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
    {
        if (texture == null) throw new ArgumentNullException(nameof(texture));
        if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            throw new ArgumentException($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
        return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
    }
}

/// <summary>Resources/&lt;path&gt;.png beside the program, named by its path; null (no throw) when absent.</summary>
public static class Resources
{
    static readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();

    public static T Load<T>(string path) where T : Object
    {
        // Types other than Texture2D and Object give null here; Unity also loads sprites, text
        // assets, prefabs and other asset types.
        if (typeof(T) != typeof(Texture2D) && typeof(T) != typeof(Object)) return null;
        lock (_cache)
        {
            if (!_cache.TryGetValue(path, out var tex)) _cache[path] = tex = LoadPng(path);
            return tex as T;
        }
    }

    // Width and height come from the PNG's IHDR header; the pixels are not read.
    static Texture2D LoadPng(string path)
    {
        var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
        if (!File.Exists(file)) return null;
        var h = new byte[24];
        using (var fs = File.OpenRead(file)) if (fs.Read(h, 0, 24) < 24 || h[1] != 'P' || h[12] != 'I' || h[15] != 'R') return null;
        int Int(int i) => (h[i] << 24) | (h[i + 1] << 16) | (h[i + 2] << 8) | h[i + 3];
        return new Texture2D(Int(16), Int(20)) { name = path };
    }
}

/// <summary>Kept in a JSON file ($PLAYERPREFS_FILE, else ~/.mmorpg-playerprefs.json): read on first use, written by Save.</summary>
public static class PlayerPrefs
{
    static Dictionary<string, object> _data;
    static string _file;
    static bool _dirty;

    static Dictionary<string, object> Data
    {
        get
        {
            var file = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
            if (string.IsNullOrEmpty(file)) file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mmorpg-playerprefs.json");
            if (_data != null && _file == file) return _data;
            _data = new Dictionary<string, object>(); _file = file; _dirty = false;
            try
            {
                if (File.Exists(file))
                    using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
                    foreach (var kind in doc.RootElement.EnumerateObject())
                        foreach (var p in kind.Value.EnumerateObject())
                            _data[p.Name] = kind.Name == "ints" ? p.Value.GetInt32() : kind.Name == "floats" ? p.Value.GetSingle() : (object)p.Value.GetString();
            }
            catch (Exception e) { Debug.LogWarning($"PlayerPrefs: could not read {file}: {e.Message}"); }
            return _data;
        }
    }
    static void Set(string key, object v) { lock (_lock) { Data[key] = v; _dirty = true; } }
    static T Get<T>(string key, T def) { lock (_lock) return Data.TryGetValue(key, out var v) && v is T t ? t : def; }
    static readonly object _lock = new object();

    public static void SetInt(string key, int value) => Set(key, value);
    public static void SetFloat(string key, float value) => Set(key, value);
    public static void SetString(string key, string value) => Set(key, value ?? "");
    public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
    public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
    public static bool HasKey(string key) { lock (_lock) return Data.ContainsKey(key); }
    public static void DeleteKey(string key) { lock (_lock) if (Data.Remove(key)) _dirty = true; }
    /// <summary>
    /// Nothing is written unless Save is called, while Unity also writes the prefs when the
    /// application quits.
    /// </summary>
    public static void Save()
    {
        lock (_lock)
        {
            if (_data == null || !_dirty) return;
            var ints = new SortedDictionary<string, int>(); var floats = new SortedDictionary<string, float>(); var strings = new SortedDictionary<string, string>();
            foreach (var kv in _data)
                switch (kv.Value) { case int i: ints[kv.Key] = i; break; case float f: floats[kv.Key] = f; break; default: strings[kv.Key] = (string)kv.Value; break; }
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(_file));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(_file, JsonSerializer.Serialize(new { ints, floats, strings }, new JsonSerializerOptions { WriteIndented = true }));
                _dirty = false;
            }
            catch (Exception e) { Debug.LogWarning($"PlayerPrefs: could not write {_file}: {e.Message}"); }
        }
    }
}
