// Stand-in for the game's server: what each client message does — login, items, shop, vault, chat, party.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.Json;

namespace MMORPG.GameServer
{
    internal sealed class Account
    {
        public string Name, Password;
        public readonly Character Char = new();
        public Session Online;         // the connection playing it, null when offline
        public Party Party;
        public string InvitedBy;       // pending party invite
    }

    internal sealed class Party
    {
        public readonly List<Account> Members = new();
    }

    internal sealed partial class World
    {
        /// <summary>One text frame from a connection (called under Sync).</summary>
        public void Handle(Session s, string text)
        {
            JsonElement m;
            try
            {
                using var doc = JsonDocument.Parse(text);
                m = doc.RootElement.Clone();
            }
            catch (JsonException) { return; }
            if (m.ValueKind != JsonValueKind.Object) return;

            switch (Str(m, "type"))
            {
                case "Ping": s.Send(new { type = "Pong" }); return;
                case "Login": Login(s, Str(m, "username"), Str(m, "password")); return;
            }
            var p = s.Player;
            if (p == null) return;
            var c = p.C;
            switch (Str(m, "type"))
            {
                case "Input":
                    p.Move = Vec(m, "move");
                    p.LookAt = Vec(m, "look_at");
                    p.Buttons = (uint)Math.Max(0, Int(m, "buttons"));
                    if (!s.StateSent) { s.StateSent = true; SendFullState(p); }
                    break;
                case "Interact": Interact(p); break;
                case "StandUp":
                    if (!p.Downed || Now < p.DownedUntil) break;
                    p.Downed = false;
                    c.Hp = c.Stats().HpMax / 2;
                    SendDowned(p);
                    break;
                case "InventorySwap":
                    Swap(c, m.TryGetProperty("a", out var a) ? a : default, m.TryGetProperty("b", out var b) ? b : default);
                    c.Clamp();
                    SendInventory(p);
                    SendStats(p);
                    break;
                case "UseItem": UseItem(p, Int(m, "index")); break;
                case "AllocStatPoint":
                    int stat = Int(m, "stat");
                    if (stat < 0 || stat > 5 || c.Unspent <= 0) break;
                    c.Allocated[stat]++;
                    c.Unspent--;
                    SendStatPoints(p);
                    SendStats(p);
                    break;
                case "Chat": Chat(p.Account, Str(m, "text")); break;
                case "PartyAccept": PartyAccept(p.Account); break;
                case "PartyDecline":
                    if (Online(p.Account.InvitedBy) is Account inviter)
                        Tell(inviter, "SYS", $"{p.Account.Name} recusou o convite.");
                    p.Account.InvitedBy = null;
                    break;
                case "PartyLeave": LeaveParty(p.Account, true); break;
                case "VaultDeposit": MoveStack(p, c.Inv, c.Vault, Int(m, "index")); break;
                case "VaultWithdraw": MoveStack(p, c.Vault, c.Inv, Int(m, "index")); break;
                case "ShopBuy": ShopBuy(p, Int(m, "index")); break;
                case "ShopSell": ShopSell(p, Int(m, "index")); break;
            }
        }

        // --- connection ---

        private void Login(Session s, string name, string password)
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                s.Send(new { type = "LoginDenied", reason = "Usuário e senha obrigatórios" });
                return;
            }
            if (!_accounts.TryGetValue(name, out var acc))
                _accounts[name] = acc = new Account { Name = name, Password = password };
            else if (acc.Password != password)
            {
                s.Send(new { type = "LoginDenied", reason = "Senha incorreta" });
                return;
            }

            if (s.Player != null) Disconnected(s);          // a logged-in connection logging in again
            if (acc.Online is Session old)
            {
                old.Send(new { type = "Kick", reason = "Conectado em outro lugar" });
                Console.WriteLine($"kick {name}: Conectado em outro lugar");
                Detach(old);
                old.Close();
            }

            var c = acc.Char;
            if (c.Hp <= 0) c.Hp = c.Stats().HpMax / 2;     // left while downed: back on its feet
            var p = Add(new Player { Kind = "Player", Name = name, Account = acc, Session = s, Pos = Vector2.Zero, LookAt = new(0, -10) });
            acc.Online = s;
            s.Player = p;
            s.StateSent = false;
            s.Removed.Clear();
            _online.Add(s);
            Console.WriteLine($"login {name} (player {p.Id})");
            s.Send(new { type = "LoginOk", player_id = p.Id });
        }

        /// <summary>The connection closed (or logs in again): its player leaves the world.</summary>
        public void Disconnected(Session s)
        {
            if (s.Player == null) return;
            Console.WriteLine($"logout {s.Player.Name}");
            Detach(s);
        }

        private void Detach(Session s)
        {
            var p = s.Player;
            if (p == null) return;
            var acc = p.Account;
            LeaveParty(acc, false);
            acc.InvitedBy = null;
            acc.Online = null;
            _online.Remove(s);
            Remove(p);
            p.Session = null;
            s.Player = null;
        }

        // --- items ---

        /// <summary>inv↔inv swaps; inv→equip equips a fitting item (the old one goes to that index);
        /// equip→inv unequips into an empty index, or swaps with a fitting item there.</summary>
        private static void Swap(Character c, JsonElement a, JsonElement b)
        {
            int? ia = InvIndex(a), ib = InvIndex(b);
            string ea = EquipSlot(a), eb = EquipSlot(b);
            if (ia is int x && ib is int y)
            {
                if (x != y) (c.Inv[x], c.Inv[y]) = (c.Inv[y], c.Inv[x]);
                return;
            }
            if (ia is int i && eb != null)
            {
                if (c.Inv[i].Empty || Items.EquipSlotOf(c.Inv[i].Id) != eb) return;
                EquipFrom(c, i, eb);
            }
            else if (ea != null && ib is int j)
            {
                if (c.Inv[j].Empty)
                {
                    uint old = c.GetEquip(ea);
                    if (old == 0) return;
                    c.Inv[j] = new Slot(old, 1);
                    c.SetEquip(ea, 0);
                }
                else if (Items.EquipSlotOf(c.Inv[j].Id) == ea) EquipFrom(c, j, ea);
            }
        }

        private static void EquipFrom(Character c, int index, string slot)
        {
            uint old = c.GetEquip(slot);
            c.SetEquip(slot, c.Inv[index].Id);
            c.Inv[index] = old == 0 ? default : new Slot(old, 1);
        }

        private static int? InvIndex(JsonElement spot)
        {
            if (spot.ValueKind != JsonValueKind.Object || !spot.TryGetProperty("inv", out var v) || v.ValueKind != JsonValueKind.Number) return null;
            int i = (int)v.GetDouble();
            return i >= 0 && i < Items.InventorySize ? i : null;
        }

        private static string EquipSlot(JsonElement spot)
        {
            string s = spot.ValueKind == JsonValueKind.Object ? Str(spot, "equip") : null;
            return new[] { "Weapon", "Armor", "Ring" }.FirstOrDefault(n => string.Equals(n, s, StringComparison.OrdinalIgnoreCase));
        }

        private void UseItem(Player p, int index)
        {
            var c = p.C;
            if (p.Downed || index < 0 || index >= c.Inv.Length || c.Inv[index].Empty) return;
            if (Items.Consumable(c.Inv[index].Id) is not (int hp, int mp, int stamina)) return;
            var max = c.Stats();
            c.Hp = Math.Min(max.HpMax, c.Hp + hp);
            c.Mp = Math.Min(max.MpMax, c.Mp + mp);
            c.Stamina = Math.Min(Character.StaminaMax, c.Stamina + stamina);
            if (--c.Inv[index].Qty <= 0) c.Inv[index] = default;
            SendInventory(p);
            if (mp > 0) SendMana(p);
            if (stamina > 0) SendStamina(p);
        }

        /// <summary>E: loot in reach, else the vendor's shop, else the vault.</summary>
        private void Interact(Player p)
        {
            var loot = _entities.OfType<Loot>().Where(l => Vector2.Distance(l.Pos, p.Pos) <= 1.5f)
                .OrderBy(l => Vector2.Distance(l.Pos, p.Pos)).FirstOrDefault();
            if (loot != null)
            {
                if (Items.TryAdd(p.C.Inv, loot.Item, loot.Qty)) { Remove(loot); SendInventory(p); }
            }
            else if (Vector2.Distance(_vendor.Pos, p.Pos) <= 2.5f)
                p.Send(new { type = "ShopOpen", items = Items.Shop.Select(s => new { item_id = s.Id, price = s.Price }).ToArray() });
            else if (Vector2.Distance(_vault.Pos, p.Pos) <= 2.5f)
                SendVault(p);
        }

        /// <summary>Vault deposit (inventory → vault) or withdraw (vault → inventory): the whole stack.</summary>
        private static void MoveStack(Player p, Slot[] from, Slot[] to, int index)
        {
            if (index < 0 || index >= from.Length || from[index].Empty) return;
            if (!Items.TryAdd(to, from[index].Id, from[index].Qty)) return;
            from[index] = default;
            SendInventory(p);
            SendVault(p);
        }

        private static void ShopBuy(Player p, int index)
        {
            var c = p.C;
            if (index < 0 || index >= Items.Shop.Length) return;
            var (item, price) = Items.Shop[index];
            if (c.Gold < price) return;
            var inv = (Slot[])c.Inv.Clone();
            Character.TakeGold(inv, price);
            if (!Items.TryAdd(inv, item, 1)) return;
            Array.Copy(inv, c.Inv, inv.Length);
            SendInventory(p);
        }

        private static void ShopSell(Player p, int index)
        {
            var c = p.C;
            if (index < 0 || index >= c.Inv.Length || c.Inv[index].Empty || c.Inv[index].Id == Items.Gold) return;
            var inv = (Slot[])c.Inv.Clone();
            int price = Items.SellPrice(inv[index].Id);
            if (--inv[index].Qty <= 0) inv[index] = default;
            if (!Items.TryAdd(inv, Items.Gold, price)) return;
            Array.Copy(inv, c.Inv, inv.Length);
            SendInventory(p);
        }

        // --- chat & party ---

        private Account Online(string name) =>
            name != null && _accounts.TryGetValue(name, out var a) && a.Online != null ? a : null;

        private static void Tell(Account to, string from, string text) => to.Online?.Send(new { type = "Chat", from, text });

        private void Chat(Account from, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            var cmd = text.Trim();
            if (cmd.Equals("/invite", StringComparison.OrdinalIgnoreCase) || cmd.StartsWith("/invite ", StringComparison.OrdinalIgnoreCase))
            {
                string name = cmd.Substring(7).Trim();
                var target = Online(name);
                if (target == null || target == from) { Tell(from, "SYS", $"Jogador {name} não encontrado."); return; }
                target.InvitedBy = from.Name;
                target.Online.Send(new { type = "PartyInviteReceived", from = from.Name });
                return;
            }
            foreach (var s in _online) s.Send(new { type = "Chat", from = from.Name, text });
        }

        private void PartyAccept(Account acc)
        {
            var inviter = Online(acc.InvitedBy);
            acc.InvitedBy = null;
            if (inviter == null || (acc.Party != null && acc.Party == inviter.Party)) return;
            LeaveParty(acc, false);
            if (inviter.Party == null)
            {
                inviter.Party = new Party();
                inviter.Party.Members.Add(inviter);
            }
            inviter.Party.Members.Add(acc);
            acc.Party = inviter.Party;
            SendParty(acc.Party);
        }

        /// <summary>Leaves the party; the rest get the new list, a party of one dissolves.</summary>
        private void LeaveParty(Account acc, bool tellLeaver)
        {
            var party = acc.Party;
            acc.Party = null;
            if (tellLeaver) acc.Online?.Send(new { type = "PartyUpdate", members = Array.Empty<string>() });
            if (party == null) return;
            party.Members.Remove(acc);
            if (party.Members.Count == 1)
            {
                party.Members[0].Party = null;
                party.Members[0].Online?.Send(new { type = "PartyUpdate", members = Array.Empty<string>() });
                party.Members.Clear();
            }
            else SendParty(party);
        }

        private static void SendParty(Party party)
        {
            var names = party.Members.Select(a => a.Name).ToArray();
            foreach (var a in party.Members) a.Online?.Send(new { type = "PartyUpdate", members = names });
        }

        // --- JSON reading ---

        private static string Str(JsonElement o, string name) =>
            o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        private static int Int(JsonElement o, string name) =>
            o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? (int)Math.Clamp(v.GetDouble(), int.MinValue, int.MaxValue) : -1;

        private static Vector2 Vec(JsonElement o, string name)
        {
            if (!o.TryGetProperty(name, out var v) || v.ValueKind != JsonValueKind.Array || v.GetArrayLength() < 2) return Vector2.Zero;
            float X(int i) => v[i].ValueKind == JsonValueKind.Number ? (float)v[i].GetDouble() : 0f;
            return new Vector2(X(0), X(1));
        }
    }
}
