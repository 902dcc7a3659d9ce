/*
 * Adds a HelmCamera to the local player's object the first frame Player.Update finishes without
 * one.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class HelmCameraAttachPatch {
    static void Postfix(Player __instance) {
      // Non-local players never receive it.
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<HelmCamera>() != null) return;
      __instance.gameObject.AddComponent<HelmCamera>();
    }
  }
}
