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
}
