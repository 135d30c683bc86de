using MMORPG.Game;
using UnityEngine;

namespace MMORPG.UI
{
    /// <summary>
    /// Tabela textual de itens (id do servidor → info de exibição).
    /// Ícones: sprites do atlas de ícones via ItemIconLibrary. IconGridOf dá o
    /// (col, row) no grid do atlas.
    /// </summary>
    public static class ItemInfo
    {
        /// <summary>
        /// Unknown ids fall back to "Item #&lt;id&gt;", so an item the server adds later still gets
        /// a readable label instead of an empty one.
        /// </summary>
        public static string NameOf(uint id)
        {
            switch (id)
            {
                case 1:  return "Ouro";
                case 2:  return "Poção HP";
                case 3:  return "Espada";
                case 4:  return "Armadura";
                case 5:  return "Anel";
                case 6:  return "Cajado";
                case 7:  return "Escudo";
                case 8:  return "Poção MP";
                case 9:  return "Poção HP+";
                case 10: return "Poção MP+";
                case 11: return "Poção Stamina";
                case 12: return "Adaga";
                case 13: return "Espadão";
                case 14: return "Arco";
                case 15: return "Varinha";
                case 16: return "Armadura de Couro";
                case 17: return "Armadura de Placa";
                case 18: return "Túnica";
                case 19: return "Amuleto";
                case 20: return "Anel da Sorte";
                case 21: return "Gema";
                case 22: return "Barra de Ferro";
                case 23: return "Escama de Dragão";
                default: return $"Item #{id}";
            }
        }

        /// <summary>
        /// The groups mirror EquipSlotOf (weapons, armor, ring slot) plus separate tints for
        /// potions and materials. Ids that aren't listed get neutral gray.
        /// </summary>
        public static Color ColorOf(uint id)
        {
            switch (id)
            {
                case 1:  return new Color(1f, 0.85f, 0.1f);    // ouro
                case 2: case 9: return new Color(1f, 0.3f, 0.3f);    // poções HP
                case 8: case 10: return new Color(0.3f, 0.5f, 1f);    // poções MP
                case 11: return new Color(0.4f, 0.9f, 0.4f);
                case 3: case 6: case 12: case 13: case 14: case 15: return new Color(0.75f, 0.75f, 0.8f); // armas
                case 4: case 7: case 16: case 17: case 18: return new Color(0.5f, 0.35f, 0.2f);             // armaduras
                case 5: case 19: case 20: return new Color(0.9f, 0.5f, 1f);          // acessórios
                case 21: return new Color(0.4f, 1f, 1f);            // gema
                case 22: return new Color(0.6f, 0.6f, 0.65f);       // metal
                case 23: return new Color(1f, 0.5f, 0.2f);          // drop de mob
                default: return new Color(0.7f, 0.7f, 0.7f);
            }
        }

        /// <summary>
        /// This covers exactly ids 2 and 8 through 11, which are all the potions. Gold (1) and the
        /// materials (21 to 23) are not consumable.
        /// </summary>
        public static bool IsConsumable(uint id) =>
            id == 2 || (id >= 8 && id <= 11);

        /// <summary>Itens que desenham espada na mão + trail de slash.</summary>
        public static bool IsMeleeWeapon(uint id) =>
            id == 3 /*Espada*/ || id == 12 /*Adaga*/ || id == 13 /*Espadão*/ || id == 0;

        /// <summary>
        /// Qual sprite + variante desenhar na mão, pelo item equipado.
        /// Itens sem sprite próprio retornam null (nada).
        /// </summary>
        public static (string sprite, byte variant)? WeaponSprite(uint id)
        {
            // Espada and Adaga map to the same sprite and variant, so in the hand they look
            // identical. Cajado and Varinha share "wand" and differ only by variant.
            switch (id)
            {
                case 3:  return ("sw01", 1); // Espada
                case 12: return ("sw01", 1); // Adaga
                case 13: return ("ax01", 1); // Espadão
                case 14: return ("bo01", 1); // Arco
                case 6:  return ("wand", 1); // Cajado
                case 15: return ("wand", 2); // Varinha
                default: return null;        // id 0 = desarmado
            }
        }

        public enum AttackAnim { Slash, Thrust, Shoot }

        /// <summary>Animação de ataque do item.</summary>
        public static AttackAnim AttackAnimOf(uint id)
        {
            // The Slash default also applies to id 0 and to non-weapons, so an attack always has
            // an animation.
            switch (id)
            {
                case 14: return AttackAnim.Shoot;
                case 6: case 15: return AttackAnim.Thrust;
                default: return AttackAnim.Slash;
            }
        }

        /// <summary>Slot de equipamento que o item ocupa ("Weapon"/"Armor"/"Ring"/null).</summary>
        public static string EquipSlotOf(uint id)
        {
            // Escudo (7) uses the Armor slot, so it can't be worn together with an armor. Amuleto
            // (19) uses the Ring slot.
            switch (id)
            {
                case 3: case 6: case 12: case 13: case 14: case 15: return "Weapon";
                case 4: case 7: case 16: case 17: case 18: return "Armor";
                case 5: case 19: case 20: return "Ring";
                default: return null;
            }
        }

        // Ícone por item: célula (col, row) do atlas de ícones.
        public static (int col, int row) IconGridOf(uint id)
        {
            // Unknown ids fall back to cell (12, 0), so IconOf always asks for a grid cell.
            switch (id)
            {
                case 1:  return (15,  9);  // Ouro
                case 2:  return ( 3, 17);  // Poção HP
                case 9:  return (11, 17);  // Poção HP+
                case 8:  return (10,  7);  // Poção MP
                case 10: return ( 9,  7);  // Poção MP+
                case 11: return ( 8,  7);  // Poção Stamina
                case 3:  return ( 1, 90);  // Espada
                case 12: return ( 0, 90);  // Adaga
                case 13: return ( 7, 90);  // Espadão
                case 6:  return ( 3, 93);  // Cajado
                case 15: return ( 1, 93);  // Varinha
                case 14: return (13, 93);  // Arco
                case 7:  return ( 6,132);  // Escudo
                case 4:  return ( 0,120);  // Armadura
                case 16: return ( 2,120);  // Couro
                case 17: return (12,120);  // Placa
                case 18: return ( 0,123);  // Túnica
                case 5:  return (12,128);  // Anel
                case 20: return (13,128);  // Anel da Sorte
                case 19: return ( 0,129);  // Amuleto
                case 21: return (15, 10);  // Gema
                case 22: return (10, 13);  // Metal
                case 23: return (12, 12);  // Escama
                default: return (12,  0);  // Nulo
            }
        }

        public static Sprite IconOf(uint id)
        {
            var (col, row) = IconGridOf(id);
            return ItemIconLibrary.GetByGrid(col, row);
        }
    }
}
