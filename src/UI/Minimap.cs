using System.Collections.Generic;
using MMORPG.Network;
using UnityEngine;
using UnityEngine.UI;

namespace MMORPG.UI
{
    /// <summary>
    /// Mini-map (180×180 default). Mostra entidades numa área de raio
    /// W=24 ao redor do jogador (top-down, nunca rotaciona).
    ///
    /// Os marcadores de entidade usam um sprite circular gerado em código
    /// (sem asset externo). Cores por kind:
    ///   Player white, Enemy red, Projectile yellow, Loot gold, Npc light blue.
    /// </summary>
    public class Minimap : MonoBehaviour
    {
        [SerializeField] float worldRadius = 24f;     // do centro até a borda
        [SerializeField] float mapPixelSize = 180f;

        readonly Dictionary<ulong, RectTransform> _markers = new Dictionary<ulong, RectTransform>();
        [SerializeField] private RectTransform markerRoot;
        [SerializeField] private RectTransform selfMarker;

        static Sprite _dotSprite;

        void OnEnable()
        {
            if (NetClient.Instance != null) NetClient.Instance.OnMessage += OnMessage;
        }
        void OnDisable()
        {
            if (NetClient.Instance != null) NetClient.Instance.OnMessage -= OnMessage;
        }

        void OnMessage(ServerMessage msg)
        {
            if (msg.type != "WorldSnapshot") return;
            if (msg.snapshot?.entities == null) return;

            RedrawMarkers(msg.snapshot.entities);
        }

        void RedrawMarkers(List<EntitySnapshot> entities)
        {
            if (markerRoot == null) return;
            // The sprite is static, so it is built once and shared by every Minimap instance.
            if (_dotSprite == null) _dotSprite = MakeDotSprite();

            // Acha self pos (apenas is_self).
            Vector2 self = Vector2.zero;
            // If no entity has is_self, self stays at the origin and markers are placed relative
            // to world (0, 0).
            foreach (var e in entities)
            {
                if (e.is_self == true) self = new Vector2(e.pos[0], e.pos[1]);
            }

            // Marca existentes / cria novos.
            var seen = new HashSet<ulong>();
            foreach (var e in entities)
            {
                // The player is shown by selfMarker, not by a dot.
                if (e.is_self == true) continue;
                // Portais não aparecem no minimap.
                if (e.kind == "Portal") continue;
                // Ids not added to seen in this snapshot are destroyed below.
                seen.Add(e.id);
                if (!_markers.TryGetValue(e.id, out var rt))
                {
                    var go = new GameObject($"mk_{e.id}", typeof(RectTransform), typeof(Image));
                    go.transform.SetParent(markerRoot, false);
                    rt = go.GetComponent<RectTransform>();
                    rt.sizeDelta = new Vector2(6, 6);
                    var img = go.GetComponent<Image>();
                    img.sprite = _dotSprite;
                    img.raycastTarget = false;
                    // The color is set only when the marker is created. A marker keeps its first
                    // kind's color.
                    img.color = ColorOf(e.kind);
                    _markers[e.id] = rt;
                }
                Vector2 rel = new Vector2(e.pos[0] - self.x, e.pos[1] - self.y);
                // Pixels por unidade do mundo: metade do mapa cobre worldRadius.
                float scale = mapPixelSize * 0.5f / worldRadius;
                rt.anchoredPosition = rel * scale;
            }

            // Remove markers que sumiram.
            var toRemove = new List<ulong>();
            // Ids are collected first because removing from a Dictionary while enumerating it
            // throws.
            foreach (var kv in _markers) if (!seen.Contains(kv.Key)) toRemove.Add(kv.Key);
            foreach (var id in toRemove)
            {
                Destroy(_markers[id].gameObject);
                _markers.Remove(id);
            }
        }

        static Color ColorOf(string kind) => kind switch
        {
            "Player"     => Color.white,
            "Enemy"      => new Color(1f, 0.3f, 0.3f),
            "Projectile" => new Color(1f, 1f, 0.3f),
            "Loot"       => new Color(1f, 0.85f, 0.2f),
            "Npc"        => new Color(0.6f, 0.8f, 1f),
            _            => Color.gray,
        };

        /// <summary>Gera um sprite 8×8 circular branco (sem asset externo).</summary>
        static Sprite MakeDotSprite()
        {
            const int size = 8;
            var tex = new Texture2D(size, size) { filterMode = FilterMode.Point };
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float dx = x - (size - 1) * 0.5f;
                float dy = y - (size - 1) * 0.5f;
                // The center is 3.5 and the radius is 4, so corners drop out (3.5² + 3.5² = 24.5 >
                // 16) while edge midpoints stay. This gives a rounded dot.
                bool inside = dx * dx + dy * dy <= (size / 2f) * (size / 2f);
                tex.SetPixel(x, y, inside ? Color.white : new Color(0, 0, 0, 0));
            }
            tex.Apply();
            // pixelsPerUnit equals size, so the sprite spans one unit. The on-screen size comes
            // from the marker's 6×6 sizeDelta.
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
        }
    }
}
