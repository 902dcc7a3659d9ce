/*
 * Each nested class is a Harmony patch: a prefix that returns false skips the game method and
 * supplies __result itself, while a postfix adjusts the value the game already produced. Every
 * patch first asks ShipWorkshop whether the player is at a workshop (Current, Nearest) or whether
 * the station belongs to one (Of, All), and otherwise leaves the game untouched. StaleStation runs
 * before UpdateStations and DoCrafting, and NoTurn wraps UpdateStations, so a dead station
 * reference is cleared before the rotation is saved. Requirement checks, consumption and the
 * amount colour all go through the workshop's CountAll and Consume rather than the game's own
 * inventory calls.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Corvette;

// Standing at a ship workshop makes it the player's crafting station: it
// opens with the inventory, stands in for any station but the cauldron, and
// recipes count and use their materials through the workshop.
public static class ShipWorkshopPatches
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static class AutoStation
    {
        /// <summary>
        /// Acts only when the inventory opens without a container and no station is attached yet;
        /// the nearest workshop's station, if any, is attached before the inventory shows.
        /// </summary>
        private static void Prefix(Container container)
        {
            if (container != null) return;
            Player player = Player.m_localPlayer;
            if (player == null || player.GetCurrentCraftingStation() != null) return;
            ShipWorkshop workshop = ShipWorkshop.Nearest(player.transform.position);
            if (workshop != null) player.SetCraftingStation(workshop.Station);
        }
    }

    // A destroyed station can linger in the player's station reference.
    // Clear the dead reference and attach to the nearest workshop, if any.
    [HarmonyPatch]
    private static class StaleStation
    {
        /// <summary>
        /// Reading the private field directly gives the raw reference, so a destroyed station can
        /// be told apart from an empty field.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, CraftingStation> Current =
            AccessTools.FieldRefAccess<Player, CraftingStation>("m_currentStation");

        private static IEnumerable<MethodBase> TargetMethods()
        {
            // Patching both methods means neither station updates nor crafting run while the dead
            // reference is still set.
            yield return AccessTools.Method(typeof(Player), "UpdateStations");
            yield return AccessTools.Method(typeof(InventoryGui), "DoCrafting");
        }

        private static void Prefix()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;
            CraftingStation current = Current(player);
            // ReferenceEquals catches a truly empty field, and Unity's bool conversion is false
            // for a destroyed object, so only a non-null but destroyed station gets past this
            // line.
            if (ReferenceEquals(current, null) || current) return;
            // Reset before re-attaching; with no workshop nearby the player is left with no
            // station.
            Current(player) = null;
            ShipWorkshop workshop = ShipWorkshop.Nearest(player.transform.position);
            if (workshop != null && workshop.Station)
                player.SetCraftingStation(workshop.Station);
            CorvettePlugin.Log.LogInfo("Cleared a destroyed crafting station reference" +
                (workshop != null ? " (re-attached to ship workshop)." : "."));
        }
    }

    // Player.UpdateStations may turn the character; the rotation is restored
    // for as long as the player is at a workshop.
    [HarmonyPatch(typeof(Player), "UpdateStations")]
    private static class NoTurn
    {
        /// <summary>
        /// Saves the rotation before the game method runs; Harmony hands __state to the postfix.
        /// </summary>
        private static void Prefix(Player __instance, out Quaternion __state) => __state = __instance.transform.rotation;
        private static void Postfix(Player __instance, Quaternion __state)
        {
            if (ShipWorkshop.Current(__instance) != null) __instance.transform.rotation = __state;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "CanRepair")]
    private static class CanRepairAnything
    {
        /// <summary>
        /// At a workshop, the result depends only on the item's repairable flag and on durability
        /// being below its maximum; away from one, the game's check runs.
        /// </summary>
        private static bool Prefix(ItemDrop.ItemData item, ref bool __result)
        {
            if (item == null || ShipWorkshop.Current(Player.m_localPlayer) == null) return true;
            __result = item.m_shared.m_canBeReparied && item.m_durability < item.GetMaxDurability();
            return false;
        }
    }

    // At a workshop every recipe's station counts as present, except the cauldron.
    [HarmonyPatch(typeof(Player), "RequiredCraftingStation")]
    private static class RequiredStation
    {
        private static bool Prefix(Player __instance, Recipe recipe, ref bool __result)
        {
            if (ShipWorkshop.Current(__instance) == null) return true;
            // The cauldron is matched by its localization token; returning true lets the game's
            // own check decide.
            if (recipe != null && recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == "$piece_cauldron") return true;
            __result = true;
            return false;
        }
    }

    // A workshop's station is at least level 10 and builds within the configured range.
    [HarmonyPatch(typeof(CraftingStation), "GetLevel")]
    private static class StationLevel
    {
        private static void Postfix(CraftingStation __instance, ref int __result)
        {
            // Only raises: a game level below ShipWorkshop.Level is lifted to it, and a higher one
            // is kept.
            if (ShipWorkshop.Of(__instance) != null) __result = Mathf.Max(__result, ShipWorkshop.Level);
        }
    }

    [HarmonyPatch(typeof(CraftingStation), "GetStationBuildRange")]
    private static class StationRange
    {
        private static void Postfix(CraftingStation __instance, ref float __result)
        {
            // Replaces the range outright with the config value, whether it is larger or smaller
            // than the game's.
            if (ShipWorkshop.Of(__instance) != null) __result = CorvettePlugin.WorkshopRange.Value;
        }
    }

    // When no station was found, a workshop within range, measured level
    // with the workshop, serves as the build station.
    [HarmonyPatch(typeof(CraftingStation), "HaveBuildStationInRange")]
    private static class BuildStation
    {
        private static void Postfix(Vector3 point, ref CraftingStation __result)
        {
            // A station the game already found wins, so workshops act only as a fallback.
            if (__result != null) return;
            float range = CorvettePlugin.WorkshopRange.Value;
            foreach (ShipWorkshop workshop in ShipWorkshop.All)
            {
                if (workshop == null || workshop.Station == null) continue;
                Vector3 level = point;
                // Copying the workshop's height makes the test horizontal: a point 5 units to the
                // side and 20 up counts as 5 away.
                level.y = workshop.transform.position.y;
                // The first workshop in All that is in range is used, not the closest, and a point
                // exactly at the range does not count.
                if (Vector3.Distance(workshop.transform.position, level) < range) { __result = workshop.Station; return; }
            }
        }
    }

    [HarmonyPatch(typeof(Player), "HaveRequirementItems")]
    private static class HaveItems
    {
        private static bool Prefix(Player __instance, Recipe piece, bool discover, int qualityLevel, int amount, ref bool __result)
        {
            if (discover) return true;
            ShipWorkshop workshop = ShipWorkshop.Current(__instance);
            if (workshop == null) return true;
            // With one ingredient required, the first requirement that is met succeeds, and
            // otherwise the first unmet one fails; if the loop ends, all-required passes and
            // one-required fails.
            bool only = piece.m_requireOnlyOneIngredient;
            foreach (Piece.Requirement requirement in piece.m_resources)
            {
                if (requirement.m_resItem == null || requirement.m_upgraderResource) continue;
                // Scales by craft count, so 3 per item at amount 2 needs 6; upgrade resources and
                // zero amounts are skipped.
                int need = requirement.GetAmount(qualityLevel) * amount;
                if (need <= 0) continue;
                bool have = workshop.CountAll(__instance, requirement.m_resItem.m_itemData.m_shared.m_name) >= need;
                if (only && have) { __result = true; return false; }
                if (!only && !have) { __result = false; return false; }
            }
            __result = !only; return false;
        }
    }

    [HarmonyPatch(typeof(Player), "ConsumeResources")]
    private static class Consume
    {
        private static bool Prefix(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
        {
            ShipWorkshop workshop = ShipWorkshop.Current(__instance);
            if (workshop == null) return true;
            foreach (Piece.Requirement requirement in requirements)
            {
                if (requirement.m_resItem == null || requirement.m_upgraderResource) continue;
                int amount = requirement.GetAmount(qualityLevel) * multiplier;
                if (amount > 0)
                    workshop.Consume(__instance, requirement.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
            }
            // Skips the game's consumption entirely, so every non-upgrade requirement is taken
            // through the workshop with itemQuality passed on.
            return false;
        }
    }

    // The requirement amount blinks red only when the workshop can't supply it.
    [HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
    private static class RequirementDisplay
    {
        private static void Postfix(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier, bool __result)
        {
            // Leaves rows alone when the game's setup failed, when craft is false or when there is
            // no item.
            if (!__result || !craft || req.m_resItem == null) return;
            ShipWorkshop workshop = ShipWorkshop.Current(player);
            if (workshop == null) return;
            Transform amountTransform = elementRoot.Find("res_amount");
            TMP_Text amountText = amountTransform ? amountTransform.GetComponent<TMP_Text>() : null;
            if (amountText == null) return;
            int need = req.GetAmount(quality) * craftMultiplier;
            int have = workshop.CountAll(player, req.m_resItem.m_itemData.m_shared.m_name);
            // Overwrites the game's colour: white when the workshop total covers the need or the
            // no-craft-cost key is set, otherwise sin(time*10) switches between red and white
            // about every 0.31 seconds.
            amountText.color = have >= need || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)
                ? Color.white : (Mathf.Sin(Time.time * 10f) > 0f ? Color.red : Color.white);
        }
    }
}
