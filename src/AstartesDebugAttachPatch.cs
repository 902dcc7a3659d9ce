/*
 * Runs after each Player.Update and gives only the local player's object an AstartesDebug
 * component.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class AstartesDebugAttachPatch {
    static void Postfix(Player __instance) {
      // Other players' instances return here untouched.
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<AstartesDebug>() != null) return;
      __instance.gameObject.AddComponent<AstartesDebug>();
    }
  }
}
