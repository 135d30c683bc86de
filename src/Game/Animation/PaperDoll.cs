using System.Collections.Generic;
using UnityEngine;

namespace MMORPG.Game.Animation
{
    /// <summary>
    /// Composites a character's sprite layers (body / outfit / hair / overlay / weapon) from the
    /// base sheets (Resources/Character/ManaBase/...), driven by the shared <see cref="CharacterAnimator"/>.
    ///
    /// A sheet is a 8x8 grid of 64x64 cells; cell index = <c>row*8 + column</c> from the TOP-LEFT
    /// of the sheet (we convert to Unity's bottom-left origin). The pivot is at (0.5, 0.4) because the feet
    /// sit ~40% up the cell. The renderers sit in layer order on the <c>Entities</c> sorting layer.
    /// </summary>
    public class PaperDoll : MonoBehaviour
    {
        /// <summary>
        /// The grid is square, so GridW counts rows as well: 8 x 8 = 64 cells.
        /// </summary>
        private const int GridW = 8;            // cells per row
        private const int CellPx = 64;
        private const int CellsPerSheet = GridW * GridW;
        /// <summary>
        /// A 64 px cell at 16 px per unit spans 4 x 4 world units.
        /// </summary>
        private const float PPU = 16f;          // pixels per world unit
        private const float PivotY = 0.4f;      // feet at ~40% up the cell

        /// <summary>What this doll shows on each layer (persistent; change at runtime to re-dress).</summary>
        public VisualConfig Visual = VisualConfig.Default;

        // The shared animator this doll follows. The doll composites one SpriteRenderer per layer each LateUpdate.
        private CharacterAnimator _animator;

        private SpriteRenderer _body;
        private SpriteRenderer _outfit;
        private SpriteRenderer _hair;
        private SpriteRenderer _overlay;
        private SpriteRenderer _weaponA;
        private SpriteRenderer _weaponB;

        // Weapon sorting orders: "behind" sits under the body layer, "front" draws over every other layer.
        private const int OrderWeaponBehind = 7;   // WeaponB (+1) stays under the body (9) too
        /// <summary>
        /// WeaponA goes to 16 and WeaponB to 17, above the overlay at 14.
        /// </summary>
        private const int OrderWeaponFront = 16;

        /// <summary>
        /// Shared by every doll and keyed by sheet name. A missing sheet is cached as null, so it
        /// warns once and is not retried. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, Sprite[]> SheetCache = new Dictionary<string, Sprite[]>();

        private Color _tint = Color.white;

        /// <summary>Color multiplier applied to all layers. White = default.</summary>
        public Color Tint
        {
            get => _tint;
            set
            {
                // Skip the per-layer color writes when the tint is unchanged.
                if (_tint == value) return;
                _tint = value;
                ApplyTint();
            }
        }

        private void ApplyTint()
        {
            if (_body != null) _body.color = _tint;
            if (_outfit != null) _outfit.color = _tint;
            if (_hair != null) _hair.color = _tint;
            if (_overlay != null) _overlay.color = _tint;
            if (_weaponA != null) _weaponA.color = _tint;
            if (_weaponB != null) _weaponB.color = _tint;
        }

        /// <summary>Create the layer renderers in back-to-front order and connect to the shared animator.</summary>
        public void Init(CharacterAnimator animator)
        {
            _animator = animator;
            _body = CreateLayer("Body", 9);
            _outfit = CreateLayer("Outfit", 10);
            _hair = CreateLayer("Hair", 13);
            _overlay = CreateLayer("Overlay", 14);
            _weaponA = CreateLayer("WeaponA", 15);
            // These starting orders hold only until the first LateUpdate, which rewrites both
            // weapon orders every frame.
            _weaponB = CreateLayer("WeaponB", OrderWeaponFront);
        }

        /// <summary>Dress this doll from a different visual (e.g. when NPC/enemy appearance changes).</summary>
        public void SetVisual(VisualConfig cfg) => Visual = cfg;

        /// <summary>Weapon draw order: bows go in front unless facing north; combat swings go in front only when facing east or west.</summary>
        private static int WeaponSortingOrder(string page, Dir dir, AnimationDef current)
        {
            // The bow check runs first, so a bow page ignores animation priority.
            if (page.StartsWith("pBOW"))
                return dir != Dir.N ? OrderWeaponFront : OrderWeaponBehind;
            // Any animation at or above attack priority counts as a swing.
            bool combatSwingish = current != null && current.Priority >= PageCellMap.PrioAttack;
            if (combatSwingish)
                return dir == Dir.E || dir == Dir.W ? OrderWeaponFront : OrderWeaponBehind;
            return OrderWeaponBehind;
        }

        /// <summary>Composite the current layers each frame after the sequencer has advanced.</summary>
        private void LateUpdate()
        {
            // Does nothing until Init has run and the animator has a current animation.
            if (_animator == null || _animator.Current == null) return;

            string page = _animator.Current.Page;
            int cell = _animator.CurrentCell;
            Dir dir = _animator.CurrentDir;

            // Body (always).
            if (_body != null) _body.sprite = GetCell(BodySheet(page), cell);

            // Outfit / hair — null or empty means nothing on that layer.
            if (_outfit != null)
                _outfit.sprite = string.IsNullOrEmpty(Visual.Outfit) ? null : GetCell(OutfitSheet(page), cell);
            if (_hair != null)
                _hair.sprite = string.IsNullOrEmpty(Visual.Hair) ? null : GetCell(HairSheet(page), cell);

            // Compared by reference, so only the Dead definition itself hides the overlay.
            bool overlayActionHides = _animator.Current == PageCellMap.Dead;
            if (_overlay != null)
                _overlay.sprite = Visual.Overlay.HasValue && !overlayActionHides
                    ? GetCell(OverlaySheet(page), cell)
                    : null;

            // Idle gentle sway so a still character doesn't look frozen.
            Vector2 swing = Vector2.zero;
            // Only a single-frame p1 pose sways. The amplitude is 1/32 unit, which is half a pixel
            // at 16 PPU, and one cycle takes about 3.9 s (2π / 1.6).
            if (_animator.Current.FrameCount <= 1 && page == "p1")
                swing.y = Mathf.Sin(Time.time * 1.6f) * (1f / 32f);

            // Every frame this overwrites local x and y on each layer, keeping only z. Any x/y
            // offset set elsewhere is lost.
            ApplyOffset(_body, swing);
            ApplyOffset(_outfit, swing);
            ApplyOffset(_hair, swing);
            ApplyOffset(_overlay, swing);
            ApplyOffset(_weaponA, swing);
            ApplyOffset(_weaponB, swing);

            // Weapon sheets are only shown on action pages (not on p1) and on the enemy melee swing.
            bool weaponActive = IsCombatPage(page) || _animator.Current == PageCellMap.EnemyMeleeSwing;

            // Recomputed every frame because page, facing and priority can change from frame to
            // frame.
            int weaponOrder = WeaponSortingOrder(
                page,
                dir,
                _animator.Current);
            if (_weaponA != null)
            {
                _weaponA.sprite = Visual.WeaponA.HasValue && weaponActive ? GetCell(WeaponASheet(page), cell) : null;
                _weaponA.sortingOrder = weaponOrder;
            }
            if (_weaponB != null)
            {
                _weaponB.sprite = Visual.WeaponB.HasValue && weaponActive ? GetCell(WeaponBSheet(page), cell) : null;
                _weaponB.sortingOrder = weaponOrder + 1; // one above WeaponA
            }
        }

        /// <summary>
        /// True for any "p" page whose second character isn't '1'. For example, "p2" and "pBOW"
        /// count, but "p1" and "p12" don't.
        /// </summary>
        private static bool IsCombatPage(string page) => page.Length >= 2 && page[0] == 'p' && page[1] != '1';

        private static void ApplyOffset(SpriteRenderer sr, Vector2 offset)
        {
            if (sr == null) return;
            Vector3 pos = sr.transform.localPosition;
            sr.transform.localPosition = new Vector3(offset.x, offset.y, pos.z);
        }

        private static Vector2 DirToVec2(Dir d)
        {
            switch (d)
            {
                case Dir.S: return new Vector2(0f, -1f);
                case Dir.N: return new Vector2(0f, 1f);
                case Dir.E: return new Vector2(1f, 0f);
                case Dir.W: return new Vector2(-1f, 0f);
                default: return Vector2.zero;
            }
        }

        /// <summary>
        /// For example, page "p1" with the default look gives "char_a_p1_0bas_humn_v01". D2 pads to
        /// two digits, and values of 100 or more print three.
        /// </summary>
        private string BodySheet(string page) =>
            string.Format("char_a_{0}_0bas_{1}_v{2:D2}", page, string.IsNullOrEmpty(Visual.SkinRace) ? "humn" : Visual.SkinRace, Visual.Skin);

        private string OutfitSheet(string page) =>
            string.Format("char_a_{0}_1out_{1}_v{2:D2}", page, Visual.Outfit, Visual.OutfitColor);

        private string HairSheet(string page) =>
            string.Format("char_a_{0}_4har_{1}_v{2:D2}", page, Visual.Hair, Visual.HairColor);

        private string OverlaySheet(string page) =>
            string.Format("char_a_{0}_ovl_{1}_v{2:D2}", page, Visual.Overlay.Code, Visual.Overlay.Color);

        private string WeaponASheet(string page) =>
            string.Format("char_a_{0}_6tla_{1}_v{2:D2}", page, Visual.WeaponA.Code, Visual.WeaponA.Color);

        private string WeaponBSheet(string page) =>
            string.Format("char_a_{0}_7tlb_{1}_v{2:D2}", page, Visual.WeaponB.Code, Visual.WeaponB.Color);

        /// <summary>Returns the sprite for a cell of a sheet, loading and caching the sheet on first use.</summary>
        private static Sprite GetCell(string sheetKey, int cellIndex)
        {
            // Out-of-range cells return null before any sheet is loaded or cached.
            if (cellIndex < 0 || cellIndex >= CellsPerSheet) return null;
            if (!SheetCache.TryGetValue(sheetKey, out Sprite[] sprites))
            {
                sprites = LoadSheet(sheetKey);
                SheetCache[sheetKey] = sprites;
            }
            if (sprites == null) return null;
            // Loaded arrays always have CellsPerSheet entries, so the range check above keeps this
            // index valid.
            return sprites[cellIndex];
        }

        private static Sprite[] LoadSheet(string key)
        {
            Texture2D tex = Resources.Load<Texture2D>("Character/ManaBase/" + key);
            if (tex == null)
            {
                Debug.LogWarning("[PaperDoll] sheet not found: Character/ManaBase/" + key);
                return null;
            }
            var sprites = new Sprite[CellsPerSheet];
            for (int i = 0; i < CellsPerSheet; i++)
            {
                int col = i % GridW;
                int row = i / GridW;
                int x = col * CellPx;
                // For example, on a 512 px tall sheet, row 0 starts at y = 512 - 64 = 448 and row
                // 7 at y = 0.
                int y = tex.height - (row + 1) * CellPx; // top-left row order -> bottom-left origin
                sprites[i] = Sprite.Create(tex, new Rect(x, y, CellPx, CellPx), new Vector2(0.5f, PivotY), PPU, 0u, SpriteMeshType.FullRect);
            }
            return sprites;
        }

        private SpriteRenderer CreateLayer(string layerName, int sortingOrder)
        {
            var go = new GameObject(layerName);
            // worldPositionStays false keeps the child at the parent's local origin.
            go.transform.SetParent(transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sortingLayerName = "Entities";
            sr.sortingOrder = sortingOrder;
            sr.color = _tint; // Tint may be set before Init
            return sr;
        }
    }
}
