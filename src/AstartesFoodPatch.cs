using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Health and stamina bonus: the set counts as always-on food, read by every vanilla
    /// GetMaxHealth/GetMaxStamina calculation. Does nothing without the set.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    public static class AstartesFoodPatch
    {
        /// <summary>
        /// Postfix adds onto whatever the vanilla totals already were.
        /// </summary>
        private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
        {
            if (!Astartes.HasSet(__instance))
            {
                return;
            }
            bool gold = Custodes.HasSet(__instance);
            // The Custodes values replace the Astartes ones rather than stacking with them.
            hp += gold ? CorvettePlugin.CustodesHealth.Value : CorvettePlugin.AstartesHealth.Value;
            stamina += gold ? CorvettePlugin.CustodesStamina.Value : CorvettePlugin.AstartesStamina.Value;
            // Eitr uses the Astartes value for both sets.
            eitr += CorvettePlugin.AstartesEitr.Value;
        }
    }
}
