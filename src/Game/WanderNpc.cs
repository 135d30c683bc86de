using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// NPC de rota visual: andarilho, descansa em pontos, fala as vezes.
    ///
    /// Posiciona uma GameObject vazia com este componente; a rota é
    /// definida pelo NpcRoute referenciado.
    /// </summary>
    public class WanderNpc : MonoBehaviour
    {
        [Header("Wander Config")]
        [Tooltip("Nome do NPC (mostrado se HP bar ou tooltip futuro).")]
        public string npcName = "Cidadão";

        [Tooltip("Visual — preset de paper-doll humano.")]
        public Vendor.Skin skin = Vendor.Skin.Citizen;

        [Tooltip("Rota que ele segue. Se vazio, fica parado.")]
        public NpcRoute route;

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(0.4f, 1f, 0.6f, 0.85f);
            Gizmos.DrawWireSphere(transform.position, 0.4f);
            if (route != null)
            {
                Gizmos.color = new Color(0.4f, 1f, 0.6f, 0.4f);
                // The line goes to the route object's own position, not to its points.
                Gizmos.DrawLine(transform.position, route.transform.position);
            }
        }

        private void OnDrawGizmosSelected()
        {
        }
    }
}
