/*
 * At setup, multiplies the health of two piece prefabs by a setting and records their names. A
 * postfix on Aoe.ShouldHit then blocks hits on players from any Aoe under one of those pieces,
 * while the matching setting is on. Until Apply has recorded at least one name, the filter does
 * nothing.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    // Sharpened stakes and the blackwood stake wall get their health scaled by a setting,
    // and their area damage can be kept from ever hitting players.
    public static class Stakes
    {
        private static readonly string[] PieceNames =
        {
            "piece_dvergr_sharpstakes",
            "piece_stakewall_blackwood"
        };
        /// <summary>
        /// Filled by Apply, and only with names whose prefab was found.
        /// </summary>
        private static readonly HashSet<string> Protected = new HashSet<string>();

        public static void Apply(BepInEx.Logging.ManualLogSource log)
        {
            float mult = CorvettePlugin.StakesHealthMultiplier.Value;
            foreach (string name in PieceNames)
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(name);
                if (prefab == null)
                {
                    log.LogWarning("Vanilla piece " + name + " not found; stakes tweak skipped for it.");
                    continue;
                }
                // The scale goes on the piece's health.
                WearNTear wnt = prefab.GetComponent<WearNTear>();
                // A multiplier of 0 or less leaves health unchanged, but the name is still
                // protected.
                if (wnt != null && mult > 0f)
                {
                    wnt.m_health = wnt.m_health * mult;
                }
                Protected.Add(name);
                log.LogInfo($"Stakes: {name} health x{mult} = {(wnt != null ? wnt.m_health : 0f)}, never hurts players.");
            }
        }

        // An area hit from one of these pieces on a player is turned away.
        [HarmonyPatch(typeof(Aoe), "ShouldHit")]
        private static class AoeShouldHit
        {
            /// <summary>
            /// Only turns an existing true result into false; it never makes an Aoe hit something
            /// it would not.
            /// </summary>
            private static void Postfix(Aoe __instance, Collider collider, ref bool __result)
            {
                if (!__result || collider == null || !CorvettePlugin.StakesNeverHurtPlayers.Value || Protected.Count == 0)
                {
                    return;
                }
                // Maps the collider to its hit object before checking for a Player component.
                GameObject hit = Projectile.FindHitObject(collider);
                if (hit == null || hit.GetComponent<Player>() == null)
                {
                    return;
                }
                Piece mine = __instance.GetComponentInParent<Piece>();
                if (mine == null)
                {
                    return;
                }
                // Scene instances carry the prefab name plus a "(Clone)" suffix. Cutting at the
                // first parenthesis and trimming turns "piece_stakewall_blackwood(Clone)" back
                // into "piece_stakewall_blackwood".
                string name = mine.gameObject.name;
                int paren = name.IndexOf('(');
                if (paren > 0)
                {
                    name = name.Substring(0, paren).Trim();
                }
                if (Protected.Contains(name))
                {
                    __result = false;
                }
            }
        }
    }
}
