using UnityEngine;
using UnityEngine.Rendering;

namespace MMORPG.Game
{
    /// <summary>
    /// Mantém sortingOrder sincronizado com Y de transform.position. Pivô em
    /// baseline: mais baixo na tela (Y menor) renderiza na frente. Usa
    /// SortingGroup se existir, senão o Renderer — atualizado em LateUpdate
    /// depois do controller mover.
    ///
    /// Sorting layer "Entities" é compartilhado por player + NPCs + inimigos.
    /// </summary>
    public class YSortByPosition : MonoBehaviour
    {
        [Tooltip("Sorting layer compartilhado por todas as entidades Y-sortáveis.")]
        [SerializeField] private string sortingLayer = "Entities";

        [Tooltip("Multiplicador de Y → sortingOrder. 100 = precisão de 0.01 unidade.")]
        [SerializeField] private float scale = 100f;

        [Tooltip("Baseline — alto o bastante pra não colidir com sortingOrders fixos de outros layers. Subtrai-se Y * scale.")]
        [SerializeField] private int baseline = 10000;

        [Tooltip("Offset Y do pivô (igual ao do DepthSortTrigger). Útil pra árvores cujo pivô fica na base do tronco mas o ponto de sort deveria ser o tronco/canopy. Padrão 0 = usa transform.position.y direto.")]
        [SerializeField] private float pivotOffsetY = 0f;

        private SortingGroup _group;
        private Renderer _renderer;
        /// <summary>
        /// int.MinValue is never a computed order in practice, so the first LateUpdate always
        /// writes.
        /// </summary>
        private int _lastOrder = int.MinValue;

        public void SetBaseline(int newBaseline)
        {
            baseline = newBaseline;
            // The reset makes the next LateUpdate reassign the order even if the computed value
            // happens to match.
            _lastOrder = int.MinValue; // força recompute no próximo LateUpdate
        }

        private void Awake()
        {
            // Components are looked up once here, so a SortingGroup or Renderer added later is not
            // used.
            _group = GetComponent<SortingGroup>();
            _renderer = GetComponent<Renderer>();
            if (!string.IsNullOrEmpty(sortingLayer))
            {
                // When a SortingGroup exists, only the group is set, and the Renderer's own layer
                // is left as it is.
                if (_group != null) _group.sortingLayerName = sortingLayer;
                else if (_renderer != null) _renderer.sortingLayerName = sortingLayer;
            }
        }

        private void LateUpdate()
        {
            float yEffective = transform.position.y + pivotOffsetY;
            // Order grows as y falls. E.g. baseline 10000, scale 100, y 2.34 gives 9766, and y
            // -1.5 gives 10150.
            int order = baseline - Mathf.RoundToInt(yEffective * scale);
            if (order == _lastOrder) return; // dirty check pra não reatribuir a cada frame
            _lastOrder = order;
            if (_group != null) _group.sortingOrder = order;
            else if (_renderer != null) _renderer.sortingOrder = order;
        }
    }
}
