/*
 * Gives a projectile an area burst: the Projectile.OnHit postfix calls Explode at the projectile's
 * position, and m_done makes each component burst only once. The burst takes its radius and total
 * damage from config, damages creatures with falloff toward the edge, then damages destructible
 * objects found by a physics overlap, starts a fire field and spawns fragments. The creature list,
 * hit set and collider buffer are static, so all rockets share them and each burst clears them
 * before use.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Corvette
{
    // A rocket's payload: when its projectile hits, it bursts once, hurting creatures and
    // structures around the impact, setting fires and throwing shrapnel.
    public class RocketBlast : MonoBehaviour
    {
        /// <summary>
        /// Credited as the attacker on every hit, and passed to the protection check and the fire
        /// field.
        /// </summary>
        public Character Shooter;
        /// <summary>
        /// Objects under this transform are skipped, so the burst does not damage the vehicle that
        /// fired it.
        /// </summary>
        public Transform Craft;
        public float Damage;
        private bool m_done;

        private static readonly List<Character> s_chars = new List<Character>();
        private static readonly HashSet<GameObject> s_done = new HashSet<GameObject>();
        /// <summary>
        /// The overlap fills at most 256 colliders per burst; any beyond that are not seen.
        /// </summary>
        private readonly static Collider[] s_cols = new Collider[256];

        // burst once at the impact point
        public void Explode(Vector3 center)
        {
            if (m_done) return;
            m_done = true;

            // The radius is at least 1, which also keeps the distance division below from dividing
            // by zero.
            float radius = Mathf.Max(1f, CorvettePlugin.StormravenRocketBlastRadius.Value);
            // For example, Damage 200 at 50 percent gives a total of 100, split evenly between
            // blunt and fire.
            float total = Damage * CorvettePlugin.StormravenRocketBlastPercent.Value / 100f;
            ShockFx.Play(center, radius);

            // creatures: fire and blunt, falling off toward the edge
            s_chars.Clear();
            Character.GetCharactersInRange(center, radius, s_chars);
            foreach (Character ch in s_chars)
            {
                // Players and tamed creatures are never hurt by the burst.
                if (ch == null || ch.IsDead() || ch.IsPlayer() || ch.IsTamed()) continue;
                float d = Mathf.Clamp01(Vector3.Distance(ch.transform.position, center) / radius);
                // At half the radius, d is 0.5 and falloff is 0.65, so a total of 100 deals 32.5
                // blunt, 32.5 fire and a push of 78.
                float falloff = Mathf.Lerp(1f, 0.3f, d);
                HitData hit = new HitData();
                hit.m_damage.m_blunt = total * 0.5f * falloff;
                hit.m_damage.m_fire = total * 0.5f * falloff;
                hit.m_pushForce = 120f * falloff;
                hit.m_staggerMultiplier = 3f;
                hit.m_point = ch.GetCenterPoint();
                // The half-unit upward tilt throws targets slightly up as well as away from the
                // center.
                hit.m_dir = ((ch.transform.position - center) + Vector3.up * 0.5f).normalized;
                hit.m_hitType = HitData.HitType.PlayerHit;
                hit.m_skill = Skills.SkillType.Unarmed;
                hit.m_toolTier = 10;
                if (Shooter != null) hit.SetAttacker(Shooter);
                ch.Damage(hit);
            }

            // structures and trees: trees are felled outright, anything else is hit only
            // within the inner part of the radius; the firing craft itself is spared
            s_done.Clear();
            int found = Physics.OverlapSphereNonAlloc(center, radius, s_cols, ~0,
                                                      QueryTriggerInteraction.Ignore);
            for (int i = 0; i < found; i++)
            {
                Collider col = s_cols[i];
                if (col == null) continue;
                GameObject target = Projectile.FindHitObject(col);
                // Characters already took damage in the loop above, so they are skipped here.
                if (target == null || target.GetComponent<Character>() != null) continue;
                // A structure with several colliders is damaged only once.
                if (s_done.Contains(target)) continue;
                if (Craft != null && target.transform.IsChildOf(Craft)) continue;
                IDestructible dest = target.GetComponent<IDestructible>();
                if (dest == null || FriendlyFire.IsProtected(target, Shooter, false)) continue;
                bool tree = DreadFireField.IsTree(target);
                // Non-tree objects must come within 80 percent of the radius, so with a radius of
                // 5 the closest point must lie within 4.
                if (!tree && Vector3.Distance(col.ClosestPoint(center), center) > radius * 0.8f) continue;
                s_done.Add(target);
                HitData hit = new HitData();
                hit.m_damage.m_blunt = total * 0.5f;
                hit.m_damage.m_fire = total * 0.5f;
                // The huge chop value fells any tree at once.
                hit.m_damage.m_chop = tree ? 99999f : total * 0.5f;
                hit.m_damage.m_pickaxe = total * 0.5f;
                hit.m_toolTier = 10;
                hit.m_point = col.ClosestPoint(center);
                hit.m_dir = hit.m_point - center;
                hit.m_dir.Normalize();
                hit.m_hitCollider = col;
                hit.m_hitType = HitData.HitType.PlayerHit;
                if (Shooter != null) hit.SetAttacker(Shooter);
                dest.Damage(hit);
            }

            float fire = CorvettePlugin.StormravenRocketFireSeconds.Value;
            if (fire > 0f) DreadFireField.Ignite(center, Shooter, fire, true);

            // shrapnel: a twelfth of the configured fragment count
            int frags = Mathf.CeilToInt(CorvettePlugin.StormravenRocketFragments.Value / 12f);
            // Negative or zero settings always produce no fragments.
            if (CorvettePlugin.StormravenRocketFragments.Value <= 0) frags = 0;
            if (frags > 0)
            {
                // Half of the clamped speed and the full speed are passed as the pair, and the
                // fire duration goes along with them.
                float speed = Mathf.Max(0.5f, CorvettePlugin.StormravenRocketFragmentSpeed.Value);
                ThermiteBomb.SpawnFragments(center + Vector3.up * 0.6f, 1, frags,
                                            speed * 0.5f, speed, 0, 1, fire);
            }
        }
    }

    [HarmonyPatch(typeof(Projectile), "OnHit")]
    public static class RocketBlastHitPatch
    {
        /// <summary>
        /// Runs after every projectile hit, but only projectiles that carry a RocketBlast burst.
        /// </summary>
        private static void Postfix(Projectile __instance)
        {
            RocketBlast blast = __instance != null ? __instance.GetComponent<RocketBlast>() : null;
            if (blast != null) blast.Explode(__instance.transform.position);
        }
    }
}
