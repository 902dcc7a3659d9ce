using System.Collections.Generic;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// The Custodian set: who wears it, who counts as large prey and as an ally of its aura, and
    /// the multiplier of the charged swing that follows a held attack.
    /// </summary>
    public static class Custodes
    {
        private const string WornKey = "oblefen_custodes";

        public static int SetHash;

        /// <summary>
        /// Damage multiplier of the charged swing; it applies while Time.time is below
        /// ChargeUntil.
        /// </summary>
        public static float ChargeMult = 1f;
        public static float ChargeUntil;

        /// <summary>
        /// The creatures Custodes/LargeCreatureDamage names, by prefab; bosses count as well.
        /// </summary>
        private static readonly HashSet<string> Large = new HashSet<string>
        {
            "Troll", "Lox", "StoneGolem", "Abomination", "Gjall", "SeekerBrute",
            "Asksvin", "Morgen", "FallenValkyrie", "BonemawSerpent", "Serpent"
        };

        /// <summary>
        /// A non-zero SetHash is required, because 0 would match no real effect.
        /// </summary>
        public static bool HasSet(Character c)
        {
            return c != null && c.IsPlayer() && SetHash != 0 && c.GetSEMan() != null
                   && c.GetSEMan().HaveStatusEffect(SetHash);
        }

        public static bool IsLarge(Character c)
        {
            return c != null && (c.IsBoss() || Large.Contains(Utils.GetPrefabName(c.gameObject)));
        }

        /// <summary>Players and tamed creatures are the aura's allies.</summary>
        public static bool IsFriendly(Character c)
        {
            return c != null && (c.IsPlayer() || c.IsTamed());
        }

        /// <summary>
        /// Counts the set wearers within range of a point. Other clients' players are known by the
        /// worn flag CustodesShield writes to their ZDO, since their set effect lives on their own
        /// client.
        /// </summary>
        public static int WearersNear(Vector3 point, float range)
        {
            int n = 0;
            foreach (Player p in Player.GetAllPlayers())
            {
                if (p == null || Vector3.Distance(p.transform.position, point) > range) continue;
                ZNetView nview = p.GetComponent<ZNetView>();
                if (HasSet(p) || nview != null && nview.IsValid() && nview.GetZDO().GetInt(WornKey, 0) == 1) n++;
            }
            return n;
        }
    }
}
