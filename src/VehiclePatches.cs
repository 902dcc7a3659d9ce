/*
 * Adds a damage bonus for shots tagged MeltaShot, hands a Stormraven's helm control over by RPC,
 * routes a piloting player's combat input to the Dreadnought's weapons, and gives the Dreadnought
 * collision ramming. Two static flags spread and apply the tag. s_spawning is true while a tagged
 * projectile spawns on hit or a tagged Aoe ticks, so any Projectile or Aoe set up in that window
 * is tagged too. s_hitting is true during a tagged OnHit, when damage prefixes on buildings,
 * rocks, destructibles and big creatures scale the hit. Each flag is saved in a prefix and
 * restored in a finalizer, so nested calls and exceptions leave the outer value intact.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// A marker component with no members; its presence alone makes an object a melta shot.
    /// </summary>
    public class MeltaShot : MonoBehaviour { }

    public static class MeltaPatches
    {
        /// <summary>
        /// True while a tagged object may create child projectiles or area effects.
        /// </summary>
        private static bool s_spawning;
        /// <summary>
        /// True while a tagged object's hit is being resolved.
        /// </summary>
        private static bool s_hitting;

        private static bool IsMelta(Component c) =>
            c != null && c.GetComponent<MeltaShot>() != null;

        /// <summary>
        /// Read on every hit, so a config change takes effect at once.
        /// </summary>
        private static float Mult => CorvettePlugin.DreadMeltaBonus.Value;

        [HarmonyPatch(typeof(Projectile), "SpawnOnHit")]
        private static class SpawnOnHit
        {
            /// <summary>
            /// The previous flag goes into __state, and the finalizer restores it even if
            /// SpawnOnHit throws.
            /// </summary>
            private static void Prefix(Projectile __instance, out bool __state)
            {
                __state = s_spawning;
                s_spawning = IsMelta(__instance);
            }

            private static void Finalizer(bool __state) => s_spawning = __state;
        }

        [HarmonyPatch(typeof(Aoe), "CustomFixedUpdate")]
        private static class AoeTick
        {
            private static void Prefix(Aoe __instance, out bool __state)
            {
                __state = s_spawning;
                s_spawning = IsMelta(__instance);
            }

            private static void Finalizer(bool __state) => s_spawning = __state;
        }

        [HarmonyPatch(typeof(Aoe), nameof(Aoe.Setup))]
        private static class AoeSetup
        {
            /// <summary>
            /// Skips objects that already carry the tag, so a component is never added twice.
            /// </summary>
            private static void Postfix(Aoe __instance)
            {
                if (s_spawning && !IsMelta(__instance))
                    __instance.gameObject.AddComponent<MeltaShot>();
            }
        }

        [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
        private static class ProjSetup
        {
            private static void Postfix(Projectile __instance)
            {
                if (s_spawning && !IsMelta(__instance))
                    __instance.gameObject.AddComponent<MeltaShot>();
            }
        }

        [HarmonyPatch(typeof(Projectile), "OnHit")]
        private static class ProjHit
        {
            private static void Prefix(Projectile __instance, out bool __state)
            {
                __state = s_hitting;
                s_hitting = IsMelta(__instance);
            }

            private static void Finalizer(bool __state) => s_hitting = __state;
        }

        [HarmonyPatch(typeof(Aoe), "OnHit")]
        private static class AoeHit
        {
            private static void Prefix(Aoe __instance, out bool __state)
            {
                __state = s_hitting;
                s_hitting = IsMelta(__instance);
            }

            private static void Finalizer(bool __state) => s_hitting = __state;
        }

        [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Damage))]
        private static class Building
        {
            private static void Prefix(HitData hit)
            {
                // Modify scales every damage type by the bonus, e.g. a bonus of 1.5 turns 100 fire
                // into 150.
                if (s_hitting && hit != null) hit.m_damage.Modify(Mult);
            }
        }

        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
        private static class Rock5
        {
            private static void Prefix(HitData hit)
            {
                if (s_hitting && hit != null) hit.m_damage.Modify(Mult);
            }
        }

        [HarmonyPatch(typeof(MineRock), nameof(MineRock.Damage))]
        private static class Rock
        {
            private static void Prefix(HitData hit)
            {
                if (s_hitting && hit != null) hit.m_damage.Modify(Mult);
            }
        }

        [HarmonyPatch(typeof(Destructible), nameof(Destructible.Damage))]
        private static class Destr
        {
            private static void Prefix(HitData hit)
            {
                if (s_hitting && hit != null) hit.m_damage.Modify(Mult);
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        private static class Big
        {
            private static void Prefix(Character __instance, HitData hit)
            {
                // Players and tamed creatures never get the bonus.
                if (!s_hitting || hit == null || __instance == null || __instance.IsPlayer() || __instance.IsTamed()) return;
                // The bonus applies to bosses and to creatures whose max health reaches the
                // threshold; with a threshold of 1000, a 1200-health creature is boosted and an
                // 800-health one is not.
                if (__instance.IsBoss() || __instance.GetMaxHealth() >= CorvettePlugin.DreadMeltaBigHealth.Value)
                    hit.m_damage.Modify(Mult);
            }
        }
    }

    [HarmonyPatch(typeof(ShipControlls), nameof(ShipControlls.Interact))]
    public static class GroundBoardingPatch
    {
        private static bool Prefix(ShipControlls __instance, Humanoid character, bool repeat, ref bool __result)
        {
            Ship ship = __instance.m_ship;
            // Repeat presses and ships without a Stormraven fall through to the original Interact.
            if (repeat || ship == null || ship.GetComponent<Stormraven>() == null)
                return true;

            // Set before any exit, so every refusal below reports no interaction and skips the
            // original method.
            __result = false;

            Player player = character as Player;
            if (player == null || player.IsEncumbered())
                return false;

            ZNetView nv = ship.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid())
                return false;

            // The range check runs only when an attach point exists.
            if (__instance.m_attachPoint != null
                && Vector3.Distance(player.transform.position, __instance.m_attachPoint.position) > __instance.m_maxUseRange)
                return false;

            // Control is requested through the ship's network view with the player's ID, not taken
            // locally.
            nv.InvokeRPC("RequestControl", player.GetPlayerID());
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    public static class DreadnoughtInputPatch
    {
        private static void Prefix(Player __instance, ref bool attack, ref bool attackHold, ref bool secondaryAttack,
            ref bool secondaryAttackHold, ref bool block, ref bool blockHold, ref bool jump, ref bool crouch)
        {
            // Only the local player while piloting; everyone else keeps their normal controls.
            if (__instance != Player.m_localPlayer || !Dreadnought.IsPiloting(__instance, out Dreadnought d)) return;

            DreadnoughtWeapons weapons = d.GetComponent<DreadnoughtWeapons>();
            if (weapons != null) weapons.Input(attack, attackHold, secondaryAttack, block, blockHold);
            // After forwarding, every input is cleared so the pilot's character does not attack,
            // block, jump or crouch.
            attack = attackHold = secondaryAttack = secondaryAttackHold = block = blockHold = jump = crouch = false;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
    public static class DreadnoughtHotbarPatch
    {
        /// <summary>
        /// Returning false skips hotbar use while the local player pilots a Dreadnought.
        /// </summary>
        private static bool Prefix(Player __instance) =>
            __instance != Player.m_localPlayer || !Dreadnought.IsPiloting(__instance, out _);
    }

    public class DreadRam : MonoBehaviour
    {
        private ZNetView m_nview;
        private Rigidbody m_body;
        private void Awake() { m_nview = GetComponent<ZNetView>(); m_body = GetComponent<Rigidbody>(); }
        private void OnCollisionEnter(Collision c) { Hit(c); }
        private void OnCollisionStay(Collision c) { Hit(c); }
        /// <summary>
        /// Last hit time per object enforces a one-second cooldown per target; in the destructible
        /// branch the map is cleared once it exceeds 64 entries.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<GameObject, float> m_recent = new System.Collections.Generic.Dictionary<GameObject, float>();
        private void Hit(Collision collision)
        {
            // Only the network owner deals ram damage, so a collision is not applied on several
            // clients.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_body == null || collision.collider == null) return;
            // Does nothing if ram damage is configured at zero or below, or below 1 unit per
            // second of speed.
            if (CorvettePlugin.DreadRamDamage.Value <= 0f || m_body.linearVelocity.magnitude < 1f) return;
            Watchdog.Crumb("dread.ram");
            // Resolves the collider to its hittable object and ignores the Dreadnought and its own
            // children.
            GameObject h = Projectile.FindHitObject(collision.collider); if (h == null || h == gameObject || h.transform.IsChildOf(transform)) return;
            Character c = h.GetComponent<Character>();
            if (c != null)
            {
                // Creatures need at least 2 units per second; players and tamed creatures are
                // never trampled.
                if (c.IsPlayer() || c.IsTamed() || m_body.linearVelocity.magnitude < 2f) return;
                if (m_recent.TryGetValue(h, out float lastHit) && Time.time - lastHit < 1f) return;
                m_recent[h] = Time.time;
                HitData hit = new HitData(); hit.m_damage.m_blunt = CorvettePlugin.DreadTrampleDamage.Value; hit.m_pushForce = 80f; hit.m_staggerMultiplier = 3f;
                hit.m_point = collision.contactCount > 0 ? collision.GetContact(0).point : c.GetCenterPoint();
                // The direction is normalized before y is set to 0.2, which adds a slight upward
                // lift.
                hit.m_dir = (c.transform.position - transform.position).normalized; hit.m_dir.y = .2f; hit.m_hitType = HitData.HitType.PlayerHit;
                // The local player is credited only when piloting this exact Dreadnought;
                // otherwise the hit has no attacker.
                Player pl = Player.m_localPlayer != null && Dreadnought.IsPiloting(Player.m_localPlayer, out Dreadnought d) && d == GetComponent<Dreadnought>() ? Player.m_localPlayer : null;
                hit.SetAttacker(pl); c.Damage(hit); return;
            }
            var t = h.GetComponent<IDestructible>();
            if (t == null || FriendlyFire.IsProtected(h)) return;
            if (m_recent.TryGetValue(h, out float last) && Time.time - last < 1f) return;
            m_recent[h] = Time.time; if (m_recent.Count > 64) m_recent.Clear();
            HitData ram = new HitData();
            // A single config value fills blunt, chop and pickaxe damage, so the ram breaks wood
            // and rock alike.
            ram.m_damage.m_blunt = CorvettePlugin.DreadRamDamage.Value; ram.m_damage.m_chop = CorvettePlugin.DreadRamDamage.Value; ram.m_damage.m_pickaxe = CorvettePlugin.DreadRamDamage.Value;
            ram.m_toolTier = 10; ram.m_point = collision.contactCount > 0 ? collision.GetContact(0).point : collision.collider.bounds.center; ram.m_dir = transform.forward;
            ram.m_hitCollider = collision.collider; ram.m_hitType = HitData.HitType.Turret; ram.m_staggerMultiplier = 100f; t.Damage(ram);
        }
    }
}
