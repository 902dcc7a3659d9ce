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
    /// Melee bonus: a hit landed bare-handed by a full-set Astartes bearer. Scales a fist
    /// hit's blunt damage by AstartesFist percent, adds AstartesFistExtra, and raises its
    /// stagger multiplier to 10.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    public static class AstartesFistPatch
    {
        /// <summary>
        /// Runs on the attacker's client, before vanilla applies the hit.
        /// </summary>
        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || hit.m_skill != Skills.SkillType.Unarmed)
            {
                return;
            }
            // A multiplier of 10 or more marks a hit that was already boosted, which keeps the
            // bonus from being applied twice to the same hit.
            if (hit.m_staggerMultiplier >= 10f)
            {
                return;
            }
            Character attacker = hit.GetAttacker();
            // Only the local player's own hits are boosted, and self-hits are ignored.
            if (attacker == null || attacker != Player.m_localPlayer || attacker == __instance)
            {
                return;
            }
            if (!Astartes.HasSet(attacker))
            {
                return;
            }
            // Example: 20 blunt with AstartesFist 50 and extra 5 gives 20 * 1.5 + 5 = 35.
            hit.m_damage.m_blunt = hit.m_damage.m_blunt * (1f + CorvettePlugin.AstartesFist.Value / 100f) +
                                   CorvettePlugin.AstartesFistExtra.Value;
            hit.m_staggerMultiplier = Mathf.Max(hit.m_staggerMultiplier, 10f);
        }
    }
}
