/*
 * Lets the helm player raise and lower the airship by sending climb and descend input to the
 * owner, who turns it into a shared target level. Update runs on every client: the helm reads jump
 * and crouch, sends changes to the owner by RPC, shows throttled warnings, lights the boiler and
 * spins the propellers. FixedUpdate on the owner moves Level by the input, burns fuel, applies the
 * crippled floor, the ceiling and the lead limits, writes Level to the ZDO, scales steering and
 * wears the hull at altitude. Other clients only copy Level from the ZDO. Fuel lives in the ZDO
 * and only the owner changes it, through RPC_AddFuel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Corvette
{
    // Steam airship. The owner steers a target hull height (Level) from the helm's climb and descend
    // input, bounded by fuel, health and the altitude ceiling, and shares it through the ZDO;
    // AirshipFloatPatch raises the ship's water level to it so buoyancy carries the hull up.
    public class Airship : MonoBehaviour, IMechCarrier
    {
        private const string LevelKey = "oblefen_air_level";
        private const string InputRpc = "OBLEFEN_AirInput";
        private const string FuelKey = "oblefen_air_fuel";
        private const string FuelRpc = "OBLEFEN_AirFuel";
        // Within this many metres of sea level the ship counts as on the water.
        private const float AirborneHeight = 1.5f;
        /// <summary>
        /// The owner keeps using the last input for this long. A held key is resent every
        /// SendInterval (0.2 s), well inside the hold, so the input stays continuous, and a lost
        /// release message runs out on its own.
        /// </summary>
        private const float InputHold = 0.6f;  // seconds a steering input persists after its RPC
        private const float SendInterval = 0.2f;
        // How far the target level may lead the hull upward and downward.
        private const float LeadUp = 2.5f;
        private const float LeadDown = 5f;
        private const float MessageInterval = 8f;

        private ZNetView m_nview;
        private Ship m_ship;
        private WearNTear m_wear;
        private Rigidbody m_body;
        private readonly List<Transform> m_props = new List<Transform>();
        private readonly List<Transform> m_rotors = new List<Transform>();
        /// <summary>
        /// Starting far in the past means no input counts as held until the first RPC arrives.
        /// </summary>
        private float m_inputTime = -99f;
        private float m_input;
        private float m_sendTimer;
        private float m_lastSent;
        private float m_messageTimer;
        private float m_wearTimer;

        /// <summary>
        /// NegativeInfinity marks an unset level. FixedUpdate then starts from the current hull
        /// height, and the float patch's Max with the water level ignores it.
        /// </summary>
        public float Level = float.NegativeInfinity;        // target hull Y
        /// <summary>
        /// Captured once in Awake so the crippled scaling in FixedUpdate always works from the
        /// original forces and does not compound frame after frame.
        /// </summary>
        private float m_baseBackward;
        private float m_baseSteer;
        private float m_spin;
        private GameObject m_lit;

        // A single mech slot hanging below the hull.
        public int SlotCount => 1;
        /// <summary>
        /// The slot hangs lower for larger mechs, for example scale 1 gives y = -2.2 - 5.7 = -7.9
        /// m.
        /// </summary>
        public Vector3 SlotLocal(int slot, float mechScale) =>
            new Vector3(0f, -2.2f - 5.7f * mechScale, 0f);
        public float HookRadius => 7f;
        public float HookMinHeight => 3f;

        /// <summary>
        /// Falls back to 30 when no ZoneSystem exists.
        /// </summary>
        private static float SeaLevel => ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;

        // Below the crippled health share the ship is forced down to emergency altitude and loses speed.
        public bool Crippled => HealthPercent() < CorvettePlugin.AirshipCrippledHealth.Value;
        // At or near sea level.
        public bool OnWater => m_ship != null && m_body != null && Altitude() <= AirborneHeight;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_ship = GetComponent<Ship>();
            m_wear = GetComponent<WearNTear>();
            m_body = GetComponent<Rigidbody>();
            if (m_ship != null)
            {
                m_baseBackward = m_ship.m_backwardForce;
                m_baseSteer = m_ship.m_stearForce;
            }
            Transform corvette = transform.Find("corvette");
            if (corvette != null)
            {
                foreach (Transform child in corvette)
                {
                    if (child.name == "AirProp") m_props.Add(child);
                    else if (child.name == "AirRotor") m_rotors.Add(child);
                }
            }
            // Both the lists and the boiler light stay empty or null when there is no "corvette"
            // child, and every use of them tolerates that.
            m_lit = corvette != null ? corvette.Find("BoilerLit")?.gameObject : null;

            // Without a ZDO, no RPCs are registered and Level stays unset.
            if (m_nview == null || m_nview.GetZDO() == null) return;
            m_nview.Register<float>(InputRpc, RPC_Input);
            m_nview.Register(FuelRpc, RPC_AddFuel);
            Level = m_nview.GetZDO().GetFloat(LevelKey, float.NegativeInfinity);
        }

        /// <summary>
        /// Hull height in the same frame as the water level the ship floats on, so it can be
        /// compared directly with Level and sea level.
        /// </summary>
        private float HullY() => m_body.worldCenterOfMass.y - m_ship.m_waterLevelOffset;

        // Hull health as a percentage of max.
        private float HealthPercent()
        {
            // With no wear component or no valid view, health reads as full, so the ship is never
            // crippled or barred from climbing.
            if (m_wear == null || m_nview == null || !m_nview.IsValid()) return 100f;
            return m_wear.GetHealthPercentage() * 100f;
        }

        // Height of the hull above sea level.
        private float Altitude() => HullY() - SeaLevel;

        public float GetFuel()
        {
            if (m_nview == null || !m_nview.IsValid()) return 0f;
            return m_nview.GetZDO().GetFloat(FuelKey, 0f);
        }

        public bool HasSteam() => !CorvettePlugin.AirshipRequireFuel.Value || GetFuel() > 0f;

        public void AddFuel()
        {
            // The request goes through the network view. RPC_AddFuel ignores it on every client
            // except the owner, so only one client writes the fuel value.
            if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC(FuelRpc);
        }

        private void RPC_AddFuel(long sender)
        {
            if (!m_nview.IsOwner()) return;
            // Adds one coal and stops at capacity. For example, with capacity 10, fuel 9.5 becomes
            // 10 rather than 10.5.
            float fuel = Mathf.Min(GetFuel() + 1f, CorvettePlugin.AirshipFuelCapacity.Value);
            m_nview.GetZDO().Set(FuelKey, fuel);
        }

        private void RPC_Input(long sender, float input)
        {
            m_input = Mathf.Clamp(input, -1f, 1f);
            m_inputTime = Time.time;
        }

        private void Update()
        {
            if (m_nview == null || !m_nview.IsValid() || m_ship == null || m_body == null) return;
            var fdt = Time.deltaTime;

            Watchdog.Crumb("airship.update");
            var player = Player.m_localPlayer;
            bool helmed = player != null && player.GetControlledShip() == m_ship;
            if (helmed)
            {
                float input = 0f;
                if (!InputBlocked())
                {
                    if (ZInput.GetButton("Jump") || ZInput.GetButton("JoyJump")) input += 1f;
                    if (ZInput.GetButton("Crouch") || ZInput.GetButton("JoyCrouch")) input -= 1f;
                }
                m_sendTimer -= fdt;
                // Sends at once when the input changes, including the release to 0, and otherwise
                // repeats a nonzero input every SendInterval to refresh the owner's hold timer.
                if (input != m_lastSent || (input != 0f && m_sendTimer <= 0f))
                {
                    m_sendTimer = SendInterval;
                    m_lastSent = input;
                    m_nview.InvokeRPC(InputRpc, input);
                }
                if (input > 0f && !HasSteam())
                    Message("$oblefen_air_nofuel");
                else if (input > 0f && HealthPercent() < CorvettePlugin.AirshipNoClimbHealth.Value)
                    Message("$oblefen_air_noclimb");
            }

            // One timer is shared by every message, so a warning shown here also silences the helm
            // messages for 8 s.
            m_messageTimer -= fdt;
            if (player != null && m_ship.IsPlayerInBoat(player))
            {
                // The checks run as a priority chain, and only the first match in a frame is
                // shown: no fuel, low fuel (under 2 coal), crippled above emergency altitude + 5,
                // wear altitude, then warn altitude.
                bool up = Altitude() > AirborneHeight;
                if (up && !HasSteam())
                    Message("$oblefen_air_nofuel");
                else if (up && CorvettePlugin.AirshipRequireFuel.Value
                    && GetFuel() < 2f)
                    Message("$oblefen_air_lowfuel");
                else if (Crippled && Altitude() > CorvettePlugin.AirshipEmergencyAltitude.Value + 5f)
                    Message("$oblefen_air_crippled");
                else if (Altitude() > CorvettePlugin.AirshipWearAltitude.Value)
                    Message("$oblefen_air_wear");
                else if (Altitude() > CorvettePlugin.AirshipWarnAltitude.Value)
                    Message("$oblefen_air_warn");
            }

            // When fuel is required, the boiler is lit whenever fuel remains. Otherwise it is lit
            // only while the ship is aloft.
            bool steaming = CorvettePlugin.AirshipRequireFuel.Value ? GetFuel() > 0f : Altitude() > AirborneHeight;
            if (m_lit != null && m_lit.activeSelf != steaming) m_lit.SetActive(steaming);

            // Propellers spin up over two seconds while under steam and either aloft or under way,
            // and spin down the same way otherwise.
            bool throttled = HasSteam() && (Altitude() > AirborneHeight || m_ship.GetSpeedSetting() != 0);
            // A rate of 0.5 per second takes the spin from 0 to 1 in two seconds.
            m_spin = Mathf.MoveTowards(m_spin, throttled ? 1f : 0f, fdt * 0.5f);
            if (m_spin > 0.001f)
            {
                // At full spin the props turn 540°/s and the rotors 1.4 times that, 756°/s.
                float turn = 540f * m_spin * fdt;
                for (int i = 0; i < m_props.Count; i++) m_props[i].Rotate(0f, 0f, turn, Space.Self);
                for (int i = 0; i < m_rotors.Count; i++) m_rotors[i].Rotate(0f, 0f, turn * 1.4f, Space.Self);
            }
        }

        private static bool InputBlocked()
        {
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            if (Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible()) return true;
            return Minimap.IsOpen();
        }

        private void Message(string text)
        {
            // A message blocked by the timer is dropped, not queued.
            if (m_messageTimer > 0f || MessageHud.instance == null) return;
            m_messageTimer = MessageInterval;
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
        }

        private void FixedUpdate()
        {
            if (m_nview == null || !m_nview.IsValid() || m_ship == null || m_body == null) return;
            Watchdog.Crumb("airship.fixed");

            // Non-owners only mirror the shared level. All simulation below runs on the owner
            // alone.
            if (!m_nview.IsOwner())
            {
                Level = m_nview.GetZDO().GetFloat(LevelKey, float.NegativeInfinity);
                return;
            }
            float dt = Time.fixedDeltaTime;
            float sea = SeaLevel;
            float hullY = HullY();
            float health = HealthPercent();
            bool crippled = health < CorvettePlugin.AirshipCrippledHealth.Value;

            var climb = CorvettePlugin.AirshipClimbRate.Value;
            float level = float.IsNegativeInfinity(Level) ? hullY : Level;
            float input = Time.time - m_inputTime < InputHold ? m_input : 0f;
            // Below the no-climb health, only descending input is kept.
            if (health < CorvettePlugin.AirshipNoClimbHealth.Value) input = Mathf.Min(input, 0f);

            if (CorvettePlugin.AirshipRequireFuel.Value)
            {
                float fuel = GetFuel();
                // Fuel burns only while airborne. For example, with 60 seconds per coal, each
                // second aloft costs 1/60 of a coal.
                if (fuel > 0f && hullY - sea > AirborneHeight)
                {
                    fuel = Mathf.Max(0f, fuel - dt / CorvettePlugin.AirshipSecondsPerCoal.Value);
                    m_nview.GetZDO().Set(FuelKey, fuel);
                }
                // With an empty tank, climbing is cancelled and the level sinks at half the climb
                // rate on top of any descend input.
                if (fuel <= 0f)
                {
                    input = Mathf.Min(input, 0f);
                    level -= climb * 0.5f * dt;
                }
            }
            level += input * climb * dt;
            // A crippled ship above the emergency floor sinks at half the climb rate but stops at
            // the floor. Only descend input takes it lower.
            if (crippled)
            {
                float floor = sea + CorvettePlugin.AirshipEmergencyAltitude.Value;
                if (level > floor) level = Mathf.Max(floor, level - climb * 0.5f * dt);
            }
            // The order matters. First the ceiling, then the limit of LeadDown below and LeadUp
            // above the hull, then sea level last so the target never goes below the sea. For
            // example, with the hull at sea + 10 and a target of sea + 20, the level becomes sea +
            // 12.5.
            level = Mathf.Min(level, sea + CorvettePlugin.AirshipMaxAltitude.Value);
            level = Mathf.Clamp(level, hullY - LeadDown, hullY + LeadUp);
            level = Mathf.Max(level, sea);

            // The ZDO is written only when the level moves by more than 0.001, which avoids
            // network churn while the ship hovers.
            if (Mathf.Abs(level - Level) > 0.001f)
            {
                Level = level;
                m_nview.GetZDO().Set(LevelKey, level);
            }

            // The speed share is squared, so a crippled speed of 0.5 leaves 25% of the backward
            // and steering force.
            float cap = crippled ? CorvettePlugin.AirshipCrippledSpeed.Value : 1f;
            m_ship.m_backwardForce = m_baseBackward * cap * cap;
            m_ship.m_stearForce = m_baseSteer * cap * cap;

            if (hullY - sea > CorvettePlugin.AirshipWearAltitude.Value && m_wear != null)
            {
                // Above the wear altitude the hull loses a share of its max health every second.
                m_wearTimer += dt;
                // Time builds up to one second, then the loss is scaled by the elapsed time. For
                // example, a max of 1000 at 2% costs 20 health. Health never drops below 1.
                if (m_wearTimer >= 1f)
                {
                    float stored = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_wear.m_health);
                    float loss = m_wear.m_health * CorvettePlugin.AirshipWearPerSecond.Value / 100f * m_wearTimer;
                    m_wearTimer = 0f;
                    WearUtil.SetHealth(m_nview, Mathf.Max(1f, stored - loss));
                }
            }
        }
    }
}
