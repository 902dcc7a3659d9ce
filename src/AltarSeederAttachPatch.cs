/*
 * After every Player.Update, attaches an AltarSeeder to the local player if absent.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class AltarSeederAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance != Player.m_localPlayer) return;
      // It is found on later frames, so this patch adds it only once.
      if (__instance.GetComponent<AltarSeeder>() != null) return;
      __instance.gameObject.AddComponent<AltarSeeder>();
    }
  }
}
