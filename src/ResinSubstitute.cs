/*
 * Makes vanilla resin and the gelatin item interchangeable wherever an inventory or a smelter
 * checks for one of them. The smelter patches use the other half of the pair only when the vanilla
 * lookup finds nothing, so a smelter set up for one item also accepts, finds and converts the
 * other. The inventory patches make HaveItem and CountItems treat both items as one, and
 * RemoveItem takes from the requested item first and from the other for the rest. These patches
 * call the patched methods again for the other name, and the shared s_busy flag stops those inner
 * calls from pairing again.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Corvette
{
    /// <summary>
    /// The pair is matched by name token in inventory checks and by prefab name in smelter lookups,
    /// so each pair has its own helper.
    /// </summary>
    public static class ResinSubstitute
    {
        public const string ResinToken = "$item_resin";
        public const string GelatinToken = "$item_oblefen_gelatin";

        // suppresses the extra-ingredient logic while we count / remove things ourselves
        private static bool s_busy;

        // the alternative this word is interchangeable with, or null if there isn't one
        public static string Alt(string name)
        {
            if (name == ResinToken) return GelatinToken;
            if (name == GelatinToken) return ResinToken;
            return null;
        }

        // same idea for a prefab name: a recipe or converter may be keyed on either one of the pair
        public static string AltPrefab(string prefab)
        {
            if (prefab == "Resin") return "OBLEFEN_Gelatin";
            if (prefab == "OBLEFEN_Gelatin") return "Resin";
            return null;
        }

        // the conversion on a smelter that uses this prefab, or null
        private static Smelter.ItemConversion FindConversion(Smelter sm, string prefab)
        {
            // Returns the first conversion whose source prefab matches; conversions with no source
            // item are skipped.
            foreach (Smelter.ItemConversion c in sm.m_conversion)
                if (c.m_from != null && c.m_from.gameObject.name == prefab) return c;
            return null;
        }

        // how many items with this name token the inventory holds, at one quality or (below zero) any
        private static int RawCount(Inventory inv, string token, int quality)
        {
            int n = 0;
            // Stacks are summed, so two stacks of 30 and 20 give 50; this reads the inventory
            // directly and never goes through the patched CountItems.
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
                if (item != null && item.m_shared != null && item.m_shared.m_name == token)
                    if (quality < 0 || item.m_quality == quality) n += item.m_stack;
            return n;
        }

        // a smelter that takes one half of the pair also takes the other
        [HarmonyPatch(typeof(Smelter), "IsItemAllowed", new Type[] { typeof(string) })]
        public static class SmelterAllowedPatch
        {
            private static void Postfix(Smelter __instance, string itemName, ref bool __result)
            {
                // Only a refusal is widened: if vanilla already allows the item, the result stays
                // as it is.
                if (__result) return;
                // For example, "OBLEFEN_Gelatin" maps to "Resin", and the smelter then allows
                // gelatin if it has a conversion from resin.
                string alt = AltPrefab(itemName);
                if (alt != null && FindConversion(__instance, alt) != null) __result = true;
            }
        }

        // nothing cookable found: offer the other half of a pair the smelter takes
        [HarmonyPatch(typeof(Smelter), "FindCookableItem")]
        public static class SmelterFindPatch
        {
            private static void Postfix(Smelter __instance, Inventory inventory, ref ItemDrop.ItemData __result)
            {
                if (__result != null || inventory == null) return;
                // Runs only when vanilla found nothing to cook; conversions are tried in their
                // listed order, and the first one whose source has a partner in the inventory
                // wins.
                foreach (Smelter.ItemConversion c in __instance.m_conversion)
                {
                    if (c.m_from == null) continue;
                    string alt = Alt(c.m_from.m_itemData.m_shared.m_name);
                    if (alt == null) continue;
                    // Returns the partner item itself, so the item that actually gets used is the
                    // substitute.
                    ItemDrop.ItemData item = inventory.GetItem(alt);
                    if (item != null) { __result = item; return; }
                }
            }
        }

        // the other half of the pair converts like the one the smelter knows
        [HarmonyPatch(typeof(Smelter), "GetItemConversion")]
        public static class SmelterConversionPatch
        {
            private static void Postfix(Smelter __instance, string itemName, ref Smelter.ItemConversion __result)
            {
                if (__result != null) return;
                string alt = AltPrefab(itemName);
                // Hands back the resin conversion for gelatin (or the other way round), so the
                // substitute produces the same output.
                if (alt != null) __result = FindConversion(__instance, alt);
            }
        }

        [HarmonyPatch(typeof(Smelter), "OnAddOre")]
        public static class SmelterOreLogPatch
        {
            private static void Prefix(Smelter __instance, Humanoid user, ItemDrop.ItemData item)
            {
                // Logs only on smelters that also carry an IndustryTable, and runs as a prefix so
                // the counts are from before the item goes in.
                if (__instance == null || __instance.GetComponent<Industry.IndustryTable>() == null || user == null) return;
                Inventory inv = user.GetInventory();
                CorvettePlugin.Log.LogInfo("[Industry] AddOre on " + __instance.name +
                    ": item=" + (item != null ? item.m_dropPrefab?.name + "/" + item.m_shared.m_name : "null") +
                    " conversions=" + __instance.m_conversion.Count +
                    " resin=" + RawCount(inv, ResinToken, -1) + " gelatin=" + RawCount(inv, GelatinToken, -1) +
                    " gelatinAllowed=" + (FindConversion(__instance, "OBLEFEN_Gelatin") != null));
            }
        }

        [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
        public static class SmelterFuelLogPatch
        {
            private static void Prefix(Smelter __instance, Humanoid user, ItemDrop.ItemData item)
            {
                if (__instance == null || __instance.GetComponent<Industry.IndustryTable>() == null || user == null ||
                    __instance.m_fuelItem == null) return;
                Inventory inv = user.GetInventory();
                string fuelName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
                CorvettePlugin.Log.LogInfo("[Industry] AddFuel on " + __instance.name +
                    ": fuel=" + fuelName + " item=" + (item != null ? item.m_shared.m_name : "null") +
                    " resin=" + RawCount(inv, ResinToken, -1) + " gelatin=" + RawCount(inv, GelatinToken, -1) +
                    " HaveItem=" + inv.HaveItem(fuelName, true));
            }
        }

        // either half of the pair counts as having the item
        [HarmonyPatch(typeof(Inventory), "HaveItem", new Type[] { typeof(string), typeof(bool) })]
        public static class HaveItemPatch
        {
            private static void Postfix(Inventory __instance, string name, bool matchWorldLevel, ref bool __result)
            {
                // Only a false result is retried; s_busy also stops the inner call for the other
                // name from retrying the original name, which would recurse without end.
                if (__result || s_busy) return;
                string alt = Alt(name);
                if (alt == null) return;
                s_busy = true;
                try { __result = __instance.HaveItem(alt, matchWorldLevel); }
                finally { s_busy = false; }
            }
        }

        [HarmonyPatch(typeof(Inventory), "CountItems", new Type[] { typeof(string), typeof(int), typeof(bool) })]
        public static class CountItemsPatch
        {
            private static void Postfix(Inventory __instance, string name, int quality, bool matchWorldLevel, ref int __result)
            {
                // Without the flag, the inner count for the other name would add the original name
                // back and keep recursing.
                if (s_busy) return;
                string alt = Alt(name);
                if (alt == null) return;
                s_busy = true;
                // Adds the other item's count to the vanilla result, so 3 resin and 4 gelatin
                // count as 7 for either name.
                try { __result += __instance.CountItems(alt, quality, matchWorldLevel); }
                finally { s_busy = false; }
            }
        }

        // take what there is of the one asked for first, and the rest from the other half of the pair
        [HarmonyPatch(typeof(Inventory), "RemoveItem", new Type[] { typeof(string), typeof(int), typeof(int), typeof(bool) })]
        public static class RemoveItemPatch
        {
            private static bool Prefix(Inventory __instance, string name, int amount, int itemQuality, bool worldLevelBased)
            {
                // Inner calls made by this prefix run unchanged.
                if (s_busy || amount <= 0) return true;
                string alt = Alt(name);
                if (alt == null) return true;
                int have = RawCount(__instance, name, itemQuality);
                // With enough of the requested item, vanilla removes it alone and the other half
                // of the pair is not touched.
                if (have >= amount) return true;
                s_busy = true;
                // For example, asking for 5 resin while holding 2 removes the 2 resin and then 3
                // gelatin.
                try { if (have > 0) __instance.RemoveItem(name, have, itemQuality, worldLevelBased); __instance.RemoveItem(alt, amount - have, itemQuality, worldLevelBased); }
                finally { s_busy = false; }
                // Skips the vanilla removal, because both parts were already taken above.
                return false;
            }
        }
    }
}
