/*
 * Clones the Hatchling prefab once into a tougher, larger, blue-green drake and registers it. It
 * gets a new name token, 1.5× health and 1.3× scale, and every non-particle material is tinted.
 * Ready becomes true only after registration, and SeaThreats spawns the plain Hatchling while it
 * is false.
 */
using BepInEx.Logging;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    /// <summary>Sea-dragon variant for coastal attacks: the vanilla drake, larger and tougher, with water-dragon colors.</summary>
    public static class SeaDrake
    {
        public const string PrefabName = "OBLEFEN_SeaDrake";
        public static bool Ready;

        public static void Create(ManualLogSource log)
        {
            GameObject source = PrefabManager.Instance.GetPrefab("Hatchling");
            // Without the source nothing is registered and Ready stays false.
            if (source == null)
            {
                log.LogWarning("Sea drake not registered (Hatchling missing).");
                return;
            }
            GameObject go = PrefabManager.Instance.CreateClonedPrefab(PrefabName, source);
            Character ch = go.GetComponent<Character>();
            if (ch != null)
            {
                ch.m_name = "$enemy_oblefen_seadrake";
                ch.m_health *= 1.5f;
            }
            go.transform.localScale = Vector3.one * 1.3f;

            Color color = new Color(0.16f, 0.42f, 0.55f);
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (r is ParticleSystemRenderer) continue;
                Material[] mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i] == null) continue;
                    // Copying each material leaves the Hatchling's shared materials untouched.
                    // Only properties the shader has are set, and emission gets 30% of the tint.
                    Material m = new Material(mats[i]) { hideFlags = HideFlags.DontUnloadUnusedAsset };
                    if (m.HasProperty("_Color")) m.SetColor("_Color", color);
                    if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", color * 0.3f);
                    mats[i] = m;
                }
                // sharedMaterials returns an array copy, so the edited array must be assigned
                // back.
                r.sharedMaterials = mats;
            }
            PrefabManager.Instance.AddPrefab(new CustomPrefab(go, false));
            Ready = true;
            log.LogInfo("Sea drake registered.");
        }
    }
}
