using System.Collections.Generic;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// The industry: four smelter-type stations cloned from vanilla ones with their own inputs,
    /// fuel and product (tar refinery, sulfur kiln, gelatin furnace, metallurgy furnace), the
    /// gelatin they render, and the bolter shells made from metal, tar and sulfur at the forge.
    /// The metallurgy furnace's output is MetalFurnaceSpawnPatch's; gelatin standing in for resin
    /// is ResinSubstitute's.
    /// </summary>
    public static class Industry
    {
        public const string GelatinName = "OBLEFEN_Gelatin";
        private const string SulfurName = "SulfurStone";

        /// <summary>The metals a recipe can be reclaimed into and shells are made of, cheapest first.</summary>
        private static readonly string[] Metals = { "Copper", "Tin", "Bronze", "Iron", "Silver", "BlackMetal", "FlametalNew" };

        private static readonly string[] PlantWords = { "wood", "log", "bark", "berr", "mushroom", "carrot", "turnip", "onion", "barley", "flax", "seed", "cone", "acorn", "thistle", "dandelion", "root", "sap" };
        private static readonly string[] AnimalWords = { "meat", "hide", "pelt", "leather", "bone", "scale", "feather", "fish", "chitin", "carapace", "entrails", "bloodbag", "necktail", "egg" };

        /// <summary>Item prefab name to its main metal and the metal per item at 100 percent.</summary>
        private static readonly Dictionary<string, KeyValuePair<string, float>> s_returns = new Dictionary<string, KeyValuePair<string, float>>();

        /// <summary>Marks the smelters built here.</summary>
        public class IndustryTable : MonoBehaviour
        {
        }

        public static void Create(ManualLogSource log)
        {
            // Gelatin has no recipe: only the gelatin furnace makes it.
            CustomItem gelatin = new CustomItem(GelatinName, "Resin", new ItemConfig
            {
                Name = "$item_oblefen_gelatin",
                Description = "$item_oblefen_gelatin_desc",
            });
            ItemManager.Instance.AddItem(gelatin);

            List<ItemDrop> plants = new List<ItemDrop>();
            List<ItemDrop> animals = new List<ItemDrop>();
            foreach (GameObject go in ObjectDB.instance.m_items)
            {
                ItemDrop drop = go ? go.GetComponent<ItemDrop>() : null;
                if (drop == null) continue;
                ItemDrop.ItemData.ItemType type = drop.m_itemData.m_shared.m_itemType;
                if (type != ItemDrop.ItemData.ItemType.Material && type != ItemDrop.ItemData.ItemType.Consumable && type != ItemDrop.ItemData.ItemType.Fish) continue;
                if (Matches(go.name, PlantWords)) plants.Add(drop);
                else if (Matches(go.name, AnimalWords)) animals.Add(drop);
            }
            // Foods made only from plants count as plants, dishes of such foods too.
            bool more = true;
            while (more)
            {
                more = false;
                foreach (Recipe r in ObjectDB.instance.m_recipes)
                {
                    if (r == null || r.m_item == null || plants.Contains(r.m_item) || r.m_resources.Length == 0
                        || r.m_item.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) continue;
                    bool plant = true;
                    foreach (Piece.Requirement q in r.m_resources) plant &= q.m_resItem != null && plants.Contains(q.m_resItem);
                    if (!plant) continue;
                    plants.Add(r.m_item);
                    more = true;
                }
            }

            // Metal materials and composites (not equipment) give back the recipe's main metal,
            // the one it takes most of, per item made.
            List<Smelter.ItemConversion> metals = new List<Smelter.ItemConversion>();
            foreach (Recipe r in ObjectDB.instance.m_recipes)
            {
                if (r == null || r.m_item == null || r.m_amount <= 0 || s_returns.ContainsKey(r.m_item.name)
                    || r.m_item.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Material) continue;
                Piece.Requirement main = null;
                foreach (Piece.Requirement q in r.m_resources)
                    if (q.m_resItem != null && System.Array.IndexOf(Metals, q.m_resItem.name) >= 0 && (main == null || q.m_amount > main.m_amount)) main = q;
                if (main == null) continue;
                s_returns[r.m_item.name] = new KeyValuePair<string, float>(main.m_resItem.name, (float)main.m_amount / r.m_amount);
                metals.Add(new Smelter.ItemConversion { m_from = r.m_item, m_to = main.m_resItem });
            }

            int n = 0;
            n += Station(log, "OBLEFEN_TarRefinery", "eitrrefinery", "tarrefinery", "$oblefen_refinery_addplant", "Resin",
                Convert(plants, Drop("Tar")), CorvettePlugin.TarRefinerySeconds.Value, new[] { "Stone", "Iron", "SurtlingCore" }, new[] { 30, 5, 2 });
            n += Station(log, "OBLEFEN_SulfurKiln", "smelter", "sulfurkiln", "$oblefen_kiln_additem", "Tar",
                Convert(new List<ItemDrop> { Drop("Ooze"), Drop("Guck"), Drop("Coal") }, Drop(SulfurName)), CorvettePlugin.SulfurKilnSeconds.Value,
                new[] { "Stone", "Copper", "SurtlingCore" }, new[] { 30, 5, 2 });
            n += Station(log, "OBLEFEN_GelatinFurnace", "blastfurnace", "gelatinfurnace", "$oblefen_gelatin_additem", "Coal",
                Convert(animals, gelatin.ItemDrop), CorvettePlugin.GelatinFurnaceSeconds.Value, new[] { "Stone", "Iron", "SurtlingCore" }, new[] { 30, 5, 2 });
            n += Station(log, "OBLEFEN_MetalFurnace", "blastfurnace", "metalfurnace", "$oblefen_furnace_additem", "Tar",
                metals, CorvettePlugin.MetalFurnaceSeconds.Value, new[] { "Stone", "BlackMetal", "SurtlingCore" }, new[] { 30, 5, 5 });

            // Shells: one ingot, one tar and one sulfur at the forge. Bolter shells are crossbow
            // bolts, heavy shells ballista bolts, each on the vanilla bolt of its tier.
            int shells = 0;
            for (int i = 0; i < Metals.Length; i++)
            {
                string key = Metals[i].ToLowerInvariant();
                shells += Shell("OBLEFEN_Bolt_" + Metals[i], i < 3 ? "BoltBone" : i < 5 ? "BoltIron" : i < 6 ? "BoltBlackmetal" : "BoltCarapace",
                    "$item_oblefen_bolt_" + key, Metals[i], CorvettePlugin.BoltAmmoPerMetal.Value);
                shells += Shell("OBLEFEN_HeavyBolt_" + Metals[i], i < 3 ? "TurretBoltWood" : "TurretBolt",
                    "$item_oblefen_heavybolt_" + key, Metals[i], CorvettePlugin.HeavyBoltAmmoPerMetal.Value);
            }
            log.LogInfo("Industry registered: " + n + " stations (" + plants.Count + " plant, " + animals.Count + " animal, " + metals.Count +
                " metal inputs), gelatin and " + shells + " shells.");
        }

        /// <summary>
        /// The metal the metallurgy furnace gives for one of this item, and how much of it:
        /// MetalFurnaceReturnPercent of the recipe's share. False for items it does not take.
        /// </summary>
        public static bool TryMetalReturn(string ore, out string metal, out float amount)
        {
            metal = null;
            amount = 0f;
            if (!s_returns.TryGetValue(ore, out KeyValuePair<string, float> r)) return false;
            metal = r.Key;
            amount = r.Value * CorvettePlugin.MetalFurnaceReturnPercent.Value / 100f;
            return true;
        }

        private static bool Matches(string name, string[] words)
        {
            name = name.ToLowerInvariant();
            foreach (string w in words) if (name.Contains(w)) return true;
            return false;
        }

        private static ItemDrop Drop(string name)
        {
            GameObject go = PrefabManager.Instance.GetPrefab(name);
            return go ? go.GetComponent<ItemDrop>() : null;
        }

        private static List<Smelter.ItemConversion> Convert(List<ItemDrop> from, ItemDrop to)
        {
            List<Smelter.ItemConversion> list = new List<Smelter.ItemConversion>();
            foreach (ItemDrop f in from)
                if (f != null && to != null) list.Add(new Smelter.ItemConversion { m_from = f, m_to = to });
            return list;
        }

        /// <summary>A clone of the vanilla station with these inputs, one fuel per product and these seconds per product.</summary>
        private static int Station(ManualLogSource log, string name, string baseName, string key, string addTooltip, string fuel,
            List<Smelter.ItemConversion> conversions, float seconds, string[] reqItems, int[] reqAmounts)
        {
            ItemDrop fuelDrop = Drop(fuel);
            if (PrefabManager.Instance.GetPrefab(baseName) == null || fuelDrop == null)
            {
                log.LogWarning(name + " not registered (" + baseName + " or " + fuel + " missing).");
                return 0;
            }
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(name, baseName);
            Smelter smelter = prefab.GetComponent<Smelter>();
            smelter.m_name = "$piece_oblefen_" + key;
            smelter.m_addOreTooltip = addTooltip;
            smelter.m_fuelItem = fuelDrop;
            smelter.m_fuelPerProduct = 1;
            smelter.m_secPerProduct = seconds;
            smelter.m_conversion = conversions;
            prefab.AddComponent<IndustryTable>();

            RequirementConfig[] requirements = new RequirementConfig[reqItems.Length];
            for (int i = 0; i < reqItems.Length; i++) requirements[i] = new RequirementConfig(reqItems[i], reqAmounts[i], 0, true);
            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
            {
                Name = "$piece_oblefen_" + key,
                Description = "$piece_oblefen_" + key + "_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Crafting,
                CraftingStation = CraftingStations.Workbench,
                Requirements = requirements
            }));
            return 1;
        }

        private static int Shell(string name, string baseName, string token, string metal, int amount)
        {
            if (PrefabManager.Instance.GetPrefab(baseName) == null) return 0;
            ItemManager.Instance.AddItem(new CustomItem(name, baseName, new ItemConfig
            {
                Name = token,
                Description = token + "_desc",
                Amount = amount,
                CraftingStation = CraftingStations.Forge,
                Requirements = new[]
                {
                    new RequirementConfig(metal, 1, 0, true),
                    new RequirementConfig("Tar", 1, 0, true),
                    new RequirementConfig(SulfurName, 1, 0, true),
                }
            }));
            return 1;
        }
    }
}
