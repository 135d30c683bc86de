// Stand-in for the Unity engine (UnityEngine.Tilemaps: TileBase, Tile, TileData, ITilemap, Tilemap): plain, no rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps;

[Flags]
public enum TileFlags { None = 0, LockColor = 1, LockTransform = 2, InstantiateGameObjectRuntimeOnly = 4, KeepGameObjectRuntimeOnly = 8, LockAll = LockColor | LockTransform }

public struct TileData
{
    public Sprite sprite { get; set; }
    public Color color { get; set; }
    public Matrix4x4 transform { get; set; }
    public GameObject gameObject { get; set; }
    public TileFlags flags { get; set; }
    public Tile.ColliderType colliderType { get; set; }
}

public abstract class TileBase : ScriptableObject
{
    public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) { }
    /// <summary>Refreshes the cells this tile chooses: by default its own.</summary>
    public virtual void RefreshTile(Vector3Int position, ITilemap tilemap) => tilemap.RefreshTile(position);
}

public class Tile : TileBase
{
    public enum ColliderType { None, Sprite, Grid }
    public Sprite sprite;
    public Color color = Color.white;
    public Matrix4x4 transform = Matrix4x4.identity;
    public GameObject gameObject;
    public TileFlags flags = TileFlags.LockColor;
    public ColliderType colliderType = ColliderType.Sprite;
    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
    {
        tileData.sprite = sprite; tileData.color = color; tileData.transform = transform;
        tileData.gameObject = gameObject; tileData.flags = flags; tileData.colliderType = colliderType;
    }
}

/// <summary>The tilemap as a tile sees it.</summary>
public class ITilemap
{
    readonly Tilemap _map;
    internal ITilemap(Tilemap map) { _map = map; }
    public TileBase GetTile(Vector3Int position) => _map.GetTile(position);
    public T GetTile<T>(Vector3Int position) where T : TileBase => _map.GetTile<T>(position);
    public Sprite GetSprite(Vector3Int position) => _map.GetSprite(position);
    public void RefreshTile(Vector3Int position) => _map.RefreshTile(position);
}

/// <summary>Each cell holds its tile and the TileData the tile gave at the cell's last refresh.</summary>
public sealed class Tilemap : Behaviour
{
    sealed class Cell { public TileBase tile; public TileData data; }
    [NonSerialized] readonly Dictionary<Vector3Int, Cell> _cells = new Dictionary<Vector3Int, Cell>();
    [NonSerialized] ITilemap _view;
    ITilemap View => _view ??= new ITilemap(this);
    internal int Count => _cells.Count;

    /// <summary>Stores the tile; then the replaced (or removed) tile and the placed one refresh the cells they choose.</summary>
    public void SetTile(Vector3Int position, TileBase tile)
    {
        _cells.TryGetValue(position, out var cell);
        var old = cell?.tile;
        if (ReferenceEquals(old, tile)) return;
        if (tile == null) _cells.Remove(position);
        else (cell ??= _cells[position] = new Cell()).tile = tile;
        old?.RefreshTile(position, View);
        tile?.RefreshTile(position, View);
    }
    public TileBase GetTile(Vector3Int position) => _cells.TryGetValue(position, out var c) ? c.tile : null;
    public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
    public Sprite GetSprite(Vector3Int position) => _cells.TryGetValue(position, out var c) ? c.data.sprite : null;
    public TileFlags GetTileFlags(Vector3Int position) => _cells.TryGetValue(position, out var c) ? c.data.flags : TileFlags.None;

    /// <summary>Asks the cell's tile for its TileData and keeps it.</summary>
    public void RefreshTile(Vector3Int position)
    {
        if (!_cells.TryGetValue(position, out var c)) return;
        var data = new TileData { color = Color.white, transform = Matrix4x4.identity };
        c.tile.GetTileData(position, View, ref data);
        c.data = data;
    }
}
