/*
 * After each Player.Update, the local player gets a BossPowerTicker component once, and remote
 * players are skipped.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class BossPowerAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance != Player.m_localPlayer) return;
      // An existing component ends the postfix, which stops a duplicate being added every frame.
      if (__instance.GetComponent<BossPowerTicker>() != null) return;
      __instance.gameObject.AddComponent<BossPowerTicker>();
    }
  }
}
