/*
 * Rewrites the local player's control flags before SetControls runs, but only while the chainsword
 * is the current weapon. Block and block-hold are merged into the secondary attack. Holding
 * primary for more than 0.35 s switches a per-player state into sawing: the vanilla attack flags
 * are cleared, and the state's Saw runs each frame instead. Any other weapon, place mode or being
 * attached resets that state.
 */
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Holding primary attack revs the chainsword into a continuous saw instead of the
    // vanilla single-swing cadence. Releasing reverts to standard attacks.
    [HarmonyPatch(typeof(Player), "SetControls")]
    public static class ChainswordControlPatch
    {
        private static ChainswordState s_state;

        private static void Prefix(Player __instance, ref bool attack, ref bool attackHold,
            ref bool secondaryAttack, ref bool secondaryAttackHold, ref bool block, ref bool blockHold)
        {
            if (__instance != Player.m_localPlayer) return;
            // The state comes from PlayerComponentsPatch.Cached with s_state as its static slot,
            // so HoldTime and Sawing carry over between frames.
            ChainswordState st = PlayerComponentsPatch.Cached(__instance, ref s_state);
            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (weapon == null || weapon.m_shared.m_name != "$item_oblefen_chainsword"
                || __instance.InPlaceMode() || __instance.IsAttached())
            {
                st.HoldTime = 0f;
                st.Sawing = false;
                return;
            }

            // Block inputs are always folded into the secondary attack while the chainsword is held.
            secondaryAttack = secondaryAttack || block;
            secondaryAttackHold = secondaryAttackHold || blockHold;
            block = false;
            blockHold = false;

            if (attackHold)
            {
                st.HoldTime += Time.deltaTime;
                // At 60 fps, HoldTime passes 0.35 on about the 22nd held frame, so short taps
                // still reach vanilla as normal swings.
                if (st.HoldTime > 0.35f && !st.Sawing)
                {
                    st.Sawing = true;
                    HoldDebug.Log("chainsword: saw start");
                }
                if (st.Sawing)
                {
                    attack = false;
                    attackHold = false;
                    st.Saw(weapon);
                }
            }
            else
            {
                st.HoldTime = 0f;
                st.Sawing = false;
            }
        }
    }
}
