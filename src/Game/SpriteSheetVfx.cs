using System.Collections.Generic;
using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Toca VFX (hit splash, projectile, AoE ring) baseado em spritesheet de uma linha
    /// carregada de Resources. Self-destroy após 1 (ou N) loops.
    ///
    /// Uso:
    ///     var go = SpriteSheetVfx.Spawn(cfg, worldPos);
    ///
    /// Spritesheets são criadas em runtime via Sprite.Create com pivot/PPU configuráveis
    /// pra encaixar em qualquer tamanho desejado. Cache estático por config.
    /// </summary>
    public class SpriteSheetVfx : MonoBehaviour
    {
        // pivot em UV (0..1) onde (0.5, 0.5) = centro.
        [System.Serializable]
        public struct Config
        {
            public string SheetPath;        // caminho em Resources
            public int FrameW, FrameH;
            public int FrameCount;
            public float FrameDuration;     // seg por frame
            public float PPU;               // pixels per unit
            public int SortingOrder;
            public Vector2 Pivot;           // (0.5, 0.5) centro

            /// <summary>
            /// E.g. 8 frames × 0.05 s = 0.4 s for one loop.
            /// </summary>
            public float TotalDuration => FrameCount * FrameDuration;
        }

        private Config _cfg;
        private Sprite[] _frames;
        private SpriteRenderer _sr;
        private float _t;
        private int _frame = -1;
        private int _loopsRemaining = 1;
        private System.Action _onComplete;

        // Cache por config (evita recriar os sprites; mesmo sheet com outro recorte é outra entrada)
        private static readonly Dictionary<Config, Sprite[]> _cache = new();

        public static GameObject Spawn(Config cfg, Vector3 pos, int loops = 1, System.Action onComplete = null)
        {
            var go = new GameObject("Vfx");
            // AddComponent on an inactive object delays Awake, so _cfg is set before GetFrames
            // reads it.
            go.SetActive(false);                          // defer Awake pra setar _cfg primeiro
            go.transform.position = pos;
            var vfx = go.AddComponent<SpriteSheetVfx>();
            vfx._cfg = cfg;
            // A value of 0 or less still plays one loop.
            vfx._loopsRemaining = Mathf.Max(1, loops);
            vfx._onComplete = onComplete;
            go.SetActive(true);                           // Awake roda agora com _cfg correto
            return go;
        }

        private void Awake()
        {
            _frames = GetFrames(_cfg);
            _sr = gameObject.AddComponent<SpriteRenderer>();
            _sr.sortingLayerName = "Entities";
            _sr.sortingOrder = _cfg.SortingOrder;
            if (_frames != null && _frames.Length > 0)
            {
                _sr.sprite = _frames[0];
            }
        }

        private void Update()
        {
            _t += Time.deltaTime;
            int frameIdx = (int)(_t / _cfg.FrameDuration);
            if (frameIdx >= _cfg.FrameCount)
            {
                _loopsRemaining--;
                if (_loopsRemaining <= 0)
                {
                    // The callback is cleared before it is invoked, so it runs at most once.
                    var cb = _onComplete;
                    _onComplete = null;
                    cb?.Invoke();
                    Destroy(gameObject);
                    return;
                }
                // Subtracting one full cycle keeps the overshoot, so the next loop stays in step
                // with time.
                _t -= _cfg.FrameCount * _cfg.FrameDuration;
                // Forces the sprite to be reassigned even when the new index equals the last one
                // shown.
                _frame = -1;
                frameIdx = 0;
            }
            if (frameIdx != _frame)
            {
                _frame = frameIdx;
                if (_frames != null)
                {
                    _sr.sprite = _frames[frameIdx];
                }
            }
        }

        private static Sprite[] GetFrames(Config cfg)
        {
            if (_cache.TryGetValue(cfg, out var cached))
            {
                return cached;
            }
            var tex = Resources.Load<Texture2D>(cfg.SheetPath);
            if (tex == null)
            {
                Debug.LogWarning("[SpriteSheetVfx] sheet não encontrado: " + cfg.SheetPath);
                // A missing sheet is cached as null, so the load is not retried. The object then
                // plays no sprite but still times out and destroys itself.
                _cache[cfg] = null;
                return null;
            }
            var frames = new Sprite[cfg.FrameCount];
            for (int i = 0; i < cfg.FrameCount; i++)
            {
                frames[i] = Sprite.Create(
                    tex,
                    new Rect(i * cfg.FrameW, 0, cfg.FrameW, cfg.FrameH),
                    cfg.Pivot,
                    cfg.PPU);
            }
            _cache[cfg] = frames;
            return frames;
        }
    }
}
