using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // While steering a vehicle: push the orbit distance out and strip the vehicle and piece layers
    // from the camera's block mask, so the camera isn't pulled in by the vehicle's own hull.
    // The original camera settings come back on Exit.
    public static class VehicleCamera
    {
        static readonly AccessTools.FieldRef<GameCamera, float> Distance = AccessTools.FieldRefAccess<GameCamera, float>("m_distance");
        static readonly AccessTools.FieldRef<Player, Transform> AttachCam = AccessTools.FieldRefAccess<Player, Transform>("m_attachPointCamera");

        static bool s_active;
        static float s_savedDistance;
        static float s_savedMax;
        static float s_savedMaxBoat;
        static LayerMask s_savedMask;

        // Optional cockpit view while steering: the camera rides a transform on the vehicle.
        static Transform s_cockpit;
        static bool s_cockpitOn;
        public static bool CockpitOn { get { return s_cockpitOn; } }

        // The pilot model is hidden in cockpit view by disabling the local player's renderers
        // (restored when shown again). Particle system renderers are left alone.
        static Renderer[] s_playerRenderers;
        static bool s_playerHidden;
        public static bool HidePilotAlways; // parked view: hide even in free-aim third person

        static float s_hideRefresh;
        static void HidePlayer(bool hide)
        {
            Player p = Player.m_localPlayer;
            if (p == null) { s_playerHidden = false; return; }
            if (hide == s_playerHidden) return;
            if (hide) s_playerRenderers = p.GetComponentsInChildren<Renderer>(true); // re-captured on each hide
            if (s_playerRenderers != null)
                foreach (Renderer r in s_playerRenderers) if (r != null && !(r is ParticleSystemRenderer)) r.enabled = !hide;
            s_playerHidden = hide;
        }

        // Mounting: saves the camera's original settings once, then widens the range, strips the
        // vehicle layers from the block mask and sets the orbit distance.
        public static void Enter(float distance)
        {
            GameCamera cam = GameCamera.instance;
            if (cam == null) return;
            // Originals are saved only on the first Enter, so remounting a vehicle while active
            // cannot save the widened values as originals.
            if (!s_active)
            {
                s_savedDistance = Distance(cam);
                s_savedMax = cam.m_maxDistance;
                s_savedMaxBoat = cam.m_maxDistanceBoat;
                s_savedMask = cam.m_blockCameraMask;
                s_active = true;
            }
            cam.m_maxDistance = Max;
            cam.m_maxDistanceBoat = Max;
            cam.m_blockCameraMask = (LayerMask)Mask;
            Distance(cam) = distance;
            // Entering always starts in third person and drops any cockpit from a previous
            // vehicle.
            s_cockpitOn = false; // no cockpit carried over between vehicles
            s_cockpit = null;
            Player p = Player.m_localPlayer;
            if (p != null) AttachCam(p) = null;
        }

        static int Mask
        {
            get
            {
                // Zero doubles as not computed; the mask is fetched once and kept.
                if (s_strip == 0) s_strip = LayerMask.GetMask("vehicle", "piece");
                // Built from the saved mask, so only vehicle and piece are removed and every other
                // layer stays as before.
                return (int)s_savedMask & ~s_strip;
            }
        }
        static int s_strip;
        static float Max
        {
            get
            {
                // Never less than the original boat range
                return Mathf.Max(s_savedMaxBoat, CorvettePlugin.VehicleCameraMax.Value);
            }
        }

        // Re-applied every frame while mounted; the saved originals come back on dismount only.
        public static void Keep()
        {
            GameCamera cam = GameCamera.instance;
            if (cam == null || !s_active) return;
            // Values are compared first so settings are only written when something else changed
            // them.
            if (cam.m_maxDistance != Max) cam.m_maxDistance = Max;
            if (cam.m_maxDistanceBoat != Max) cam.m_maxDistanceBoat = Max;
            if ((int)cam.m_blockCameraMask != Mask) cam.m_blockCameraMask = (LayerMask)Mask;

            Player p = Player.m_localPlayer;
            if (p == null) return;
            bool cockpitLook = s_cockpitOn && s_cockpit != null;
            if (cockpitLook)
            {
                // The cockpit transform follows the player's eye, so mouse look still turns the
                // view.
                if (p.m_eye != null) s_cockpit.rotation = p.m_eye.rotation;
                if (AttachCam(p) != s_cockpit) AttachCam(p) = s_cockpit; // re-assert after vanilla clears it
            }
            else if (AttachCam(p) != null)
            {
                AttachCam(p) = null;
            }

            // Hide the pilot in cockpit view or when asked to; the renderers are re-captured every second
            if (cockpitLook || HidePilotAlways)
            {
                // Clearing the flag forces HidePlayer to re-collect renderers, so newly equipped
                // gear is hidden within a second.
                if (Time.time > s_hideRefresh) { s_hideRefresh = Time.time + 1f; s_playerHidden = false; }
                HidePlayer(true);
            }
            else HidePlayer(false);
        }

        // Attach the camera to the cockpit point. Returns whether the cockpit view is now on.
        public static bool ToggleCockpit(Transform cockpitPoint)
        {
            if (cockpitPoint == null) return false;
            // Toggles for the same point; a different point always switches the view on.
            s_cockpitOn = !s_cockpitOn || s_cockpit != cockpitPoint;
            s_cockpit = cockpitPoint;
            Player p = Player.m_localPlayer;
            if (p != null) AttachCam(p) = s_cockpitOn ? cockpitPoint : null;
            return s_cockpitOn;
        }

        // Sets the orbit distance directly
        public static void SetDistance(float distance)
        {
            GameCamera cam = GameCamera.instance;
            if (cam != null) Distance(cam) = distance;
        }

        public static void Exit()
        {
            GameCamera cam = GameCamera.instance;
            Player p = Player.m_localPlayer;
            if (p != null) AttachCam(p) = null;
            HidePilotAlways = false;
            HidePlayer(false);
            s_cockpitOn = false;
            s_cockpit = null;
            // Without an active session nothing was saved, so the camera is left as it is.
            if (cam == null || !s_active) { s_active = false; return; }
            cam.m_maxDistance = s_savedMax;
            cam.m_maxDistanceBoat = s_savedMaxBoat;
            cam.m_blockCameraMask = s_savedMask;
            // Clamped to at least 1 so a saved distance of zero cannot leave the camera inside the
            // player.
            Distance(cam) = Mathf.Max(1f, s_savedDistance);
            s_active = false;
        }
    }
}
