/*
 * Raises every damage type of a hit on a non-player character by AstartesWeaponBoost percent. It
 * applies only when the attacker is a player wearing the set and the current weapon's name is in
 * the list. Example: a bonus of 25 multiplies the damage by 1.25.
 */
using HarmonyLib;

namespace Corvette
{
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    public static class AstartesWeaponBoostPatch
    {
        /// <summary>
        /// Compared with m_shared.m_name, so these are item name tokens, not prefab names.
        /// </summary>
        private static readonly string[] Weapons =
        {
            "$item_oblefen_bolter",
            "$item_oblefen_chainsword",
            "$item_oblefen_chainaxe",
            "$item_oblefen_powerfist",
        };

        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || __instance == null || __instance.IsPlayer())
            {
                return;
            }
            float bonus = CorvettePlugin.AstartesWeaponBoost.Value;
            // Zero or a negative value turns the boost off.
            if (bonus <= 0f)
            {
                return;
            }
            Player p = hit.GetAttacker() as Player;
            if (p == null || !Astartes.HasSet(p))
            {
                return;
            }
            ItemDrop.ItemData weapon = p.GetCurrentWeapon();
            if (weapon == null || weapon.m_shared == null || System.Array.IndexOf(Weapons, weapon.m_shared.m_name) < 0)
            {
                return;
            }
            // Modify scales all damage types together.
            hit.m_damage.Modify(1f + bonus / 100f);
        }
    }
}
