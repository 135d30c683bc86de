using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Debug: desenha no Scene view o colisor do jogador local (círculo nos pés).
    /// </summary>
    public class ColliderDebugViz : MonoBehaviour
    {
        [SerializeField] private float radius = 0.3f;
        [SerializeField] private Color color = new Color(0.3f, 1f, 0.3f, 0.9f);

        private void OnDrawGizmos()
        {
            Gizmos.color = color;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
