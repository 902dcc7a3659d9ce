using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Damage to an airship without an attacker is capped per hit at AirshipImpactMax percent of max
    // health and never takes the hull below 1% health.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.ApplyDamage))]
    public static class AirshipImpactCapPatch
    {
        // Hits with an attacker keep their full damage.
        private static void Prefix(WearNTear __instance, ref float damage, HitData hitData)
        {
            if (damage <= 0f) return;
            if (__instance.GetComponent<Airship>() == null) return;
            // Hits with an attacker keep their full damage, so only terrain, wear and similar
            // sources are capped.
            if (hitData != null && hitData.GetAttacker() != null) return;
            var nv = __instance.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return;
            float max = __instance.m_health;
            float current = nv.GetZDO().GetFloat(ZDOVars.s_health, max);
            float cap = max * CorvettePlugin.AirshipImpactMax.Value / 100f;
            float floor = max * 0.01f;
            // A hit can at most take the hull down to 1% of max. Once the hull is at or below
            // that, the damage becomes zero.
            damage = Mathf.Min(new[] { damage, cap, Mathf.Max(0f, current - floor) });
        }
    }
}
