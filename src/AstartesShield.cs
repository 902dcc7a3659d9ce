/*
 * Clones the shield status effect from the StaffShield prefab's attack, registers the copy, and
 * keeps it on the local player. Create has to succeed first: until then Hash is zero and Update
 * does nothing. Update polls every half second. Without the Astartes set, or while the Custodes
 * set is worn, it strips the effect. Otherwise, once the cooldown has elapsed, it removes and
 * re-adds the effect, so a fresh shield replaces any remaining or broken one each period.
 */
using System;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using BepInEx.Logging;

namespace Corvette
{
    /// <summary>
    /// The set's personal shield: a private copy of the Staff of Protection's shield effect,
    /// pool tuned by config. Maintained purely client-side on the local player (no RPCs):
    /// while the Astartes set, but not the Custodes set, is worn the shield is re-applied every
    /// AstartesShieldCooldown seconds; otherwise it is removed.
    /// </summary>
    public class AstartesShield : MonoBehaviour
    {
        /// <summary>
        /// Name hash of the registered copy; zero means Create has not succeeded.
        /// </summary>
        public static int Hash;
        /// <summary>
        /// Countdown to the next half-second poll.
        /// </summary>
        private float m_check;

        public const string EffectName = "OBLEFEN_AstartesShield";
        private const string SourceStaff = "StaffShield";

        public static void Create(ManualLogSource log)
        {
            GameObject source = PrefabManager.Instance.GetPrefab(SourceStaff);
            ItemDrop drop = source ? source.GetComponent<ItemDrop>() : null;
            SE_Shield overshield = drop ? drop.m_itemData.m_shared.m_attackStatusEffect as SE_Shield : null;
            // A missing prefab, a missing ItemDrop or an attack effect that is not an SE_Shield
            // all end here with the warning.
            if (overshield == null)
            {
                log.LogWarning("Staff of Protection shield effect not found; Astartes set gives no shield.");
                return;
            }
            // Cloning keeps these edits off the staff's own effect.
            SE_Shield shield = UnityEngine.Object.Instantiate(overshield);
            shield.name = EffectName;
            shield.m_name = "$oblefen_astartes_shield";
            shield.m_tooltip = "$oblefen_astartes_shield_desc";
            shield.m_ttl = 0f;
            shield.m_ttlPerItemLevel = 0;
            // The pool is read once here, so changing the config later does not change registered
            // shields, and skill and world level add nothing.
            shield.m_absorbDamage = CorvettePlugin.AstartesShieldAbsorb.Value;
            shield.m_absorbDamagePerSkillLevel = 0f;
            shield.m_absorbDamageWorldLevel = 0f;
            shield.m_levelUpSkillOnBreak = Skills.SkillType.None;
            // Registering it is what lets AddStatusEffect find the effect by Hash.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(shield, false));
            Hash = shield.NameHash();
            log.LogInfo("Astartes personal shield registered.");
        }

        /// <summary>
        /// Time.time at which the next re-apply is due; -1 means apply at the next poll.
        /// </summary>
        private float m_nextRefresh = -1f;

        private void Update()
        {
            if (Hash == 0)
            {
                return;
            }
            m_check -= Time.deltaTime;
            if (m_check > 0f)
            {
                return;
            }
            m_check = 0.5f;

            Player player = GetComponent<Player>();
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }
            SEMan seman = player.GetSEMan();
            if (seman == null)
            {
                return;
            }
            // A Custodes wearer also passes Astartes.HasSet, so that set is excluded explicitly.
            if (!Astartes.HasSet(player) || Custodes.HasSet(player))
            {
                if (seman.HaveStatusEffect(Hash))
                {
                    seman.RemoveStatusEffect(Hash, true);
                }
                // Resetting to -1 makes the shield appear at the next poll after the set is worn
                // again.
                m_nextRefresh = -1f;
                return;
            }
            if (m_nextRefresh >= 0f && Time.time < m_nextRefresh)
            {
                return;
            }
            // Removing first means the add below starts a new instance instead of leaving the old
            // one in place.
            if (seman.HaveStatusEffect(Hash))
            {
                seman.RemoveStatusEffect(Hash, true);
            }
            seman.AddStatusEffect(Hash, true, 1, 0f, -1);
            // Example: with a cooldown of 60 at Time.time 100, the next refresh falls due at 160
            // and is noticed at the first half-second poll after that.
            m_nextRefresh = Time.time + CorvettePlugin.AstartesShieldCooldown.Value;
        }
    }
}
