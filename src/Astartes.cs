using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    /// <summary>Reads bone positions and rotations from the player prefab's skeleton.</summary>
    public static class Rig
    {
        private static Transform s_root;

        /// <summary>
        /// Returns false if the Player prefab or either of the Spine2 and Head bones is missing;
        /// callers should not place parts after a false result.
        /// </summary>
        public static bool Init()
        {
            GameObject player = PrefabManager.Instance.GetPrefab("Player");
            s_root = player != null ? player.transform : null;
            return s_root != null && Bone("Spine2") != null && Bone("Head") != null;
        }

        public static Transform Bone(string name)
        {
            // Searches by name below the cached root, so the result is null until Init has found
            // the Player prefab.
            return s_root != null ? Utils.FindChild(s_root, name) : null;
        }

        /// <summary>A bone's pivot in the role parent's coordinates (derived from the live skeleton, not hardcoded).</summary>
        public static Vector3 Joint(string bone)
        {
            Transform b = Bone(bone);
            // A missing bone yields the root origin rather than null, so a misspelled bone name
            // silently places parts at the root.
            return b != null ? s_root.InverseTransformPoint(b.position) : Vector3.zero;
        }

        /// <summary>A bone's rest rotation relative to the root.</summary>
        public static Quaternion RestRotation(string bone)
        {
            return BoneRotation(bone);
        }

        /// <summary>A bone's world orientation in the role-parent frame.</summary>
        private static Quaternion BoneRotation(string bone)
        {
            Transform b = Bone(bone);
            // Removing the root's rotation expresses the bone in the root frame; a missing bone
            // gives identity.
            return b != null ? Quaternion.Inverse(s_root.rotation) * b.rotation : Quaternion.identity;
        }

        /// <summary>Places a part given in the root frame relative to its bone.</summary>
        public static void Place(GameObject go, string bone, Vector3 pos, Quaternion rot)
        {
            // Undoing the bone's rotation turns a root-frame pose into the bone's local frame.
            Quaternion inverse = Quaternion.Inverse(BoneRotation(bone));
            go.transform.localRotation = inverse * rot;
            // Position is made relative to the joint before rotating, so pos equal to Joint(bone)
            // gives a local position of zero.
            go.transform.localPosition = inverse * (pos - Joint(bone));
        }

        /// <summary>Rotation that points a part's +Y along bone->child and +Z as forward as possible.</summary>
        public static Quaternion Along(string bone, string child)
        {
            Vector3 up = (Joint(child) - Joint(bone)).normalized;
            // Coincident joints give a zero direction, and identity avoids LookRotation on a zero
            // vector.
            if (up.sqrMagnitude < 1e-6f)
            {
                return Quaternion.identity;
            }
            // Removes the component of forward that lies along up, leaving the most forward
            // direction perpendicular to the bone.
            Vector3 fwd = Vector3.forward - Vector3.Dot(Vector3.forward, up) * up;
            // When the bone points almost straight along forward, nothing remains after the
            // projection, so world up is used as the fallback forward.
            if (fwd.sqrMagnitude < 1e-4f)
            {
                fwd = Vector3.up;
            }
            return Quaternion.LookRotation(fwd.normalized, up);
        }
    }

    /// <summary>Whether a player wears the Astartes set; the Custodes set counts as well.</summary>
    public static class Astartes
    {
        public static int SetHash;

        /// <summary>
        /// A non-zero SetHash is required, because 0 would match no real effect; the Custodes set
        /// counts even when SetHash is unset.
        /// </summary>
        public static bool HasSet(Character c)
        {
            return c != null && c.IsPlayer() && c.GetSEMan() != null
                   && (SetHash != 0 && c.GetSEMan().HaveStatusEffect(SetHash) || Custodes.HasSet(c));
        }
    }
}
