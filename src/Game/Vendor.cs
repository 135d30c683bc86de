using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Marca um NPC estático como vendor (mercador).
    ///
    /// Posiciona o vendor como GameObject vazio com este componente.
    /// </summary>
    public class Vendor : MonoBehaviour
    {
        /// <summary>
        /// Visual do vendor (paper-doll humano).
        /// </summary>
        public enum Skin : byte
        {
            /// <summary>
            /// Explicit values matter because Unity serializes enums by their underlying number.
            /// Renumbering would change the skin on existing scenes and prefabs.
            /// </summary>
            Citizen = 0,    // civil
            Merchant = 1,   // mercador
            Guard = 2,      // guarda
            Noble = 3,      // nobre
            Farmer = 4,     // fazendeiro
            Alchemist = 5,  // alquimista
            Smith = 6,      // ferreiro
        }

        [Header("Vendor Config")]
        [Tooltip("Nome exibido (chat/HUD).")]
        public string vendorName = "Mercador";

        [Tooltip("ID do shop em vendor_shops no DB. 1=Mercador, 2=Espadeiro, 3=Alquimista, 4=Ferreiro, 5=Mística, 6=Arqueiro.")]
        [Min(1)] public uint shopId = 1;

        [Tooltip("Visual do vendor — preset de paper-doll humano.")]
        public Skin skin = Skin.Merchant;

        private void OnDrawGizmos()
        {
            // Editor-only marker of radius 0.5, drawn in the same colour whether the object is
            // selected or not.
            Gizmos.color = new Color(1f, 0.85f, 0.3f, 0.9f);
            Gizmos.DrawWireSphere(transform.position, 0.5f);
            Gizmos.color = new Color(1f, 0.85f, 0.3f, 0.25f);
            Gizmos.DrawSphere(transform.position, 0.5f);
        }

        private void OnDrawGizmosSelected()
        {
        }
    }
}
