/*
 * Unlike the other attach patches, every Player instance gets a QuestRpc, and EnsureBossRpc runs
 * after each update.
 */
using UnityEngine;
using HarmonyLib;

namespace Corvette {

  [HarmonyPatch(typeof(Player), "Update")]
  public static class QuestRpcAttachPatch {
    static void Postfix(Player __instance) {
      if (__instance.GetComponent<QuestRpc>() == null)
        __instance.gameObject.AddComponent<QuestRpc>();
      // Called every frame for each player, even when the component already existed.
      QuestRpc.EnsureBossRpc();
    }
  }
}
