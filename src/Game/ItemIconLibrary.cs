using System.Collections.Generic;
using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Loads item icons from the sprite sheet at Resources/Icons/raven_icons.
    /// Sheet is 16 columns × 137 rows of 16×16 px cells.
    /// totalIndex = row * 16 + col, where row 0 is at the top of the image.
    ///
    /// Usage:
    ///   var sprite = ItemIconLibrary.GetByIndex(0*16+0);  // first icon
    ///   var sprite = ItemIconLibrary.GetByGrid(col: 3, row: 0);  // by col/row
    /// </summary>
    public static class ItemIconLibrary
    {
        private const int CellSize = 16;
        private const int Cols = 16;
        private const int Rows = 137;
        private const float PPU = 16f;

        /// <summary>
        /// Sprites are cached by linear index and created once each. Lookups that fail are not
        /// cached and are retried.
        /// </summary>
        private static readonly Dictionary<int, Sprite> _cache = new();
        private static Texture2D _sheet;

        /// <summary>
        /// A load that returns null is retried on every call.
        /// </summary>
        private static Texture2D Sheet =>
            _sheet ? _sheet : (_sheet = Resources.Load<Texture2D>("Icons/raven_icons"));

        public static Sprite GetByIndex(int linearIndex)
        {
            if (linearIndex < 0) return null;
            if (_cache.TryGetValue(linearIndex, out var cached)) return cached;
            var sheet = Sheet;
            if (sheet == null) return null;

            int col = linearIndex % Cols;
            int rowFromTop = linearIndex / Cols;
            // Indices of 2192 (16 × 137) or more return null. The column needs no check because it
            // comes from % Cols.
            if (rowFromTop >= Rows) return null;

            var sprite = MakeSprite(sheet, col, rowFromTop);
            _cache[linearIndex] = sprite;
            return sprite;
        }

        public static Sprite GetByGrid(int col, int row)
        {
            if (col < 0 || col >= Cols || row < 0 || row >= Rows) return null;
            return GetByIndex(row * Cols + col);
        }

        private static Sprite MakeSprite(Texture2D sheet, int col, int rowFromTop)
        {
            int px = col * CellSize;
            // Texture y starts at the bottom, so rows are flipped. For a 2192 px tall sheet, row 0
            // gives py = 2192 − 16 = 2176.
            int py = sheet.height - (rowFromTop + 1) * CellSize;
            var rect = new Rect(px, py, CellSize, CellSize);
            // At 16 pixels per unit, each 16 px icon is one world unit wide, with a centred pivot.
            return Sprite.Create(sheet, rect, new Vector2(0.5f, 0.5f), PPU, 0, SpriteMeshType.FullRect, Vector4.zero);
        }
    }
}
