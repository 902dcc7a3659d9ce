/*
 * Replaces the sail force of ships whose cached vehicle has a Dreadnought, driving them along
 * their forward axis and smoothing the change through the ship's own private fields; other ships
 * fall through to the original method.
 */
using HarmonyLib;
using UnityEngine;

namespace Corvette;

/// <summary>
/// Intercepts Ship.GetSailForce at priority 600 to apply Dreadnought-specific thrust.
/// </summary>
[HarmonyPatch(typeof(Ship), "GetSailForce")]
[HarmonyPriority(Priority.High)]
public static class DreadnoughtThrustPatch
{
    private static readonly AccessTools.FieldRef<Ship, Vector3> SailForce =
        AccessTools.FieldRefAccess<Ship, Vector3>("m_sailForce");
    private static readonly AccessTools.FieldRef<Ship, Vector3> WindChangeVelocity =
        AccessTools.FieldRefAccess<Ship, Vector3>("m_windChangeVelocity");

    private static bool Prefix(Ship __instance, float sailSize, ref Vector3 __result)
    {
        var dread = VehicleCache.Get(__instance).Dreadnought;
        if (dread == null) return true;

        // A speed of 9 on the ground gives 1, so the force is unscaled; a speed of 18 gives 2,
        // which is squared to 4 below.
        float speedMult = CorvettePlugin.DreadSpeed.Value
                        * (dread.Flying ? CorvettePlugin.DreadFlySpeedMult.Value : 1f)
                        / 9f;

        Vector3 targetForce = __instance.transform.forward
            * (__instance.m_sailForceFactor * sailSize * speedMult * speedMult);
        SailForce(__instance) = Vector3.SmoothDamp(
            SailForce(__instance),
            targetForce,
            ref WindChangeVelocity(__instance),
            0.5f, 99f);
        __result = SailForce(__instance);
        // Skips the original so it cannot overwrite the smoothed force.
        return false;
    }
}
