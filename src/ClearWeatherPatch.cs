using HarmonyLib;

namespace Corvette;

// Forces clear weather when enabled, except during the intro and inside zones that set their own environment.
[HarmonyPatch(typeof(EnvMan), "GetEnvironmentOverride")]
public static class ClearWeatherPatch
{
    private static void Postfix(ref string __result)
    {
        if (!CorvettePlugin.AlwaysClearWeather.Value)
        {
            return;
        }

        // The intro keeps its own weather.
        if (Player.m_localPlayer != null && Player.m_localPlayer.InIntro())
        {
            return;
        }

        // A zone's own environment is left alone.
        if (!string.IsNullOrEmpty(EnvZone.GetEnvironment()))
        {
            return;
        }

        // The returned name replaces the override only after both exceptions have passed.
        __result = "Clear";
    }
}
