// Stand-in for the game's server: item tables and the character sheet (stats, equipment, inventory, vault).
using System;
using System.Linq;

namespace MMORPG.GameServer
{
    /// <summary>One inventory/vault slot; item 0 = empty.</summary>
    internal struct Slot
    {
        public uint Id;
        public int Qty;
        public Slot(uint id, int qty) { Id = id; Qty = qty; }
        public bool Empty => Id == 0 || Qty <= 0;
    }

    internal static class Items
    {
        public const uint Gold = 1;
        public const int InventorySize = 24, VaultSize = 12;

        /// <summary>What the vendor sells, in ShopBuy index order.</summary>
        public static readonly (uint Id, int Price)[] Shop =
            { (2, 10), (8, 10), (11, 12), (3, 50), (14, 60), (6, 55), (16, 40), (5, 45) };

        /// <summary>Gold and potions stack; everything else takes a slot per unit.</summary>
        public static bool Stackable(uint id) => id == Gold || id == 2 || (id >= 8 && id <= 11);

        /// <summary>Same table as the client's ItemInfo.EquipSlotOf.</summary>
        public static string EquipSlotOf(uint id) => id switch
        {
            3 or 6 or 12 or 13 or 14 or 15 => "Weapon",
            4 or 7 or 16 or 17 or 18 => "Armor",
            5 or 19 or 20 => "Ring",
            _ => null,
        };

        public static int WeaponAttack(uint id) => id switch { 3 => 8, 12 => 5, 13 => 12, 14 => 7, 6 => 6, 15 => 5, _ => 0 };
        public static int ArmorDefense(uint id) => id switch { 4 => 4, 7 => 3, 16 => 2, 17 => 6, 18 => 1, _ => 0 };

        /// <summary>Proficiency index: Espada, Cajado, Adaga, Arco, Varinha, Desarmado.</summary>
        public static int ProficiencyOf(uint weapon) => weapon switch { 3 or 13 => 0, 6 => 1, 12 => 2, 14 => 3, 15 => 4, _ => 5 };

        /// <summary>Projectile sprite a ranged weapon shoots (arrow 0, fireball 1); null = melee.</summary>
        public static uint? ProjectileOf(uint weapon) => weapon switch { 14 => 0u, 6 or 15 => 1u, _ => null };

        /// <summary>What a consumable restores; null = not usable.</summary>
        public static (int Hp, int Mp, int Stamina)? Consumable(uint id) => id switch
        {
            2 => (30, 0, 0), 9 => (60, 0, 0), 8 => (0, 30, 0), 10 => (0, 60, 0), 11 => (0, 0, 50),
            _ => null,
        };

        /// <summary>One unit sells for half its shop price; items the shop doesn't list sell for 5.</summary>
        public static int SellPrice(uint id)
        {
            foreach (var (item, price) in Shop) if (item == id) return price / 2;
            return 5;
        }

        /// <summary>Adds onto the same stackable item, else into the first empty slot.
        /// Returns false (and changes nothing) when there is no room.</summary>
        public static bool TryAdd(Slot[] slots, uint id, int qty)
        {
            if (id == 0 || qty <= 0) return false;
            if (Stackable(id))
                for (int i = 0; i < slots.Length; i++)
                    if (!slots[i].Empty && slots[i].Id == id) { slots[i].Qty += qty; return true; }
            for (int i = 0; i < slots.Length; i++)
                if (slots[i].Empty) { slots[i] = new Slot(id, qty); return true; }
            return false;
        }

        public static object Wire(Slot[] slots) => slots.Select(s => new { item_id = s.Empty ? 0 : s.Id, qty = s.Empty ? 0 : s.Qty }).ToArray();
    }

    internal readonly record struct Stats(int HpMax, int MpMax, int Attack, int Dex, int Wis, int Defense);

    /// <summary>A character's state, kept with its account across connections.</summary>
    internal sealed class Character
    {
        public const float StaminaMax = 100f;

        public readonly Slot[] Inv = new Slot[Items.InventorySize];
        public readonly Slot[] Vault = new Slot[Items.VaultSize];
        public uint Weapon, Armor, Ring;
        public ulong Xp;
        public int Level = 1, Unspent;
        public ulong Fame, Aura;
        public readonly int[] Allocated = new int[6];          // HP MP Atk Dex Wis Res
        public readonly ulong[] Proficiency = new ulong[6];    // Espada Cajado Adaga Arco Varinha Desarmado
        public int Hp, Mp;
        public float Stamina = StaminaMax;

        public Character()
        {
            Inv[0] = new Slot(Items.Gold, 100);
            Inv[1] = new Slot(2, 3);
            Inv[2] = new Slot(8, 2);
            Inv[3] = new Slot(11, 2);
            Inv[4] = new Slot(3, 1);
            Inv[5] = new Slot(14, 1);
            Inv[6] = new Slot(6, 1);
            Inv[7] = new Slot(16, 1);
            Inv[8] = new Slot(5, 1);
            Hp = Stats().HpMax;
            Mp = 50;
        }

        public Stats Stats() => new Stats(
            HpMax: 100 + 10 * Allocated[0] + (Ring == 19 ? 10 : 0),
            MpMax: 50 + 5 * Allocated[1],
            Attack: 10 + 2 * Allocated[2] + Items.WeaponAttack(Weapon),
            Dex: 5 + Allocated[3] + (Ring == 20 ? 2 : 0),
            Wis: 5 + Allocated[4] + (Ring == 5 ? 2 : 0),
            Defense: Allocated[5] + Items.ArmorDefense(Armor));

        public static int LevelFor(ulong xp) => Math.Max(1, (int)Math.Floor(Math.Sqrt(xp / 100.0)));

        public uint GetEquip(string slot) => slot switch { "Weapon" => Weapon, "Armor" => Armor, "Ring" => Ring, _ => 0 };

        public void SetEquip(string slot, uint id)
        {
            if (slot == "Weapon") Weapon = id;
            else if (slot == "Armor") Armor = id;
            else if (slot == "Ring") Ring = id;
        }

        public int Gold => Inv.Where(s => !s.Empty && s.Id == Items.Gold).Sum(s => s.Qty);

        /// <summary>Takes gold from the inventory's gold stacks (caller checked there is enough).</summary>
        public static void TakeGold(Slot[] inv, int amount)
        {
            for (int i = 0; i < inv.Length && amount > 0; i++)
            {
                if (inv[i].Empty || inv[i].Id != Items.Gold) continue;
                int take = Math.Min(amount, inv[i].Qty);
                inv[i].Qty -= take;
                amount -= take;
                if (inv[i].Qty <= 0) inv[i] = default;
            }
        }

        /// <summary>After a max changed: keep current values within it.</summary>
        public void Clamp()
        {
            var s = Stats();
            Hp = Math.Min(Hp, s.HpMax);
            Mp = Math.Min(Mp, s.MpMax);
        }
    }
}
