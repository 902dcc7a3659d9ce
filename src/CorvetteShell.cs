using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Rides on every shell and canister pellet the guns fire. The shell never hits the hull that
    /// fired it, spares players (Cannons/NeverHitPlayers) and other ships (Cannons/HitShips, pirate
    /// ships excepted), credits the gunner with its skill, and gives the creature it strikes the
    /// direct-hit blunt, pierce, knockback and stagger (Cannons/DirectHit*).
    /// </summary>
    public class CorvetteShell : MonoBehaviour
    {
        /// <summary>
        /// The firing hull, cannon or vehicle.
        /// </summary>
        public Transform Ship;
        /// <summary>
        /// The player credited with the shot, or null when nobody aboard fired it.
        /// </summary>
        public Player Gunner;
        /// <summary>
        /// The volley's total damage; the direct-hit bonus is a percentage of it, so 0 means the
        /// damage comes from the hit alone.
        /// </summary>
        public float BaseDamage;
        public Skills.SkillType Skill;
        public bool Canister;

        /// <summary>
        /// The shell whose hit is being resolved, set only during Projectile.OnHit.
        /// </summary>
        private static CorvetteShell s_hitting;
        /// <summary>
        /// The character the shell struck itself, as opposed to one caught in its blast.
        /// </summary>
        private Character m_struck;

        private bool CanHit(Component target)
        {
            if (Ship != null && target.transform.IsChildOf(Ship)) return false;
            Character character = target as Character;
            if (character != null) return !character.IsPlayer() || !CorvettePlugin.CannonsNeverHitPlayers.Value;
            global::Ship ship = target.GetComponentInParent<global::Ship>();
            return ship == null || CorvettePlugin.CannonsHitShips.Value || PirateShip.IsPirate(ship);
        }

        private void DirectHit(Character target, HitData hit)
        {
            if (Gunner != null) Gunner.RaiseSkill(Skill);
            // Pellets, and vehicle shells that carry no total, get no direct-hit extras.
            if (Canister || BaseDamage <= 0f) return;
            // Example: a 200-damage shell at 50 and 30 percent adds 100 blunt and 60 pierce.
            hit.m_damage.m_blunt += BaseDamage * CorvettePlugin.DirectHitBlunt.Value / 100f;
            hit.m_damage.m_pierce += BaseDamage * CorvettePlugin.DirectHitPierce.Value / 100f;
            hit.m_pushForce = CorvettePlugin.DirectHitKnockback.Value;
            if (CorvettePlugin.DirectHitStagger.Value) target.Stagger(hit.m_dir);
        }

        [HarmonyPatch(typeof(Projectile), "IsValidTarget")]
        private static class ProjectileIsValidTarget
        {
            /// <summary>
            /// Only narrows what the game already accepts.
            /// </summary>
            private static void Postfix(Projectile __instance, IDestructible destr, ref bool __result)
            {
                if (!__result) return;
                CorvetteShell shell = __instance.GetComponent<CorvetteShell>();
                if (shell != null) __result = shell.CanHit((Component)destr);
            }
        }

        [HarmonyPatch(typeof(Projectile), "OnHit")]
        private static class ProjectileOnHit
        {
            private static void Prefix(Projectile __instance, Collider collider, out CorvetteShell __state)
            {
                __state = s_hitting;
                s_hitting = __instance.GetComponent<CorvetteShell>();
                if (s_hitting != null)
                {
                    GameObject struck = collider != null ? Projectile.FindHitObject(collider) : null;
                    s_hitting.m_struck = struck != null ? struck.GetComponent<Character>() : null;
                }
            }

            /// <summary>
            /// A finalizer, so the shell is cleared even when the hit throws.
            /// </summary>
            private static void Finalizer(CorvetteShell __state)
            {
                s_hitting = __state;
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        private static class CharacterDamage
        {
            private static bool Prefix(Character __instance, HitData hit)
            {
                // Shells, canister and the blasts they set off (CannonTrees tracks all three)
                // never damage players.
                if (CannonTrees.Hitting && __instance.IsPlayer() && CorvettePlugin.CannonsNeverHitPlayers.Value) return false;
                if (s_hitting != null && s_hitting.m_struck == __instance) s_hitting.DirectHit(__instance, hit);
                return true;
            }
        }
    }
}
