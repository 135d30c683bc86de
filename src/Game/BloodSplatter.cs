using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Respingo de sangue: SpriteSheetVfx girado pra ser jogado na direção dada.
    /// SpawnLooped fica em loop preso a um transform (poça sob o jogador caído)
    /// até quem chamou destruir o GameObject.
    /// </summary>
    public static class BloodSplatter
    {
        static readonly SpriteSheetVfx.Config Splatter = new SpriteSheetVfx.Config {
            SheetPath = "Effects/Blood/splatter/spritesheet",
            FrameW = 64, FrameH = 64, FrameCount = 8, FrameDuration = 0.05f, PPU = 48f,
            SortingOrder = 6, Pivot = new Vector2(0.2f, 0.5f),
        };

        public static GameObject Spawn(Vector3 pos, Vector2 dir)
        {
            var go = SpriteSheetVfx.Spawn(Splatter, pos);
            Aim(go.transform, dir);
            return go;
        }

        public static GameObject SpawnLooped(Transform parent, Vector3 localOffset, Vector2 dir)
        {
            var go = SpriteSheetVfx.Spawn(Splatter, parent.TransformPoint(localOffset), int.MaxValue);
            go.transform.SetParent(parent, true);
            Aim(go.transform, dir);
            return go;
        }

        // O sheet espirra pra +x: gira o efeito pra apontar em dir.
        static void Aim(Transform t, Vector2 dir)
        {
            if (dir.sqrMagnitude < 0.0001f) return;
            t.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        }
    }
}
