using System.Collections;
using MMORPG.Network;
using MMORPG.Game.Animation;
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;

namespace MMORPG.Game
{
    /// <summary>
    /// Per-entity renderer with visual feedback:
    ///  - HP bar above head (player/enemy) fed from the snapshot
    ///  - Enemy visual per kind + facing by movement
    ///  - Hit flash on HP decrease
    ///  - Projectile direction from velocity + anim timer
    /// </summary>
    public class EntityRenderer : MonoBehaviour
    {
        public ulong EntityId { get; private set; }
        public string Kind { get; private set; }
        public bool IsSelf { get; private set; }
        public uint SpriteId => _spriteId;

        SpriteRenderer _body;
        SpriteRenderer _hpBg, _hpFill;
        TextMeshPro _nameLabel;
        CharacterAnimator _animator;   // multi-frame character animator
        PaperDoll _paperDoll;          // layered paper-doll
        Vector2 _smoothedVel;          // velocity from the snapshot → facing

        int _hp, _hpMax;
        bool _hpInitialized;

        Color _baseColor;
        float _flashUntil;

        // Interpolation targets (set from snapshot, smoothed in Update)
        Vector2 _posFrom, _posTo;
        float _interpT;
        float _catchupUntil; // acceleration deadline after spawn freeze
        /// <summary>
        /// 1/30 s is about 0.033s per lerp, one snapshot interval.
        /// </summary>
        const float InterpDuration = 1f / 30f; // 30Hz snapshot cadence
        float _interpDur = InterpDuration;

        static Sprite _squareSprite;       // 16x16 white square fallback
        static Sprite _arrowSprite;        // sprite de flecha de Resources/Projectiles/arrow (fallback: quadrado)
        static Sprite[] _fireballSprites;  // 16x16 frames do sheet Resources/Projectiles/fire
        uint _spriteId;                    // anim id recebido no snapshot (enemy/projectile)
        Sprite[] _projFrames;              // frames que o projétil usa (fireball anima, arrow é estático)
        float _projAnimTimer;
        const float ProjFrameDuration = 0.08f; // 12.5fps da fireball

        /// <summary>
        /// True if we've registered the NetClient message subscription
        /// (so we can un-register in OnDestroy).
        /// </summary>
        bool _subscribedToNet;

        // Spawn cinematic (enemies only): frozen pre-placed at replicated position,
        // a nasceu/teleport effect plays on top, then normal interpolation resumes
        // from the pre-placed position (no jump). Other entities skip this entirely.
        static readonly SpriteSheetVfx.Config EnemySpawnVfx = new SpriteSheetVfx.Config {
            SheetPath = "Effects/Magic Bursts/round_sparkle_burst_001/round_sparkle_burst_001_large_blue/spritesheet",
            FrameW = 64, FrameH = 64, FrameCount = 14, FrameDuration = 0.06f, PPU = 32f,
            SortingOrder = 5, Pivot = new Vector2(0.5f, 0.5f),
        };
        static readonly SpriteSheetVfx.Config EnemyDespawnVfx = new SpriteSheetVfx.Config {
            SheetPath = "Effects/Fantasy Spells/spell_absorb_001/spell_absorb_001_small_violet/spritesheet",
            FrameW = 64, FrameH = 64, FrameCount = 31, FrameDuration = 0.035f, PPU = 32f,
            SortingOrder = 5, Pivot = new Vector2(0.5f, 0.5f),
        };
        bool _spawnFrozen;

        /// <summary>NPC skin preset (snapshot skin_preset) — picks the paper-doll preset for paper-doll NPCs.</summary>
        byte _skinPreset;

        /// <summary>Downed visual state: gray tint + blood pool under.</summary>
        static readonly Color DownedTint = new Color(0.55f, 0.45f, 0.45f, 1f);
        GameObject _downedBlood;

        public void Init(EntitySnapshot snap)
        {
            EntityId = snap.id;
            Kind = snap.kind;
            // Missing optional fields default to not-self, sprite id 0 and preset 0.
            IsSelf = snap.is_self ?? false;
            _spriteId = snap.sprite_id ?? 0;
            _skinPreset = snap.skin_preset ?? 0;

            // Setting from and to to the same point means nothing lerps until the first update
            // after Init.
            _posFrom = _posTo = new Vector2(snap.pos[0], snap.pos[1]);
            transform.position = new Vector3(_posFrom.x, _posFrom.y, 0f);

            BuildVisuals();
            ApplySnapshot(snap);

            // Spawn cinematic for enemies: hidden and frozen at the replicated position while
            // the "nasceu aqui" effect plays, then resume smooth movement. Other kinds skip this.
            if (Kind == "Enemy")
            {
                SpriteSheetVfx.Spawn(EnemySpawnVfx, transform.position);

                // Passing true also collects renderers on inactive children. BuildVisuals and
                // ApplySnapshot ran above, so the HP bar and any name label already exist and are
                // hidden with the body.
                var rends = GetComponentsInChildren<Renderer>(true);
                foreach (var r in rends) if (r != null) r.enabled = false;
                _spawnFrozen = true;

                // Corrotina local só pra:
                //  1) reativar os renders depois do efeito
                //  2) destravar a posição frozen (libera o interp contínuo)
                StartCoroutine(EndSpawnFreeze(EnemySpawnVfx.TotalDuration, rends));
            }
        }

        IEnumerator EndSpawnFreeze(float delay, Renderer[] renderers)
        {
            // The delay equals the spawn effect's TotalDuration, so the enemy reappears as the
            // effect ends.
            yield return new WaitForSeconds(delay);

            _spawnFrozen = false;
            // Restart the lerp from where the entity sits now. Every snapshot inside the catch-up
            // window also restarts a full 0.5s lerp from the current position, until Update
            // restores InterpDuration.
            _posFrom = transform.position;
            _interpT = 0f;
            // 1º tick após spawn freeze: catch-up rápido (0.5s) até alinhar com o
            // target real do server, depois volta pro cadence normal (InterpDuration).
            _interpDur = 0.5f;
            _catchupUntil = Time.time + 0.5f;

            foreach (var r in renderers) if (r != null) r.enabled = true;
        }

        void BuildVisuals()
        {
            if (_squareSprite == null) _squareSprite = MakeSquareSprite();

            float scale = KindScale(Kind, _spriteId);
            _baseColor = KindColor(Kind, IsSelf, _spriteId);

            if (Kind == "Player")
            {
                // Paper-doll character (CharacterAnimator keeps timing/trigger state).
                _animator = gameObject.AddComponent<CharacterAnimator>();
                _animator.UseAltIdle = true;
                _animator.Init();
                _paperDoll = gameObject.AddComponent<PaperDoll>();
                _paperDoll.Init(_animator);
                _body = gameObject.AddComponent<SpriteRenderer>();
                // Paper-doll entities draw through PaperDoll. This renderer has no sprite and
                // holds only a color.
                _body.sprite = null;
                _body.sortingLayerName = "Entities";
                _body.sortingOrder = 9;
                _body.color = _baseColor;

                gameObject.AddComponent<SortingGroup>();
                gameObject.AddComponent<YSortByPosition>();
                
                // Local player only: collider debug visualization and the DownedUpdate listener.
                // Subscribe must be released in OnDestroy — see _subscribedToNet.
                if (IsSelf)
                {
                    gameObject.AddComponent<ColliderDebugViz>();

                    // Without a NetClient at build time there is no subscription, and this player
                    // never receives DownedUpdate.
                    if (NetClient.Instance != null)
                    {
                        NetClient.Instance.OnMessage += OnNetMessage;
                        _subscribedToNet = true;
                    }
                }
            }
            else if (Kind == "Enemy")
            {
                // Enemy rendered with the shared paper-doll; the visual is chosen from the
                // server-sent sprite id (EnemyVisualFor).
                _animator = gameObject.AddComponent<CharacterAnimator>();
                _animator.Init();
                _paperDoll = gameObject.AddComponent<PaperDoll>();
                _paperDoll.Init(_animator);
                _paperDoll.SetVisual(EnemyVisualFor(_spriteId));
                // The scale goes on the root, so the HP bar and name label scale with the enemy.
                // Their local offsets, such as 2.2 for the bar, are multiplied by it.
                transform.localScale = new Vector3(scale, scale, 1f);

                _body = gameObject.AddComponent<SpriteRenderer>();
                _body.sprite = null;
                _body.sortingLayerName = "Entities";
                _body.sortingOrder = 9;
                _body.color = _baseColor;

                gameObject.AddComponent<SortingGroup>();
                gameObject.AddComponent<YSortByPosition>();
            }
            else if (Kind == "Projectile")
            {
                _body = gameObject.AddComponent<SpriteRenderer>();
                _body.sortingLayerName = "Entities";
                _body.sortingOrder = 0;
                _body.color = Color.white;

                // Baseline alto → projétil sempre na frente.
                gameObject.AddComponent<SortingGroup>();
                // A baseline of 10100 is meant to sort projectiles in front of y-sorted
                // characters.
                gameObject.AddComponent<YSortByPosition>().SetBaseline(10100);

                // Id 1 is the animated fireball. Every other projectile id uses the static arrow
                // or the square fallback.
                if (_spriteId == 1u)
                {
                    // Fireball (id 1) anima em loop; qualquer outro id = flecha estática.
                    _projFrames = LoadFireballFrames();
                    if (_projFrames != null && _projFrames.Length > 0)
                    {
                        _body.sprite = _projFrames[0];
                        _body.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        // fallback: projectile sheet missing → colored square
                        _body.sprite = _squareSprite;
                        _body.transform.localScale = new Vector3(scale, scale, 1f);
                    }
                }
                else
                {
                    _body.sprite = LoadArrowSprite();
                    if (_body.sprite == null)
                    {
                        _body.sprite = _squareSprite;
                        _body.transform.localScale = new Vector3(scale, scale, 1f);
                    }
                    else
                    {
                        _body.transform.localScale = Vector3.one;
                    }
                }
            }
            else if (Kind == "Npc")
            {
                // NPCs com id 1 e 3 renderizam como personagens via PaperDoll com o preset de skin do NPC.
                // Os outros NPCs continuam como quad colorido estático.
                if (_spriteId == 1u || _spriteId == 3u)
                {
                    _animator = gameObject.AddComponent<CharacterAnimator>();
                    _animator.Init();
                    _paperDoll = gameObject.AddComponent<PaperDoll>();
                    _paperDoll.Init(_animator);
                    _paperDoll.SetVisual(VisualConfig.NpcPreset(_skinPreset));

                    _body = gameObject.AddComponent<SpriteRenderer>();
                    _body.sprite = null;
                    _body.sortingLayerName = "Entities";
                    _body.sortingOrder = 9;
                    _body.color = Color.white;

                    gameObject.AddComponent<SortingGroup>();
                    gameObject.AddComponent<YSortByPosition>();
                }
                else
                {
                    _body = gameObject.AddComponent<SpriteRenderer>();
                    _body.sprite = _squareSprite;

                    _body.sortingLayerName = "Entities";
                    _body.sortingOrder = 10;
                    _body.transform.localScale = new Vector3(scale, scale, 1f);
                    _body.color = _baseColor;
                }
            }
            else
            {
                // loot/portal → default static square sprite
                _body = gameObject.AddComponent<SpriteRenderer>();
                _body.sprite = _squareSprite;

                _body.sortingLayerName = "Entities";
                _body.sortingOrder = 10;
                _body.transform.localScale = new Vector3(scale, scale, 1f);
                _body.color = _baseColor;
            }

            if (ShowHpBar(Kind))
            {
                // anchor the bar a touch above the head; paper-doll characters sit higher.
                float barY = _paperDoll != null ? 2.2f : scale * 0.65f;
                var bgGo = new GameObject("HpBg");
                bgGo.transform.SetParent(transform, false);
                bgGo.transform.localPosition = new Vector3(0f, barY, 0f);
                // Bar width 1.1 is in the root's local units. On a 2.2-scaled enemy it spans about
                // 2.4 world units.
                bgGo.transform.localScale = new Vector3(1.1f, 0.1f, 1f); // the root already carries the kind scale
                _hpBg = bgGo.AddComponent<SpriteRenderer>();
                _hpBg.sprite = _squareSprite;
                _hpBg.color = new Color(0f, 0f, 0f, 0.6f);
                _hpBg.sortingLayerName = "Entities";
                _hpBg.sortingOrder = 20;

                var fillGo = new GameObject("HpFill");
                fillGo.transform.SetParent(bgGo.transform, false);
                // This starting position is overwritten by RefreshHpBar on the first snapshot that
                // carries HP.
                fillGo.transform.localPosition = new Vector3(-0.5f, 0f, 0f);
                fillGo.transform.localScale = new Vector3(1f, 0.9f, 1f);
                _hpFill = fillGo.AddComponent<SpriteRenderer>();
                _hpFill.sprite = _squareSprite;
                _hpFill.color = new Color(0.9f, 0.2f, 0.2f, 1f);
                _hpFill.sortingLayerName = "Entities";
                _hpFill.sortingOrder = 21;
            }
        }

        public void ApplySnapshot(EntitySnapshot snap)
        {
            _posTo = new Vector2(snap.pos[0], snap.pos[1]);
            // While frozen, _posFrom and _interpT are left alone so only the target moves. When
            // the freeze ends the entity glides from its pre-placed spot instead of jumping.
            if (!_spawnFrozen) { _posFrom = transform.position; _interpT = 0f; }

            if (snap.vel != null && snap.vel.Length >= 2)
            {
                // During spawn freeze, velocity is zeroed so the animator stays idle.
                _smoothedVel = _spawnFrozen ? Vector2.zero : new Vector2(snap.vel[0], snap.vel[1]);
                // flipX is the fallback for entities without a paper-doll.
                if (_paperDoll == null && Kind != "Projectile" && Mathf.Abs(snap.vel[0]) > 0.01f)
                    _body.flipX = snap.vel[0] < 0f;
            }

            // Enemy attack: shooters (ids 2 and 6) shoot, the rest swing. Skipped during spawn freeze.
            if (snap.attacking == true && _animator != null && Kind == "Enemy" && !_spawnFrozen)
            {
                // Ids 2 and 6 are the shooters, matching the bow weapons given in EnemyVisualFor.
                // All other enemy ids swing.
                if (_spriteId == 2u || _spriteId == 6u)
                    _animator.TriggerShoot();
                else
                    _animator.TriggerEnemySwing();
            }

            if (snap.hp != null && snap.hp_max != null)
            {
                int newHp = snap.hp.Value;
                // A max of at least 1 keeps the division in RefreshHpBar from being by zero when
                // the server sends hp_max 0.
                int newMax = Mathf.Max(1, snap.hp_max.Value);
                // The first snapshot only records HP, so a freshly spawned entity gets no flash,
                // damage number or splatter for its starting value.
                if (_hpInitialized && newHp < _hp)
                {
                    int dmg = _hp - newHp;
                    FlashHit();
                    DamageNumber.Spawn(transform.position + Vector3.up * KindScale(Kind, _spriteId) * 0.5f, dmg, false);

                    // Blood splatter thrown away from the hit direction (server hurt_dir).
                    Vector2 baseFacing = Vector2.right;
                    if (snap.hurt_dir != null && snap.hurt_dir.Length >= 2)
                    {
                        var hurt = new Vector2(snap.hurt_dir[0], snap.hurt_dir[1]);
                        baseFacing = -hurt; // splatter throws AWAY from the hit direction
                        // Facing uses the hit direction itself while the splatter uses its
                        // negation. Without hurt_dir the splatter throws to the right and facing
                        // is unchanged.
                        if (_animator != null) _animator.SetFacingFromVector(hurt); // face the attacker
                    }
                    BloodSplatter.Spawn(transform.position + Vector3.up * 0.6f, baseFacing);

                    // Hit reaction: a dying enemy goes dead + gray; otherwise play hurt once.
                    if (Kind == "Enemy" && newHp <= 0 && _animator != null)
                    {
                        _animator.Dead = true;
                        if (_paperDoll != null) _paperDoll.Tint = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }
                    else if (_animator != null)
                        _animator.TriggerHurt();
                }
                else if (_hpInitialized && newHp > _hp)
                {
                    int heal = newHp - _hp;
                    DamageNumber.Spawn(transform.position + Vector3.up * KindScale(Kind, _spriteId) * 0.5f, heal, true);
                }
                _hp = newHp;
                _hpMax = newMax;
                _hpInitialized = true;
                RefreshHpBar();
            }

            if (_nameLabel == null && !string.IsNullOrEmpty(snap.name))
            {
                BuildNameLabel(snap.name);
            }
            else if (_nameLabel != null && snap.name != null)
            {
                _nameLabel.text = snap.name;
            }

        }

        /// <summary>
        /// Network message handler for the local player.
        ///
        /// DownedUpdate: toggles the downed pose + gray tint, and spawns a looping
        /// blood pool under the player while downed (removed when no longer downed).
        /// </summary>
        void OnNetMessage(ServerMessage msg)
        {
            // Only players that are the local player subscribe here, and only DownedUpdate
            // matters. Without an animator there is nothing to pose.
            if (msg.type != "DownedUpdate" || _animator == null) return;

            bool active = msg.active ?? false;
            _animator.Downed = active;

            // Gray tint while downed
            if (_paperDoll != null)
                _paperDoll.Tint = active ? DownedTint : Color.white;

            // Blood pool under player while downed
            if (active && _downedBlood == null)
            {
                _downedBlood = BloodSplatter.SpawnLooped(transform, new Vector3(0f, 0.6f, 0f), Vector2.down);
            }
            else if (!active && _downedBlood != null)
            {
                Destroy(_downedBlood);
                _downedBlood = null;
            }
        }

        /// <summary>
        /// The handler is removed only if it was added, so a non-local renderer never touches the
        /// event.
        /// </summary>
        void OnDestroy()
        {
            // Release the NetClient subscription (registered in BuildVisuals).
            if (_subscribedToNet && NetClient.Instance != null)
            {
                NetClient.Instance.OnMessage -= OnNetMessage;
                _subscribedToNet = false;
            }
            // Despawn de inimigo: efeito de "desaparece aqui" (só com a cena ainda carregada)
            if (Kind == "Enemy" && gameObject.scene.isLoaded)
                SpriteSheetVfx.Spawn(EnemyDespawnVfx, transform.position);
        }

        void BuildNameLabel(string name)
        {
            var go = new GameObject("Name");
            go.transform.SetParent(transform, false);
            float scale = KindScale(Kind, _spriteId);
            // Paper-doll characters are taller → raise the nametag up to the head.
            float nameY = _paperDoll != null ? 2.6f : scale * 0.95f;
            go.transform.localPosition = new Vector3(0f, nameY, 0f);
            _nameLabel = go.AddComponent<TextMeshPro>();
            _nameLabel.text = name;
            _nameLabel.fontSize = 2.5f;
            _nameLabel.alignment = TextAlignmentOptions.Center;
            _nameLabel.color = IsSelf ? new Color(0.5f, 1f, 1f) : Color.white;
            _nameLabel.sortingLayerID = SortingLayer.NameToID("Entities");
            _nameLabel.sortingOrder = 30;
            _nameLabel.rectTransform.sizeDelta = new Vector2(4f, 1f);
        }

        void RefreshHpBar()
        {
            if (_hpBg == null || _hpFill == null) return;
            // The fill scales along x inside the unit-wide background and is shifted so its left
            // edge stays at -0.5. For hp 30 of 120, ratio 0.25 gives position -0.375, with edges
            // at -0.5 and -0.25.
            float ratio = Mathf.Clamp01((float)_hp / _hpMax);
            var s = _hpFill.transform.localScale;
            _hpFill.transform.localScale = new Vector3(ratio, s.y, s.z);
            // left-anchor fill
            _hpFill.transform.localPosition = new Vector3(-(1f - ratio) * 0.5f, 0f, 0f);
        }

        void Update()
        {
            // Durante o spawn freeze a posição fica travada até a corrotina destravar.
            if (_spawnFrozen) return;

            // Catch-up posterior ao freeze: expira após 0.5s e volta a cadence normal.
            if (_catchupUntil > 0f && Time.time >= _catchupUntil)
            {
                _catchupUntil = 0f;
                _interpDur = InterpDuration;
            }

            // Once _interpT reaches the duration, the position holds at _posTo until the next
            // snapshot resets _interpT.
            if (_interpT < _interpDur)
            {
                _interpT += Time.deltaTime;
                var p = Vector2.Lerp(_posFrom, _posTo, Mathf.Clamp01(_interpT / _interpDur));
                transform.position = new Vector3(p.x, p.y, 0f);
            }

            // Paper-doll entities keep their body color. While _flashUntil is non-zero, the party
            // tint below is also held off.
            if (_flashUntil > 0f && Time.time >= _flashUntil)
            {
                if (_paperDoll == null) _body.color = _baseColor;
                _flashUntil = 0f;
            }

            // animator updates based on server vel
            if (_animator != null)
                _animator.UpdateFromVelocity(_smoothedVel);

            // Local player visual mirrors equipped weapon (paper-doll is purely visual).
            if (IsSelf && _paperDoll != null)
                SyncWeaponFromEquipment();

            // Party color sync: non-self players without a paper-doll turn green when in the party.
            // Skips while flashing from take-damage path.
            if (_paperDoll == null && _flashUntil == 0f
                && Kind == "Player" && !IsSelf && _nameLabel != null)
            {
                // Party membership is matched by the displayed name text, so a player with no name
                // label never gets the party color.
                var party  = UI.PartyUI.IsMember(_nameLabel.text);
                var target = party ? new Color(0.5f, 1f, 0.5f) : _baseColor;
                if (_body.color != target) _body.color = target;
            }

            // Projectile: fireball anima os frames em loop (ProjFrameDuration/frame); flecha mantém
            // a orientação pela direção do movimento (rotaciona no eixo z).
            if (Kind == "Projectile" && _body != null)
            {
                // A fireball with a single frame skips the animation and takes the rotation branch
                // like an arrow.
                if (_spriteId == 1u && _projFrames != null && _projFrames.Length > 1)
                {
                    _projAnimTimer += Time.deltaTime;
                    // For example, after 0.25s at 0.08s per frame the index is 3, wrapped by the
                    // frame count.
                    int frame = (int)(_projAnimTimer / ProjFrameDuration) % _projFrames.Length;
                    _body.sprite = _projFrames[frame];
                }
                else if (_smoothedVel.sqrMagnitude > 0.0001f)
                {
                    float angle = Mathf.Atan2(_smoothedVel.y, _smoothedVel.x) * Mathf.Rad2Deg;
                    transform.rotation = Quaternion.Euler(0, 0, angle);
                }
            }
        }

        void FlashHit()
        {
            if (_body == null) return;
            _body.color = Color.white;
            // The flash lasts 0.1s and Update restores _baseColor after it. A second hit inside
            // that window extends it.
            _flashUntil = Time.time + 0.1f;
        }

        /// <summary>
        /// Keeps the LOCAL player's paper-doll weapon layer in sync with the
        /// inventory's equipped weapon (ItemInfo.WeaponSprite maps itemId → layer code + color).
        /// </summary>
        void SyncWeaponFromEquipment()
        {
            // Missing inventory or equipment counts as item 0.
            uint itemId = UI.InventoryUI.Instance?.Equipment?.weapon ?? 0;
            var mapped = UI.ItemInfo.WeaponSprite(itemId);
            var visual = _paperDoll.Visual;
            var current = visual.WeaponA;
            // SetVisual runs only when code or color differ, because this method is called every
            // frame for the local player.
            bool changed = mapped.HasValue
                ? (!current.HasValue || current.Code != mapped.Value.Item1 || current.Color != mapped.Value.Item2)
                : current.HasValue;
            if (!changed) return;
            visual.WeaponA = mapped.HasValue
                ? VisualConfig.LayerOption.Of(mapped.Value.Item1, mapped.Value.Item2)
                : VisualConfig.LayerOption.None;
            _paperDoll.SetVisual(visual);
            Debug.Log($"[PaperDoll] Weapon synced: itemId={itemId} → " + (mapped.HasValue ? mapped.Value.Item1 + " v" + mapped.Value.Item2.ToString("D2") : "none"));
        }

        // ─── Helpers ────────────────────────────────────────────

        static bool ShowHpBar(string kind) => kind == "Player" || kind == "Enemy";

        /// <summary>
        /// The square and fireball sprites render at 1 unit, so this value is the world size of
        /// square-sprite entities.
        /// </summary>
        static float KindScale(string kind, uint spriteId = 0u) => kind switch
        {
            "Player" => 1f,
            "Enemy" => EnemyScale(spriteId),
            "Projectile" => 0.4f,
            "Loot" => 0.6f,
            "Npc" => 1.2f,
            "Portal" => 1.5f,
            _ => 1f,
        };

        static float EnemyScale(uint kind) => kind switch
        {
            1u => 1.3f,
            3u => 0.75f,
            5u => 1.5f,
            7u => 2.2f,
            _ => 1f,
        };

        static Color KindColor(string kind, bool isSelf, uint spriteId = 0u) => kind switch
        {
            "Player" => isSelf ? new Color(0.3f, 0.9f, 1f) : Color.white,
            "Enemy" => EnemyColor(spriteId),
            "Projectile" => new Color(1f, 1f, 0.3f),
            "Loot" => new Color(1f, 0.85f, 0.2f),
            "Npc" => new Color(0.6f, 0.8f, 1f),
            "Portal" => new Color(0.7f, 0.4f, 1f),
            _ => Color.gray,
        };

        /// <summary>Server-chosen enemy visual by sprite id: base body plus weapon layer.</summary>
        static VisualConfig EnemyVisualFor(uint kind)
        {
            // Ids 0, 2 and 6 are goblins, and ids 3, 5 and 7 are DemonEnemy(2). Id 1, id 4 and any
            // unknown id use DemonEnemy(1), and ids 7 and above carry no weapon layer.
            VisualConfig v = kind switch
            {
                0u or 2u or 6u => VisualConfig.GoblinEnemy(1),
                3u or 5u or 7u => VisualConfig.DemonEnemy(2),
                _ => VisualConfig.DemonEnemy(1),
            };
            v.WeaponA = kind switch
            {
                0u => VisualConfig.LayerOption.Of("mc01", 1),
                1u => VisualConfig.LayerOption.Of("ax01", 1),
                2u => VisualConfig.LayerOption.Of("bo01", 1),
                3u => VisualConfig.LayerOption.Of("sw01", 2),
                4u => VisualConfig.LayerOption.Of("wand", 3),
                5u => VisualConfig.LayerOption.Of("sw02", 1),
                6u => VisualConfig.LayerOption.Of("bo02", 1),
                _ => VisualConfig.LayerOption.None,
            };
            return v;
        }

        /// <summary>Base tint per enemy sprite id.</summary>
        static Color EnemyColor(uint kind) => kind switch
        {
            0u => new Color(0.85f, 0.85f, 0.85f), // pale gray
            1u => new Color(1f, 0.35f, 0.25f),    // red
            2u => new Color(0.3f, 0.9f, 1f),      // cyan
            3u => new Color(0.75f, 0.2f, 1f),     // violet
            4u => new Color(0.4f, 0.4f, 1f),      // blue
            5u => new Color(1f, 0.5f, 0.1f),      // orange
            6u => new Color(0.2f, 0.9f, 0.3f),    // green
            7u => new Color(1f, 0.85f, 0.15f),    // gold
            _ => new Color(1f, 0.35f, 0.35f),     // unknown enemies - red
        };

        static Sprite LoadArrowSprite()
        {
            // The cache is shared static state. A failed load is not cached, so it is retried each
            // time.
            if (_arrowSprite != null) return _arrowSprite;
            var tex = Resources.Load<Texture2D>("Projectiles/arrow");
            if (tex == null)
            {
                Debug.LogWarning("[EntityRenderer] Resources/Projectiles/arrow não encontrado");
                return null;
            }
            // At 32 PPU a 32px-wide arrow texture is 1 world unit wide. The projectile 0.4 scale
            // is not applied when the arrow loads.
            _arrowSprite = Sprite.Create(
                tex,
                new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f),
                32f                     // PPU for projectiles
            );
            return _arrowSprite;
        }

        /// <summary>
        /// Sheet Resources/Projectiles/fire: a row of 16x16 frames, read left to right
        /// (16 PPU). Animated in Update at ProjFrameDuration per frame.
        /// </summary>
        static Sprite[] LoadFireballFrames()
        {
            // The result is cached statically for all renderers. A missing texture returns null
            // without caching, so the load is retried for each new fireball.
            if (_fireballSprites != null) return _fireballSprites;

            var tex = Resources.Load<Texture2D>("Projectiles/fire");
            if (tex == null)
            {
                Debug.LogWarning("[EntityRenderer] Resources/Projectiles/fire não encontrado");
                return null;
            }

            const int frameW = 16;
            const int frameH = 16;
            // Integer division ignores any partial column. A texture narrower than 16px yields an
            // empty array, which is cached and makes every fireball fall back to the square.
            int frameCount = tex.width / frameW;
            var sprites = new Sprite[frameCount];
            for (int i = 0; i < frameCount; i++)
            {
                sprites[i] = Sprite.Create(
                    tex,
                    new Rect(i * frameW, 0, frameW, frameH),
                    new Vector2(0.5f, 0.5f),
                    16f // PPU for the 16px projectile art
                );
            }
            _fireballSprites = sprites;
            return _fireballSprites;
        }

        static Sprite MakeSquareSprite()
        {
            // Blank white texture → SpriteRenderer.color is the real paint. PPU=16 →
            // the 16x16 quad renders at 1 unit.
            var tex = new Texture2D(16, 16);
            tex.filterMode = FilterMode.Point;
            var px = new Color[16 * 16];
            for (int i = 0; i < px.Length; i++) px[i] = Color.white;
            tex.SetPixels(px);
            tex.Apply();
            // The pivot is centered, so scaling keeps the square centered on the entity position.
            return Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
        }
    }
}
