/*
 * A Player.Update postfix that adds CustodesShield to the local player only, skipping the add once
 * it exists.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class CustodesShieldAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<CustodesShield>() != null) return;
      __instance.gameObject.AddComponent<CustodesShield>();
    }
  }
}
