/*
 * Drives the inventory, tooltip, quick bar, vault, shop and loot through the local client's
 * simulated keys, mouse and drags, and reads results back from UI text and "show" output. Each
 * test logs in its own character, so server-side state does not carry over from one test to the
 * next. Where a state would take play to reach, such as low HP, more attack, less gold, a smaller
 * vault or a position, ServerFixture.Edit sets it on the server and Until waits for the client to
 * reflect it. An empty slot is recognised by an icon colour of #FFFFFF00, which is white with zero
 * alpha.
 */
using System.Linq;
using MMORPG.Game;
using MMORPG.Game.Animation;
using MMORPG.UI;
using UnityEngine;
using Xunit;
using static MMORPG.Tests.Play;

namespace MMORPG.Tests
{
    [Collection("game")]
    public class ItemTests
    {
        // Puts the character at a point on the server and waits until the client shows it there.
        static void Teleport(string name, float x, float y)
        {
            // The account must be online, since the edit writes through Online.Player; the client
            // only follows on a later snapshot, hence the wait until it is within 0.1 units.
            ServerFixture.Edit(name, acc => acc.Online.Player.Pos = new System.Numerics.Vector2(x, y));
            Until(() => Vector2.Distance(Self.transform.position, new Vector2(x, y)) < 0.1f, $"standing at ({x},{y})");
        }

        /// <summary>
        /// Shift is held only around the click, so that click is a shift-click while later inputs
        /// are unshifted.
        /// </summary>
        static void ShiftClick(string path) => Do("hold leftShift", "click " + path, "release leftShift");

        static bool Shows(string path, string what) => Do("show " + path).Contains(what);

        /// <summary>
        /// Reads the slot's Qty child; it is null when the slot is not there.
        /// </summary>
        static string Qty(string slot) => Text(slot + "/Qty");

        [Fact]
        public void Inventory_ShowsItems_SwapsEquipsUnequipsUses_AndWeaponDrivesTheAttack()
        {
            // Starting stock used across these tests: 100 gold in slot 0, three HP potions in slot
            // 1, two MP potions in slot 2, the sword in slot 4, the bow in slot 5 and leather
            // armour in slot 7.
            LogIn("items_inv");
            Do("press i", "wait 0.1");
            var slot0 = Do("show InventoryUI/Slot_0");
            Assert.Contains("Icon sprite=Icons/raven_icons[240,2032,16,16]", slot0);   // gold: cell (15,9) of the atlas
            // Gold is an inventory item: slot 0's quantity and the gold text both read 100.
            Assert.Contains("Qty \"100\"", slot0);
            Assert.Equal("Ouro: 100", Text("GoldText"));
            Assert.Contains("Icon sprite=Icons/raven_icons[16,736,16,16]", Do("show InventoryUI/Slot_4"));  // sword (1,90)

            // Slot 10 is empty, so the three potions move there and slot 1 is left empty.
            Do("drag InventoryUI/Slot_1 InventoryUI/Slot_10");
            Until(() => Qty("InventoryUI/Slot_10") == "3" && Shows("InventoryUI/Slot_1/Icon", "color=#FFFFFF00"), "the potions swapped into slot 10");

            Do("drag InventoryUI/Slot_7 InventoryUI/Equip_Weapon");   // armour doesn't fit the weapon slot
            Do("drag InventoryUI/Slot_4 InventoryUI/Equip_Weapon");
            // The armour drag comes first, so this wait and the check below show that it was
            // refused and not merely slow.
            Until(() => InventoryUI.Instance.Equipment?.weapon == 3, "the sword equipped by dragging");
            Assert.True(Shows("InventoryUI/Slot_7", "raven_icons[32,256,16,16]"));   // leather armour (2,120) stays
            Assert.Contains("raven_icons[16,736,16,16]", Do("show InventoryUI/Equip_Weapon"));

            // Dropping the equipped sword on the empty slot 12 unequips it into that slot.
            Do("drag InventoryUI/Equip_Weapon InventoryUI/Slot_12");
            Until(() => InventoryUI.Instance.Equipment?.weapon == null && Shows("InventoryUI/Slot_12", "raven_icons[16,736,16,16]"), "the sword dragged back");

            // Shift-clicking an equippable inventory item equips it; the sword goes in as weapon 3
            // and the armour as armor 16.
            ShiftClick("InventoryUI/Slot_12");
            ShiftClick("InventoryUI/Slot_7");
            Until(() => InventoryUI.Instance.Equipment?.weapon == 3 && InventoryUI.Instance.Equipment?.armor == 16, "shift-click equipping");

            // HP is lowered on the server so the potion has room to heal: 40 + 30 = 70 out of 100,
            // and slot 10 drops from 3 to 2.
            ServerFixture.Edit("items_inv", acc => acc.Char.Hp = 40);
            Until(() => Text("HPText") == "HP 40/100", "hp down");
            ShiftClick("InventoryUI/Slot_10");
            Until(() => Text("HPText") == "HP 70/100" && Qty("InventoryUI/Slot_10") == "2", "the potion used");

            ShiftClick("InventoryUI/Equip_Armor");   // unequips into the first empty slot: 1
            Until(() => InventoryUI.Instance.Equipment?.armor == null && Shows("InventoryUI/Slot_1", "raven_icons[32,256,16,16]"), "armour in slot 1");

            // Escape closes the inventory window.
            Do("press escape", "wait 0.05");
            Assert.Null(Player.Find("InventoryWindow"));

            // The sword shows on the paper doll while swinging, with the slash animation.
            Teleport("items_inv", -9, 0);   // outside town, far from enemies
            // The sword is still equipped from above, so holding the left button swings it.
            Do("mouse 100 360", "hold leftButton");
            var anim = Self.GetComponent<CharacterAnimator>();
            var weaponLayer = Self.GetComponentsInChildren<SpriteRenderer>().First(r => r.name == "WeaponA");
            Until(() => weaponLayer.sprite != null, "the weapon layer drawn");
            Do("release leftButton");
            // Checked after the release: the layer still shows the sword's sheet and the animation
            // is still one of the two slash clips.
            Assert.Contains("_6tla_sw01_v01", weaponLayer.sprite.texture.name);
            Assert.True(anim.Current == PageCellMap.Slash1 || anim.Current == PageCellMap.Slash2);
        }

        [Fact]
        public void Tooltip_ShowsWhatTheHoveredItemIs_AndHidesOnLeaveDragAndClose()
        {
            LogIn("items_tip");
            // Hovering an item slot shows TooltipPanel with that item's name and description.
            Do("press i", "wait 0.1", "hover InventoryUI/Slot_5");
            Assert.Equal("Arco", Text("TooltipPanel/Name"));
            Assert.Contains("Arma (tiro)", Text("TooltipPanel/Desc"));
            Do("hover InventoryUI/Slot_20");   // empty
            Assert.Null(Player.Find("TooltipPanel"));

            Do("hover InventoryUI/Slot_2");
            Assert.Equal("Poção MP", Text("TooltipPanel/Name"));
            // Starting a drag closes the tooltip even though the pointer was over an item.
            Do("drag InventoryUI/Slot_2 InventoryUI/Slot_21");
            Assert.Null(Player.Find("TooltipPanel"));

            // Closing the inventory with i while still hovering also removes the tooltip.
            Do("hover InventoryUI/Slot_7", "press i", "wait 0.05");
            Assert.Null(Player.Find("TooltipPanel"));
        }

        [Fact]
        public void QuickSlots_ListTheConsumables_AndNumberKeysUseThem()
        {
            LogIn("items_quick");
            // The quick bar shows 3 HP potions, 2 MP potions and 2 stamina potions, and leaves the
            // fourth slot empty.
            Until(() => Qty("Quick_0") == "3", "the quick bar");
            Assert.Equal("2", Qty("Quick_1"));
            Assert.Equal("2", Qty("Quick_2"));
            Assert.Contains("Icon color=#FFFFFF00", Do("show Quick_3"));

            ServerFixture.Edit("items_quick", acc => acc.Char.Hp = 50);
            Until(() => Text("HPText") == "HP 50/100", "hp down");
            Do("press 1", "press 4");   // 4 is empty: nothing
            // The potion heals 30: HP goes from 50 to 80, and the first quick slot holds one
            // potion fewer.
            Until(() => Text("HPText") == "HP 80/100" && Qty("Quick_0") == "2", "the hp potion used");
            // Two presses use up both stamina potions.
            Do("press 3", "wait 0.1", "press 3");
            Until(() => Shows("Quick_2", "Icon color=#FFFFFF00"), "the stamina potions used up");
            // The HP potion count is not changed by the stamina presses or by the empty slot 4.
            Assert.Equal("2", Qty("Quick_0"));
        }

        [Fact]
        public void Vault_OpensNearItsNpc_DepositsAndWithdraws_ClosesOnEscAndWalkingAway()
        {
            LogIn("items_vault");
            Do("press e", "wait 0.2");   // nothing near
            Assert.Null(Player.Find("VaultPanel"));

            // The vault NPC stands at (-3, 3), so this point is 1.5 units from it.
            Teleport("items_vault", -3, 1.5f);
            Do("press e");
            // Vault_11 existing means the window built at least twelve cells.
            Until(() => Player.Find("VaultUI/Vault_11") != null, "the vault window");
            Do("press i", "wait 0.05");
            // With both windows open, shift-clicking an inventory item deposits it: the 3 HP
            // potions go to the first vault cell.
            ShiftClick("InventoryUI/Slot_1");
            Until(() => Qty("VaultUI/Vault_0") == "3", "hp potions deposited by shift-click");
            // Dropped on the occupied Vault_0, the MP potions end up in Vault_1, as the wait
            // checks, and slot 2 empties.
            Do("drag InventoryUI/Slot_2 VaultUI/Vault_0");
            Until(() => Qty("VaultUI/Vault_1") == "2" && Shows("InventoryUI/Slot_2/Icon", "color=#FFFFFF00"), "mp potions deposited by dragging");

            Do("drag VaultUI/Vault_0 InventoryUI/Slot_1");
            Until(() => Qty("InventoryUI/Slot_1") == "3" && Shows("VaultUI/Vault_0/Icon", "color=#FFFFFF00"), "hp potions withdrawn");
            // The bow and the gold swap places, so slot 5 then shows the gold quantity of 100.
            Do("drag InventoryUI/Slot_5 InventoryUI/Slot_0");
            Until(() => Qty("InventoryUI/Slot_5") == "100", "the bow in the first slot");
            Do("drag VaultUI/Vault_1 Equip_Weapon", "wait 0.3"); // from the vault: not equipped
            // Item ids are compared with 0u; a missing equipment record or weapon counts as 0, so
            // this shows the drag from the vault equipped nothing.
            Assert.Equal(0u, InventoryUI.Instance.Equipment?.weapon ?? 0);

            Do("press escape", "wait 0.05");
            Assert.Null(Player.Find("VaultPanel"));
            // Vault is a Character field set by reflection to a four-element array, so the
            // reopened window builds only Vault_0 to Vault_3.
            ServerFixture.Edit("items_vault", a => typeof(MMORPG.GameServer.Character).GetField("Vault").SetValue(a.Char, new MMORPG.GameServer.Slot[4]));
            Do("press e");
            Until(() => Player.Find("VaultPanel") != null, "the vault again, with fewer slots");
            Assert.Null(Player.Find("VaultUI/Vault_4"));
            // (-3, -2) is 5 units from the vault at (-3, 3), far enough for the open window to
            // close by itself.
            Teleport("items_vault", -3, -2);
            Until(() => Player.Find("VaultPanel") == null, "the vault closing when walking away");
        }

        [Fact]
        public void Shop_ListsPrices_BuysAndSellsForGold_RefusesWithoutGold_Closes()
        {
            LogIn("items_shop");
            Teleport("items_shop", 3, 1.5f);
            Do("press e");
            Until(() => Player.Find("ShopUI/Item_7") != null, "the shop window");
            // Item_0 is the HP potion at 10 gold; Item_4 costs 60 and is used below for the
            // refused purchase.
            Assert.Equal("Poção HP", Text("ShopUI/Item_0/Name"));
            Assert.Equal("10 ouro", Text("ShopUI/Item_0/Price"));
            Assert.Equal("Comprar", Text("ShopUI/Item_0/BuyBtn/Lbl"));
            Assert.Equal("60 ouro", Text("ShopUI/Item_4/Price"));

            Do("press i", "click ShopUI/Item_0/BuyBtn");
            // 100 − 10 = 90 gold, and the potions in slot 1 go from 3 to 4.
            Until(() => Text("GoldText") == "Ouro: 90" && Qty("InventoryUI/Slot_1") == "4", "a potion bought");
            ShiftClick("InventoryUI/Slot_5");   // the bow sells for 30
            // 90 + 30 = 120 gold, and slot 5 empties.
            Until(() => Text("GoldText") == "Ouro: 120" && Shows("InventoryUI/Slot_5/Icon", "color=#FFFFFF00"), "the bow sold");

            // Slot 0 holds the gold, so this sets it to 20: too little for the 60-gold item but
            // enough for one 10-gold potion.
            ServerFixture.Edit("items_shop", acc => acc.Char.Inv[0].Qty = 20);
            Do("click ShopUI/Item_4/BuyBtn", "click ShopUI/Item_0/BuyBtn");   // 60 is too much; 10 is fine
            // 20 − 10 = 10 gold, and the potions in slot 1 go from 4 to 5.
            Until(() => Text("GoldText") == "Ouro: 10", "the second buy");
            Assert.Equal("5", Qty("InventoryUI/Slot_1"));
            Assert.Null(InventoryUI.Instance.Slots.FirstOrDefault(s => s.item_id == 14));

            // The close button removes the panel; pressing e again reopens it, because the player
            // is still in reach.
            Do("click ShopUI/CloseBtn", "wait 0.05");
            Assert.Null(Player.Find("ShopPanel"));
            Do("press e");
            Until(() => Player.Find("ShopPanel") != null, "the shop again");
            // (3, -2) is 3.5 units from the teleport point (3, 1.5), far enough for the shop to
            // close.
            Teleport("items_shop", 3, -2);
            Until(() => Player.Find("ShopPanel") == null, "the shop closing when walking away");
        }

        [Fact]
        public void Loot_DroppedByAKilledEnemy_IsPickedUpWithE()
        {
            LogIn("items_loot");
            ServerFixture.Edit("items_loot", acc => acc.Char.Allocated[2] = 20);   // attack 50: one hit kills
            Do("press i");
            // Waiting on the gold text gives a baseline of 100 to compare against after the
            // pickup.
            Until(() => Text("GoldText") == "Ouro: 100", "the inventory");
            EntityRenderer goblin = null, loot = null;
            // The first living enemy with sprite id 0 is chosen; the assignment inside the lambda
            // keeps it for the teleport.
            Until(() => (goblin = Entities.FirstOrDefault(e => e.Kind == "Enemy" && e.SpriteId == 0 && !e.GetComponent<CharacterAnimator>().Dead)) != null, "a goblin");
            // Places the player half a unit to the left of the enemy before the cursor is set and
            // the attack is held until loot appears.
            Teleport("items_loot", goblin.transform.position.x - 0.5f, goblin.transform.position.y);
            Do("mouse 700 360", "hold leftButton");
            // Loot within 1.5 units of the player is taken to be this kill's drop.
            Until(() => (loot = Entities.FirstOrDefault(e => e.Kind == "Loot" && Vector2.Distance(e.transform.position, Self.transform.position) < 1.5f)) != null, "loot at my feet");
            Do("release leftButton", "press e");
            // Pressing e picks the loot up; success is the loot entity gone and the gold text no
            // longer at 100.
            Until(() => loot == null && Text("GoldText") != "Ouro: 100", "the loot picked up into the inventory");
        }
    }
}
