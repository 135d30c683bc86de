/*
 * Describes a character's look layer by layer. PaperDoll turns these codes and byte color variants
 * into sheet names such as char_a_p1_0bas_humn_v01, and the static factories supply player, enemy
 * and NPC looks.
 */
using System;

namespace MMORPG.Game.Animation
{
    /// <summary>What a paper doll shows on each of its layers.</summary>
    [Serializable]
    public struct VisualConfig
    {
        /// <summary>
        /// Formatted as a two-digit variant, so 1 becomes v01 in the body sheet name.
        /// </summary>
        public byte Skin;
        /// <summary>
        /// Null or empty falls back to humn when the body sheet name is built.
        /// </summary>
        public string SkinRace;
        /// <summary>
        /// Null or empty leaves the outfit layer blank; Hair follows the same rule.
        /// </summary>
        public string Outfit;
        public byte OutfitColor;
        public string Hair;
        public byte HairColor;
        public LayerOption Hat;
        public LayerOption Overlay;
        public LayerOption WeaponA;
        public LayerOption WeaponB;

        /// <summary>
        /// A property, so each read builds a fresh copy that callers may change freely.
        /// </summary>
        public static VisualConfig Default => new VisualConfig
        {
            Skin = 1,
            SkinRace = "humn",
            Outfit = "fstr",
            OutfitColor = 1,
            Hair = "dap1",
            HairColor = 1,
            Hat = LayerOption.None,
            Overlay = LayerOption.None,
            WeaponA = LayerOption.None,
            WeaponB = LayerOption.None,
        };

        /// <summary>
        /// One color picks both the body variant and the overlay variant; outfit and hair stay
        /// blank.
        /// </summary>
        public static VisualConfig DemonEnemy(byte color = 1) => new VisualConfig
        {
            Skin = color,
            SkinRace = "demn",
            Outfit = null,
            OutfitColor = 0,
            Hair = null,
            HairColor = 0,
            Hat = LayerOption.None,
            Overlay = LayerOption.Of("demn", color),
            WeaponA = LayerOption.None,
            WeaponB = LayerOption.None,
        };

        /// <summary>
        /// WeaponA only shows on combat pages or during the enemy melee swing.
        /// </summary>
        public static VisualConfig GoblinEnemy(byte color = 1) => new VisualConfig
        {
            Skin = color,
            SkinRace = "gbln",
            Outfit = null,
            OutfitColor = 0,
            Hair = null,
            HairColor = 0,
            Hat = LayerOption.None,
            Overlay = LayerOption.Of("gbln", color),
            WeaponA = LayerOption.Of("mc01", 1),
            WeaponB = LayerOption.None,
        };

        /// <summary>Human NPC looks by preset number; unknown presets fall back to a plain look.</summary>
        public static VisualConfig NpcPreset(byte preset)
        {
            // Presets 7 to 255 hit default, which matches preset 0 except for skin tone 1.
            switch (preset)
            {
                case 0: return Make("fstr", 1, "dap1", 2, 3);
                case 1: return Make("pfpn", 3, "pon1", 5, 2);
                case 2: return Make("bksm", 1, "flat", 1, 4);
                case 3: return Make("angl", 4, "bob2", 8, 1);
                case 4: return Make("pfdr", 2, "dap1", 6, 3);
                case 5: return Make("alch", 1, "bob1", 9, 5);
                case 6: return Make("bksm", 5, "spk2", 4, 2);
                default: return Make("fstr", 1, "dap1", 2, 1);
            }
        }

        /// <summary>
        /// Skin tone comes last: Make("fstr", 1, "dap1", 2, 3) gives outfit color 1, hair color 2
        /// and body variant v03.
        /// </summary>
        private static VisualConfig Make(string outfit, byte outfitColor, string hair, byte hairColor, byte skinTone) => new VisualConfig
        {
            Skin = skinTone,
            SkinRace = "humn",
            Outfit = outfit,
            OutfitColor = outfitColor,
            Hair = hair,
            HairColor = hairColor,
            Hat = LayerOption.None,
            Overlay = LayerOption.None,
            WeaponA = LayerOption.None,
            WeaponB = LayerOption.None,
        };

        /// <summary>An optional layer: sheet code and color variant.</summary>
        [Serializable]
        public struct LayerOption
        {
            /// <summary>
            /// When false the layer draws nothing, whatever Code and Color hold.
            /// </summary>
            public bool HasValue;
            public string Code;
            public byte Color;

            public static LayerOption None => default;

            public static LayerOption Of(string code, byte color) => new LayerOption
            {
                HasValue = true,
                Code = code,
                Color = color,
            };
        }
    }
}
