/*
 * Static tables for the plugin: prefab name lists grouped into armour sets and weapons, boost and
 * weapon-effect keys, sets of weapon name tokens, stone prefab names, colour constants with a
 * material map keyed by colour, and ArmorSetSpec, which gathers everything that describes one
 * craftable armour set.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;


namespace Corvette
{
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        private static readonly Color AstartesBlue = new Color(0.13f, 0.22f, 0.62f);
        /// <summary>
        /// Keyed by exact Color value, so tints that differ only slightly get separate entries.
        /// </summary>
        private static readonly Dictionary<Color, Material> s_ultraTints = new Dictionary<Color, Material>();

        /// <summary>
        /// Each inner array lists a helmet, chest and legs prefab name, in that order.
        /// </summary>
        public static readonly string[][] BossSets =
        {
            new[] { "HelmetBronze", "ArmorBronzeChest", "ArmorBronzeLegs" },
            new[] { "HelmetIron", "ArmorIronChest", "ArmorIronLegs" },
            new[] { "HelmetDrake", "ArmorWolfChest", "ArmorWolfLegs" },
            new[] { "HelmetPadded", "ArmorPaddedCuirass", "ArmorPaddedGreaves" },
            new[] { "HelmetCarapace", "ArmorCarapaceChest", "ArmorCarapaceLegs" },
            new[] { "HelmetFlametal", "ArmorFlametalChest", "ArmorFlametalLegs" },
        };

        public static readonly string[] BossWeapons =
        {
            "SwordIron", "AxeIron", "MaceSilver", "SwordBlackmetal", "AxeBlackMetal",
            "SledgeIron", "SpearCarapace", "SwordMistwalker", "BowSpineSnap", "CrossbowArbalest",
        };

        public static readonly string[] BossBoosts = { "vitality", "stamina", "power", "skills", "resist" };
        public static readonly string[] WeaponEffects = { "Burning", "Frost", "Poison", "Lightning" };

        private static readonly List<string> s_bossArmor = new List<string>();
        private static readonly List<string> s_bossWeapon = new List<string>();

        public static readonly HashSet<string> SuperWeapons = new HashSet<string>();

        /// <summary>
        /// Entries are $-prefixed item name tokens, not prefab names.
        /// </summary>
        public static readonly HashSet<string> ClickFireWeapons = new HashSet<string>
        {
            "$item_oblefen_swivelhand",
            "$item_oblefen_staffearth",
            "$item_oblefen_bolter",
            "$item_oblefen_custodesspear",
        };

        /// <summary>
        /// Both entries also appear in ClickFireWeapons.
        /// </summary>
        public static readonly HashSet<string> SwivelAmmoWeapons = new HashSet<string>
        {
            "$item_oblefen_swivelhand",
            "$item_oblefen_custodesspear",
        };

        /// <summary>
        /// A new Stopwatch is not running until it is started.
        /// </summary>
        private static readonly System.Diagnostics.Stopwatch s_registerClock = new System.Diagnostics.Stopwatch();

        private static readonly Color CustodesGold = new Color(0.86f, 0.62f, 0.18f);

        public static readonly string[] StoneNames = { "OBLEFEN_StoneRough", "OBLEFEN_StoneFine", "OBLEFEN_StonePerfect" };

        /// <summary>Describes one craftable armor set: its pieces, mesh, tint, armor scaling, set effect and recipes.</summary>
        public class ArmorSetSpec
        {
            public string Key;
            public string HelmetName;
            public string ChestName;
            public string LegsName;
            public string SetName;
            public string Mesh;
            public Color Tint;
            public float ArmorMult;
            /// <summary>
            /// The status effect tied to wearing the full set.
            /// </summary>
            public StatusEffect Set;
            /// <summary>
            /// Each piece has its own recipe requirement list.
            /// </summary>
            public RequirementConfig[] HelmetReq;
            public RequirementConfig[] ChestReq;
            public RequirementConfig[] LegsReq;
            public bool Paintable;
        }
    }
}
