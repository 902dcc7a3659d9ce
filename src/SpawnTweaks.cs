/*
 * When each SpawnSystem wakes, this scales up the spawn entries of strong creatures by a
 * multiplier setting and raises giant group sizes to a minimum setting. Entries are changed in
 * place on SpawnSystemList objects. A static set of handled lists keeps a list shared by several
 * spawn systems from being multiplied twice. Nothing happens when the multiplier is at most 1 and
 * the giant group size is at most 1.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Strong creatures (listed, giants, or able to reach level 2) spawn more often and in bigger
    // groups, and giants come in groups of at least a set size. Bosses are left alone and each
    // spawn list is changed only once.
    public static class SpawnTweaks
    {
        /// <summary>
        /// Holds list references for the session; a list counts as done even when none of its
        /// entries changed.
        /// </summary>
        private static readonly HashSet<SpawnSystemList> s_done = new HashSet<SpawnSystemList>();

        private static readonly HashSet<string> TopTier = new HashSet<string>
        {
            "Greydwarf_Elite", "Draugr_Elite", "Wraith", "Fenring", "Fenring_Cultist",
            "StoneGolem", "GoblinBrute", "GoblinShaman", "Lox", "Seeker", "SeekerBrute",
            "Gjall", "Dverger", "DvergerMage", "Charred_Melee", "Charred_Mage", "Charred_Archer",
            "Morgen", "Volture", "Asksvin", "FallenValkyrie", "BonemawSerpent", "Serpent",
            "Troll", "Abomination", "Ulv", "Bat", "Charred_Twitcher"
        };

        private static readonly HashSet<string> Giants = new HashSet<string>
        {
            "Troll", "Lox", "StoneGolem", "Abomination", "Gjall", "SeekerBrute",
            "Asksvin", "Morgen", "FallenValkyrie", "BonemawSerpent", "Serpent"
        };

        public static void Apply(SpawnSystem system)
        {
            Watchdog.Crumb("spawn.tweaks");
            float mult = CorvettePlugin.SpawnStrongMult.Value;
            int giant = CorvettePlugin.SpawnGiantGroup.Value;
            // Both settings must be neutral to skip; either one alone enables its own pass below.
            if (mult <= 1f && giant <= 1)
            {
                return;
            }
            foreach (SpawnSystemList list in system.m_spawnLists)
            {
                // HashSet.Add returns false for a list already handled, which skips it.
                if (list == null || !s_done.Add(list))
                {
                    continue;
                }
                int strongTouched = 0;
                int giantTouched = 0;
                foreach (SpawnSystem.SpawnData spawner in list.m_spawners)
                {
                    if (spawner == null || spawner.m_prefab == null)
                    {
                        continue;
                    }
                    string name = spawner.m_prefab.name;
                    Character c = spawner.m_prefab.GetComponent<Character>();
                    // Boss prefabs are skipped; prefabs without a Character component are still
                    // considered.
                    if (c != null && c.IsBoss())
                    {
                        continue;
                    }
                    bool isGiant = Giants.Contains(name);
                    // Giants count as strong, and so does any entry whose max level is 2 or more,
                    // even when its name is unlisted.
                    bool isStrong = isGiant || spawner.m_maxLevel >= 2 || TopTier.Contains(name);
                    if (isStrong && mult > 1f)
                    {
                        // Example with a multiplier of 1.5: interval 300 becomes 200, and max
                        // spawned 3 becomes 5 (4.5 rounded up). A group of 1–2 becomes 2–3, and a
                        // chance of 80 is capped at 100.
                        spawner.m_spawnInterval /= mult;
                        spawner.m_maxSpawned = Mathf.CeilToInt(spawner.m_maxSpawned * mult);
                        spawner.m_groupSizeMin = Mathf.CeilToInt(spawner.m_groupSizeMin * mult);
                        spawner.m_groupSizeMax = Mathf.CeilToInt(spawner.m_groupSizeMax * mult);
                        spawner.m_spawnChance = Mathf.Min(100f, spawner.m_spawnChance * mult);
                        strongTouched++;
                    }
                    if (isGiant && giant > 1)
                    {
                        // Runs after the multiplier and only raises values: with a giant size of
                        // 3, a group of 2–3 becomes 3–3 and max spawned becomes at least 3.
                        spawner.m_groupSizeMin = Mathf.Max(spawner.m_groupSizeMin, giant);
                        spawner.m_groupSizeMax = Mathf.Max(spawner.m_groupSizeMax, giant);
                        spawner.m_maxSpawned = Mathf.Max(spawner.m_maxSpawned, giant);
                        giantTouched++;
                    }
                }
                CorvettePlugin.Log.LogInfo($"Spawn tweaks: {list.name}: {strongTouched} strong entries x{mult:F2}, {giantTouched} giant entries group {giant}.");
            }
        }
    }

    [HarmonyPatch(typeof(SpawnSystem), "Awake")]
    public static class SpawnTweaksPatch
    {
        private static void Postfix(SpawnSystem __instance)
        {
            SpawnTweaks.Apply(__instance);
        }
    }
}
