using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Credits the killer of a creature with hunt progress
    [HarmonyPatch(typeof(Character), "OnDeath")]
    public static class QuestHuntPatch
    {
        /// <summary>
        /// Reads the private last-hit field so the killing blow's attacker can be credited.
        /// </summary>
        static readonly AccessTools.FieldRef<Character, HitData> LastHit = AccessTools.FieldRefAccess<Character, HitData>("m_lastHit");
        static void Prefix(Character __instance)
        {
            if (__instance == null || __instance.IsPlayer()) return;
            var nv = __instance.GetComponent<ZNetView>();
            // Only the network owner of the creature credits, so one death isn't counted by
            // several clients.
            if (nv == null || !nv.IsValid() || !nv.IsOwner()) return;
            var last = LastHit(__instance);
            var p = last != null ? last.GetAttacker() as Player : null;
            if (p == null) return;

            // A quest boss hands on its quest id, so its kill goes to the boss quest alone.
            var mark = __instance.GetComponent<BossMark>();
            QuestRpc.Credit(p, Utils.GetPrefabName(__instance.gameObject), mark != null ? mark.QuestId : "");
        }
    }
}
