// Stand-in for the game's server: the world — town, NPCs, enemy zone, combat and the 30 Hz tick.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;

namespace MMORPG.GameServer
{
    internal class Entity
    {
        public ulong Id;
        public string Kind;            // Player | Enemy | Projectile | Loot | Npc | Portal
        public uint Sprite;
        public byte Skin;
        public string Name;
        public Vector2 Pos, Vel;
        public bool Attacking;         // true on the tick it attacks
        public Vector2? HurtDir;       // victim → attacker, on the tick a hit landed
        public virtual int? Hp => null;
        public virtual int? HpMax => null;
    }

    internal sealed class Player : Entity
    {
        public Account Account;
        public Session Session;
        public Character C => Account.Char;
        public Vector2 Move, LookAt;
        public uint Buttons;
        public bool Downed, DownedSend;  // DownedSend: a DownedUpdate is due after this tick's snapshot
        public double DownedUntil, NextAttackAt, NextStaminaSendAt;
        public int Dhp, StaminaSent;
        public override int? Hp => C.Hp;
        public override int? HpMax => C.Stats().HpMax;
        public void Send(object msg) => Session?.Send(msg);
    }

    internal sealed class Enemy : Entity
    {
        public int Type;
        public int Life, MaxLife;
        public bool Dead;
        public double RemoveAt, NextAttackAt, PauseUntil;
        public Vector2? WanderTo;
        public override int? Hp => Life;
        public override int? HpMax => MaxLife;
    }

    internal sealed class Projectile : Entity
    {
        public Player Owner;           // null = shot by an enemy
        public uint Weapon;
        public int Damage;
        public float RangeLeft;
    }

    internal sealed class Loot : Entity
    {
        public uint Item;
        public int Qty;
    }

    internal sealed partial class World
    {
        public const int TickRate = 30;
        public const float PlayerSpeed = 5f, AttackCooldown = 0.4f, AttackStamina = 15f, StaminaRegen = 20f;
        public const float MeleeReach = 1.5f, ProjectileSpeed = 12f, ProjectileRange = 10f, ProjectileHit = 0.6f;
        public const float AggroRange = 8f, DownedSeconds = 10f, CorpseSeconds = 1.5f, RespawnSeconds = 5f;
        public const int DownedHp = 100;

        /// <summary>Enemy kinds the zone holds (index = kind = sprite id).</summary>
        private static readonly (string Name, int Hp, ulong Xp, float Speed, bool Ranged, int Damage, int Count)[] EnemyKinds =
        {
            ("Goblin", 40, 40, 2.5f, false, 8, 3),
            ("Demônio", 90, 90, 2f, false, 14, 1),
            ("Goblin Arqueiro", 30, 50, 2.5f, true, 6, 2),
        };

        private static readonly Vector2[] WanderRoute = { new(-4, -4), new(4, -4), new(4, -2), new(-4, -2) };

        public readonly object Sync = new();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Random _rng = new();
        private readonly List<Entity> _entities = new();
        private readonly List<(int Kind, double At)> _respawns = new();
        private readonly Dictionary<string, Account> _accounts = new();
        private readonly List<Session> _online = new();
        private readonly Entity _vendor, _vault, _wanderer;
        private int _routeNext = 1;
        private ulong _nextId = 1;
        private double _lastTick;

        public double Now => _clock.Elapsed.TotalSeconds;

        public static bool InSafeZone(Vector2 p) => p.X >= -7.5f && p.X < 7.5f && p.Y >= -7.5f && p.Y < 7.5f;
        private static bool InEnemyZone(Vector2 p) => p.X >= 12 && p.X <= 22 && p.Y >= -5 && p.Y <= 5;

        public World()
        {
            _vendor = Add(new Entity { Kind = "Npc", Sprite = 1, Skin = 1, Name = "Mercador", Pos = new(3, 3) });
            _vault = Add(new Entity { Kind = "Npc", Sprite = 2, Name = "Cofre", Pos = new(-3, 3) });
            _wanderer = Add(new Entity { Kind = "Npc", Sprite = 3, Skin = 0, Name = "Andarilho", Pos = WanderRoute[0] });
            Add(new Entity { Kind = "Portal", Name = "Portal", Pos = new(0, 6.5f) });
            for (int kind = 0; kind < EnemyKinds.Length; kind++)
                for (int n = 0; n < EnemyKinds[kind].Count; n++) SpawnEnemy(kind);
        }

        private T Add<T>(T e) where T : Entity
        {
            e.Id = _nextId++;
            _entities.Add(e);
            return e;
        }

        private void Remove(Entity e)
        {
            if (!_entities.Remove(e)) return;
            foreach (var s in _online) s.Removed.Add(e.Id);
        }

        private Vector2 RandomInZone() => new(12 + (float)_rng.NextDouble() * 10, -5 + (float)_rng.NextDouble() * 10);

        private void SpawnEnemy(int kind)
        {
            var k = EnemyKinds[kind];
            Add(new Enemy { Kind = "Enemy", Type = kind, Sprite = (uint)kind, Name = k.Name, Life = k.Hp, MaxLife = k.Hp, Pos = RandomInZone() });
        }

        private IEnumerable<Player> Players => _entities.OfType<Player>();

        private static Vector2 Dir(Vector2 v) => v.LengthSquared() > 1e-8f ? Vector2.Normalize(v) : Vector2.Zero;

        /// <summary>Distance from point p to the segment a→b.</summary>
        private static float SegmentDistance(Vector2 a, Vector2 b, Vector2 p)
        {
            var ab = b - a;
            float t = ab.LengthSquared() > 0 ? Math.Clamp(Vector2.Dot(p - a, ab) / ab.LengthSquared(), 0f, 1f) : 0f;
            return Vector2.Distance(a + ab * t, p);
        }

        // --- tick ---

        public void Tick()
        {
            lock (Sync)
            {
                double now = Now;
                float dt = (float)Math.Clamp(now - _lastTick, 0, 0.1);
                _lastTick = now;
                foreach (var e in _entities) { e.Attacking = false; e.HurtDir = null; }

                MoveWanderer(dt);
                foreach (var p in Players.ToList()) TickPlayer(p, dt, now);
                foreach (var e in _entities.OfType<Enemy>().ToList()) TickEnemy(e, dt, now);
                foreach (var pr in _entities.OfType<Projectile>().ToList()) TickProjectile(pr, dt);
                for (int i = _respawns.Count - 1; i >= 0; i--)
                    if (now >= _respawns[i].At) { SpawnEnemy(_respawns[i].Kind); _respawns.RemoveAt(i); }

                foreach (var s in _online) SendSnapshot(s);
                foreach (var p in Players) if (p.DownedSend) { p.DownedSend = false; SendDowned(p); }
            }
        }

        private void MoveWanderer(float dt)
        {
            const float speed = 1.5f;
            var target = WanderRoute[_routeNext];
            var to = target - _wanderer.Pos;
            float step = speed * dt;
            if (to.Length() <= step)
            {
                _wanderer.Pos = target;
                _routeNext = (_routeNext + 1) % WanderRoute.Length;
            }
            else _wanderer.Pos += Dir(to) * step;
            _wanderer.Vel = Dir(WanderRoute[_routeNext] - _wanderer.Pos) * speed;
        }

        private void TickPlayer(Player p, float dt, double now)
        {
            var c = p.C;
            if (p.Downed) p.Vel = Vector2.Zero;
            else
            {
                var move = p.Move.Length() > 1 ? Vector2.Normalize(p.Move) : p.Move;
                p.Vel = move * PlayerSpeed * ((p.Buttons & 8) != 0 ? 2 : 1);
                p.Pos += p.Vel * dt;
            }

            c.Stamina = Math.Min(Character.StaminaMax, c.Stamina + StaminaRegen * dt);
            if ((p.Buttons & 1) != 0 && !p.Downed && !InSafeZone(p.Pos) && c.Stamina >= AttackStamina && now >= p.NextAttackAt)
                PlayerAttack(p, now);
            if (p.Session != null && p.Session.StateSent && (int)c.Stamina != p.StaminaSent && now >= p.NextStaminaSendAt)
                SendStamina(p);
        }

        private void PlayerAttack(Player p, double now)
        {
            var c = p.C;
            p.NextAttackAt = now + AttackCooldown;
            c.Stamina -= AttackStamina;
            p.Attacking = true;
            SendStamina(p);

            int damage = c.Stats().Attack;
            if (Items.ProjectileOf(c.Weapon) is uint sprite)
            {
                var dir = Dir(p.LookAt - p.Pos);
                if (dir == Vector2.Zero) dir = Vector2.UnitX;
                Add(new Projectile
                {
                    Kind = "Projectile", Sprite = sprite, Pos = p.Pos, Vel = dir * ProjectileSpeed,
                    Owner = p, Weapon = c.Weapon, Damage = damage, RangeLeft = ProjectileRange,
                });
                return;
            }
            var target = _entities.OfType<Enemy>().Where(e => !e.Dead && Vector2.Distance(e.Pos, p.Pos) <= MeleeReach)
                .OrderBy(e => Vector2.Distance(e.Pos, p.Pos)).FirstOrDefault();
            if (target != null) HitEnemy(target, damage, p, c.Weapon, p.Pos - target.Pos);
        }

        private void TickEnemy(Enemy e, float dt, double now)
        {
            if (e.Dead)
            {
                if (now >= e.RemoveAt) Remove(e);
                return;
            }
            var k = EnemyKinds[e.Type];
            Player target = null;
            float best = AggroRange;
            foreach (var p in Players)
            {
                float d = Vector2.Distance(p.Pos, e.Pos);
                if (!InSafeZone(p.Pos) && d <= best) { best = d; target = p; }   // downed ones too: their hits drain dhp
            }

            Vector2 dir = Vector2.Zero;
            float speed = k.Speed;
            if (target == null)
            {   // wander slowly between random spots of the zone, pausing at each
                speed = 1f;
                if (e.WanderTo is not Vector2 goal || Vector2.Distance(goal, e.Pos) < 0.1f)
                {
                    if (e.WanderTo != null) e.PauseUntil = now + 1 + _rng.NextDouble() * 2;
                    e.WanderTo = goal = RandomInZone();
                }
                if (now >= e.PauseUntil) dir = Dir(goal - e.Pos);
            }
            else
            {
                var to = target.Pos - e.Pos;
                float d = to.Length();
                if (k.Ranged)
                {   // keep ~5 away, shoot within 7
                    if (d > 5.5f) dir = Dir(to);
                    else if (d < 4.5f) dir = -Dir(to);
                    if (d <= 7f && now >= e.NextAttackAt)
                    {
                        e.NextAttackAt = now + 1.6;
                        e.Attacking = true;
                        var aim = Dir(to) == Vector2.Zero ? Vector2.UnitX : Dir(to);
                        Add(new Projectile { Kind = "Projectile", Sprite = 0, Pos = e.Pos, Vel = aim * ProjectileSpeed, Damage = k.Damage, RangeLeft = ProjectileRange });
                    }
                }
                else
                {   // close in and swing within 1.2
                    if (d > 1f) dir = Dir(to);
                    if (d <= 1.2f && now >= e.NextAttackAt)
                    {
                        e.NextAttackAt = now + 1.2;
                        e.Attacking = true;
                        HitPlayer(target, k.Damage, e.Pos - target.Pos);
                    }
                }
            }

            var step = dir * speed * dt;
            if (dir == Vector2.Zero || InSafeZone(e.Pos + step)) e.Vel = Vector2.Zero;
            else { e.Pos += step; e.Vel = dir * speed; }
        }

        private void TickProjectile(Projectile pr, float dt)
        {
            var from = pr.Pos;
            var to = from + pr.Vel * dt;
            pr.Pos = to;
            pr.RangeLeft -= Vector2.Distance(from, to);
            var back = -Dir(pr.Vel);   // from a victim toward the shooter
            if (pr.Owner == null)
            {
                var hit = Players.Where(p => !InSafeZone(p.Pos) && SegmentDistance(from, to, p.Pos) <= ProjectileHit)
                    .OrderBy(p => Vector2.Distance(from, p.Pos)).FirstOrDefault();
                if (hit != null) { HitPlayer(hit, pr.Damage, back); Remove(pr); return; }
            }
            else
            {
                var hit = _entities.OfType<Enemy>().Where(e => !e.Dead && SegmentDistance(from, to, e.Pos) <= ProjectileHit)
                    .OrderBy(e => Vector2.Distance(from, e.Pos)).FirstOrDefault();
                if (hit != null) { HitEnemy(hit, pr.Damage, pr.Owner, pr.Weapon, back); Remove(pr); return; }
            }
            if (pr.RangeLeft <= 0 || InSafeZone(to)) Remove(pr);
        }

        // --- combat ---

        private void HitEnemy(Enemy e, int damage, Player by, uint weapon, Vector2 towardAttacker)
        {
            e.Life = Math.Max(0, e.Life - damage);
            e.HurtDir = Dir(towardAttacker);
            var c = by.C;
            c.Proficiency[Items.ProficiencyOf(weapon)] += 10;
            by.Send(new { type = "ProficienciesUpdate", proficiency_xp = c.Proficiency });
            if (e.Life > 0) return;

            double now = Now;
            e.Dead = true;
            e.Vel = Vector2.Zero;
            e.RemoveAt = now + CorpseSeconds;
            _respawns.Add((e.Type, now + RespawnSeconds));
            Add(new Loot { Kind = "Loot", Sprite = Items.Gold, Name = "Ouro", Item = Items.Gold, Qty = _rng.Next(5, 16), Pos = e.Pos });

            int oldLevel = c.Level;
            c.Xp += EnemyKinds[e.Type].Xp;
            c.Level = Character.LevelFor(c.Xp);
            c.Fame++;
            by.Send(new { type = "ProgressUpdate", xp = c.Xp, level = c.Level });
            if (c.Level > oldLevel)
            {
                c.Unspent += 3 * (c.Level - oldLevel);
                c.Aura += (ulong)(c.Level - oldLevel);
                SendStatPoints(by);
                by.Send(new { type = "AuraUpdate", aura = c.Aura });
            }
            by.Send(new { type = "FameUpdate", fame = c.Fame });
        }

        private void HitPlayer(Player p, int raw, Vector2 towardAttacker)
        {
            int damage = Math.Max(1, raw - p.C.Stats().Defense);
            p.HurtDir = Dir(towardAttacker);
            if (p.Downed)
            {
                p.Dhp = Math.Max(0, p.Dhp - damage);
                p.DownedSend = true;
                return;
            }
            p.C.Hp = Math.Max(0, p.C.Hp - damage);
            if (p.C.Hp > 0) return;
            p.Downed = true;
            p.DownedUntil = Now + DownedSeconds;
            p.Dhp = DownedHp;
            p.DownedSend = true;   // after the snapshot that shows hp 0 (the client's hurt), so it lies down last
        }

        // --- outgoing ---

        private static float R(float v) => MathF.Round(v, 3);

        private void SendSnapshot(Session s)
        {
            var entities = _entities.Select(e => new
            {
                id = e.Id, kind = e.Kind, is_self = e == s.Player, sprite_id = e.Sprite, skin_preset = e.Skin, name = e.Name,
                pos = new[] { R(e.Pos.X), R(e.Pos.Y) }, vel = new[] { R(e.Vel.X), R(e.Vel.Y) },
                hp = e.Hp, hp_max = e.HpMax, attacking = e.Attacking,
                hurt_dir = e.HurtDir is Vector2 h ? new[] { R(h.X), R(h.Y) } : null,
            }).ToArray();
            s.Send(new { type = "WorldSnapshot", snapshot = new { entities, removed = s.Removed.ToArray() } });
            s.Removed.Clear();
        }

        private void SendStamina(Player p)
        {
            p.StaminaSent = (int)p.C.Stamina;
            p.NextStaminaSendAt = Now + 0.2;
            p.Send(new { type = "StaminaUpdate", current = p.StaminaSent });
        }

        private void SendDowned(Player p) => p.Send(new
        {
            type = "DownedUpdate", active = p.Downed,
            timer_s = p.Downed ? MathF.Round((float)Math.Max(0, p.DownedUntil - Now), 2) : 0f,
            dhp = p.Dhp, dhp_max = DownedHp,
        });

        private static void SendStats(Player p)
        {
            var c = p.C;
            var s = c.Stats();
            p.Send(new
            {
                type = "StatsUpdate",
                stats = new { hp_max = s.HpMax, mp_max = s.MpMax, attack_damage = s.Attack, dex = s.Dex, wis = s.Wis, defense = s.Defense },
                equipment = new { weapon = Nz(c.Weapon), armor = Nz(c.Armor), ring = Nz(c.Ring) },
            });
        }

        private static uint? Nz(uint id) => id == 0 ? null : id;

        private static void SendInventory(Player p) => p.Send(new { type = "InventoryUpdate", slots = Items.Wire(p.C.Inv) });
        private static void SendVault(Player p) => p.Send(new { type = "VaultUpdate", slots = Items.Wire(p.C.Vault) });
        private static void SendStatPoints(Player p) => p.Send(new { type = "StatPointsUpdate", unspent = p.C.Unspent, allocated = p.C.Allocated });
        private static void SendMana(Player p) => p.Send(new { type = "ManaUpdate", current = p.C.Mp });

        /// <summary>Everything the Game scene shows, sent on the connection's first Input.</summary>
        private void SendFullState(Player p)
        {
            var c = p.C;
            SendStats(p);
            SendInventory(p);
            p.Send(new { type = "ProgressUpdate", xp = c.Xp, level = c.Level });
            SendStatPoints(p);
            p.Send(new { type = "FameUpdate", fame = c.Fame });
            p.Send(new { type = "AuraUpdate", aura = c.Aura });
            p.Send(new { type = "ProficienciesUpdate", proficiency_xp = c.Proficiency });
            SendMana(p);
            SendStamina(p);
        }
    }
}
