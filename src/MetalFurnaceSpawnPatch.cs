/*
 * Replaces the smelter's output spawn for metal-furnace pieces, turning each ore into a fractional
 * amount of metal that builds up as a per-metal credit on the furnace's ZDO. Only whole units are
 * dropped, and the remainder is kept for the next spawn. Other smelters, and ores that
 * Industry.TryMetalReturn does not map, fall through to the vanilla spawn.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Corvette;

[HarmonyPatch(typeof(Smelter), "Spawn")]
public static class MetalFurnaceSpawnPatch
{
    private static readonly AccessTools.FieldRef<Smelter, ZNetView> View = AccessTools.FieldRefAccess<Smelter, ZNetView>("m_nview");

    private static bool Prefix(Smelter __instance, string ore, int stack)
    {
        if (__instance == null || !__instance.name.StartsWith("OBLEFEN_MetalFurnace")) return true;
        if (!Industry.TryMetalReturn(ore, out string metal, out float amount)) return true;

        var view = View(__instance);
        if (view == null || !view.IsValid()) return false;

        string key = "oblefen_credit_" + metal;
        // A stack of zero or less counts as one. For example, with a stored credit of 0.8 and an
        // amount of 0.4, the total is 1.2, so one metal drops and 0.2 is saved. The 0.0001 lets a
        // total such as 2.9999999 count as 3.
        float total = view.GetZDO().GetFloat(key, 0f) + amount * Mathf.Max(1, stack);
        int whole = Mathf.FloorToInt(total + 0.0001f);
        view.GetZDO().Set(key, total - whole);

        if (whole <= 0) return false;
        var prefab = global::Jotunn.Managers.PrefabManager.Instance.GetPrefab(metal);
        if (prefab == null) return false;

        __instance.m_produceEffects.Create(__instance.transform.position, __instance.transform.rotation);
        var drop = UnityEngine.Object.Instantiate(prefab, __instance.m_outputPoint.position, __instance.m_outputPoint.rotation).GetComponent<ItemDrop>();
        if (drop != null)
        {
            drop.m_itemData.m_stack = Mathf.Min(whole, drop.m_itemData.m_shared.m_maxStackSize);
            ItemDrop.OnCreateNew(drop);
        }
        return false;
    }
}
