using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MMORPG.Game
{
    /// <summary>
    /// Wang 2-corner RuleTile pra transição entre cor primária (wangColor) e
    /// neutro. O sprite de cada célula é escolhido pelos 4 cantos, avaliados
    /// a partir dos vizinhos do mesmo tile.
    ///
    /// Setup (1 tile por asset):
    ///   wangColor = índice da cor (1=base, 2=elevation alta,...). Tiles
    ///   pintados com esta cor são os "primários" para o algoritmo.
    ///   defaultSprite = sprite usado quando nenhuma entry combina.
    ///
    /// Entries codificam os corners em (NE, SE, SW, NW).
    /// </summary>
    [CreateAssetMenu(fileName = "WangRuleTile", menuName = "2D/Tiles/Wang Rule Tile")]
    public class WangRuleTile : TileBase
    {
        /// <summary>
        /// This is the only non-zero corner value ever produced, so entry corners must use this
        /// same number for those corners to match.
        /// </summary>
        [Tooltip("Cor wang pintada por este RuleTile (ex: 2 = single elevation).")]
        public int wangColor = 2;

        // Override quando os 4 cantos são wangColor (= tile totalmente interior).
        // Permite que o tile interior seja grama/terra/cor de fill plana em vez
        // do sprite de borda.
        [Tooltip("Override opcional quando TODOS os 4 cantos são wangColor (interior puro). Útil pra substituir o tile de borda rochosa por uma água/terra limpa no miolo.")]
        public Sprite fullSurroundOverride;

        [Tooltip("Sprite usado quando os 4 cantos são neutros (tile isolado sem vizinhos deste tipo).")]
        public Sprite defaultSprite;

        [System.Serializable]
        public class WangEntry
        {
            // Corners encoded as NE, SE, SW, NW (wangColor ou 0 = neutro).
            public int tileId;       // índice na tilemap (0..15 = bits NE/SE/SW/NW)
            public int[] corners;    // [NE, SE, SW, NW]
            public Sprite sprite;
        }

        public List<WangEntry> entries = new List<WangEntry>();

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            // LockColor | LockTransform.
            tileData.flags = TileFlags.LockColor | TileFlags.LockTransform;
            // Colisor por célula inteira.
            tileData.colliderType = Tile.ColliderType.Grid;
            tileData.sprite = ResolveSprite(position, tilemap);
            tileData.color = Color.white;
            tileData.transform = Matrix4x4.identity;
        }

        // Refresh dos vizinhos a cada placement: os corners dos vizinhos dependem
        // desta célula, então eles precisam reavaliar o sprite.
        public override void RefreshTile(Vector3Int position, ITilemap tilemap)
        {
            // Covers the full 3x3 block including this cell, because each of the 8 neighbours
            // shares a corner with it.
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    tilemap.RefreshTile(position + new Vector3Int(dx, dy, 0));
                }
            }
        }

        private Sprite ResolveSprite(Vector3Int position, ITilemap tilemap)
        {
            // A corner counts as wangColor only when all three other cells sharing it hold this
            // same tile asset. Another asset with the same wangColor still reads as neutral.
            int ne = CornerColor(position, tilemap, +1, +1);
            int se = CornerColor(position, tilemap, +1, -1);
            int sw = CornerColor(position, tilemap, -1, -1);
            int nw = CornerColor(position, tilemap, -1, +1);

            // Override pra interior puro: tile totalmente cercado por wangColor
            // recebe fullSurroundOverride em vez do sprite de borda.
            if (fullSurroundOverride != null
                && ne == wangColor && nw == wangColor && sw == wangColor && se == wangColor)
            {
                return fullSurroundOverride;
            }

            Sprite match = null;
            foreach (var e in entries)
            {
                // Entries with null or short corner arrays are skipped rather than throwing.
                if (e.corners == null || e.corners.Length < 4) continue;
                // The first match wins. An entry with a null sprite does not count, so a later
                // entry or defaultSprite is used instead. With wangColor 2, an entry of {2, 2, 0,
                // 0} matches a cell whose NE and SE corners are filled.
                if (e.corners[0] == ne && e.corners[1] == se && e.corners[2] == sw && e.corners[3] == nw
                    && match == null)
                {
                    match = e.sprite;
                }
            }
            if (match != null) return match;
            return defaultSprite;
        }

        // Corner sampling: vizinho em (pos + dx), (pos + dy), (pos + dx + dy)
        // onde (dx, dy) ∈ {(±1, ±1)}. Retorna 0 se algum desses vizinhos
        // não for este tile (inclusive célula vazia).
        private int CornerColor(Vector3Int pos, ITilemap tilemap, int dx, int dy)
        {
            var t1 = tilemap.GetTile(pos + new Vector3Int(dx, 0, 0));
            var t2 = tilemap.GetTile(pos + new Vector3Int(0, dy, 0));
            var t3 = tilemap.GetTile(pos + new Vector3Int(dx, dy, 0));
            // An empty cell returns null, which also fails the check, so the map edge reads as
            // neutral.
            if (t1 != this || t2 != this || t3 != this) return 0;
            return wangColor;
        }
    }
}
