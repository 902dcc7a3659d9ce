using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // The airship's target level as the ship's own water level: buoyancy pushes the hull up to
    // whatever level the owner has set.
    [HarmonyPatch(typeof(Ship), nameof(Ship.CustomFixedUpdate))]
    public static class AirshipFloatPatch
    {
        private static Airship s_current;
        // A float plane, when present, supplies the datum instead of the airship level.
        private static IFloatPlane s_plane;

        /// <summary>
        /// The current ship is held in statics only for the span of CustomFixedUpdate, so GetLevel
        /// knows which ship it is serving. This relies on ships being updated one at a time.
        /// </summary>
        private static void Prefix(Ship __instance) { var v = VehicleCache.Get(__instance); s_current = v.Airship; s_plane = v.Plane; }
        private static void Postfix() { s_current = null; s_plane = null; }

        // Ships that are neither airships nor on a float plane get the vanilla water level.
        public static float GetLevel(Vector3 point, ref WaterVolume previous)
        {
            var level = Floating.GetWaterLevel(point, ref previous);
            // Max keeps real water in charge whenever it is higher, so a ship at sea never sinks
            // below the waves.
            if (s_plane != null) return Mathf.Max(level, s_plane.FloatLevel(point));
            if (s_current == null) return level;
            return Mathf.Max(level, s_current.Level);
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var original = AccessTools.Method(typeof(Floating), nameof(Floating.GetWaterLevel),
                new[] { typeof(Vector3), typeof(WaterVolume).MakeByRefType() });
            var replacement = AccessTools.Method(typeof(AirshipFloatPatch), nameof(GetLevel));
            var count = 0;
            foreach (var c in instructions)
            {
                // Every GetWaterLevel call in CustomFixedUpdate is redirected, so all buoyancy
                // points use the raised level.
                if (original != null && c.Calls(original))
                {
                    c.operand = replacement;
                    count++;
                }
                yield return c;
            }
            // If a game update changes Floating.GetWaterLevel, ships still float but can no longer climb.
            if (count == 0)
                CorvettePlugin.Log.LogError("Airship: Ship.CustomFixedUpdate water level calls not found; airships will not fly.");
        }
    }

    // Steam thrust replaces wind: the airship is pushed along its heading by the squared downwind
    // speed setting, reduced further when crippled or on the water.
    [HarmonyPatch(typeof(Ship), "GetSailForce")]
    public static class AirshipThrustPatch
    {
        private static readonly AccessTools.FieldRef<Ship, Vector3> SailForce = AccessTools.FieldRefAccess<Ship, Vector3>("m_sailForce");
        private static readonly AccessTools.FieldRef<Ship, Vector3> WindChangeVelocity = AccessTools.FieldRefAccess<Ship, Vector3>("m_windChangeVelocity");

        private static bool Prefix(Ship __instance, float sailSize, ref Vector3 __result)
        {
            var airship = VehicleCache.Get(__instance).Airship;
            // Not an airship: vanilla wind sailing.
            if (airship == null) return true;

            float downwind = CorvettePlugin.AirshipDownwindSpeed.Value;
            // Thrust grows with the square of the setting. Crippling and the water penalty are
            // squared too, so a 50% water penalty leaves 25% of the thrust.
            float speed = downwind * downwind;
            if (airship.Crippled)
            {
                float cripple = CorvettePlugin.AirshipCrippledSpeed.Value;
                speed *= cripple * cripple;
            }
            if (airship.OnWater)
            {
                float penalty = 1f - CorvettePlugin.AirshipWaterPenalty.Value / 100f;
                speed *= penalty * penalty;
            }
            var target = __instance.transform.forward * (__instance.m_sailForceFactor * sailSize * speed);
            ref Vector3 windChange = ref WindChangeVelocity(__instance);
            // This is smoothed over about one second, as wind force is, so thrust eases in rather
            // than jumping.
            SailForce(__instance) = Vector3.SmoothDamp(SailForce(__instance), target, ref windChange, 1f, 99f);
            __result = SailForce(__instance);
            return false;
        }
    }
}
