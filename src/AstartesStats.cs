/*
 * Keeps the local player's max health, stamina and eitr in step with the set bonuses. Two
 * postfixes watch status effects being added to or removed from any SEMan. When the effect is
 * either set effect and belongs to the local player, they call Refresh, which recomputes totals
 * through GetTotalFoodValue and pushes them into the max-stat setters. The file also holds the
 * incoming-damage patch, which staggers non-players hit by boosted fist blows, reflects part of
 * the damage and scales the hit, and a patch that scales incoming stagger damage.
 */
using System.Reflection;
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
    /// The type array pins the overload that takes a name hash.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), new[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
    public static class AstartesSetGainPatch
    {
        private static void Postfix(SEMan __instance, int nameHash, StatusEffect __result)
        {
            // The zero check keeps a zero hash from matching while a set hash is still unassigned;
            // a null result means nothing was added.
            if (__result == null || (nameHash != Astartes.SetHash && nameHash != Custodes.SetHash) || nameHash == 0)
            {
                return;
            }
            Player player = AstartesStats.CharacterOf(__instance) as Player;
            if (player != null && player == Player.m_localPlayer)
            {
                AstartesStats.Refresh(player);
            }
        }
    }

    [HarmonyPatch(typeof(SEMan), nameof(SEMan.RemoveStatusEffect), new[] { typeof(int), typeof(bool) })]
    public static class AstartesSetLossPatch
    {
        private static void Postfix(SEMan __instance, int nameHash, bool __result)
        {
            // A false result means nothing was removed, so no refresh is needed.
            if (!__result || (nameHash != Astartes.SetHash && nameHash != Custodes.SetHash) || nameHash == 0)
            {
                return;
            }
            Player player = AstartesStats.CharacterOf(__instance) as Player;
            if (player != null && player == Player.m_localPlayer)
            {
                AstartesStats.Refresh(player);
            }
        }
    }

    /// <summary>
    /// Reflection shims: seman->character, and the SetMaxHealth/Stamina+Eitr refresh
    /// that vanilla UpdateFood runs (it is private, so the pair is replayed by hand).
    /// </summary>
    public static class AstartesStats
    {
        /// <summary>
        /// Delegate that reads SEMan's private m_character without a reflection lookup on each
        /// call.
        /// </summary>
        private static readonly AccessTools.FieldRef<SEMan, Character> s_char = AccessTools.FieldRefAccess<SEMan, Character>("m_character");
        private static readonly MethodInfo s_food = AccessTools.Method(typeof(Player), "GetTotalFoodValue");
        /// <summary>
        /// May be null; Refresh then skips eitr.
        /// </summary>
        private static readonly MethodInfo s_setEitr = AccessTools.Method(typeof(Player), "SetMaxEitr");

        public static Character CharacterOf(SEMan seman)
        {
            return seman != null ? s_char(seman) : null;
        }

        public static void Refresh(Player p)
        {
            // If GetTotalFoodValue cannot be found, Refresh does nothing.
            if (s_food == null)
            {
                return;
            }
            // The three out parameters are written back into this array by Invoke and read by
            // index.
            object[] args = { 0f, 0f, 0f };
            s_food.Invoke(p, args);
            // Index order hp, stamina, eitr follows GetTotalFoodValue's parameter order.
            p.SetMaxHealth((float)args[0], false);
            p.SetMaxStamina((float)args[1], false);
            s_setEitr?.Invoke(p, new object[] { (float)args[2], false });
        }
    }

    /// <summary>
    /// Reactive defence: a hit actually landing on an Astartes bearer is answered (RPC_Damage,
    /// host authority), and total damage is cut by Resist percent.
    ///
    /// Reflect sends AstartesReflect percent of the hit's fire, frost, lightning, poison and
    /// spirit damage back at a living attacker; while the bearer blocks, blunt, slash and pierce
    /// are reflected too. Bare-handed hits carrying the fist bonus's stagger multiplier also
    /// stagger non-player targets.
    /// </summary>
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    public static class AstartesCombatPatch
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || __instance == null)
            {
                return;
            }
            Character attacker = hit.GetAttacker();

            // The fist patch raises the stagger multiplier to at least 10, so only such unarmed
            // hits force a stagger here. Players and targets already staggering are skipped.
            if (attacker != null && attacker != __instance && hit.m_skill == Skills.SkillType.Unarmed &&
                hit.m_staggerMultiplier >= 10f && !__instance.IsPlayer() && !__instance.IsStaggering())
            {
                __instance.Stagger(hit.m_dir);
            }

            // The stagger above applies to any target; everything below applies only to set
            // wearers.
            if (!Astartes.HasSet(__instance))
            {
                return;
            }
            if (attacker != null && attacker != __instance && !attacker.IsDead())
            {
                // Example: with AstartesReflect at 20, a hit with 50 fire sends back 10 fire.
                float p = CorvettePlugin.AstartesReflect.Value / 100f;
                HitData reflect = new HitData();
                reflect.m_damage.m_fire = hit.m_damage.m_fire * p;
                reflect.m_damage.m_frost = hit.m_damage.m_frost * p;
                reflect.m_damage.m_lightning = hit.m_damage.m_lightning * p;
                reflect.m_damage.m_poison = hit.m_damage.m_poison * p;
                reflect.m_damage.m_spirit = hit.m_damage.m_spirit * p;
                // Physical damage is reflected only while the wearer blocks.
                if (__instance.IsBlocking())
                {
                    reflect.m_damage.m_blunt = hit.m_damage.m_blunt * p;
                    reflect.m_damage.m_slash = hit.m_damage.m_slash * p;
                    reflect.m_damage.m_pierce = hit.m_damage.m_pierce * p;
                }
                // An unblocked, purely physical hit reflects 0 and is skipped by this threshold.
                if (reflect.GetTotalDamage() > 0.5f)
                {
                    reflect.m_point = attacker.GetCenterPoint();
                    reflect.m_dir = (attacker.transform.position - __instance.transform.position).normalized;
                    reflect.m_hitType = HitData.HitType.PlayerHit;
                    reflect.m_skill = Skills.SkillType.None;
                    // Unblockable and undodgeable, with the wearer set as attacker.
                    reflect.m_blockable = false;
                    reflect.m_dodgeable = false;
                    reflect.SetAttacker(__instance);
                    attacker.Damage(reflect);
                }
            }
            // Runs after the reflect is built, so reflection uses unreduced values. Example:
            // Resist 30 scales every damage type by 0.7.
            hit.ApplyModifier(1f - CorvettePlugin.AstartesResist.Value / 100f);
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.AddStaggerDamage))]
    public static class AstartesStaggerPatch
    {
        private static void Prefix(Character __instance, ref float damage)
        {
            if (damage <= 0f || !Astartes.HasSet(__instance))
            {
                return;
            }
            // Example: 40 stagger damage becomes 20 with the Custodes set, or 30 with the Astartes
            // set alone.
            damage *= Custodes.HasSet(__instance) ? 0.5f : 0.75f;
        }
    }
}
