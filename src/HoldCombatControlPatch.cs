using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Corvette;

// Hold detection, per weapon:
//
// DELAY (Delay()): press → hold → release fires the attack, charged when held past the charge time
//   - Custodes Spear, Chain Axe, Power Fist: Primary
//   - Chainsword, Chain Axe, Power Fist: Secondary
//
// TICK (Tick()): hold → action loops; release → stops
//   - Chainsword: Primary (saw)
//   - Custodes Spear: Secondary (combo)
[HarmonyPatch(typeof(Player), "SetControls")]
public static class HoldCombatControlPatch
{
    private static HoldCombat.State s_state;

    /// <summary>
    /// Rewrites the local player's attack inputs before SetControls applies them. Remote players
    /// are left alone.
    /// </summary>
    private static void Prefix(Player __instance, ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool secondaryAttackHold)
    {
        if (__instance != Player.m_localPlayer)
        {
            return;
        }

        Watchdog.Crumb("hold.controls");
        HoldCombat.State state = PlayerComponentsPatch.Cached<HoldCombat.State>(__instance, ref s_state);
        ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
        string token = weapon != null ? weapon.m_shared.m_name : null;
        // Leaving a handled weapon, or entering build mode or being attached, drops any hold
        // without firing. ReleaseUntil and Shown are kept as they were.
        if (token == null || !HoldCombat.Handles(token) || __instance.InPlaceMode() || __instance.IsAttached())
        {
            state.P.Holding = false;
            state.P.Ticking = false;
            state.P.TickTime = 0f;
            state.S.Holding = false;
            state.S.Ticking = false;
            state.S.TickTime = 0f;
            return;
        }

        // Mirrors the PrimaryDelay and SecondaryDelay flags in the Profiles table. Both must
        // change together when a weapon is added.
        bool primaryDelayed = token == "$item_oblefen_custodesspear" || token == "$item_oblefen_chainaxe" || token == "$item_oblefen_powerfist";
        bool secondaryDelayed = token != "$item_oblefen_custodesspear";
        if (primaryDelayed)
        {
            HoldCombat.Delay(__instance, token, false, state.P, ref attack, ref attackHold);
        }
        else
        {
            HoldCombat.Tick(__instance, weapon, token, false, state.P, ref attack, ref attackHold);
        }

        // Primary is processed first, and the two slots keep separate state, so both buttons can
        // be held at once.
        if (secondaryDelayed)
        {
            HoldCombat.Delay(__instance, token, true, state.S, ref secondaryAttack, ref secondaryAttackHold);
            return;
        }

        HoldCombat.Tick(__instance, weapon, token, true, state.S, ref secondaryAttack, ref secondaryAttackHold);
    }
}
