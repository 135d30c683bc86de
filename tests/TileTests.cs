/*
 * Checks two custom tiles on a Tilemap: a Wang rule tile that picks its sprite from which of its
 * corners are fully surrounded by the same tile, and a water overlay tile. The sprites are cells
 * of one 64×16 texture and are compared by reference.
 */
using MMORPG.Game;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace MMORPG.Tests
{
    [Collection("game")]
    public class TileTests
    {
        static readonly Texture2D Sheet = new Texture2D(64, 16);
        /// <summary>
        /// Cell i is the 16-pixel square that starts at x = 16·i; at 16 pixels per unit, each
        /// sprite is one tile wide.
        /// </summary>
        static Sprite Cell(int i) => Sprite.Create(Sheet, new Rect(i * 16, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);

        [Fact]
        public void WangRuleTile_SpriteFollowsItsCorners_AndWaterTileClearsTheFlags()
        {
            Sprite interior = Cell(0), lone = Cell(1), northEast = Cell(2);
            var wang = ScriptableObject.CreateInstance<WangRuleTile>();
            wang.fullSurroundOverride = interior;
            wang.defaultSprite = lone;
            wang.entries.Add(new WangRuleTile.WangEntry { corners = new[] { 2, 0, 0, 0 }, sprite = northEast });
            var map = new GameObject("Map").AddComponent<Tilemap>();
            var origin = Vector3Int.zero;

            // With no neighbours, no corner is full, so the default sprite shows; the rule tile
            // also locks colour and transform.
            map.SetTile(origin, wang);
            Assert.Same(lone, map.GetSprite(origin));
            Assert.Equal(TileFlags.LockColor | TileFlags.LockTransform, map.GetTileFlags(origin));

            // Painting the three cells of its NE corner refreshes the origin onto the NE entry.
            foreach (var p in new[] { new Vector3Int(1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(1, 1, 0) }) map.SetTile(p, wang);
            Assert.Same(northEast, map.GetSprite(origin));

            // A full 3×3 block makes every corner of the origin full, so fullSurroundOverride
            // takes precedence over the corner entries.
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++) map.SetTile(new Vector3Int(x, y, 0), wang);
            Assert.Same(interior, map.GetSprite(origin));
            Assert.Same(northEast, map.GetSprite(new Vector3Int(-1, -1, 0))); // the block's SW cell: only its NE corner is full

            var water = ScriptableObject.CreateInstance<WaterOverlayTile>();
            water.sprite = Cell(3);
            map.SetTile(new Vector3Int(5, 5, 0), water);
            // The water tile sets no flags and shows its own sprite.
            Assert.Equal(TileFlags.None, map.GetTileFlags(new Vector3Int(5, 5, 0)));
            Assert.Same(water.sprite, map.GetSprite(new Vector3Int(5, 5, 0)));
        }
    }
}
