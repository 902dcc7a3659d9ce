/*
 * Attaches a BossSpawner to the local player's object from a Player.Update postfix, once per
 * object.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class BossSpawnerAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance != Player.m_localPlayer) return;
      if (__instance.GetComponent<BossSpawner>() != null) return;
      __instance.gameObject.AddComponent<BossSpawner>();
    }
  }
}
