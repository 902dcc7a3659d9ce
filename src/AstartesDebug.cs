/*
 * Every five seconds, and only for the local player, logs where each armor mesh on the live
 * skeleton sits, plus the live and rest positions of three reference joints. Update counts down a
 * timer while the config option is on: the first dump comes three seconds in and later ones five
 * seconds apart. Every position and direction is given in the player root's local frame, so it can
 * be compared directly with the Rig.Joint values taken from the prefab.
 */
using System;
using System.Collections.Generic;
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
    /// Diagnostic (off by default): logs where the Astartes armor meshes sit on the live skeleton, so a modeller can target a bone.
    /// Enable <c>Astartes: Debug log</c> in the config and put the set on.
    /// </summary>
    public class AstartesDebug : MonoBehaviour
    {
        /// <summary>
        /// Matched by exact transform name against every child of the player.
        /// </summary>
        private static readonly string[] Names = { "helmet", "chest", "pauldron", "upperarm", "forearm", "thigh", "shin", "boot" };
        /// <summary>
        /// Delay before the first dump; after each check it is rearmed to five seconds.
        /// </summary>
        private float m_timer = 3.0f;

        private void Update()
        {
            if (!CorvettePlugin.AstartesDebugLog.Value)
            {
                return;
            }
            m_timer -= Time.deltaTime;
            if (m_timer > 0.0f)
            {
                return;
            }
            // The timer is rearmed before the player check, so a component on a remote player also
            // only re-checks every five seconds.
            m_timer = 5.0f;

            Player player = GetComponent<Player>();
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }
            Transform root = player.transform;
            List<string> lines = new List<string>();
            // includeInactive is true, so pieces that are currently hidden are still reported.
            foreach (Transform t in player.GetComponentsInChildren<Transform>(true))
            {
                if (Array.IndexOf(Names, t.name) < 0)
                {
                    continue;
                }
                // Uses the first renderer in the node's subtree; a node without one is skipped.
                Renderer r = t.GetComponentInChildren<Renderer>();
                if (r == null)
                {
                    continue;
                }
                Vector3 local = root.InverseTransformPoint(r.bounds.center);
                Vector3 ext = r.bounds.extents;
                Vector3 lp = t.localPosition;
                Vector3 le = t.localEulerAngles;
                // The grandparent is reported as the bone, with "?" when the node has no
                // grandparent.
                Transform gp = t.parent != null ? t.parent.parent : null;
                lines.Add(
                    $"{t.name} under {(gp != null ? gp.name : "?")}: centre=({local.x:F2},{local.y:F2},{local.z:F2}) extents=({ext.x:F2},{ext.y:F2},{ext.z:F2}) lossy={t.lossyScale.x:F3} local=({lp.x:F2},{lp.y:F2},{lp.z:F2}) rot=({le.x:F0},{le.y:F0},{le.z:F0}) parentLossy={(t.parent != null ? t.parent.lossyScale.x : 0.0f):F3} fwd={root.InverseTransformDirection(t.forward).ToString("F2")} up={root.InverseTransformDirection(t.up).ToString("F2")} parentFwd={(t.parent != null ? root.InverseTransformDirection(t.parent.forward).ToString("F2") : "?")} boneFwd={(gp != null ? root.InverseTransformDirection(gp.forward).ToString("F2") : "?")} bonePos={(gp != null ? root.InverseTransformPoint(gp.position).ToString("F2") : "?")}");
            }
            // When no listed mesh is found, nothing is logged and the joint line is skipped too.
            if (lines.Count == 0)
            {
                return;
            }
            Transform head = Utils.FindChild(root, "Head");
            Transform torso = Utils.FindChild(root, "Spine2");
            Transform leftArm = Utils.FindChild(root, "LeftArm");
            // Live joint positions reflect the current animated pose, while the rest values come
            // from the prefab, so the difference shows how far the pose has moved each joint.
            lines.Add(
                $"joints: Head={(head ? root.InverseTransformPoint(head.position).ToString("F2") : "?")} Spine2={(torso ? root.InverseTransformPoint(torso.position).ToString("F2") : "?")} LeftArm={(leftArm ? root.InverseTransformPoint(leftArm.position).ToString("F2") : "?")} restHead={Rig.Joint("Head").ToString("F2")} restSpine2={Rig.Joint("Spine2").ToString("F2")} restLeftArm={Rig.Joint("LeftArm").ToString("F2")}");
            // All entries are joined with " | " into a single log entry per dump.
            CorvettePlugin.Log.LogInfo("Astartes debug: " + string.Join(" | ", lines.ToArray()));
        }
    }
}
