/*
 * When Player.UpdateKnownRecipesList finishes, a postfix checks whether the player's known
 * materials include any trigger item's shared name. If so, it adds the listed recipes and pieces
 * through Player's private add methods, found by reflection, or writes straight into the
 * known-recipes set when a method is missing. The trigger set is built once from ObjectDB and then
 * cached, and the last player found fully unlocked is skipped on later calls.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Grants the port gear recipes and pieces once the player knows any flametal equipment or Ashlands weapon
    // (Harmony on Player.UpdateKnownRecipesList).
    public static class FlametalUnlock
    {
        // Weapons, shields, armour, tools and trinkets.
        private static bool IsEquipment(ItemDrop.ItemData.ItemType t)
        {
            switch (t)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Tool:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Trinket:
                    return true;
                default:
                    return false;
            }
        }

        private static HashSet<string> s_triggerTokens;

        // The item names that trigger the unlock: flametal equipment and the Ashlands weapons.
        private static HashSet<string> Triggers()
        {
            // Returns null until ObjectDB exists, so Apply waits; after the first build the cached
            // set is used for good.
            if (s_triggerTokens != null || ObjectDB.instance == null) return s_triggerTokens;
            var tokens = new HashSet<string>();
            foreach (var prefab in ObjectDB.instance.m_items)
            {
                ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null) continue;
                // && binds tighter than ||: a prefab qualifies as equipment whose name contains
                // Flametal, or as a name in AshlandsGear. The token stored is the item's shared
                // name, which is what m_knownMaterial holds.
                if (prefab.name.IndexOf("Flametal", System.StringComparison.OrdinalIgnoreCase) >= 0 && IsEquipment(drop.m_itemData.m_shared.m_itemType)
                    || System.Array.IndexOf(AshlandsGear, prefab.name) >= 0)
                    tokens.Add(drop.m_itemData.m_shared.m_name);
            }
            s_triggerTokens = tokens;
            CorvettePlugin.Log.LogInfo("Flametal unlock: " + tokens.Count + " trigger items.");
            return s_triggerTokens;
        }

        private static readonly string[] AshlandsGear = { "SwordNiedhogg", "AxeJotunBane", "FistFenrirClaw", "SpearSplitner", "BowAshlands",
            "CrossbowRipper", "AtgeirAshlands", "MaceEldner", "AxeBerzerkr" };

        public static readonly string[] Unlocked = { "OBLEFEN_AstartesHelmet", "OBLEFEN_AstartesChest", "OBLEFEN_AstartesLegs", "OBLEFEN_CustodesHelmet", "OBLEFEN_CustodesChest", "OBLEFEN_CustodesLegs", "OBLEFEN_CustodesSpear", "OBLEFEN_ChainAxe", "OBLEFEN_ChainSword", "OBLEFEN_PowerFist", "OBLEFEN_StormShield", "OBLEFEN_StormShieldRelic", "OBLEFEN_Bolter", "OBLEFEN_JumpPack" };
        private static readonly HashSet<string> s_unlockedSet = new HashSet<string>(Unlocked);
        /// <summary>
        /// FieldRefAccess gives direct access to Player's private known-material and known-recipes
        /// sets.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, HashSet<string>> KnownMaterial = AccessTools.FieldRefAccess<Player, HashSet<string>>("m_knownMaterial");
        private static readonly AccessTools.FieldRef<Player, HashSet<string>> KnownRecipes = AccessTools.FieldRefAccess<Player, HashSet<string>>("m_knownRecipes");
        /// <summary>
        /// AccessTools.Method yields null when the method is not found, hence the fallbacks to
        /// writing the set directly.
        /// </summary>
        private static readonly MethodInfo AddKnown = AccessTools.Method(typeof(Player), "AddKnownRecipe");
        private static readonly MethodInfo AddKnownPieceMethod = AccessTools.Method(typeof(Player), "AddKnownPiece");
        private static readonly MethodInfo UpdateAvailablePieces = AccessTools.Method(typeof(Player), "UpdateAvailablePiecesList");
        private static readonly string[] UnlockedPieces = { "OBLEFEN_Dreadnought", "OBLEFEN_Stormraven" };
        /// <summary>
        /// Holds only one player; a new player replaces it once that player is fully unlocked.
        /// </summary>
        private static Player s_doneFor;

        // Grant when the player knows a trigger item; once everything is known, this player is skipped.
        public static void Apply(Player p)
        {
            if (s_doneFor == p) return;
            Watchdog.Crumb("flametal.unlock");
            var tokens = Triggers();
            if (tokens == null || tokens.Count == 0 || ObjectDB.instance == null) return;
            var known = KnownMaterial(p);
            bool knowsTrigger = false;
            // Knowing any single trigger item is enough.
            foreach (var token in tokens) { if (known.Contains(token)) { knowsTrigger = true; break; } }
            if (!knowsTrigger) return;
            var set = KnownRecipes(p);
            bool all = true;
            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe == null || recipe.m_item == null) continue;
                // Recipes are matched by their item's prefab name against Unlocked; the known set
                // is keyed by the shared item name.
                if (!s_unlockedSet.Contains(recipe.m_item.gameObject.name)) continue;
                string name = recipe.m_item.m_itemData.m_shared.m_name;
                if (set.Contains(name)) continue;
                // all is checked after the add, so if the invoke did not record the recipe, the
                // player is not marked done and Apply tries again on the next refresh.
                if (AddKnown != null) AddKnown.Invoke(p, new object[] { recipe }); else set.Add(name);
                all = all && set.Contains(name);
            }
            // Pieces go through AddKnownPiece and then a refresh of the available pieces.
            bool pieceNew = false;
            foreach (var pieceName in UnlockedPieces)
            {
                var pieceGo = Jotunn.Managers.PrefabManager.Instance.GetPrefab(pieceName);
                Piece piece = pieceGo ? pieceGo.GetComponent<Piece>() : null;
                // Pieces are tracked in the same known-recipes set, by piece name.
                if (piece == null || set.Contains(piece.m_name)) continue;
                if (AddKnownPieceMethod != null) AddKnownPieceMethod.Invoke(p, new object[] { piece }); else set.Add(piece.m_name);
                pieceNew = true;
                all = all && set.Contains(piece.m_name);
            }
            // The available-pieces list is refreshed only when a piece was added.
            if (pieceNew && UpdateAvailablePieces != null) UpdateAvailablePieces.Invoke(p, null);
            // A player who already knew everything ends with all still true and is marked done.
            if (all) s_doneFor = p;
        }
    }

    [HarmonyPatch(typeof(Player), "UpdateKnownRecipesList")]
    public static class FlametalUnlockPatch
    {
        private static void Postfix(Player __instance)
        {
            // Exceptions are caught and logged as a warning, so a failure here does not reach
            // UpdateKnownRecipesList's caller.
            try { FlametalUnlock.Apply(__instance); }
            catch (System.Exception e) { CorvettePlugin.Log.LogWarning("Flametal unlock failed: " + e.Message); }
        }
    }
}
