/*
 * Reshapes the local player's spear inputs before SetControls runs. A primary press starts a hold
 * that swallows the attack flags. On release, SpearFx.ChargedPending and WrathPending are set from
 * how long the hold lasted, and the attack is re-sent with hold kept on for 0.12 s. A block press
 * becomes one secondary attack. Holding block for more than 0.35 s starts a combo that calls
 * ComboHit each frame.
 */
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Vanilla primary attack (press-release) is swallowed while the spear is held or combo-ing,
    // then re-issued as a charged sweep on release or at the end of the hold window.
    [HarmonyPatch(typeof(Player), "SetControls")]
    public static class SpearControlPatch
    {
        private static SpearControlState s_state;

        private static void Prefix(Player __instance, ref bool attack, ref bool attackHold,
            ref bool secondaryAttack, ref bool secondaryAttackHold, ref bool block, ref bool blockHold)
        {
            if (__instance != Player.m_localPlayer) return;
            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            SpearControlState st = PlayerComponentsPatch.Cached(__instance, ref s_state);

            if (!SpearFx.IsSpear(weapon) || __instance.InPlaceMode() || __instance.IsAttached())
            {
                st.HoldL = false;
                st.HoldR = 0f;
                st.Combo = false;
                return;
            }

            // The HoldL guard means only the first pressed frame records T0L, so later frames with
            // attack still true never restart the timer.
            if (attack && !st.HoldL)
            {
                st.HoldL = true;
                st.T0L = Time.time;
                st.ChargeShown = false;
                HoldDebug.Log("spear: hold start");
            }

            if (st.HoldL)
            {
                if (attack || attackHold)
                {
                    // Swallowed during the hold so vanilla doesn't attack or restart the press.
                    attack = false;
                    attackHold = false;
                    // ChargeShown limits the ready message to once per hold.
                    if (!st.ChargeShown && Time.time - st.T0L >= CorvettePlugin.SpearChargeSeconds.Value)
                    {
                        st.ChargeShown = true;
                        __instance.Message(MessageHud.MessageType.TopLeft,
                            Localization.instance.Localize(Custodes.HasSet(__instance) ? "$oblefen_spear_wrath_ready" : "$oblefen_spear_charge_ready"));
                    }
                }
                else
                {
                    st.HoldL = false;
                    // With SpearChargeSeconds at 1.0, a release 1.2 s after the press gives
                    // charged true. WrathPending also needs Custodes.HasSet.
                    bool charged = Time.time - st.T0L >= CorvettePlugin.SpearChargeSeconds.Value;
                    HoldDebug.Log("spear: release held=" + (Time.time - st.T0L).ToString("F2") + " charged=" + charged + " set=" + Custodes.HasSet(__instance));
                    SpearFx.ChargedPending = charged;
                    SpearFx.WrathPending = charged && Custodes.HasSet(__instance);
                    // Fire the sweep now; keep emitting hold flags so the attack poke holds too.
                    attack = true;
                    attackHold = true;
                    st.ReleaseUntil = Time.time + 0.12f;
                }
            }
            else if (Time.time < st.ReleaseUntil)
            {
                // For 0.12 s after release, hold stays on so the re-issued attack is read as held.
                attackHold = true;
            }

            // HoldR at or below zero means no block is in progress. Setting it to 0.001 fires the
            // secondary attack only once per press.
            if (block && st.HoldR <= 0f)
            {
                secondaryAttack = true;
                st.HoldR = 0.001f;
            }
            if (blockHold)
            {
                st.HoldR += Time.deltaTime;
                if (st.HoldR > 0.35f && !st.Combo)
                {
                    st.Combo = true;
                    HoldDebug.Log("spear: combo start");
                }
                if (st.Combo) st.ComboHit(weapon);
            }
            else
            {
                st.HoldR = 0f;
                st.Combo = false;
            }
            // Cleared on every frame the spear path runs, so vanilla never sees a block while the
            // spear is held.
            block = false;
            blockHold = false;
        }
    }
}
