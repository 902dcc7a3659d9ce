/*
 * A Player.Update postfix makes sure the local player carries one JumpPackUser component, adding
 * it when missing.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class JumpPackAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<JumpPackUser>() != null) return;
      __instance.gameObject.AddComponent<JumpPackUser>();
    }
  }
}
