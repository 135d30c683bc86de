using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MMORPG.Game;
using MMORPG.Game.Animation;
using MMORPG.Network;
using MMORPG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MMORPG.Game.Animation.PageCellMap;
using static MMORPG.Tests.Play;
using GS = MMORPG.GameServer;
using NV = System.Numerics.Vector2;

namespace MMORPG.Tests
{
    [Collection("game")]
    public class CombatTests
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        const string East = "mouse 900 360", Hold = "hold leftButton", Release = "release leftButton";
        static void Edit(string n, Action<GS.Account> f) => ServerFixture.Edit(n, f);
        static CharacterAnimator Anim(EntityRenderer e) => e.GetComponent<CharacterAnimator>();
        static int St() => int.Parse(Text("STText").Split(' ', '/')[1]);
        static uint Buttons(string n) { uint b = 0; Edit(n, a => b = a.Online.Player.Buttons); return b; }
        static EntityRenderer Find(string kind, Func<EntityRenderer, bool> f) => Entities.FirstOrDefault(e => e.Kind == kind && f(e));
        static bool Has(string kind, Func<EntityRenderer, bool> f) => Find(kind, f) != null;
        static EntityRenderer Proj(uint s) => Find("Projectile", e => e.SpriteId == s);
        static void OnSnap(Action<EntitySnapshot> f) =>
            NetClient.Instance.OnMessage += m => { if (m.type == "WorldSnapshot") foreach (var e in m.snapshot.entities) f(e); };
        static IEnumerable<GameObject> Objs(string name) =>
            ((List<GameObject>)typeof(GameObject).Assembly.GetType("UnityEngine.Engine").GetMethod("AllObjects", Hidden).Invoke(null, null)).Where(g => g.name == name);
        static SpriteRenderer SR(GameObject g) => g.GetComponent<SpriteRenderer>();
        static IEnumerable<GameObject> Vfx(string sheet) => Objs("Vfx").Where(g => SR(g).sprite?.texture.name.Contains(sheet) == true);
        static bool Visible(Component c) => c.GetComponentsInChildren<Renderer>(true).All(r => r.enabled);
        static IEnumerable<TMP_Text> Numbers() => Objs("DamageNumber").Select(g => g.GetComponent<TMP_Text>());
        static GameObject G(string p) => Player.Find(p);
        static string Shown(string p) => G(p).GetComponent<TMP_Text>().GetParsedText();
        static bool Along(Transform t, Vector2 d) => Vector2.Distance(t.rotation * Vector3.right, d.normalized) < 0.05f;
        static GameObject Mine(string c) => G($"{Self.name}/{c}");

        static void Teleport(string n, float x, float y, int hp = 0)
        {
            Edit(n, a => { a.Online.Player.Pos = new NV(x, y); if (hp > 0) a.Char.Hp = hp; });
            Until(() => Vector2.Distance(Self.transform.position, new Vector2(x, y)) < 0.3f, "teleport");
        }

        static void ShiftClick(int slot) => Do("press i", "wait 0.1", "hold leftShift", $"click Grid/Slot_{slot}", "release leftShift", "press i", East);

        static void Equip(int slot, uint id)
        {
            ShiftClick(slot);
            Until(() => InventoryUI.Instance.Equipment?.weapon == id, "equip");
        }

        // beside a live enemy left with 1 hp, swings till the client shows it dead
        static EntityRenderer KillOne(string n)
        {
            ulong id = 0;
            Edit(n, a =>
            {
                var enemies = ((List<GS.Entity>)typeof(GS.World).GetField("_entities", Hidden).GetValue(ServerFixture.World)).OfType<GS.Enemy>().Where(x => !x.Dead);
                var e = enemies.OrderBy(x => x.Pos.X).First(x => x.Type != 2); // archers back away
                e.Life = 1; id = e.Id;
                a.Online.Player.Pos = e.Pos + new NV(0.4f, 0);
                foreach (var o in enemies.Where(o => o != e && NV.Distance(o.Pos, e.Pos) < 5)) // the swing takes the nearest
                    o.Pos = e.Pos + new NV(0, o.Pos.Y < e.Pos.Y ? -5 : 5);
            });
            EntityRenderer dead = null;
            Do(East, Hold);
            Until(() => (dead = Find("Enemy", r => r.EntityId == id && Anim(r).Dead)) != null, "kill");
            Do(Release);
            return dead;
        }

        [Fact]
        public void Attack_PlaysTheWeaponsClip_SendsButtons()
        {
            const string N = "cb_atk";
            LogIn(N);
            var anim = Anim(Self);
            void NoSwing() { Assert.False(anim.IsInAction); Assert.Equal(0u, Buttons(N) & 1); }
            Do(East, Hold, "wait 0.3"); // in town
            NoSwing();
            Do(Release);
            Teleport(N, 0, -10);
            Do("hover HUDController", Hold, "wait 0.2"); // over UI
            NoSwing();
            Do(East);
            Until(() => anim.Current == Slash1 && anim.CurrentDir == Dir.E && (Buttons(N) & 1) != 0, "slash1");
            Until(() => anim.Current == Slash2, "slash2");
            Until(() => St() < 100, "stamina");
            Do(Release, "wait 0.4");

            Edit(N, a => a.Char.Stamina = 0);
            Until(() => St() < 15, "st 0");
            Do(Hold, "wait 0.1");
            NoSwing();
            Do(Release);
            Edit(N, a => a.Char.Stamina = 100);
            Until(() => St() == 100, "st 100");

            foreach (var (slot, id, clip) in new[] { (5, 14u, ShootStraight), (6, 6u, Thrust) })
            {
                Equip(slot, id);
                Do(Hold);
                Until(() => anim.Current == clip && anim.CurrentDir == Dir.E, clip.Name);
                Do(Release, "wait 0.5");
            }
            foreach (var (key, bit) in new[] { ("rightButton", 2u), ("space", 8u), ("leftShift", 8u) })
            {
                Do("hold " + key);
                Until(() => (Buttons(N) & bit) == bit, key);
                Do("release " + key);
                Until(() => (Buttons(N) & bit) == 0, key);
            }
        }

        [Fact]
        public void Enemies_SwingShoot_ArrowsTurn_FireballCycles()
        {
            LogIn("cb_foe");
            Equip(6, 6);
            Teleport("cb_foe", 0, -10);
            Do(Hold);
            Until(() => Proj(1) != null, "fireball");
            var fire = SR(Proj(1).gameObject);
            var frames = new HashSet<float>();
            Until(() => frames.Add(fire.sprite.rect.x) && frames.Count >= 3, "frames");
            Do(Release);

            Teleport("cb_foe", 17, 0, 100000);
            Until(() => Has("Enemy", e => e.SpriteId != 2 && Anim(e).Current == EnemyMeleeSwing), "swing", 8);
            Until(() => Has("Enemy", e => e.SpriteId == 2 && Anim(e).Current == ShootStraight), "shot", 8);
            Until(() => Proj(0) != null, "arrow");
            var arrow = Proj(0).transform;
            Vector2 from = arrow.position;
            Do("wait 0.05");
            Assert.True(Along(arrow, (Vector2)arrow.position - from));
        }

        [Fact]
        public void Feedback_Spawn_Death_DamageBloodHurt_Heal()
        {
            LogIn("cb_hit");
            var fresh = Find("Enemy", e => true); // hidden under its spawn effect
            Assert.DoesNotContain(fresh.GetComponentsInChildren<Renderer>(true), r => r.enabled);
            Assert.NotEmpty(Vfx("round_sparkle"));
            Until(() => Visible(fresh), "freeze");

            Vector2 hurt = default;
            OnSnap(e => { if (e.is_self == true && e.hurt_dir != null) hurt = new Vector2(e.hurt_dir[0], e.hurt_dir[1]); });
            Edit("cb_hit", a => a.Char.Hp = 100000);
            var dead = KillOne("cb_hit");
            Assert.Equal(Dead, Anim(dead).Current);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), dead.GetComponent<PaperDoll>().Tint);
            Until(() => dead == null, "despawn");
            Assert.NotEmpty(Vfx("spell_absorb"));

            Teleport("cb_hit", 11, 0); // face west
            Do("mouse 300 360", Hold, "wait 0.1", Release);
            hurt = default;
            Until(() => hurt != default, "hit", 8);
            Assert.Contains(Vfx("Blood"), v => Along(v.transform, -hurt));
            var cut = new SpriteSheetVfx.Config { SheetPath = "Effects/Blood/splatter/spritesheet", FrameW = 32, FrameH = 32, FrameCount = 2, FrameDuration = 1f, PPU = 32f };
            Assert.Equal(32f, SpriteSheetVfx.Spawn(cut, Vector3.zero).GetComponent<SpriteRenderer>().sprite.rect.width); // same sheet, another cut
            Assert.Equal(Hurt, Anim(Self).Current);
            Assert.Equal(Mathf.Abs(hurt.x) >= Mathf.Abs(hurt.y) ? (hurt.x > 0 ? Dir.E : Dir.W) : (hurt.y > 0 ? Dir.N : Dir.S), Anim(Self).CurrentDir);
            var n = Numbers().Last(t => t.text.StartsWith("-") && t.color.r == 1f && t.color.g < 0.5f);
            float y = n.transform.position.y, alpha = n.color.a;
            Do("wait 0.2");
            Assert.True(n.transform.position.y > y && n.color.a < alpha);
            Do("wait 0.7");
            Assert.True(n == null);


            Teleport("cb_hit", 0, 0, 50);
            ShiftClick(1);
            Until(() => Numbers().Any(t => t.text == "+30" && t.color.g == 1f && t.color.r < 0.5f), "+30");
        }

        [Fact]
        public void Progress_KillLevelsUp_ToastNotOnFirstUpdate()
        {
            LogIn("cb_xp");
            Edit("cb_xp", a => a.Char.Xp = 390);
            KillOne("cb_xp");
            ulong xp = 0;
            Edit("cb_xp", a => xp = a.Char.Xp);
            Until(() => Text("XPText") == $"Lv 2  {xp - 400}/500 XP", "lv 2");
            Assert.Contains("Level up! Agora você é Lv 2 (+3 pontos livres).", Text("LogText"));

            LogIn("cb_xp"); // already level 2: no toast
            Assert.StartsWith("Lv 2", Text("XPText"));
            Assert.DoesNotContain("Level up", Text("LogText"));
        }

        [Fact]
        public void StatsPanel_ShowsAndSpendsPoints_Closes()
        {
            LogIn("cb_stat");
            Edit("cb_stat", a => { a.Char.Unspent = 2; a.Char.Proficiency[0] = 75; a.Char.Fame = 4; a.Char.Aura = 1; });
            LogIn("cb_stat");
            Do("press c", "wait 0.1");
            Assert.Equal("Pontos livres: 2", Shown("PointsHeader"));
            Assert.Equal("Fame  4\nAura  1", Shown("RepBody"));
            Assert.Equal("Espada  Lv 2", Shown("ProfRow_0/Name"));
            Assert.Equal("25/100", Shown("ProfRow_0/Xp"));

            Do("click Stat_HP/Plus");
            Until(() => Shown("Stat_HP/Value") == "110  (+1)" && Shown("PointsHeader") == "Pontos livres: 1", "HP +1");
            Do("click Stat_Res/Plus");
            Until(() => Shown("PointsHeader") == "Pontos livres: 0", "0 points");
            Assert.Null(G("Stat_HP/Plus"));

            Do("press escape", "wait 0.1");
            Assert.Null(G("StatsPanel"));
            Do("press c", "wait 0.1", "click StatsPanel/CloseBtn");
            Assert.Null(G("StatsPanel"));
        }

        [Fact]
        public void Downed_PanelPoolNoAttacks_StandUpWhenTimeIsUp()
        {
            const string N = "cb_down";
            LogIn(N);
            var anim = Anim(Self);
            var doll = Self.GetComponent<PaperDoll>();
            foreach (var stand in new[] { "press space", "click StandButton" })
            {
                Teleport(N, 17, 0, 1);
                Until(() => G("DownedPanel") != null, "downed", 8);
                Assert.Equal("DERRUBADO", Text("DownedPanel/Title"));
                Until(() => { int dhp = 0; Edit(N, a => dhp = a.Online.Player.Dhp); return Mathf.Approximately(dhp / 100f, G("DhpBar").GetComponent<Slider>().value); }, "dhp bar");
                Assert.Equal(Downed, anim.Current);
                Assert.Equal(new Color(0.55f, 0.45f, 0.45f, 1f), doll.Tint);
                string timer = Text("DownedPanel/Timer");
                Do(East, Hold, "wait 0.3");
                Assert.Equal(Downed, anim.Current); // no swing, no bit
                Assert.Equal(0u, Buttons(N) & 1);
                Do(Release, "press space", "click StandButton", "wait 0.3"); // too early
                Assert.NotEqual(timer, Text("DownedPanel/Timer"));
                Assert.NotNull(G("DownedPanel"));
                Assert.Contains("Blood", SR(Mine("Vfx")).sprite.texture.name); // the pool loops

                Edit(N, a =>
                {
                    a.Online.Player.DownedUntil = ServerFixture.World.Now;
                    a.Online.Player.Pos = new NV(0, 0);
                    typeof(GS.World).GetMethod("SendDowned", Hidden).Invoke(ServerFixture.World, new object[] { a.Online.Player });
                });
                Until(() => Text("DownedPanel/Title") == "PRESSIONE ESPAÇO PARA LEVANTAR", "time up");
                Assert.True(G("StandButton").GetComponent<Button>().interactable);
                Do("press enter", "wait 0.1", "press space", "wait 0.3", "press escape", "wait 0.05");
                Assert.NotNull(G("DownedPanel")); // a space typed in the chat
                Do(stand, East);
                Until(() => G("DownedPanel") == null, "stand");
                Assert.False(anim.Downed);
                Assert.Equal(Color.white, doll.Tint);
                Do("wait 0.05");
                Assert.Null(Mine("Vfx"));
            }
        }

        [Fact]
        public void PaperDoll_LayersFollowAnimator_WeaponOnlyInActions()
        {
            LogIn("cb_doll");
            string Layer(string l) => Do($"show {Self.name}/{l}").Trim();
            Until(() => Layer("Body").Contains("sprite="), "first frame");
            foreach (var (l, sheet) in new[] { ("Body", "0bas_humn"), ("Outfit", "1out_fstr"), ("Hair", "4har_dap1") })
                Assert.EndsWith($"sprite=Character/ManaBase/char_a_p1_{sheet}_v01[0,448,64,64]", Layer(l));
            Equip(4, 3);
            Assert.EndsWith(")", Layer("WeaponA")); // idle: no weapon

            Teleport("cb_doll", 0, -10);
            var anim = Anim(Self);
            var weapon = SR(Mine("WeaponA"));
            foreach (var (mouse, dir, order) in new[] { (East, Dir.E, 16), ("mouse 640 100", Dir.S, 7) })
            {
                Do(mouse, Hold);
                Until(() => anim.IsInAction && anim.CurrentDir == dir, "swing");
                Assert.EndsWith("char_a_pONE3_6tla_sw01_v01[" + Layer("Body").Split('[')[1], Layer("WeaponA"));
                Assert.Equal(order, weapon.sortingOrder);
                Do(Release, "wait 0.5");
            }
            Assert.EndsWith(")", Layer("WeaponA"));
            Equip(5, 14);
            Do("mouse 640 100", Hold); // bows stay in front facing south
            Until(() => anim.Current == ShootStraight && anim.CurrentDir == Dir.S && Layer("WeaponA").Contains("pBOW3_6tla_bo01_v01[") && weapon.sortingOrder == 16, "bow S");

            string g = Do($"show {Find("Enemy", e => e.SpriteId == 0 && Visible(e)).name}");
            Assert.Contains("ovl_gbln_v01[", g);
            Assert.DoesNotContain("1out_", g);
        }
    }
}
