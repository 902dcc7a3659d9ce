/*
 * Spawns a named effect prefab at a position with no rotation. Each name is looked up in ZNetScene
 * once and the result is cached, even a missing one, so a missing prefab warns only once. The
 * constants are names for callers to pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Corvette
{
    /// <summary>One-shot SFX by named prefab (cached).</summary>
    public static class Sfx
    {
        public const string Arbalest = "sfx_arbalest_fire";
        public const string Catapult = "sfx_catapult_shoot";
        public const string Flame = "sfx_firestaff_launch";

        private static readonly Dictionary<string, GameObject> s_cache = new Dictionary<string, GameObject>();

        public static void Play(string name, Vector3 pos)
        {
            // Before the scene exists nothing plays and nothing is cached.
            if (ZNetScene.instance == null) return;
            if (!s_cache.TryGetValue(name, out GameObject prefab))
            {
                prefab = ZNetScene.instance.GetPrefab(name);
                s_cache[name] = prefab;
                if (prefab == null) CorvettePlugin.Log.LogWarning("Sfx prefab not found: " + name);
            }
            if (prefab != null) Object.Instantiate(prefab, pos, Quaternion.identity);
        }
    }
}
