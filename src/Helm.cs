using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Corvette
{
    // The Stormraven's rudder: a detented helm, not the ship's free-turning analog wheel. The
    // helmsman steps through a fixed set of deflections — center, then port or starboard in
    // increasing steps up to full — so the same corrections are easy to repeat. Holding the use
    // key leaves the helm.
    public class RudderHelm : MonoBehaviour
    {
        private const float HoldToLeave = 0.6f;

        // rudder deflection for each detent step, as a fraction of full
        private static readonly float[] Detents = { 0f, 1f / 6f, 1f / 3f, 2f / 3f, 1f };

        // current detent, -4 (full port) .. +4 (full starboard); reset when the helmsman leaves
        public int Detent;
        /// <summary>
        /// Raised only for the length of the StopDoodadControl call.
        /// </summary>
        public bool LeaveRequested;      // set around our own forced exit so the gate lets it through

        private Ship m_ship;
        private bool m_wasAtHelm;
        private float m_ignoreUntil;     // input is ignored briefly after taking the helm

        private void Awake() { m_ship = GetComponent<Ship>(); }

        // raw rudder target in the game's convention (-1 port .. +1 starboard)
        public float TargetValue()
        {
            int m = Mathf.Abs(Detent);
            // The clamp keeps the index within the five-entry table even if Detent is set out of
            // range from outside.
            return Mathf.Sign(Detent) * Detents[Mathf.Clamp(m, 0, 4)];
        }

        private bool LocalAtHelm()
        {
            Player p = Player.m_localPlayer;
            return p != null && m_ship != null && p.GetControlledShip() == m_ship;
        }

        private float m_useDownTime = -1f;

        private void Update()
        {
            Watchdog.Crumb("helm");
            // When the helmsman leaves, the rudder returns to center and the hold timer is reset.
            if (!LocalAtHelm()) { m_useDownTime = -1f; LeaveRequested = false; if (m_wasAtHelm) Detent = 0; m_wasAtHelm = false; return; }
            // 0.3 s lets the use key that took the helm be released, so it does not start a
            // hold-to-leave.
            if (!m_wasAtHelm) { m_wasAtHelm = true; m_ignoreUntil = Time.time + 0.3f; }   // ride out the use-key release
            if (Time.time < m_ignoreUntil) return;                 // just took the helm
            if ((Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || Menu.IsVisible()) return; // typing / menu

            if (ZInput.GetKeyDown(KeyCode.Q, true)) Step(-1);       // toward port

            if (ZInput.GetKeyDown(KeyCode.E, true)) Step(1);        // toward starboard

            // hold use to leave the helm
            if (ZInput.GetKeyDown(KeyCode.F, true)) m_useDownTime = Time.time;
            if (ZInput.GetKeyUp(KeyCode.F, true)) m_useDownTime = -1f;
            // Leaves only after F has been held 0.6 s, timed from its key-down while at the helm.
            if (ZInput.GetKey(KeyCode.F, true) && m_useDownTime >= 0f && Time.time - m_useDownTime >= HoldToLeave)
            {
                m_useDownTime = -1f;
                // The leave patch lets this call through while the flag is raised.
                LeaveRequested = true;                              // bypass our own leave gate
                Player.m_localPlayer.StopDoodadControl();           // direct exit (releases control + animation)
                LeaveRequested = false;
            }
        }

        private void Step(int dir)
        {
            Detent = Mathf.Clamp(Detent + dir, -4, 4);
            Announce();
        }

        private void Announce()
        {
            if (MessageHud.instance == null) return;
            string text;
            if (Detent == 0)
                text = Localization.instance.Localize("$oblefen_rudder_center");
            else
            {
                string side = Localization.instance.Localize(Detent < 0 ? "$oblefen_rudder_port" : "$oblefen_rudder_starboard");
                int m = Mathf.Abs(Detent);
                string amt = m == 4 ? Localization.instance.Localize("$oblefen_rudder_full")
                                    : Mathf.RoundToInt(Detents[m] * 90f) + "°";
                text = string.Format("{0} {1} ({2})", side, m, amt);
            }
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text, 0, null);
        }

        // analog steering input (A/D) retakes the helm — the player asked for a direction, so stop
        // holding the detent rather than stepping back toward it
        public void ManualInput() { if (Detent != 0) Detent = 0; }
    }

    // Hook AFTER the game applies its own steering. Analog steering (A/D) clears the detent;
    // otherwise the rudder moves toward the detent's deflection.
    [HarmonyPatch(typeof(Ship), "ApplyControlls")]
    public static class RudderHelmApplyPatch
    {
        private static readonly AccessTools.FieldRef<Ship, float> RudderValue =
            AccessTools.FieldRefAccess<Ship, float>("m_rudderValue");

        private static void Postfix(Ship __instance, Vector3 dir)
        {
            RudderHelm h = __instance.GetComponent<RudderHelm>();
            if (h == null) return;
            // Any real A/D input drops the detent, and the game's own steering is left as it
            // applied it.
            if (Mathf.Abs(dir.x) > 0.01f) { h.ManualInput(); return; }
            float target = h.TargetValue();
            float v = RudderValue(__instance);
            // Moves at twice the ship's rudder speed per physics step, so the detent is reached
            // quickly but not instantly.
            RudderValue(__instance) = Mathf.MoveTowards(v, target, __instance.m_rudderSpeed * 2f * Time.fixedDeltaTime);
        }
    }

    // a press of "use" doesn't leave the detented helm; only our own hold-to-leave exit goes through
    [HarmonyPatch(typeof(Player), "StopDoodadControl")]
    public static class RudderHelmLeavePatch
    {
        private static bool Prefix(Player __instance)
        {
            Ship s = __instance.GetControlledShip();
            RudderHelm r = (s != null) ? s.GetComponent<RudderHelm>() : null;
            // Ships without a RudderHelm, and the hold-to-leave exit, use the game's normal leave
            // path.
            if (r == null || r.LeaveRequested) return true;
            // Blocks only a fresh "Use" press, so other calls to StopDoodadControl still leave the
            // helm.
            return !ZInput.GetButtonDown("Use") && !ZInput.GetButtonDown("JoyUse");
        }
    }
}
