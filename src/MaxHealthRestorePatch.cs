using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Valheim resets a character's max health to the prefab value in Awake, overwriting the
    // synced per-instance max HP of boss phases and the Bust. Restore it when the ZDO says so.
    [HarmonyPatch(typeof(Character), "Awake")]
    public static class MaxHealthRestorePatch
    {
        private static void Postfix(Character __instance)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // Only the owner writes health, so non-owners skip and pick up the owner's synced
            // values.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;

            // Zero is the unset default, so only a positive stored value triggers a restore.
            float hp = nview.GetZDO().GetFloat("oblefen_max_hp", 0f);
            if (hp <= 0f || Mathf.Approximately(__instance.GetMaxHealth(), hp)) return;

            // Clamp before raising or lowering the cap: with current 800 and stored max 500,
            // health becomes 500.
            float health = Mathf.Min(__instance.GetHealth(), hp);
            __instance.SetMaxHealth(hp);
            __instance.SetHealth(health);
        }
    }
}
