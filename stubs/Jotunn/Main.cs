// Stand-in for the Jotunn mod library's plugin: starts the managers and hooks the game's start-up with Harmony.
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;

namespace Jotunn;

[BepInPlugin(ModGuid, "Jotunn", "2.20.0")]
public class Main : BaseUnityPlugin
{
    public const string ModGuid = "com.jotunn.jotunn";

    private static Harmony s_harmony;

    public static ManualLogSource Log { get; } = new("Jotunn");

    private void Awake()
    {
        // A new load starts from empty managers, as a fresh game process does.
        PrefabManager.Reset();
        ItemManager.Reset();
        PieceManager.Reset();
        LocalizationManager.Reset();
        ZoneManager.Reset();
        if (s_harmony != null) return;
        s_harmony = new Harmony(ModGuid);
        s_harmony.PatchAll(typeof(Main).Assembly);
    }

    // Runs each subscriber on its own, so one failing mod does not stop the others.
    public static void Raise(Action handlers, string name)
    {
        if (handlers == null) return;
        foreach (Action handler in handlers.GetInvocationList())
        {
            try { handler(); }
            catch (Exception e) { Log.LogError("Exception in " + name + " subscriber: " + e); }
        }
    }
}

[HarmonyPatch]
public static class GameStartPatches
{
    [HarmonyPostfix, HarmonyPatch(typeof(ZNetScene), "Awake")]
    public static void ZNetSceneAwake() => PrefabManager.Instance.VanillaUp();

    [HarmonyPostfix, HarmonyPatch(typeof(ObjectDB), "Awake")]
    public static void ObjectDBAwake() => PrefabManager.Instance.VanillaUp();

    [HarmonyPostfix, HarmonyPatch(typeof(ZoneSystem), "Awake")]
    public static void ZoneSystemAwake() => ZoneManager.Raise();

    [HarmonyPostfix, HarmonyPatch(typeof(Localization), nameof(Localization.SetLanguage))]
    public static void LanguageSet(Localization __instance) => LocalizationManager.Instance.GetLocalization().Apply(__instance);
}
