/*
 * Defines axis-aligned rectangles, anchored at their lower-left corner, where the input code
 * blocks attacks. Enabled zones register in a static list that Contains scans, so checking a
 * position each frame needs no scene search. Each zone also builds a translucent fill and border
 * from a shared white sprite, and removes it on disable. Editor gizmos draw the outline in the
 * Scene view.
 */
using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Marks a rectangular area as a "Safe Area" in which attacks are blocked.
    /// </summary>
    public class SafeZone : MonoBehaviour
    {
        [Header("Safe Area")]
        [Tooltip("Tamanho da zona em tiles, relativa à transform.position (canto inferior-esquerdo).")]
        public Vector2 size = new Vector2(15f, 15f);

        /// <summary>
        /// WorldMin drops the z component. With a negative size component, Contains can never match
        /// because min would exceed max.
        /// </summary>
        public Vector2 WorldMin => transform.position;
        public Vector2 WorldMax => (Vector2)transform.position + size;

        // Cheap registration list so per-frame queries don't need
        // FindObjectsByType. Populated on OnEnable, pruned on OnDisable.
        private static readonly System.Collections.Generic.List<SafeZone> _all = new();
        /// <summary>
        /// Holds only enabled zones, in the order they were enabled.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<SafeZone> All => _all;

        /// <summary>
        /// The bounds are half-open. Example: a zone at (10,20) with size 15 contains x=10 but not
        /// x=25. An empty list returns false, and destroyed entries are skipped.
        /// </summary>
        public static bool Contains(Vector2 worldPos)
        {
            for (int i = 0; i < _all.Count; i++)
            {
                var z = _all[i];
                if (z == null) continue;
                if (worldPos.x >= z.WorldMin.x && worldPos.x < z.WorldMax.x &&
                    worldPos.y >= z.WorldMin.y && worldPos.y < z.WorldMax.y)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Start calls BuildVisual again, but the guard at its top makes that a no-op once OnEnable
        /// has built the visual.
        /// </summary>
        private void OnEnable() { _all.Add(this); BuildVisual(); }
        private void Start()    { BuildVisual(); }
        /// <summary>
        /// Destroying the visual on disable means the next enable rebuilds it from the current
        /// size.
        /// </summary>
        private void OnDisable() { _all.Remove(this); if (_visualRoot != null) Destroy(_visualRoot); _visualRoot = null; }

        // Semi-transparent overlay + coloured border frame so the zone is
        // visually obvious in Scene and Game views.  Built on enable (again after a disable) as a
        // child of *this*, with sorting order higher than the tilemap.
        private GameObject _visualRoot;
        /// <summary>
        /// One white sprite shared by every zone, created on first use.
        /// </summary>
        private static Sprite _quadSprite;

        private void BuildVisual()
        {
            if (_visualRoot != null) return;
            if (_quadSprite == null) _quadSprite = MakeQuadSprite();

            _visualRoot = new GameObject("SafeZoneVisual");
            _visualRoot.transform.SetParent(transform, false);
            // The quad's pivot is centred, so the root sits at the rectangle's centre. Size 15
            // puts it at (7.5, 7.5).
            _visualRoot.transform.localPosition = new Vector3(size.x * 0.5f, size.y * 0.5f, 0f);

            var fill = new GameObject("Fill");
            fill.transform.SetParent(_visualRoot.transform, false);
            // The 2x2 texture at 2 pixels per unit is 1 world unit wide, so scaling by size gives
            // exactly the zone's extent.
            fill.transform.localScale = new Vector3(size.x, size.y, 1f);
            var fr = fill.AddComponent<SpriteRenderer>();
            fr.sprite = _quadSprite;
            fr.color = new Color(0.3f, 0.6f, 1f, 0.10f);
            fr.sortingLayerName = "Background";
            fr.sortingOrder = 100;

            var halfW = size.x * 0.5f;
            var halfH = size.y * 0.5f;
            // Each 0.15-thick edge is centred on the boundary line, so half of it lies outside the
            // zone.
            BuildBorderEdge(_visualRoot.transform, "T", new Vector3(0, halfH, 0), new Vector3(size.x, 0.15f, 1));
            BuildBorderEdge(_visualRoot.transform, "B", new Vector3(0, -halfH, 0), new Vector3(size.x, 0.15f, 1));
            BuildBorderEdge(_visualRoot.transform, "L", new Vector3(-halfW, 0, 0), new Vector3(0.15f, size.y, 1));
            BuildBorderEdge(_visualRoot.transform, "R", new Vector3(halfW, 0, 0), new Vector3(0.15f, size.y, 1));
        }

        private void BuildBorderEdge(Transform parent, string name, Vector3 localPos, Vector3 scale)
        {
            var go = new GameObject("Edge_" + name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            var r = go.AddComponent<SpriteRenderer>();
            r.sprite = _quadSprite;
            r.color = new Color(0.3f, 0.6f, 1f, 0.85f);
            r.sortingLayerName = "Background";
            // Order 101 draws the border above the fill at 100.
            r.sortingOrder = 101;
        }

        private static Sprite MakeQuadSprite()
        {
            var tex = new Texture2D(2, 2) { filterMode = FilterMode.Point };
            var px = tex.GetPixels32();
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
            tex.SetPixels32(px); tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f), 2f);
        }

        // Draw a bright blue border so the zone is visible even when its
        // visual is hidden behind tilemaps or off-screen in the scene view.
        private void OnDrawGizmos()
        {
            // Drawn whether or not the zone is selected.
            var col = new Color(0.3f, 0.6f, 1f, 0.9f);
            DrawBox(col, 1f);
        }

        private void OnDrawGizmosSelected()
        {
            var fill = new Color(0.3f, 0.6f, 1f, 0.12f);
            var edge = new Color(0.3f, 0.6f, 1f, 1f);
            Gizmos.color = fill;
            // The gizmo cube is centred between the corners to match the zone's rectangle.
            Gizmos.DrawCube((WorldMin + WorldMax) * 0.5f, new Vector3(size.x, size.y, 0.01f));
            DrawBox(edge, 1.5f);
        }

        private void DrawBox(Color color, float widthScale)
        {
            Gizmos.color = color;
            var a = (Vector3)WorldMin;
            var b = a + new Vector3(size.x, 0, 0);
            var c = a + new Vector3(size.x, size.y, 0);
            var d = a + new Vector3(0, size.y, 0);

            Gizmos.DrawLine(a, b);
            Gizmos.DrawLine(b, c);
            Gizmos.DrawLine(c, d);
            Gizmos.DrawLine(d, a);

            // Draws a short diagonal tick into the zone at the lower-left and upper-right corners.
            // With widthScale 1.5 the tick is 0.3 units long.
            float t = 0.2f * widthScale;
            Gizmos.DrawLine(a, a + new Vector3( t,  t, 0));
            Gizmos.DrawLine(c, c + new Vector3(-t, -t, 0));
        }
    }
}
