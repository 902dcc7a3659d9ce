using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Decides what the mining charge treats as ore from the rock itself - what it drops - rather than a
    // hardcoded prefab list: a rock counts when its drop table (or that of the rock it turns into when
    // destroyed) holds an ore or scrap item. Covers modded rocks automatically. Cached per prefab name.
    public static class OreTargets
    {
        static readonly HashSet<string> OreItems = new HashSet<string>
        {
            "CopperOre","TinOre","SilverOre","IronScrap","BlackMetalScrap","FlametalOre","FlametalOreNew",
            "CopperScrap","SilverScrap","IronOre"
        };
        static readonly Dictionary<string, bool> s_cache = new Dictionary<string, bool>();

        // Dump of every ore-yielding prefab to the log, for per-rock tuning.
        public static void LogScan()
        {
            if (ZNetScene.instance == null) return;
            List<string> ores = new List<string>();
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null) continue;
                IDestructible d = prefab.GetComponent<IDestructible>();
                if (d != null && IsOre(d)) ores.Add(prefab.name);
            }
            ores.Sort();
            CorvettePlugin.Log.LogInfo("Mining charge ore targets (" + ores.Count + "): " + string.Join(", ", ores.ToArray()));
        }

        public static bool IsOre(IDestructible d)
        {
            // Stamina rocks are checked uncached on each call, since their drop table is read
            // directly.
            if (d is MineRock5 m5) return HasOre(m5.m_dropItems);
            if (d is MineRock m1) return Check(m1.gameObject.name, () => HasOre(m1.m_dropItems));
            // A plain destructible counts only through the rock it spawns when destroyed; its own
            // drops are ignored.
            if (d is Destructible ds) return Check(ds.gameObject.name, () =>
            {
                if (ds.m_spawnWhenDestroyed == null) return false;
                MineRock5 rock5 = ds.m_spawnWhenDestroyed.GetComponent<MineRock5>();
                if (rock5 != null) return HasOre(rock5.m_dropItems);
                MineRock rock = ds.m_spawnWhenDestroyed.GetComponent<MineRock>();
                return rock != null && HasOre(rock.m_dropItems);
            });
            return false;
        }

        // Names the items a stamina rock drops, for diagnostics.
        public static string Describe(MineRock5 m5)
        {
            List<string> names = new List<string>();
            if (m5.m_dropItems != null && m5.m_dropItems.m_drops != null)
                foreach (var d in m5.m_dropItems.m_drops)
                    if (d.m_item != null) names.Add(d.m_item.name);
            return "MineRock5[" + string.Join("/", names.ToArray()) + "]";
        }

        static bool Check(string name, System.Func<bool> compute)
        {
            // Spawned instances carry a "(Clone)" suffix, so it is stripped to share one cache
            // entry with the prefab name.
            name = name.Replace("(Clone)", "");
            bool hit;
            // The result, including false, is cached for the rest of the process, so a drop table
            // changed later is not re-read.
            if (!s_cache.TryGetValue(name, out hit)) { hit = compute(); s_cache[name] = hit; }
            return hit;
        }

        static bool HasOre(DropTable table)
        {
            if (table == null || table.m_drops == null) return false;
            foreach (var d in table.m_drops)
                if (d.m_item != null && OreItems.Contains(d.m_item.name)) return true;
            return false;
        }
    }
}
