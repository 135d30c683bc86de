using System.Collections.Generic;
using Newtonsoft.Json;

namespace MMORPG.Network
{
    /// <summary>
    /// Mensagem do servidor (JSON snake_case, "type" diz qual é).
    /// Um só formato pra todas: campos que o tipo não usa ficam null.
    /// </summary>
    public class ServerMessage
    {
        public string type;

        public ulong? player_id;             // LoginOk
        public string reason;                // LoginDenied / Kick
        public WorldSnapshot snapshot;       // WorldSnapshot
        public PlayerStats stats;            // StatsUpdate
        public Equipment equipment;          // StatsUpdate
        public int? current;                 // ManaUpdate / StaminaUpdate
        public ulong? xp;                    // ProgressUpdate
        public uint? level;
        public uint? unspent;                // StatPointsUpdate
        public uint[] allocated;
        public ulong? fame;                  // FameUpdate
        public ulong? aura;                  // AuraUpdate
        public ulong[] proficiency_xp;       // ProficienciesUpdate
        public List<InventorySlot> slots;    // InventoryUpdate / VaultUpdate
        public bool? active;                 // DownedUpdate
        public float? timer_s;
        public int? dhp;
        public int? dhp_max;
        public string from;                  // Chat / PartyInviteReceived
        public string text;
        public List<string> members;         // PartyUpdate
        public List<ShopItem> items;         // ShopOpen
    }

    public class WorldSnapshot
    {
        public List<EntitySnapshot> entities;
        public List<ulong> removed;
    }

    public class EntitySnapshot
    {
        public ulong id;
        public string kind;          // Player | Enemy | Projectile | Loot | Npc | Portal
        public bool? is_self;
        public uint? sprite_id;
        public byte? skin_preset;
        public string name;
        public float[] pos;
        public float[] vel;
        public int? hp;
        public int? hp_max;
        public bool? attacking;
        public float[] hurt_dir;     // da vítima pro atacante
    }

    public class PlayerStats
    {
        public int hp_max;
        public int mp_max;
        public int attack_damage;
        public int dex;
        public int wis;
        public int defense;
    }

    public class Equipment
    {
        public uint? weapon;
        public uint? armor;
        public uint? ring;
    }

    public class InventorySlot
    {
        public uint item_id;
        public uint qty;
    }

    public class ShopItem
    {
        public uint item_id;
        public uint price;
    }

    /// <summary>Posição no inventário ({"inv":N}) ou no equipamento ({"equip":"Weapon"}).</summary>
    public class InvSpotRaw
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? inv;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string equip;

        public static InvSpotRaw Inv(int index) => new InvSpotRaw { inv = index };
        public static InvSpotRaw Equip(string slot) => new InvSpotRaw { equip = slot };
    }
}
