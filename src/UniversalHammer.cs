/*
 * Builds and maintains one shared piece table for a custom hammer item. Create clones the vanilla
 * hammer's table, seeds it with the vanilla pieces, and registers a hammer item whose build pieces
 * point at that table. Refresh later refills the table from every item in the database. Using
 * tells whether a player's current build tool is that table. Create must run first, because Using
 * and Refresh do nothing while Table is null.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    // A hammer that builds with *everything*: every item's piece table merged into one shared table that
    // the hammer carries. While it is the active build tool, placement consumes no resources, requirements
    // report satisfied (DLC pieces excepted), pieces can be removed anywhere and repairs need no station.
    public static class UniversalHammer
    {
        public const string ItemName = "OBLEFEN_UniversalHammer";
        public const string Token = "$item_oblefen_unihammer";
        public const string TableName = "_OBLEFEN_UniversalPieceTable";
        public static PieceTable Table;

        public static void Create(ManualLogSource log)
        {
            GameObject vanillaHammer = PrefabManager.Instance.GetPrefab("Hammer");
            ItemDrop vanilla = vanillaHammer ? vanillaHammer.GetComponent<ItemDrop>() : null;
            PieceTable vanillaTable = vanilla ? vanilla.m_itemData.m_shared.m_buildPieces : null;
            // If the vanilla prefab or its table is missing, Table stays null and the hammer stays
            // inert.
            if (vanillaTable == null)
            {
                log.LogWarning("Universal hammer not registered (Hammer piece table missing).");
                return;
            }
            Table = PrefabManager.Instance.CreateClonedPrefab(TableName, vanillaTable.gameObject).GetComponent<PieceTable>();
            // A fresh list, so later merges never write into the vanilla table's own list.
            Table.m_pieces = new List<GameObject>(vanillaTable.m_pieces);
            Table.m_canRemovePieces = true;

            CustomItem hammer = new CustomItem(ItemName, "Hammer", new ItemConfig
            {
                Name = Token,
                Description = "$item_oblefen_unihammer_desc",
                Amount = 1,
                CraftingStation = CraftingStations.Workbench,
                Requirements = new[] { new RequirementConfig("Wood", 5, 0, true), new RequirementConfig("Stone", 5, 0, true) }
            });
            ItemDrop.ItemData.SharedData s = hammer.ItemDrop.m_itemData.m_shared;
            s.m_buildPieces = Table;
            s.m_useDurability = false;
            s.m_maxQuality = 1;
            ItemManager.Instance.AddItem(hammer);
            log.LogInfo("Universal hammer registered.");
        }

        public static bool Using(Player p) =>
            p != null && Table != null && p.GetBuildTool() == Table;

        /// <summary>
        /// The starting values let the first call always pass the throttle, because an item count
        /// is never -1.
        /// </summary>
        static float s_lastRefresh = -100f;
        static int s_lastItemCount = -1;

        // Merging walks every item in the database, so it is redone only when the item count has
        // changed or two minutes have passed since the last merge.
        public static void Refresh()
        {
            if (Table == null || ObjectDB.instance == null) return;
            int itemCount = ObjectDB.instance.m_items.Count;
            // For example, with the same count and 60 seconds elapsed the merge is skipped; if the
            // count goes from 500 to 510, the merge runs at once.
            if (itemCount == s_lastItemCount && Time.time - s_lastRefresh < 120f) return;
            s_lastItemCount = itemCount;
            s_lastRefresh = Time.time;
            Watchdog.Crumb("hammer.refresh");

            HashSet<GameObject> seen = new HashSet<GameObject>();
            List<GameObject> merged = new List<GameObject>();
            void Add(PieceTable t)
            {
                // Skipping Table keeps the merged table from feeding back into itself.
                if (t == null || t == Table) return;
                foreach (GameObject g in t.m_pieces)
                    if (g != null && seen.Add(g)) merged.Add(g);
            }
            // The base hammer goes first, so its pieces lead the list.
            GameObject baseHammer = ObjectDB.instance.GetItemPrefab("Hammer");
            if (baseHammer)
                Add(baseHammer.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces);
            foreach (GameObject go in ObjectDB.instance.m_items)
            {
                ItemDrop drop = go ? go.GetComponent<ItemDrop>() : null;
                // The universal hammer is skipped by its name token.
                if (drop == null || drop.m_itemData.m_shared.m_name == Token) continue;
                Add(drop.m_itemData.m_shared.m_buildPieces);
            }
            // The whole list is replaced, so pieces no longer offered by any item drop out.
            Table.m_pieces = merged;
            CorvettePlugin.Log.LogInfo("Universal hammer: merged " + merged.Count + " pieces from " + ObjectDB.instance.m_items.Count + " items.");
        }
    }
}
