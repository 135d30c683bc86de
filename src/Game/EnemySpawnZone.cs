/*
 * Holds the configuration for one enemy spawn area: a rectangle anchored at the object's position,
 * a list of per-kind enemy counts and a respawn delay. It exposes the rectangle's world corners
 * and the summed quota. In the editor it draws the rectangle as a magenta outline, with a
 * translucent fill and longer corner ticks added when selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Zona de spawn de inimigos da dungeon. Cada instância define uma área
    /// retangular e um orçamento de inimigos por tipo.
    /// </summary>
    public class EnemySpawnZone : MonoBehaviour
    {
        /// <summary>
        /// Kinds disponíveis no jogo (ids 0..7).
        /// Mantém a lista aqui pra manter Inspector legível por humano.
        /// </summary>
        public enum EnemyKind : byte
        {
            /// <summary>
            /// Quota entries store each kind by its numeric value, so renumbering a kind changes
            /// which kind existing entries refer to.
            /// </summary>
            Goblin_Grunt_Mace   = 0,
            Demon_Tank_Axe      = 1,
            Goblin_Ranger_Bow   = 2,
            Demon_Ninja_Sword   = 3,
            Demon_Mago          = 4,
            Demon_Berserker_Twin= 5,
            Goblin_Archer_Bow   = 6,
            Demon_Boss          = 7,
        }

        [Serializable]
        public struct EnemyQuota
        {
            public EnemyKind kind;
            [Min(0)] public int count;
        }

        [Header("Spawn Area")]
        [Tooltip("Tamanho da zona em tiles, relativa à transform.position (canto inferior-esquerdo).")]
        public Vector2 size = new Vector2(10, 10);

        [Header("Enemy Quotas")]
        [Tooltip("Quantidade de cada tipo a manter vivos na zona.")]
        public List<EnemyQuota> quotas = new List<EnemyQuota>
        {
            new EnemyQuota{ kind = EnemyKind.Goblin_Grunt_Mace, count = 3 },
        };

        [Header("Respawn")]
        [Tooltip("Segundos após morte antes de spawnar substituto (do mesmo kind).")]
        [Min(0)] public float respawnDelaySeconds = 5f;

        // ----- Derived helpers -----

        public int TotalQuota
        {
            get
            {
                // Adds up every entry, including repeated kinds: Grunt 3, Boss 1 and Grunt 2 give
                // 6, and an empty list gives 0.
                int s = 0;
                foreach (var q in quotas) s += q.count;
                return s;
            }
        }

        /// <summary>
        /// The cast to Vector2 drops z, so position (2, 3, 5) with size (10, 10) gives min (2, 3)
        /// and max (12, 13).
        /// </summary>
        public Vector2 WorldMin => transform.position;
        public Vector2 WorldMax => (Vector2)transform.position + size;

        // ----- Inspector visual: magenta rectangle. -----

        private void OnDrawGizmos()
        {
            Color fill = new Color(1.0f, 0.2f, 1.0f, 0.9f);
            DrawBox(fill, 1f);
        }

        private void OnDrawGizmosSelected()
        {
            Color semi = new Color(1.0f, 0.2f, 1.0f, 0.12f);
            Color full = new Color(1.0f, 0.2f, 1.0f, 1.0f);

            Gizmos.color = semi;
            // The midpoint of the corners centres the cube, and the 0.01 depth keeps it a flat
            // slab.
            Gizmos.DrawCube((WorldMin + WorldMax) * 0.5f,
                            new Vector3(size.x, size.y, 0.01f));
            DrawBox(full, 1.5f);
        }

        private void DrawBox(Color color, float widthScale)
        {
            Gizmos.color = color;
            Vector3 a = WorldMin;
            Vector3 b = a + new Vector3(size.x, 0, 0);
            Vector3 c = a + new Vector3(size.x, size.y, 0);
            Vector3 d = a + new Vector3(0, size.y, 0);
            Gizmos.DrawLine(a, b); Gizmos.DrawLine(b, c);
            Gizmos.DrawLine(c, d); Gizmos.DrawLine(d, a);
            // Tick length is 0.2 units normally and 0.3 when selected, drawn inward from the
            // bottom-left and top-right corners.
            float m = 0.2f * widthScale;
            Gizmos.DrawLine(a, a + new Vector3(m, m, 0));
            Gizmos.DrawLine(c, c + new Vector3(-m, -m, 0));
        }
    }
}
