/*
 * Places the helmet object this component sits on against the player's Head bone in one pass, then
 * stops. On the first LateUpdate that finds a parent Player, it takes the head's current rotation
 * relative to its rest rotation, adds the configured rotation and offset in that frame, and writes
 * the world pose.
 */
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    public class AstartesHelmetAligner : MonoBehaviour
    {
        /// <summary>
        /// Set once alignment is done or impossible and never cleared, so later head movement is
        /// not followed.
        /// </summary>
        private bool m_done;

        private void LateUpdate()
        {
            if (m_done)
            {
                return;
            }
            // Retries every frame until a Player is found among the parents.
            Transform player = GetComponentInParent<Player>()?.transform;
            if (player == null)
            {
                return;
            }
            Transform head = Utils.FindChild(player, "Head");
            if (head == null || transform.parent == null)
            {
                // A missing head or parent ends the attempt for good, leaving the transform
                // untouched.
                m_done = true;
                return;
            }

            // Apply the head's offset from its rest rotation, then the configured offset in the same rig frame.
            Quaternion helmetRest = Rig.RestRotation("Head");
            // Head rotation in the player frame with the rest rotation removed; identity while the
            // head is at rest, in which case rotation reduces to player.rotation times the
            // configured Euler offset.
            Quaternion localOffset = Quaternion.Inverse(player.rotation) * head.rotation * Quaternion.Inverse(helmetRest);
            Quaternion rotation = player.rotation * localOffset * Quaternion.Euler(CorvettePlugin.AstartesHelmetRotation.Value);
            // The configured offset is turned by the head's deviation and then by the player, so
            // it follows the head rather than the body.
            Vector3 position = head.position + player.rotation * (localOffset * CorvettePlugin.AstartesHelmetOffset.Value);
            transform.rotation = rotation;
            transform.position = position;
            m_done = true;
            if (CorvettePlugin.AstartesDebugLog.Value)
            {
                CorvettePlugin.Log.LogInfo(
                    $"Astartes helmet aligned: local=({transform.localPosition.x:F2},{transform.localPosition.y:F2},{transform.localPosition.z:F2}) localRot={transform.localEulerAngles.ToString("F0")} parent={transform.parent.name} fwd={player.InverseTransformDirection(transform.forward).ToString("F2")}");
            }
        }
    }
}
