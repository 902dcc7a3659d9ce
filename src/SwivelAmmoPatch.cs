using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Swivel guns fired by a player run on eitr: each eitr buys a number of shots, and every burst
    /// spends the weapon's shot cost. The shot count is kept in the weapon item's custom data.
    /// A dry gun without eitr refuses to fire and tells the gunner why.
    /// </summary>
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    public static class SwivelAmmoPatch
    {
        static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> Weapon = AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
        static readonly AccessTools.FieldRef<Attack, Humanoid> Character = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");

        private const string ShotsKey = "oblefen_shots";   // weapon m_customData
        private static float s_lastMessage;

        /// <summary>True lets the burst go; false blocks it when the gun is dry and no eitr is at hand.</summary>
        private static bool Prefix(Attack __instance)
        {
            var weapon = Weapon(__instance);
            var who = Character(__instance);
            if (weapon == null || who == null || !CorvettePlugin.SwivelAmmoWeapons.Contains(weapon.m_shared.m_name)) return true;
            if (!who.IsPlayer()) return true;   // non-players fire freely
            // A weapon with zero or negative cost fires without using shots.
            int cost = SpearFx.ShotCost(weapon);
            if (cost <= 0) return true;

            int shots = 0;
            // A missing or unparsable value counts as zero shots.
            if (weapon.m_customData != null && weapon.m_customData.TryGetValue(ShotsKey, out string raw)) int.TryParse(raw, out shots);

            if (shots < cost)
            {
                // Dry: try to pull an eitr from storage first.
                var inv = who.GetInventory();
                // Storage is searched only when the inventory holds no eitr at all.
                if (inv != null && !inv.HaveItem("$item_eitr"))
                    JumpPackUser.PullFromStore(who as Player, i => i.m_shared.m_name == "$item_eitr", 1);
                if (inv == null || !inv.HaveItem("$item_eitr"))
                {
                    // The no-eitr message repeats at most once a second across all swivels.
                    if (Time.time - s_lastMessage > 1f)
                    {
                        s_lastMessage = Time.time;
                        who.Message(MessageHud.MessageType.Center, "$msg_donthaveany $item_eitr");
                    }
                    return false;   // no shot
                }
                inv.RemoveItem("$item_eitr", 1);
                // One eitr buys the configured number of shots, and is taken only when the stored
                // shots fall short of one burst's cost.
                shots += CorvettePlugin.SwivelShotsPerEitr.Value;
                who.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_swivel_reload") + " " + shots);
            }
            // The cost is taken right after a refill, so with 10 shots per eitr and cost 3 the
            // store drops from 0 to 7.
            shots -= cost;
            if (weapon.m_customData == null) weapon.m_customData = new Dictionary<string, string>();
            weapon.m_customData[ShotsKey] = shots.ToString();
            return true;
        }

        /// <summary>Credits <c>n</c> shots to a swivel, capped at three eitr's worth.</summary>
        public static void AddShots(ItemDrop.ItemData weapon, int n)
        {
            if (weapon == null || n <= 0) return;
            int shots = 0;
            if (weapon.m_customData != null && weapon.m_customData.TryGetValue(ShotsKey, out string raw)) int.TryParse(raw, out shots);
            // Holds at most three eitr's worth: with 10 per eitr, 25 stored plus 10 caps at 30.
            shots = Mathf.Min(shots + n, CorvettePlugin.SwivelShotsPerEitr.Value * 3);
            if (weapon.m_customData == null) weapon.m_customData = new Dictionary<string, string>();
            weapon.m_customData[ShotsKey] = shots.ToString();
        }
    }
}
