/*
 * Hooks Player.Update so the local player's object gains an AstartesShield on the first frame it
 * lacks one.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class AstartesShieldAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<AstartesShield>() != null) return;
      __instance.gameObject.AddComponent<AstartesShield>();
    }
  }
}
