using HarmonyLib;
using UnityEngine;

namespace Corvette;

// Blasts from a cannon shell, and everything those blasts set off, also deal chop damage so they fell trees.
// `Hitting` tells whether the hit currently being reported comes from a cannon source.
public static class CannonTrees
{
    // The tool tier is raised as well, since a target only breaks once its own tier is reached.
    private const short ToolTier = 10;
    /// <summary>
    /// Set only while a cannon shell or cannon-tagged area effect is running its spawn step, so
    /// `Tag` marks only what that source creates.
    /// </summary>
    private static bool s_spawning;
    /// <summary>
    /// Set only while a cannon source is reporting a hit, so `AddChop` leaves every other hit
    /// untouched.
    /// </summary>
    private static bool s_hitting;

    public static bool IsCannon(Component source)
    {
        return source != null && IsCannonSource(source);
    }

    public static bool Hitting => s_hitting;

    private static bool IsCannonSource(Component source)
    {
        return source.GetComponent<CorvetteShell>() != null || source.GetComponent<CannonBlast>() != null;
    }

    // Everything a cannon shell sets off afterwards is remembered, so the damage it spawns later can be seen to
    // come from the cannon and chop trees as well.
    private static void Tag(Component spawned)
    {
        // The check keeps an object from getting a second marker when it is set up more than once.
        if (s_spawning && spawned.GetComponent<CannonBlast>() == null)
        {
            spawned.gameObject.AddComponent<CannonBlast>();
        }
    }

    // Trees take chop damage only, so the supplement is chop – a configured percentage of the blast's total damage.
    private static void AddChop(HitData hit)
    {
        if (!s_hitting || hit == null)
        {
            return;
        }

        float percent = CorvettePlugin.TreeDamage.Value;
        // Chop already on the hit is kept as it is, so a hit that already chops is never doubled.
        if (percent <= 0f || hit.m_damage.m_chop > 0f)
        {
            return;
        }

        // A blast with 200 total damage at 25 percent adds 50 chop.
        hit.m_damage.m_chop = hit.m_damage.GetTotalDamage() * percent / 100f;
        if (hit.m_toolTier < ToolTier)
        {
            hit.m_toolTier = ToolTier;
        }
    }

    // Anything a cannon blast spawns keeps the marker, so the blast it starts later chops trees as well.
    private class CannonBlast : MonoBehaviour
    {
    }

    [HarmonyPatch(typeof(Projectile), "SpawnOnHit")]
    private static class ProjectileSpawnOnHit
    {
        private static void Prefix(Projectile __instance, out bool __state)
        {
            Watchdog.Crumb("cannon.spawn");
            // The previous value is restored afterwards, so a spawn nested inside another spawn
            // does not clear the outer one's flag.
            __state = s_spawning;
            s_spawning = IsCannonSource(__instance);
        }

        /// <summary>
        /// A finalizer runs even when the original method throws, so the flag can never stay set
        /// past this call.
        /// </summary>
        private static void Finalizer(bool __state)
        {
            s_spawning = __state;
        }
    }

    [HarmonyPatch(typeof(Aoe), "CustomFixedUpdate")]
    private static class AoeFixedUpdate
    {
        /// <summary>
        /// The area effect spawns its own hits from its fixed update, so the cannon flag must cover
        /// that update too.
        /// </summary>
        private static void Prefix(Aoe __instance, out bool __state)
        {
            __state = s_spawning;
            s_spawning = IsCannonSource(__instance);
        }

        private static void Finalizer(bool __state)
        {
            s_spawning = __state;
        }
    }

    // Projectiles and explosions set up while a cannon source is spawning are tagged as the cannon's.
    [HarmonyPatch(typeof(Projectile), "Setup")]
    private static class ProjectileSetup
    {
        private static void Postfix(Projectile __instance)
        {
            Tag(__instance);
        }
    }

    [HarmonyPatch(typeof(Aoe), "Setup")]
    private static class AoeSetup
    {
        private static void Postfix(Aoe __instance)
        {
            Tag(__instance);
        }
    }

    [HarmonyPatch(typeof(Projectile), "OnHit")]
    private static class ProjectileOnHit
    {
        private static void Prefix(Projectile __instance, out bool __state)
        {
            __state = s_hitting;
            s_hitting = IsCannonSource(__instance);
        }

        private static void Finalizer(bool __state)
        {
            s_hitting = __state;
        }
    }

    [HarmonyPatch(typeof(Aoe), "OnHit")]
    private static class AoeOnHit
    {
        private static void Prefix(Aoe __instance, out bool __state)
        {
            __state = s_hitting;
            s_hitting = IsCannonSource(__instance);
        }

        private static void Finalizer(bool __state)
        {
            s_hitting = __state;
        }
    }

    [HarmonyPatch(typeof(TreeBase), "Damage")]
    private static class TreeBaseDamage
    {
        private static void Prefix(HitData hit)
        {
            AddChop(hit);
        }
    }

    [HarmonyPatch(typeof(TreeLog), "Damage")]
    private static class TreeLogDamage
    {
        private static void Prefix(HitData hit)
        {
            AddChop(hit);
        }
    }

    // Only destructibles of the tree type get the extra chop.
    [HarmonyPatch(typeof(Destructible), "Damage")]
    private static class DestructibleDamage
    {
        private static void Prefix(Destructible __instance, HitData hit)
        {
            // Other destructibles, such as rocks, keep the hit unchanged.
            if (__instance.GetDestructibleType() == DestructibleType.Tree)
            {
                AddChop(hit);
            }
        }
    }
}
