/*
 * Harmony prefix that can cancel the local player's stop-doodad-control call while piloting a
 * Dreadnought.
 */
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette;

[HarmonyPatch(typeof(Player), nameof(Player.StopDoodadControl))]
public static class DreadnoughtHookUsePatch
{
    private static bool Prefix(Player __instance)
    {
        if (__instance != Player.m_localPlayer || !Dreadnought.IsPiloting(__instance, out Dreadnought drn))
            return true;
        // Returning false skips the original StopDoodadControl, which happens whenever
        // BeginUseHold returns true.
        return !drn.BeginUseHold();
    }
}
