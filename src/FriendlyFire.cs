using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// General/FriendlyFireProtection: hits from players, guns, rams and their blasts spare players,
    /// tamed creatures, ships, carts and player-built pieces. Monster attacks are unaffected.
    /// </summary>
    public static class FriendlyFire
    {
        /// <summary>
        /// True when a hit on the object must be skipped. The attacker is who caused the hit (null
        /// for a gun or a ram); a monster is never held back. Callers that filter characters
        /// themselves pass characters = false, and only the structures are checked.
        /// </summary>
        public static bool IsProtected(GameObject target, Character attacker = null, bool characters = true)
        {
            if (!CorvettePlugin.FriendlyFireProtection.Value) return false;
            if (attacker != null && !attacker.IsPlayer()) return false;
            Character character = target.GetComponent<Character>();
            if (character != null) return characters && (character.IsPlayer() || character.IsTamed());
            if (target.GetComponentInParent<Ship>() != null || target.GetComponentInParent<Vagon>() != null) return true;
            Piece piece = target.GetComponentInParent<Piece>();
            return piece != null && piece.IsPlacedByPlayer();
        }
    }

    /// <summary>
    /// A ballista whose choice fell on what IsProtected spares turns to the nearest living character
    /// in its view range that it does not spare, or to none.
    /// </summary>
    [HarmonyPatch(typeof(Turret), "UpdateTarget")]
    public static class FriendlyFireTurretPatch
    {
        private static void Postfix(Turret __instance, ref Character ___m_target, float ___m_viewDistance)
        {
            if (___m_target == null || !FriendlyFire.IsProtected(___m_target.gameObject)) return;
            ___m_target = null;
            float best = ___m_viewDistance;
            foreach (Character c in Character.GetAllCharacters())
            {
                float d = Vector3.Distance(c.transform.position, __instance.transform.position);
                if (d < best && !c.IsDead() && !FriendlyFire.IsProtected(c.gameObject)) { ___m_target = c; best = d; }
            }
        }
    }

    /// <summary>
    /// A projectile from a player, or from a ballista or catapult (no owner), passes over what
    /// IsProtected spares. The guns' shells keep their own rules (Cannons/NeverHitPlayers, HitShips).
    /// </summary>
    [HarmonyPatch(typeof(Projectile), "IsValidTarget")]
    public static class FriendlyFireProjectilePatch
    {
        private static void Postfix(Projectile __instance, IDestructible destr, Character ___m_owner, ref bool __result)
        {
            if (__result && !CannonTrees.IsCannon(__instance) && FriendlyFire.IsProtected(((Component)destr).gameObject, ___m_owner)) __result = false;
        }
    }

    /// <summary>
    /// The blast of such a projectile spares the same. A piece's own area (a trap, a stake) has no
    /// owner and keeps its own rules, as do the guns' blasts.
    /// </summary>
    [HarmonyPatch(typeof(Aoe), "ShouldHit")]
    public static class FriendlyFireAoePatch
    {
        private static void Postfix(Aoe __instance, Collider collider, Character ___m_owner, ref bool __result)
        {
            if (!__result || CannonTrees.IsCannon(__instance) || (___m_owner == null && __instance.GetComponentInParent<Piece>() != null)) return;
            if (FriendlyFire.IsProtected(Projectile.FindHitObject(collider), ___m_owner)) __result = false;
        }
    }
}
