/*
 * After each Attack.OnAttackTrigger, passes the local player's attacking weapon to
 * HoldCombat.OnAttackTrigger, which may run a pending spin or slam.
 */
using HarmonyLib;
using UnityEngine;

namespace Corvette;

[HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
public static class HoldCombatTriggerPatch
{
    private static void Postfix(Attack __instance)
    {
        Player player = Character(__instance) as Player;
        if (player == null || player != Player.m_localPlayer)
        {
            return;
        }

        HoldCombat.OnAttackTrigger(player, Weapon(__instance));
    }

    /// <summary>
    /// Private fields of Attack, read through Harmony field refs.
    /// </summary>
    private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> Weapon = AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
    private static readonly AccessTools.FieldRef<Attack, Humanoid> Character = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
}
