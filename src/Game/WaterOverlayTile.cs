using UnityEngine;
using UnityEngine.Tilemaps;

namespace MMORPG.Game
{
    /// <summary>
    /// Tile de overlay de água. Igual a Tile, mas sem flags de lock.
    ///
    /// Setup no Unity Editor:
    ///   Create → 2D → Tiles → Water Overlay Tile
    /// </summary>
    [CreateAssetMenu(fileName = "WaterOverlayTile", menuName = "2D/Tiles/Water Overlay Tile")]
    public class WaterOverlayTile : Tile
    {
        // Limpa as flags herdadas do Tile (nenhum lock de transform/cor).
        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            base.GetTileData(position, tilemap, ref tileData);
            // This replaces all flags set by the base Tile, so the tilemap may change this cell's
            // color and transform.
            tileData.flags = TileFlags.None;
        }
    }
}
