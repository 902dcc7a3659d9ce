/*
 * After Player.Update, the local player's object receives a StormShieldState component if it has
 * none yet.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class StormShieldAttachPatch {
    static void Postfix(Player __instance) {
      // Remote players are ignored.
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<StormShieldState>() != null) return;
      __instance.gameObject.AddComponent<StormShieldState>();
    }
  }
}
