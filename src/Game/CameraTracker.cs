using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Alvo da câmera (Cinemachine Follow): acompanha o jogador local a cada
    /// LateUpdate, depois que o EntityRenderer interpolou a posição.
    /// </summary>
    public class CameraTracker : MonoBehaviour
    {
        private void LateUpdate()
        {
            var self = GameManager.Instance != null ? GameManager.Instance.SelfEntity : null;
            if (self == null) return;
            transform.position = self.transform.position;
        }
    }
}
