// Stand-in for the BepInEx mod loader's chainloader: loads a plugin onto the manager object and keeps the table of loaded plugins.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    private static readonly ManualLogSource s_log = new("BepInEx");

    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

    // Stand-in only: adds the plugin to the manager object (its Awake runs) and logs what it bound and patched.
    public static T Load<T>(UnityEngine.GameObject manager) where T : BaseUnityPlugin
    {
        var meta = (BepInPlugin)System.Attribute.GetCustomAttribute(typeof(T), typeof(BepInPlugin));
        s_log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
        T plugin = manager.AddComponent<T>();
        int patched = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(meta.GUID));
        s_log.LogInfo($"Loaded [{meta.Name} {meta.Version}]: {plugin.Config.Count} config entries bound, {patched} methods patched");
        return plugin;
    }
}
