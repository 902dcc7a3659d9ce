/*
 * Turns a ship object into a hovering craft. FixedUpdate runs only on the network owner: it
 * measures altitude, burns fuel from the attached chest and sets the rigidbody's velocity and
 * rotation straight from pilot input and camera look. While the engine is off it eases the hull
 * onto the highest ground, solid or water under three skid points. Update runs on every client and
 * handles camera mode, gear shifting by the owner, engine flame visuals and turret aim. The engine
 * flag is shared through the ZDO, written by SetEngine and re-read by non-owners each frame, while
 * fuel and gear are plain local fields.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    public class Stormraven : MonoBehaviour, IFloatPlane, IMechCarrier
    {
        /// <summary>
        /// ZDO key holding the engine state as 1 or 0. Awake reads it, non-owners re-read it every
        /// Update, and only SetEngine writes it.
        /// </summary>
        private const string EngineKey = "oblefen_sr_engine";
        /// <summary>
        /// Set to 1 once the owner has applied the 2.5 m spawn lift, so the lift happens once per
        /// ZDO rather than on every reload.
        /// </summary>
        private const string DroppedKey = "oblefen_dropped";

        /// <summary>
        /// Applied once in Awake, so later changes to these fields do not reach the rigidbody or
        /// the ship.
        /// </summary>
        public Vector3 CenterOfMass;
        public float BaseWaterLevelOffset;

        private ZNetView m_nview;
        private Ship m_ship;
        private Rigidbody m_body;
        private WearNTear m_wear;
        private Transform m_turret;
        private Transform m_nose;
        private Container m_cargo;
        /// <summary>
        /// EngineFx children found in Awake; Update switches them on with the engine and stretches
        /// them with speed.
        /// </summary>
        private readonly List<GameObject> m_fx = new List<GameObject>();
        private bool m_engine;
        /// <summary>
        /// Gear runs from -1 (reverse) to 3. Shifting keeps it in that range, and SetEngine resets
        /// it to 0.
        /// </summary>
        private int m_gear;
        /// <summary>
        /// Seconds of lift left. FixedUpdate subtracts fixed time while the engine runs, so it can
        /// dip slightly below zero before HaveFuel refills it.
        /// </summary>
        private float m_fuel;
        /// <summary>
        /// Time.time before which the no-fuel message is not repeated, giving at most one message
        /// every 5 seconds.
        /// </summary>
        private float m_fuelMsg;
        /// <summary>
        /// Piloting state from the previous frame, compared in Update so the camera enters or exits
        /// only on a change.
        /// </summary>
        private bool m_piloting;
        private bool m_thirdPerson = true;
        private Transform m_camPoint;
        private float m_camTimer;
        private float m_savedDistance = 4f;
        private float m_savedMaxBoat;
        /// <summary>
        /// Yaw from the previous fixed step, used to turn the yaw rate into a banking roll.
        /// </summary>
        private float m_lastYaw;

        public static readonly Vector3 TurretPos = new Vector3(0f, 5.7f, 1.2f);
        public static readonly Vector3 NosePos = new Vector3(0f, 2.3f, 8.3f);
        public static readonly Vector3 Cockpit = new Vector3(0f, 3.15f, 4.3f);
        /// <summary>
        /// Local camera point for cockpit view; Update re-pins the CockpitCam child to this value
        /// every frame while cockpit view is on.
        /// </summary>
        public static readonly Vector3 CockpitCam = new Vector3(0f, 4.6f, 6f);

        public static readonly Vector3[] Nozzles =
        {
            new Vector3(-4.6f, 3.9f, -3.5f),
            new Vector3(4.6f, 3.9f, -3.5f)
        };

        /// <summary>
        /// Local positions of the two mech slots, so SlotCount is 2.
        /// </summary>
        private static readonly Vector3[] Racks =
        {
            new Vector3(-3.6f, 0f, -9.2f),
            new Vector3(3.6f, 0f, -9.2f)
        };

        /// <summary>
        /// Three sample points (front, rear right, rear left), rotated by hull yaw only, used by
        /// SkidGround to find the resting height.
        /// </summary>
        private static readonly Vector3[] Skids =
        {
            new Vector3(0f, 0f, 5.4f),
            new Vector3(2.1f, 0f, -2.6f),
            new Vector3(-2.1f, 0f, -2.6f)
        };

        private static readonly AccessTools.FieldRef<GameCamera, float> CamDistance =
            AccessTools.FieldRefAccess<GameCamera, float>("m_distance");

        /// <summary>
        /// Reference to the ship's private speed field; FixedUpdate forces it to Stop every step
        /// while it drives the rigidbody itself.
        /// </summary>
        private static readonly AccessTools.FieldRef<Ship, Ship.Speed> ShipSpeed =
            AccessTools.FieldRefAccess<Ship, Ship.Speed>("m_speed");

        public Ship Ship { get { return m_ship; } }
        public WearNTear Wear { get { return m_wear; } }
        public bool Engine { get { return m_engine; } }
        /// <summary>
        /// Set only in FixedUpdate, which runs only for the owner, so on other clients this stays
        /// at its default of 0.
        /// </summary>
        public float Altitude { get; private set; }
        public float Speed { get { return m_body == null ? 0f : m_body.linearVelocity.magnitude; } }
        public float FuelSeconds { get { return m_fuel; } }

        public bool ThirdPerson { get { return m_thirdPerson; } }

        public int SlotCount { get { return Racks.Length; } }

        public Vector3 SlotLocal(int slot, float mechScale)
        {
            // Out-of-range slots are clamped, so slot 5 gives rack 1 and slot -1 gives rack 0;
            // mechScale does not affect the result.
            return Racks[Mathf.Clamp(slot, 0, Racks.Length - 1)];
        }

        public float HookRadius { get { return 14f; } }
        public float HookMinHeight { get { return -2f; } }

        public const int RocketsPerSalvo = 12;

        private void Awake()
        {
            // Components missing from the object stay null; Update and FixedUpdate return early if
            // the view, ship or body is missing.
            m_nview = GetComponent<ZNetView>();
            m_ship = GetComponent<Ship>();
            m_body = GetComponent<Rigidbody>();
            m_wear = GetComponent<WearNTear>();

            Transform raven = transform.Find("raven");
            if (raven != null)
            {
                m_turret = raven.Find("Turret");
                m_nose = raven.Find("Nose");
                // Passing true includes inactive children, so EngineFx objects that are disabled
                // in the hierarchy are still collected.
                foreach (var t in raven.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "EngineFx")
                    {
                        m_fx.Add(t.gameObject);
                    }
                }
            }
            if (m_body != null)
            {
                m_body.centerOfMass = CenterOfMass;
            }
            if (m_ship != null)
            {
                m_ship.m_waterLevelOffset = BaseWaterLevelOffset;
            }
            if (m_nview != null && m_nview.IsValid())
            {
                // Restores the saved engine state so a craft that was flying when unloaded comes
                // back with the engine on.
                m_engine = m_nview.GetZDO().GetInt(EngineKey, 0) == 1;
                // just dropped into the world: lift off the deck so we don't start buried
                if (m_nview.IsOwner() && m_nview.GetZDO().GetInt(DroppedKey, 0) == 0)
                {
                    m_nview.GetZDO().Set(DroppedKey, 1);
                    transform.position += Vector3.up * 2.5f;
                }
            }
        }

        public float FloatLevel(Vector3 point)
        {
            // Terrain height plus the configured clearance. With ground at 30 and a clearance of 2
            // this gives 32; without a ZoneSystem the point's own height is used as ground.
            float ground = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(point) : point.y;
            return ground + CorvettePlugin.StormravenGroundClearance.Value;
        }

        public static bool IsPiloting(Player player, out Stormraven craft)
        {
            // Cleared first so callers get null whenever the method returns false.
            craft = null;
            if (player == null)
            {
                return false;
            }
            Ship ship = player.GetControlledShip();
            if (ship == null)
            {
                return false;
            }
            // Resolves the controlled ship to its craft through VehicleCache; other ships give a
            // null craft and false.
            craft = VehicleCache.Get(ship).Stormraven;
            return craft != null;
        }

        private static bool InputBlocked()
        {
            // Because && binds tighter than ||, chat only blocks input while it has focus, while
            // each of the other panels blocks input whenever it is visible.
            return Chat.instance != null && Chat.instance.HasFocus()
                   || Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()
                   || InventoryGui.IsVisible() || Minimap.IsOpen();
        }

        public Inventory Cargo()
        {
            // Lookup is lazy. If the piece_chest child or its Container is missing, null is
            // returned and the search is tried again on the next call.
            if (m_cargo == null)
            {
                Transform t = transform.Find("piece_chest");
                m_cargo = t ? t.GetComponent<Container>() : null;
            }
            return m_cargo != null ? m_cargo.GetInventory() : null;
        }

        /// <summary>Burns one tar out of the cargo hold when the reserve is empty.</summary>
        private bool HaveFuel()
        {
            // Returns at once while the reserve is positive, so a tar is taken only after the
            // reserve has run out.
            if (m_fuel > 0f)
            {
                return true;
            }
            Inventory inv = Cargo();
            if (inv == null)
            {
                return false;
            }
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                // Only the first stack matching the tar token is used, and one item is removed
                // from it per refill.
                if (item.m_stack > 0 && item.m_shared != null && item.m_shared.m_name == "$item_tar")
                {
                    inv.RemoveOneItem(item);
                    // The Max drops the small overdraft left by FixedUpdate. For example, -0.02 s
                    // left with 30 s per tar gives exactly 30 s.
                    m_fuel = Mathf.Max(m_fuel, 0f) + CorvettePlugin.StormravenSecondsPerTar.Value;
                    return true;
                }
            }
            return false;
        }

        private void Message(string token)
        {
            Player p = Player.m_localPlayer;
            // Shown only to a local player who is controlling this ship, so passengers and other
            // clients see nothing.
            if (p != null && p.GetControlledShip() == m_ship)
            {
                p.Message(MessageHud.MessageType.Center, token, 0, null);
            }
        }

        /// <summary>Where the turret points: the camera look while piloting, otherwise the hull forward.</summary>
        public Vector3 AimDirection()
        {
            if (GameCamera.instance != null && m_piloting)
            {
                return GameCamera.instance.transform.forward;
            }
            return transform.forward;
        }

        private void Update()
        {
            // Runs on every client, so the camera, flame and turret work for non-owners too; only
            // the gear shift is limited to the owner.
            if (m_nview == null || !m_nview.IsValid() || m_ship == null || m_body == null)
            {
                return;
            }
            Watchdog.Crumb("raven.update");
            float dt = Time.deltaTime;

            Player player = Player.m_localPlayer;
            bool piloting = player != null && player.GetControlledShip() == m_ship;

            // Reacts only on a change of piloting state, so Enter and Exit are not called every
            // frame.
            if (piloting != m_piloting)
            {
                m_piloting = piloting;
                if (GameCamera.instance != null)
                {
                    if (piloting)
                    {
                        // Entering always starts in third person, even if the last session ended
                        // in cockpit view.
                        m_thirdPerson = true;
                        VehicleCamera.Enter(CorvettePlugin.StormravenCameraDistance.Value);
                        VehicleCamera.HidePilotAlways = true;
                    }
                    else
                    {
                        VehicleCamera.Exit();
                    }
                }
            }
            if (m_piloting && GameCamera.instance != null)
            {
                if (!InputBlocked() && ZInput.GetKeyDown(CorvettePlugin.StormravenCameraKey.Value))
                {
                    // ToggleCockpit reports whether cockpit view is now on, and the third-person
                    // flag is its inverse.
                    bool cockpitOn = VehicleCamera.ToggleCockpit(transform.Find("CockpitCam"));
                    m_thirdPerson = !cockpitOn;
                    Message(m_thirdPerson ? "$oblefen_sr_cam_third" : "$oblefen_sr_cam_first");
                }
                VehicleCamera.Keep();
                if (VehicleCamera.CockpitOn)
                {
                    if (m_camPoint == null)
                    {
                        m_camPoint = transform.Find("CockpitCam");
                    }
                    if (m_camPoint != null && m_camPoint.localPosition != CockpitCam)
                    {
                        m_camPoint.localPosition = CockpitCam;
                    }
                }

                // gear shifting: forward shifts up, backward shifts down to reverse
                if (m_engine && !InputBlocked() && m_nview.IsOwner())
                {
                    // When forward and backward are pressed in the same frame, the shift up and
                    // shift down cancel out and the gear stays the same.
                    int gear = m_gear;
                    if (ZInput.GetButtonDown("Forward") || ZInput.GetButtonDown("JoyForward"))
                    {
                        gear = Mathf.Min(3, gear + 1);
                    }
                    if (ZInput.GetButtonDown("Backward") || ZInput.GetButtonDown("JoyBackward"))
                    {
                        gear = Mathf.Max(-1, gear - 1);
                    }
                    if (gear != m_gear)
                    {
                        m_gear = gear;
                        // Reverse is shown as R, so gear -1 prints the localized gear label
                        // followed by R.
                        Message(Localization.instance.Localize("$oblefen_sr_gear") + " " + (gear < 0 ? "R" : gear.ToString()));
                    }
                }
            }

            if (!m_nview.IsOwner())
            {
                // Non-owners take the engine state from the ZDO each frame, which keeps their
                // flames in step with the owner.
                m_engine = m_nview.GetZDO().GetInt(EngineKey, 0) == 1;
            }

            // Flame length grows with speed up to 2.8 times. At half the configured speed it is 1
            // + 1.8 × 0.5 = 1.9, and the Max(1) avoids dividing by a zero speed setting.
            float flame = m_engine
                ? 1f + 1.8f * Mathf.Clamp01(Speed / Mathf.Max(1f, CorvettePlugin.StormravenSpeed.Value))
                : 1f;
            foreach (var fx in m_fx)
            {
                if (fx == null)
                {
                    continue;
                }
                // The effect is switched only when its state differs from the engine, which avoids
                // calling SetActive every frame.
                if (fx.activeSelf != m_engine)
                {
                    fx.SetActive(m_engine);
                }
                // The flame stretches the y axis.
                if (m_engine && Mathf.Abs(fx.transform.localScale.y - flame) > 0.02f)
                {
                    fx.transform.localScale = new Vector3(1f, flame, 1f);
                }
            }

            if (m_turret != null)
            {
                Quaternion want = Quaternion.identity;
                if (m_piloting)
                {
                    // Aim is converted into hull space. Pitch is negated because a positive x
                    // rotation tips the barrel down, so looking up clamps to -20 and looking down
                    // clamps to 60.
                    Vector3 local = transform.InverseTransformDirection(AimDirection());
                    float yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
                    float pitch = -Mathf.Asin(Mathf.Clamp(local.y, -1f, 1f)) * Mathf.Rad2Deg;
                    want = Quaternion.Euler(Mathf.Clamp(pitch, -20f, 60f), yaw, 0f);
                }
                // Eases toward the target at dt × 8 per frame; when not piloting the target is
                // identity, so the turret swings back to face forward.
                m_turret.localRotation = Quaternion.Slerp(m_turret.localRotation, want, dt * 8f);
            }
        }

        private void FixedUpdate()
        {
            // Only the owner simulates flight; other clients get the result through the network
            // sync of the object.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_ship == null || m_body == null)
            {
                return;
            }
            Watchdog.Crumb("raven.fixed");
            float dt = Time.fixedDeltaTime;

            // FloatLevel adds the clearance, so it is subtracted again to get the bare ground
            // height; over water the surface counts instead, and altitude is never negative.
            float level = FloatLevel(transform.position);
            WaterVolume waterVolume = null;
            float ground = Mathf.Max(level - CorvettePlugin.StormravenGroundClearance.Value, Floating.GetWaterLevel(transform.position, ref waterVolume));
            // For example, a hull at 50 over ground at 40 and water at 42 gives an altitude of 8;
            // the value is never below zero.
            Altitude = Mathf.Max(0f, transform.position.y - ground);

            Player player = Player.m_localPlayer;
            // When any UI blocks input, mine is false, so every control below reads as released.
            bool mine = player != null && player.GetControlledShip() == m_ship && !InputBlocked();
            bool jump = mine && (ZInput.GetButton("Jump") || ZInput.GetButton("JoyJump"));
            bool crouch = mine && (ZInput.GetButton("Crouch") || ZInput.GetButton("JoyCrouch"));
            bool forward = mine && (ZInput.GetButton("Forward") || ZInput.GetButton("JoyForward"));
            bool back = mine && (ZInput.GetButton("Backward") || ZInput.GetButton("JoyBackward"));
            bool left = mine && ZInput.GetButton("Left");
            bool right = mine && ZInput.GetButton("Right");
            bool boost = mine && (ZInput.GetButton("Run") || ZInput.GetButton("JoyRun"));
            // Below 25% health the craft is crippled: thrust is halved, climbing is refused and
            // the hull sinks.
            bool crippled = m_wear != null && m_wear.GetHealthPercentage() < 0.25f;

            if (!m_engine)
            {
                // engine off: the hull rests on the ground or the water surface
                if (!m_body.isKinematic)
                {
                    // Velocities are cleared before switching to kinematic so no motion carries
                    // over into the resting state.
                    m_body.linearVelocity = Vector3.zero;
                    m_body.angularVelocity = Vector3.zero;
                    m_body.isKinematic = true;
                }
                m_body.useGravity = false;

                float surface = SkidGround();
                Vector3 pos = transform.position;
                Vector3 rest = new Vector3(pos.x, surface, pos.z);
                Quaternion levelRot = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
                // The hull eases toward the rest height at dt × 4 per step and levels pitch and
                // roll while keeping its yaw.
                m_body.MovePosition(Vector3.Lerp(pos, rest, Mathf.Clamp01(dt * 4f)));
                m_body.MoveRotation(Quaternion.Slerp(transform.rotation, levelRot, Mathf.Clamp01(dt * 4f)));

                if (jump)
                {
                    if (crippled)
                    {
                        Message("$oblefen_sr_crippled");
                        return;
                    }
                    // HaveFuel may burn a tar here, so starting the engine with an empty reserve
                    // uses up one tar.
                    if (!HaveFuel())
                    {
                        Message("$oblefen_sr_nofuel");
                        return;
                    }
                    SetEngine(true);
                    Message("$oblefen_sr_engine_on");
                }
                return;
            }

            if (m_body.isKinematic)
            {
                m_body.isKinematic = false;
            }
            m_body.useGravity = false;

            // fuel burns while lifted
            m_fuel -= dt;
            // Once the reserve crosses zero, HaveFuel burns the next tar; when there is none the
            // craft counts as unfueled.
            bool fueled = m_fuel > 0f || HaveFuel();
            if (!fueled && Time.time > m_fuelMsg)
            {
                m_fuelMsg = Time.time + 5f;
                Message("$oblefen_sr_nofuel");
            }

            Vector3 look = mine && GameCamera.instance != null ? GameCamera.instance.transform.forward : transform.forward;
            Vector3 heading = new Vector3(look.x, 0f, look.z);
            // When looking almost straight up or down the flat heading is nearly zero, so the
            // hull's own forward is used instead.
            if (heading.sqrMagnitude < 0.0001f)
            {
                heading = transform.forward;
            }
            heading.Normalize();
            float pitch = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(look.y, -1f, 1f)) * Mathf.Rad2Deg,
                                      -CorvettePlugin.StormravenMaxPitch.Value, CorvettePlugin.StormravenMaxPitch.Value);
            float yaw = Mathf.Atan2(heading.x, heading.z) * Mathf.Rad2Deg;
            // Yaw rate in degrees per second. Roll is -0.15 times that rate, clamped to ±35, so
            // turning right at 100°/s banks the hull by -15°.
            float yawDelta = Mathf.DeltaAngle(m_lastYaw, yaw) / Mathf.Max(dt, 0.0001f);
            m_lastYaw = yaw;
            float roll = Mathf.Clamp(-yawDelta * 0.15f, -35f, 35f);
            // When the owner is not piloting, pitch and roll target zero and only the yaw is held.
            Quaternion wantRot = Quaternion.Euler(mine ? pitch : 0f, yaw, mine ? roll : 0f);
            m_body.MoveRotation(Quaternion.Slerp(m_body.rotation, wantRot, dt * CorvettePlugin.StormravenTurnRate.Value));

            float thrust = CorvettePlugin.StormravenSpeed.Value * (boost ? CorvettePlugin.StormravenBoostMult.Value : 1f) * (crippled ? 0.5f : 1f);
            // Forward thrust follows the look pitch, while strafing uses yaw only and stays
            // horizontal.
            Quaternion flatRot = Quaternion.Euler(pitch, yaw, 0f);
            Vector3 fwd = flatRot * Vector3.forward;
            Vector3 rgt = Quaternion.Euler(0f, yaw, 0f) * Vector3.right;

            Vector3 target = Vector3.zero;
            // Gear sets the throttle: 3 → 1, 2 → 0.67, 1 → 0.33, 0 → 0 and reverse → -0.4.
            // Strafing adds 40% of thrust sideways.
            float throttle = m_gear > 0 ? m_gear / 3f : (m_gear < 0 ? -0.4f : 0f);
            target += fwd * thrust * throttle;
            if (left) target -= rgt * thrust * 0.4f;
            if (right) target += rgt * thrust * 0.4f;

            float climb = CorvettePlugin.StormravenClimbRate.Value;
            if (jump && fueled && !crippled)
            {
                target += Vector3.up * climb;
            }
            if (crouch)
            {
                target -= Vector3.up * climb;
            }
            // With no fuel or when crippled, the craft sinks at half the climb rate even with no
            // input.
            if (!fueled || crippled)
            {
                target -= Vector3.up * climb * 0.5f;
            }

            // Velocity moves toward the target by dt × 2.2 each step instead of jumping to it,
            // which gives the craft inertia.
            Vector3 vel = Vector3.Lerp(m_body.linearVelocity, target, Mathf.Clamp01(dt * 2.2f));

            // low over the ground: hold height unless descending to land
            if (Altitude < 1.5f && vel.y < 0f)
            {
                // Below 1.5 m, downward speed is cancelled unless the pilot is crouching, out of
                // fuel or crippled, which are the only ways to land.
                if (!(crouch || (!fueled) || crippled))
                {
                    vel.y = 0f;
                }
            }
            // Above the configured ceiling, upward speed is cut off while other movement is kept.
            if (Altitude > CorvettePlugin.StormravenMaxAltitude.Value && vel.y > 0f)
            {
                vel.y = 0f;
            }

            m_body.linearVelocity = vel;
            // Angular velocity is cleared so that rotation comes only from MoveRotation.
            m_body.angularVelocity = Vector3.zero;
            ShipSpeed(m_ship) = Ship.Speed.Stop;

            // Below 1.2 m, any landing condition turns the engine off and levels the hull, and the
            // next step takes the engine-off resting branch.
            if (Altitude < 1.2f)
            {
                // landing: crouching, out of fuel or crippled shuts the engine down
                if (crouch || (!fueled) || crippled)
                {
                    SetEngine(false);
                    m_body.linearVelocity = Vector3.zero;
                    m_body.MoveRotation(Quaternion.Euler(0f, yaw, 0f));
                    Message("$oblefen_sr_landed");
                }
            }
        }

        private float SkidGround()
        {
            // Each skid point is measured and the highest surface found under any of them is kept,
            // plus the clearance.
            float best = float.MinValue;
            float yaw = transform.eulerAngles.y;
            Quaternion rot = Quaternion.Euler(0f, yaw, 0f);
            foreach (Vector3 s in Skids)
            {
                Vector3 p = transform.position + rot * s;
                // Without a ZoneSystem this fallback puts the ground 1000 m below the point, so
                // only water can raise it.
                float h = p.y - 1000f;
                if (ZoneSystem.instance != null)
                {
                    h = ZoneSystem.instance.GetGroundHeight(p);
                    if (ZoneSystem.instance.GetSolidHeight(p, 0.5f, out float solid, transform))
                    {
                        // A solid surface counts only if it is above the terrain and less than 6 m
                        // above the hull, so a roof high overhead does not lift the hull.
                        if (solid > h && solid < transform.position.y + 6f)
                        {
                            h = solid;
                        }
                    }
                }
                WaterVolume waterVolume = null;
                float waterHeight = Floating.GetWaterLevel(p, ref waterVolume);
                if (waterHeight > h)
                {
                    h = waterHeight;
                }
                if (h > best)
                {
                    best = h;
                }
            }
            return best + CorvettePlugin.StormravenGroundClearance.Value;
        }

        private void SetEngine(bool on)
        {
            // The gear is reset on every engine change, so each start begins in neutral. Only the
            // engine flag is written to the ZDO.
            m_engine = on;
            m_gear = 0;
            if (m_nview != null && m_nview.IsValid())
            {
                m_nview.GetZDO().Set(EngineKey, on ? 1 : 0);
            }
        }
    }
}
