using System.Collections.Generic;
using System.IO;
using BepInEx.Logging;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// General/GfxJobs: turns on graphics jobs in the game's boot.config. The engine reads that
    /// file only at launch, so the change shows on the next start. The original is kept once as
    /// boot.config.corvette.bak.
    /// </summary>
    public static class GfxJobs
    {
        private static readonly string[] s_keys = { "gfx-enable-gfx-jobs", "gfx-enable-native-gfx-jobs" };

        public static void Apply(ManualLogSource log)
        {
            if (!CorvettePlugin.GfxJobsEnabled.Value) return;
            string path = Path.Combine(Application.dataPath, "boot.config");
            if (!File.Exists(path))
            {
                log.LogWarning("GfxJobs: " + path + " not found; graphics jobs not set.");
                return;
            }

            List<string> lines = new List<string>(File.ReadAllLines(path));
            bool changed = false;
            foreach (string key in s_keys)
            {
                // A key already present is rewritten in place, so no key is ever listed twice.
                int i = lines.FindIndex(line => line.Split('=')[0].Trim() == key);
                if (i >= 0 && lines[i].Substring(lines[i].IndexOf('=') + 1).Trim() == "1") continue;
                if (i >= 0) lines[i] = key + "=1";
                else lines.Add(key + "=1");
                changed = true;
            }
            if (!changed)
            {
                log.LogInfo("GfxJobs: graphics jobs already on in " + path + ".");
                return;
            }

            // The backup is made only once, so it stays the file as it was before the first rewrite.
            string backup = path + ".corvette.bak";
            if (!File.Exists(backup)) File.Copy(path, backup);
            File.WriteAllLines(path, lines);
            log.LogInfo("GfxJobs: set gfx-enable-gfx-jobs=1 and gfx-enable-native-gfx-jobs=1 in " + path + " (takes effect on the next game start).");
        }
    }
}
