using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace Corvette
{
    // ---- Dense-area LOD -------------------------------------------------------
    // Every 2 s the local client counts the building pieces around it and the
    // other objects the scene has loaded. The busier the area, the more shadow
    // distance and LOD bias are scaled down, and from half-way up the ramp the
    // point light and point light shadow limits are capped too. Only rendering
    // settings change; the player's own values are restored afterwards.
    [HarmonyPatch(typeof(Player), "Update")]
    public static class DenseArea
    {
        private const float Interval = 2f;
        private static float s_timer;
        private static float s_level;
        private static bool s_active;
        private static float s_baseShadow;
        private static float s_setShadow;
        private static float s_baseLod;
        private static float s_setLod;
        private static int s_baseLights;
        private static int s_setLights;
        private static int s_baseShadows;
        private static int s_setShadows;
        private static int s_bucket = -1;

        public static float Level => s_level;

        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            s_timer += Time.deltaTime;
            // Work runs every 2 s, so the settings change in steps at most that often.
            if (s_timer < Interval) return;
            s_timer = 0f;
            if (!CorvettePlugin.DenseAreaEnabled.Value || ZNetScene.instance == null)
            {
                Restore();
                return;
            }
            // Building pieces near the player, and everything else the scene
            // has loaded.
            var playerPos = __instance.transform.position;
            float radius = CorvettePlugin.DenseAreaRadius.Value;
            float r2 = radius * radius;
            var pieces = WearNTear.GetAllInstances();
            int nearby = 0;
            for (int i = 0; i < pieces.Count; i++)
            {
                var piece = pieces[i];
                if (piece == null) continue;
                var d = piece.transform.position - playerPos;
                // Distance is measured flat on x and z, so pieces above or below still count.
                if (d.x * d.x + d.z * d.z <= r2) nearby++;
            }
            int loaded = ZNetScene.instance.NrOfInstances();
            // Everything loaded that isn't a building piece counts as nature; clamped at zero.
            int nature = Mathf.Max(0, loaded - pieces.Count);

            // A built-up fort is judged by its piece count, a wilderness by
            // the rest.
            float t = Ramp(nearby, CorvettePlugin.DensePieceStart.Value, CorvettePlugin.DensePieceFull.Value);
            float w = Ramp(nature, CorvettePlugin.DenseNatureStart.Value, CorvettePlugin.DenseNatureFull.Value);
            // Wilderness counts half: a full nature ramp alone reaches 0.5, a full piece ramp
            // alone reaches 1.
            float target = Mathf.Clamp01(t + w * 0.5f);

            // Ramp, not a step: at most a quarter of the range per check.
            s_level = Mathf.MoveTowards(s_level, target, 1f / 4f);
            Apply(s_level);

            // Logged only when the level crosses into a new quarter step, not every check.
            int step = Mathf.RoundToInt(s_level * 4f);
            if (step != s_bucket)
            {
                s_bucket = step;
                CorvettePlugin.Log.LogInfo($"Dense area: level {s_level * 100f:F0}% (pieces within {radius:F0} m: {nearby}, other loaded objects: {nature}) -> shadow distance {QualitySettings.shadowDistance:F0} m, lod bias {QualitySettings.lodBias:F2}, point lights {LightLod.m_lightLimit}, point light shadows {LightLod.m_shadowLimit}");
            }
        }

        private static float Ramp(int n, int start, int full)
        {
            // A full threshold at or below start turns the ramp into a step at start.
            if (full <= start) return n >= start ? 1f : 0f;
            return Mathf.Clamp01((float)(n - start) / (full - start));
        }

        private static void Apply(float level)
        {
            float shadow = QualitySettings.shadowDistance;
            float lod = QualitySettings.lodBias;
            // Tolerances compare floats written earlier against what the settings read back.
            bool shadowForeign = s_active && Mathf.Abs(shadow - s_setShadow) > 0.01f;
            bool lodForeign = s_active && Mathf.Abs(lod - s_setLod) > 0.0001f;
            bool lightsForeign = s_active && LightLod.m_lightLimit != s_setLights;
            bool shadowsForeign = s_active && LightLod.m_shadowLimit != s_setShadows;
            // A value that is no longer what this pass wrote last time is the
            // player's new setting: the baseline restarts from it.
            if (!s_active || shadowForeign) s_baseShadow = shadow;
            if (!s_active || lodForeign) s_baseLod = lod;
            if (!s_active || lightsForeign) s_baseLights = LightLod.m_lightLimit;
            if (!s_active || shadowsForeign) s_baseShadows = LightLod.m_shadowLimit;
            s_active = true;
            // At full level with a 0.5 scale, a 100 m baseline shadow distance becomes 50 m.
            s_setShadow = s_baseShadow * Mathf.Lerp(1f, CorvettePlugin.DenseShadowScale.Value, level);
            s_setLod = s_baseLod * Mathf.Lerp(1f, CorvettePlugin.DenseLodScale.Value, level);
            QualitySettings.shadowDistance = s_setShadow;
            QualitySettings.lodBias = s_setLod;
            // Point light limits are only capped from half-way up the ramp.
            bool doorstep = level >= 0.5f;
            s_setLights = doorstep ? Tighten(s_baseLights, CorvettePlugin.DensePointLights.Value) : s_baseLights;
            s_setShadows = doorstep ? Tighten(s_baseShadows, CorvettePlugin.DensePointLightShadows.Value) : s_baseShadows;
            LightLod.m_lightLimit = s_setLights;
            LightLod.m_shadowLimit = s_setShadows;
        }

        // The lower of the player's limit and the cap wins. A negative player
        // limit means unlimited; a negative cap (config's -1) reads as "off".
        private static int Tighten(int baseLimit, int cap)
        {
            if (cap < 0) return baseLimit;
            return baseLimit >= 0 ? Mathf.Min(baseLimit, cap) : cap;
        }

        /// <summary>
        /// Each setting is put back only if it still holds what this code wrote; a value the player
        /// changed meanwhile is kept.
        /// </summary>
        public static void Restore()
        {
            if (!s_active) return;
            s_active = false;
            if (Mathf.Abs(QualitySettings.shadowDistance - s_setShadow) <= 0.01f)
                QualitySettings.shadowDistance = s_baseShadow;
            if (Mathf.Abs(QualitySettings.lodBias - s_setLod) <= 0.0001f)
                QualitySettings.lodBias = s_baseLod;
            if (LightLod.m_lightLimit == s_setLights) LightLod.m_lightLimit = s_baseLights;
            if (LightLod.m_shadowLimit == s_setShadows) LightLod.m_shadowLimit = s_baseShadows;
            s_level = 0f;
            s_bucket = -1;
        }
    }

    // The player's settings come back when the scene goes away.
    [HarmonyPatch(typeof(ZNetScene), "OnDestroy")]
    public static class DenseAreaRestorePatch
    {
        private static void Postfix()
        {
            DenseArea.Restore();
        }
    }

    // ---- Diving -----------------------------------------------------------
    // While swimming, crouch dives, jump rises, and otherwise the player
    // floats back up. Staying below the surface costs stamina by depth.
    public static class Diving
    {
        public static bool Active;
        private static Rigidbody s_body;

        // How far the character is below its swim depth.
        public static float Below(Character c)
        {
            // Positive means the character is deeper than its normal swimming depth.
            return c.GetLiquidLevel() - c.transform.position.y - c.m_swimDepth;
        }

        private static bool UiBusy()
        {
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            return Console.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible() || TextInput.IsVisible();
        }

        public static void AfterSwim(Character c, float dt)
        {
            if (CorvettePlugin.DiveEnabled == null || !CorvettePlugin.DiveEnabled.Value)
            {
                Active = false;
                return;
            }
            Player p = c as Player;
            if ((object)p == null || p != Player.m_localPlayer) return;
            if (p.IsAttached() || p.IsDead() || Time.time < JumpPackUser.WaterLaunchUntil)
            {
                Active = false;
                return;
            }
            bool busy = UiBusy();
            bool down = !busy && (ZInput.GetButton("Crouch") || ZInput.GetButton("JoyCrouch"));
            bool up = !busy && (ZInput.GetButton("Jump") || ZInput.GetButton("JoyJump"));
            float below = Below(p);
            // At the surface with no crouch held, the game's own swimming is left alone.
            if (!down && below <= 0.05f)
            {
                Active = false;
                return;
            }
            if (s_body == null || s_body.gameObject != p.gameObject)
                s_body = p.GetComponent<Rigidbody>();
            if (s_body == null) return;

            float target;
            // Without stamina the crouch no longer dives and the player floats instead.
            if (down && p.HaveStamina(1f)) target = -CorvettePlugin.DiveSpeed.Value;
            else if (up) target = CorvettePlugin.DiveSpeed.Value;
            else target = CorvettePlugin.DiveFloatSpeed.Value;
            // Rising stops at the surface so the player isn't pushed out of the water.
            if (target > 0f && below <= 0.05f)
            {
                Active = false;
                return;
            }
            Vector3 v = s_body.linearVelocity;
            // Vertical speed eases toward the target at up to 40 units per second each second, not
            // set outright.
            v.y = Mathf.MoveTowards(v.y, target, 40f * dt);
            s_body.linearVelocity = v;
            Active = below > 0.05f;
            if (below > 0f)
            {
                // Stamina cost grows with depth: 2 per metre at 3 m deep costs 6 per second, times
                // the game's move stamina rate.
                float cost = CorvettePlugin.DiveStaminaPerMeter.Value * below * dt * Game.m_moveStaminaRate;
                if (cost > 0f) p.UseStamina(cost);
            }
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateSwimming")]
    public static class DivingSwimPatch
    {
        private static void Postfix(Character __instance, float dt)
        {
            Diving.AfterSwim(__instance, dt);
        }
    }

    // While diving the camera may follow below the water surface; otherwise
    // the original limit, captured once, is put back.
    [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
    public static class DivingCameraPatch
    {
        private static float s_saved = float.NaN;

        private static void Prefix(GameCamera __instance)
        {
            // Captured once, on the first camera update, before any change is made.
            if (float.IsNaN(s_saved)) s_saved = __instance.m_minWaterDistance;
            // -1000 lets the camera go far below the surface while diving.
            __instance.m_minWaterDistance = Diving.Active ? -1000f : s_saved;
        }
    }
}
