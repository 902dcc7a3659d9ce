/*
 * Registers a ship shield status effect copied from the Staff of Protection's shield and
 * re-applies it to the local player while they are aboard a ship or pilot a Dreadnought carrying
 * the component. It also patches SE_Shield.OnDamaged. Shields named with OBLEFEN_ skip their
 * handling for environmental hits, and for this effect and AstartesShield the hit's damage is
 * zeroed after the shield has run. Create must succeed first, since a zero hash disables Update.
 */
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    /// <summary>Skips ship shields' damage handling for environmental hit types.</summary>
    [HarmonyPatch(typeof(SE_Shield), "OnDamaged")]
    public static class ShipShieldFallPatch
    {
        private static bool Prefix(SE_Shield __instance, HitData hit, Character attacker)
        {
            // Only shields whose name starts with OBLEFEN_ are affected; environmental hit types
            // skip the shield's damage handling.
            if (hit == null || __instance == null || string.IsNullOrEmpty(__instance.name) || !__instance.name.StartsWith("OBLEFEN_")) return true;
            // Any listed type returns false and skips OnDamaged; every other type runs it.
            switch (hit.m_hitType)
            {
                case HitData.HitType.Fall:
                case HitData.HitType.Drowning:
                case HitData.HitType.Freezing:
                case HitData.HitType.Water:
                case HitData.HitType.Smoke:
                case HitData.HitType.EdgeOfWorld:
                case HitData.HitType.Stalagtite:
                case HitData.HitType.AshlandsOcean:
                    return false;
            }
            return true;
        }

        private static readonly int s_hash = ShipShield.EffectName.GetStableHashCode();

        private static void Postfix(SE_Shield __instance, HitData hit, bool __runOriginal)
        {
            // An environmental hit that skipped the shield is left alone.
            if (!__runOriginal) return;
            // The postfix also runs when the prefix skipped the original, which is why
            // __runOriginal is checked above.
            int h = __instance.NameHash();
            if (h != s_hash && h != AstartesShield.Hash) return;
            // Zeroes both the general damage and the nonPlayer field of the hit.
            hit.m_damage.m_damage = 0f;
            hit.m_damage.m_nonPlayer = 0f;
        }
    }

    /// <summary>
    /// A copy of the Staff of Protection's shield effect, kept on the local player while aboard the ship
    /// or piloting the mech this component sits on.
    /// </summary>
    public class ShipShield : MonoBehaviour
    {
        public const string EffectName = "OBLEFEN_ShipShield";
        private const string SourceStaff = "StaffShield";
        private static int s_hash;

        private Ship m_ship;

        private Dreadnought m_mech;
        private float m_timer;
        private const float Interval = 0.5f;

        /// <summary>
        /// The staff lookup, its ItemDrop and the attack effect may each be missing, and the result
        /// must also be an SE_Shield. The copy leaves the staff's effect untouched. Duration and
        /// absorb come from config with item-level, skill and world-level scaling zeroed, and
        /// breaking it levels no skill. s_hash is stored only on success.
        /// </summary>
        public static void Create(ManualLogSource log)
        {
            GameObject staff = PrefabManager.Instance.GetPrefab(SourceStaff);
            ItemDrop id = staff ? staff.GetComponent<ItemDrop>() : null;
            SE_Shield vanir = (id ? id.m_itemData.m_shared.m_attackStatusEffect : null) as SE_Shield;
            if (vanir == null)
            {
                log.LogWarning("Staff of Protection shield effect not found; ships give no shield.");
                return;
            }
            SE_Shield se = Object.Instantiate(vanir);
            se.name = EffectName;
            se.m_name = "$oblefen_shipshield";
            se.m_tooltip = "$oblefen_shipshield_desc";
            se.m_ttl = CorvettePlugin.ShieldDuration.Value;
            se.m_ttlPerItemLevel = 0;
            se.m_absorbDamage = CorvettePlugin.ShieldAbsorb.Value;
            se.m_absorbDamagePerSkillLevel = 0f;
            se.m_absorbDamageWorldLevel = 0f;
            se.m_levelUpSkillOnBreak = Skills.SkillType.None;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
            s_hash = se.NameHash();
            log.LogInfo("Ship shield registered.");
        }

        private void Awake()
        {
            m_ship = GetComponent<Ship>();
            m_mech = GetComponent<Dreadnought>();
        }

        private void Update()
        {
            // s_hash stays 0 unless Create succeeded.
            if (s_hash == 0 || (m_ship == null && m_mech == null) || !CorvettePlugin.ShieldEnabled.Value) return;
            Watchdog.Crumb("ship.shield");
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            // The check runs every 0.5 s, not every frame.
            m_timer = Interval;
            Player p = Player.m_localPlayer;
            if (p == null) return;
            // Returns only when the player is neither aboard this ship nor piloting this mech;
            // either one is enough.
            if (m_ship == null || !m_ship.IsPlayerInBoat(p))
                if (m_mech == null || !m_mech.LocalPiloting) return;
            SEMan se = p.GetSEMan();
            if (se == null) return;
            // The effect is added every pass while the condition holds.
            se.AddStatusEffect(s_hash, true);
        }
    }
}
