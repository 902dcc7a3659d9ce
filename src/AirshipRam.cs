/*
 * Deals ram damage to destructible objects the airship hits while airborne, and wears the hull for
 * anything that is not a tree. Both OnCollisionEnter and OnCollisionStay call Hit, so continued
 * contact keeps dealing damage at the repeat interval. Only the owner deals damage, and a
 * per-object timestamp table enforces the cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Corvette
{
    // An airborne airship damages whatever destructible it strikes, at most once per object every
    // RepeatInterval seconds. Striking anything but a tree also wears the hull.
    public class AirshipRam : MonoBehaviour
    {
        private const float AirborneHeight = 1.5f;
        private const float RepeatInterval = 1.5f;

        private ZNetView m_nview;
        private WearNTear m_wear;
        private Airship m_airship;
        /// <summary>
        /// Last hit time per object. The table is cleared entirely once it holds more than 64
        /// entries, which also resets every pending cooldown.
        /// </summary>
        private readonly Dictionary<GameObject, float> m_recent = new Dictionary<GameObject, float>();

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_wear = GetComponent<WearNTear>();
            m_airship = GetComponent<Airship>();
        }

        private void OnCollisionEnter(Collision collision) { Watchdog.Crumb("airship.ram"); Hit(collision); }
        private void OnCollisionStay(Collision collision) { Watchdog.Crumb("airship.ram"); Hit(collision); }

        private void Hit(Collision collision)
        {
            // Limited to the owner so a single collision is not applied by several clients at
            // once.
            if (!CorvettePlugin.AirshipRam.Value || m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            if (m_airship == null || collision.collider == null) return;
            float sea = ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
            // Altitude here uses the transform position, not the hull height that Airship uses.
            if (transform.position.y - sea < AirborneHeight) return;

            GameObject obj = Projectile.FindHitObject(collision.collider);
            // Skips the ship itself and its own child objects.
            if (obj == null || obj == gameObject || obj.transform.IsChildOf(transform)) return;
            var destructible = obj.GetComponent<IDestructible>();
            if (destructible == null) return;
            if (FriendlyFire.IsProtected(obj)) return;
            if (m_recent.TryGetValue(obj, out float last) && Time.time - last < RepeatInterval) return;
            m_recent[obj] = Time.time;
            if (m_recent.Count > 64) m_recent.Clear();

            float damage = CorvettePlugin.AirshipRamDamage.Value;
            // Tool tier 10 lets the hit affect objects that need strong tools, and a high stagger
            // multiplier applies to characters.
            HitData hit = new HitData
            {
                m_toolTier = 10,
                m_point = collision.contactCount > 0 ? collision.GetContact(0).point : collision.collider.bounds.center,
                m_dir = transform.forward,
                m_hitCollider = collision.collider,
                m_hitType = HitData.HitType.Turret,
                m_staggerMultiplier = 100f
            };
            // The same value goes into blunt, chop and pickaxe, so trees, rocks and buildings all
            // take the damage through their own resistances.
            hit.m_damage.m_blunt = damage;
            hit.m_damage.m_chop = damage;
            hit.m_damage.m_pickaxe = damage;
            destructible.Damage(hit);

            // Trees do not wear the hull; anything else costs a share of its max health.
            bool tree = destructible is TreeBase || destructible is TreeLog
                || (destructible as Destructible)?.GetDestructibleType() == DestructibleType.Tree;
            if (!tree && m_wear != null && CorvettePlugin.AirshipRamWear.Value > 0f)
            {
                // For example, a max of 1000 and 5% ram wear cost 50 health per hit, with health
                // never below 1.
                float stored = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_wear.m_health);
                float wear = m_wear.m_health * CorvettePlugin.AirshipRamWear.Value / 100f;
                WearUtil.SetHealth(m_nview, Mathf.Max(1f, stored - wear));
            }
        }
    }
}
