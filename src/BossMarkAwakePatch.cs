using HarmonyLib;

namespace Corvette
{
    // Re-apply boss visuals on Awake from synced data — independent of which client handles the kill.
    [HarmonyPatch(typeof(Character), "Awake")]
    public static class BossMarkAwakePatch
    {
        /// <summary>
        /// Runs after every Character Awake; the boss name key is the only gate, so an empty or
        /// unset name leaves the character untouched.
        /// </summary>
        private static void Postfix(Character __instance)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;
            string name = nview.GetZDO().GetString("oblefen_boss_name", "");
            if (string.IsNullOrEmpty(name)) return;
            BossMark.Apply(__instance.gameObject, name, nview.GetZDO().GetString("oblefen_boss_quest", ""));
        }
    }
}
