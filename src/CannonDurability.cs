/*
 * Tracks wear for two kinds of guns, each keeping a shot counter in its ZDO and lowering its
 * WearNTear health through WearUtil.SetHealth. CannonDurability stops firing at MaxShots, lowering
 * health toward a tenth of the maximum as shots add up, and lets players cycle a firing range
 * fraction stored in the ZDO. ShipGunWear allows some free shots, then takes a share of health for
 * each shot, and stops firing below a health percentage. A WearNTear.RPC_Repair postfix zeroes
 * both counters.
 */
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    internal static class WearUtil
    {
        /// <summary>
        /// Stores the new health in the ZDO and sends RPC_HealthChanged to every peer; the view
        /// must be valid.
        /// </summary>
        public static void SetHealth(ZNetView nview, float health)
        {
            nview.GetZDO().Set(ZDOVars.s_health, health);
            nview.InvokeRPC(ZNetView.Everybody, "RPC_HealthChanged", health);
        }
    }

    // Cannon wear: each shot lowers the piece's health down to a floor; once the shot
    // limit is reached the cannon stops firing until repaired. Using the cannon steps
    // through its firing range.
    public class CannonDurability : MonoBehaviour, Hoverable, Interactable, IGunWear
    {
        private const string ShotsKey = "oblefen_cannon_shots";
        private const string RangeKey = "oblefen_cannon_range";
        private const float MinHealthFraction = 0.1f;
        /// <summary>
        /// Fractions of FireRange that Interact cycles through.
        /// </summary>
        private static readonly float[] RangeSteps = { 0.25f, 0.5f, 0.667f, 0.85f, 1f };

        private ZNetView m_nview;
        private WearNTear m_wear;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_wear = GetComponent<WearNTear>();
        }

        private int Shots
        {
            get
            {
                if (m_nview == null || !m_nview.IsValid())
                {
                    return 0;
                }
                return m_nview.GetZDO().GetInt(ShotsKey, 0);
            }
        }

        public float RangeFraction
        {
            get
            {
                // A missing value reads as -1; the negated test also catches zero and NaN, all
                // falling back to DefenseLockFraction.
                float stored = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(RangeKey, -1f) : -1f;
                if (!(stored > 0f))
                {
                    return CorvettePlugin.DefenseLockFraction.Value;
                }
                return stored;
            }
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold || m_nview == null || !m_nview.IsValid())
            {
                return false;
            }
            // Ownership is claimed before the ZDO is written.
            if (!m_nview.IsOwner())
            {
                m_nview.ClaimOwnership();
            }
            float current = RangeFraction;
            int index = 0;
            // Finds the step within 0.02 of the current fraction; a default fraction matching no
            // step leaves index 0, so the next press gives 0.5 and an alt press gives 1.
            for (int i = 0; i < RangeSteps.Length; i++)
            {
                if (Mathf.Abs(RangeSteps[i] - current) < 0.02f)
                {
                    index = i;
                    break;
                }
            }
            // Steps wrap: alt from index 0 gives (0 + 5 - 1) % 5 = 4, and forward from 4 gives 0.
            index = alt ? (index + RangeSteps.Length - 1) % RangeSteps.Length : (index + 1) % RangeSteps.Length;
            m_nview.GetZDO().Set(RangeKey, RangeSteps[index]);
            // For example, FireRange 200 at step 0.667 shows 133 m.
            user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_cannon_range") + " " + Mathf.RoundToInt(CorvettePlugin.FireRange.Value * RangeSteps[index]) + " m");
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        public bool CanFire()
        {
            int max = CorvettePlugin.MaxShots.Value;
            // A MaxShots of zero or less removes the limit.
            return max <= 0 || Shots < max;
        }

        public void AddShot()
        {
            int max = CorvettePlugin.MaxShots.Value;
            // Shots are not counted while the limit is off.
            if (max <= 0 || m_nview == null || !m_nview.IsValid())
            {
                return;
            }
            int shots = Shots + 1;
            m_nview.GetZDO().Set(ShotsKey, shots);
            if (m_wear != null)
            {
                // Health is capped at m_health × Lerp(1, 0.1, shots / max); with max 40 and 20
                // shots that is 0.55 of full health.
                float used = Mathf.Clamp01((float)shots / max);
                float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_wear.m_health);
                // Taking the minimum with the current health means firing never raises health that
                // damage has already lowered.
                WearUtil.SetHealth(m_nview, Mathf.Min(health, m_wear.m_health * Mathf.Lerp(1f, MinHealthFraction, used)));
            }
        }

        public void ResetShots()
        {
            // Only the owner resets; on other clients the call does nothing.
            if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
            {
                m_nview.GetZDO().Set(ShotsKey, 0);
            }
        }

        public string GetHoverText()
        {
            int max = CorvettePlugin.MaxShots.Value;
            string text = "$piece_oblefen_cannon";
            if (max > 0 && m_nview != null && m_nview.IsValid())
            {
                // Clamped so shots past the limit still show zero remaining.
                int left = Mathf.Max(0, max - Shots);
                text = text + "\n$oblefen_cannon_durability: " + left + " / " + max;
                if (left == 0)
                {
                    text += "\n<color=red>$oblefen_cannon_needs_repair</color>";
                }
            }
            text = text + "\n$oblefen_cannon_range: " + Mathf.RoundToInt(CorvettePlugin.FireRange.Value * RangeFraction)
                + " m\n[<color=yellow><b>$KEY_Use</b></color>] $oblefen_cannon_range_next   [<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] $oblefen_cannon_range_prev";
            return Localization.instance.Localize(text);
        }

        public string GetHoverName()
        {
            return Localization.instance.Localize("$piece_oblefen_cannon");
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        // A repair resets the shot count of cannons and ship guns.
        [HarmonyPatch(typeof(WearNTear), "RPC_Repair")]
        private static class WearNTearRepair
        {
            private static void Postfix(WearNTear __instance)
            {
                var cannon = __instance.GetComponent<CannonDurability>();
                if (cannon != null)
                {
                    // ResetShots acts only where this client owns the piece.
                    cannon.ResetShots();
                }
                var shipGun = __instance.GetComponent<ShipGunWear>();
                if (shipGun != null)
                {
                    shipGun.ResetShots();
                }
            }
        }
    }

    // Ship gun wear: after the free shots, each shot costs a share of the piece's health;
    // below the cease-fire health the gun stops firing.
    public class ShipGunWear : MonoBehaviour, IGunWear
    {
        private const string ShotsKey = "oblefen_ship_shots";

        private ZNetView m_nview;
        private WearNTear m_wear;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_wear = GetComponent<WearNTear>();
        }

        public bool CanFire()
        {
            // Without wear or a valid view the gun may always fire.
            if (m_wear == null || m_nview == null || !m_nview.IsValid())
            {
                return true;
            }
            // ShipCeaseFireHealth is a percentage; at 25 the gun fires while health is at least a
            // quarter.
            return m_wear.GetHealthPercentage() >= CorvettePlugin.ShipCeaseFireHealth.Value / 100f;
        }

        public void ResetShots()
        {
            if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
            {
                m_nview.GetZDO().Set(ShotsKey, 0);
            }
        }

        public void AddShot()
        {
            if (m_nview == null || !m_nview.IsValid())
            {
                return;
            }
            int shots = m_nview.GetZDO().GetInt(ShotsKey, 0) + 1;
            m_nview.GetZDO().Set(ShotsKey, shots);
            int free = CorvettePlugin.ShipFreeShots.Value;
            // Every shot is counted, but wear starts only after the free shots; a free count of
            // zero or less turns wear off entirely.
            if (m_wear == null || free <= 0 || shots <= free)
            {
                return;
            }
            float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_wear.m_health);
            // With m_health 1000 and ShipWearPerShot 2, each shot costs 20 health; the floor of 1
            // keeps firing from destroying the piece.
            float wear = m_wear.m_health * CorvettePlugin.ShipWearPerShot.Value / 100f;
            WearUtil.SetHealth(m_nview, Mathf.Max(1f, health - wear));
        }
    }
}
