using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Marks a single map position with a gameplay role (see MapMarkerKind)
    /// and draws a role-coloured gizmo for it in the Scene view.
    /// </summary>
    [DisallowMultipleComponent]
    public class MapMarker : MonoBehaviour
    {
        /// <summary>
        /// Only the fields under the header for this kind are meaningful.
        /// </summary>
        public MapMarkerKind kind = MapMarkerKind.Enemy;

        // Optional per-instance fields, only meaningful for the matching kind.
        [Header("Npc")]
        public string npcName = "";

        [Header("Portal")]
        public string portalTargetMap = "";
        public Vector2 portalTargetSpawn = Vector2.zero;

        [Header("Enemy / Boss")]
        public ushort enemyKind = 0;

        // Gizmo color comes from the role.
        private void OnDrawGizmos()
        {
            var p = transform.position;
            // Any kind not listed here is drawn in white.
            Color c = kind switch
            {
                MapMarkerKind.PlayerSpawn => Color.cyan,
                MapMarkerKind.Enemy       => Color.red,
                MapMarkerKind.Npc         => Color.yellow,
                MapMarkerKind.Portal      => new Color(0.6f, 0f, 1f),
                MapMarkerKind.Vault       => new Color(1f, 0.5f, 0f),
                MapMarkerKind.Boss        => new Color(0.8f, 0f, 0f),
                _ => Color.white,
            };
            Gizmos.color = c;
            // Draws a 0.9-unit square and a 1-unit cross centred on the position, always at z = 0
            // whatever the transform's z.
            Gizmos.DrawWireCube(new Vector3(p.x, p.y, 0f), new Vector3(0.9f, 0.9f, 0f));
            Gizmos.DrawLine(new Vector3(p.x - 0.5f, p.y, 0f), new Vector3(p.x + 0.5f, p.y, 0f));
            Gizmos.DrawLine(new Vector3(p.x, p.y - 0.5f, 0f), new Vector3(p.x, p.y + 0.5f, 0f));
        }
    }
}
