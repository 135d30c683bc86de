using System.Collections.Generic;
using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Represents an NPC patrol route as a chain of child waypoints.
    /// 
    /// Layout:
    ///   NPCRoute
    ///   ├── Wp0  (transform.position = Vector2 waypoint)
    ///   ├── Wp1
    ///   └── Wp2
    /// </summary>
    public class NpcRoute : MonoBehaviour
    {
        [Header("Route Config")]
        [Tooltip("ID único da rota (referenciado por WanderNpc.routeId).")]
        [Min(1)]
        public uint id = 1;

        /// <summary>
        /// Reads all child waypoints as Vector2.
        /// Order = sibling index order (0, 1, 2, ...).
        /// </summary>
        public List<Vector2> Waypoints
        {
            // Returns a new list on every access. It holds world positions with z dropped, and
            // reordering the children reorders the route.
            get
            {
                var pts = new List<Vector2>(transform.childCount);
                for (int i = 0; i < transform.childCount; i++)
                    pts.Add(transform.GetChild(i).position);
                return pts;
            }
        }

        // Draw a green loop connecting the waypoints in the Scene view.
        // OnDrawGizmos fires in scene view always; OnDrawGizmosSelected only
        // when the route root is selected. We draw in both so a route is
        // visible across the whole map without the user re-selecting, but we
        // dim the unselected version so it doesn't clash with safe-zone boxes.
        void OnDrawGizmos()        { DrawGizmo(0.5f); }
        void OnDrawGizmosSelected() { DrawGizmo(1f);   }

        private void DrawGizmo(float alphaScale)
        {
            int n = transform.childCount;
            if (n == 0) return;
            // Alpha is about 0.48 when unselected and 0.95 when selected.
            Gizmos.color = new Color(0.4f, 1f, 0.6f, 0.95f * alphaScale);
            for (int i = 0; i < n; i++)
            {
                var a = transform.GetChild(i).position;
                // The modulo closes the loop from the last waypoint back to Wp0. A single waypoint
                // draws a zero-length line and one sphere.
                var b = transform.GetChild((i + 1) % n).position;
                Gizmos.DrawLine(a, b);
                Gizmos.DrawWireSphere(a, 0.25f);
            }
        }
    }
}
