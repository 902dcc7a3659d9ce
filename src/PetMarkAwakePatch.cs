using HarmonyLib;

namespace Corvette
{
    // Re-apply pet visuals on Awake from synced data — independent of who did the taming.
    [HarmonyPatch(typeof(Character), "Awake")]
    public static class PetMarkAwakePatch
    {
        private static void Postfix(Character __instance)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;
            // Only an exact 1 marks a pet; any other stored value leaves the character unmarked.
            if (nview.GetZDO().GetInt("oblefen_pet", 0) != 1) return;
            // The false argument is passed on every restore from synced data.
            PetMark.Apply(__instance.gameObject, false);
        }
    }
}
