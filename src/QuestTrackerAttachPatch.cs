/*
 * Gives the local player one QuestExploreTracker, attached from a Player.Update postfix on the
 * first frame it is missing.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class QuestTrackerAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<QuestExploreTracker>() != null) return;
      __instance.gameObject.AddComponent<QuestExploreTracker>();
    }
  }
}
