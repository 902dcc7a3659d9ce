/*
 * A mech that one local pilot drives, keeping its shared state in the network ZDO. Update runs on
 * every client: it handles the camera mode and the hook key, and animates the hips, torso bob,
 * upper body and shoulders from the body's velocity and the camera. FixedUpdate does physics only
 * on the ZDO owner. A hooked mech rides its carrier's slot. Otherwise the owner runs flight (fed
 * by tar from the cargo container), then ground walking, and sets the Rigidbody velocity directly.
 * Hook id, slot and lift height live in the ZDO, so non-owners read them, and the static All list
 * lets mechs see each other's slots.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    /// Шагающий мех. WASD — ход. Ходит не IMonoUpdater-ом, а сам в FixedUpdate.
    public class Dreadnought : MonoBehaviour
    {
        /// <summary>
        /// Multiplies the local offsets for foot rays, footstep shocks, cockpit camera, water depth
        /// and the fallback hook position, and scales the ray length; 1 keeps them as written.
        /// </summary>
        public float Scale = 1f;

        /// <summary>
        /// Hip.x sets how far right and left of centre the foot rays and footstep shocks sit.
        /// </summary>
        public static readonly Vector3 Hip = new Vector3(0.95f, 2.0f, 0f);
        public static readonly Vector3 Shoulder = new Vector3(1.75f, 4.1f, 0.2f);
        public static readonly Vector3 RackPos = new Vector3(0f, 4.95f, -1.1f);
        public static readonly Vector3 Cockpit = new Vector3(0f, 2.9f, 0.1f);
        // камера в открытой кабине: позади сзади-вверх, чтобы голова/плечи не закрывали прицел
        public static readonly Vector3 CockpitCam = new Vector3(0f, 5.1f, 0.9f);

        /// <summary>
        /// OnEnable adds each enabled mech and OnDisable removes it; FreeSlot scans this list to
        /// learn which carrier slots other mechs hold.
        /// </summary>
        public static readonly List<Dreadnought> All = new List<Dreadnought>();
        /// <summary>
        /// Shared by every instance; FixedUpdate reads it right after each cast, and a ray records
        /// at most 16 hits.
        /// </summary>
        private static readonly RaycastHit[] s_hits = new RaycastHit[16];
        /// <summary>
        /// One entry per foot, right then left, so the ground probe runs exactly two rays.
        /// </summary>
        private static readonly float[] s_sides = new float[] { Hip.x, -Hip.x };
        private static readonly int s_groundMask = LayerMask.GetMask("terrain", "piece", "Default", "static_solid", "Default_small");
        /// <summary>
        /// ZDO flag that makes the spawn lift in Awake happen once per object, even after it is
        /// reloaded.
        /// </summary>
        private const string DroppedKey = "oblefen_dropped";
        private ZNetView m_nview;
        private Rigidbody m_body;
        private WearNTear m_wear;
        private DreadnoughtControls m_controls;
        private Transform m_hipR, m_hipL, m_shoulderR, m_shoulderL, m_torso, m_upper;
        /// <summary>
        /// Yaw of the upper body relative to the hull, in degrees; also turns the cockpit camera
        /// point.
        /// </summary>
        private float m_upperYaw;
        /// <summary>
        /// Gait phase in radians; it moves with signed forward speed, so backing up runs the legs
        /// in reverse.
        /// </summary>
        private float m_phase;
        private int m_lastStep;
        private bool m_piloting;
        private Renderer[] m_bodyRenderers;
        private bool m_bodyHidden;
        /// <summary>
        /// Caches the result of each muzzle name lookup, including null when nothing matched.
        /// </summary>
        private readonly Dictionary<string, Transform> m_muzzles = new Dictionary<string, Transform>();

        public WearNTear Wear { get { return m_wear; } }
        public bool LocalPiloting { get { return m_piloting; } }
        public DreadnoughtControls Controls { get { return m_controls; } }

        // хук: повешен на сюзерен. Сцепка по ZDO, чужие прочитают то же
        private const string HookKey = "oblefen_hooked_ship";
        /// <summary>
        /// Index of the carrier slot this mech occupies; it is read back with default 0.
        /// </summary>
        private const string SlotKey = "oblefen_hook_slot";
        public const float HookRadius = 7f;
        /// <summary>
        /// Highest a carrier may sit above the mech and still count in HookCandidate.
        /// </summary>
        public const float HookHeight = 32f;
        /// <summary>
        /// Time.time when the current hold began; -1 when nothing is held.
        /// </summary>
        private float m_useDown = -1f;
        /// <summary>
        /// Set once the toggle has fired in this hold, so holding longer does not toggle again.
        /// </summary>
        private bool m_useHandled;
        /// <summary>
        /// Set by BeginUseHold; it lets the Use button count as the hook key until release.
        /// </summary>
        private bool m_useHold;
        private Ship m_hookShip;
        /// <summary>
        /// Ship the cached carrier below was read from, so the component lookup repeats only when
        /// the ship changes.
        /// </summary>
        private Ship m_hookCarrierShip;
        private IMechCarrier m_hookCarrier;
        /// <summary>
        /// Mirrors the last SetKinematic state; it starts false, so a first SetKinematic(false)
        /// does nothing.
        /// </summary>
        private bool m_kinematicSet;
        /// <summary>
        /// Raised only around the forced StopDoodadControl, so BeginUseHold returns false during
        /// that call.
        /// </summary>
        public static bool AllowLeave;

        /// Вкл/выкл хук. Цепляется к ближайшему носителю со свободным слотом;
        /// при отцеплении выше 3 м над землёй и с топливом — переходит в полёт.
        private void ToggleHook()
        {
            // The owner's FixedUpdate is the side that acts on the hook, so this client claims the
            // object before writing.
            if (!m_nview.IsOwner()) m_nview.ClaimOwnership();
            if (Hooked)
            {
                // Writing None makes Hooked false on every client that reads this ZDO.
                m_nview.GetZDO().Set(HookKey, ZDOID.None);
                m_hookShip = null;
                // Returns the body to physics with zeroed velocity.
                SetKinematic(false);
                float ground = ZoneSystem.instance != null
                    ? ZoneSystem.instance.GetGroundHeight(transform.position) : transform.position.y;
                // Example: mech at y 40, ground at 35, gap 5 > 3 and fuel present → m_liftY = 40,
                // so Flying turns on and it holds that height instead of dropping; HaveFuel may
                // take one tar here.
                if (transform.position.y - ground > 3f && HaveFuel()) m_liftY = transform.position.y;
                Message("$oblefen_hook_released");
                return;
            }
            Ship ship = HookCandidate();
            if (ship == null) return;
            // -1 means every slot of the carrier is held by another mech.
            int slot = FreeSlot(ship, this);
            if (slot < 0)
            {
                Message("$oblefen_hook_occupied");
                return;
            }
            ZNetView sView = ship.GetComponent<ZNetView>();
            if (sView == null || !sView.IsValid()) return;
            // The carrier's id goes in the ZDO rather than a reference, so other clients can find
            // the same ship.
            m_nview.GetZDO().Set(HookKey, sView.GetZDO().m_uid);
            m_nview.GetZDO().Set(SlotKey, slot);
            m_hookShip = ship;
            // Written to the ZDO at once, not left for FixedUpdate, which skips the lift write
            // while hooked.
            m_liftY = float.NegativeInfinity; // на хуке висит, а не летит
            m_nview.GetZDO().Set(LiftKey, m_liftY);
            Message("$oblefen_hook_attached");
        }

        /// Kinematic на хуке; при каждом переключении скорости обнуляются.
        private void SetKinematic(bool on)
        {
            // Unchanged state returns early, so the per-tick calls do not keep zeroing velocity.
            if (m_body == null || m_kinematicSet == on) return;
            m_kinematicSet = on;
            if (on)
            {
                // Velocities are cleared before turning kinematic on and after turning it off, so
                // neither switch keeps the old motion.
                m_body.linearVelocity = Vector3.zero;
                m_body.angularVelocity = Vector3.zero;
            }
            m_body.isKinematic = on;
            if (!on)
            {
                m_body.linearVelocity = Vector3.zero;
                m_body.angularVelocity = Vector3.zero;
            }
        }

        /// На хуке мех едет за носителем. Возврат true:
        /// вызывающий на хуке не летит и не ходит.
        private bool UpdateHooked()
        {
            // When not hooked the body must be dynamic; false lets FixedUpdate go on to flight and
            // walking.
            if (!Hooked) { SetKinematic(false); return false; }
            Ship ship = ResolveHookShip();
            // The hook id can point at a ship that is not loaded; the hook stays recorded and the
            // body is left to physics, but walking and flight are still skipped.
            if (ship == null)
            {
                SetKinematic(false);
                return true;
            }
            SetKinematic(true);
            // Fetches the carrier once per ship and reuses it on later ticks.
            if (m_hookCarrier == null || m_hookCarrierShip != ship)
            {
                m_hookCarrier = ship.GetComponent<IMechCarrier>();
                m_hookCarrierShip = ship;
            }
            // The carrier places the slot in ship space; without one the mech hangs straight
            // below, at y = -7.9 for Scale 1.
            Vector3 local = m_hookCarrier != null
                ? m_hookCarrier.SlotLocal(m_nview.GetZDO().GetInt(SlotKey, 0), Scale)
                : new Vector3(0f, -2.2f - 5.7f * Scale, 0f);
            transform.position = ship.transform.TransformPoint(local);
            // Only the ship's yaw is copied, so the mech stays upright while the ship pitches or
            // rolls.
            transform.rotation = Quaternion.Euler(0f, ship.transform.eulerAngles.y, 0f);
            return true;
        }

        /// Клавиша хука зажата 1 с — прицепиться/отцепиться.
        private void UpdateHookInput()
        {
            // Leaving the seat or opening a menu cancels a hold in progress, so a later press
            // starts a fresh 1 s count.
            if (!m_piloting || InputBlocked())
            {
                m_useDown = -1f;
                m_useHandled = false;
                m_useHold = false;
                return;
            }
            // The Use button counts only after BeginUseHold armed it; the dedicated key always
            // counts.
            bool down = ZInput.GetKey(CorvettePlugin.DreadHookKey.Value, true) || (m_useHold && ZInput.GetButton("Use"));
            if (down && m_useDown < 0f) { m_useDown = Time.time; m_useHandled = false; }
            // One toggle per hold: m_useHandled blocks repeats until release.
            if (down && !m_useHandled && Time.time - m_useDown >= 1f) { m_useHandled = true; ToggleHook(); }
            if (!down)
            {
                // A Use press let go before the hook toggled is a plain leave.
                if (m_useHold && !m_useHandled) { AllowLeave = true; Player.m_localPlayer.StopDoodadControl(); AllowLeave = false; }
                // Release clears all three fields, so the next press is timed from zero.
                m_useHold = false; m_useDown = -1f; m_useHandled = false;
            }
        }

        /// Use pressed in the seat: held 1 s it hooks or unhooks (UpdateHookInput), let go sooner
        /// it leaves. True keeps the pilot seated meanwhile.
        public bool BeginUseHold()
        {
            // During the forced leave this returns false, so the leave is not turned into another
            // hold.
            if (AllowLeave) return false;
            m_useHold = true;
            return true;
        }

        /// Есть носитель в радиусе или мех уже на хуке.
        public bool HookAvailable()
        {
            // True also while already hooked, so the hook prompt stays up for releasing.
            return Hooked || HookCandidate() != null;
        }
        /// <summary>
        /// Keeps All in step with enabled mechs; Contains prevents a double entry.
        /// </summary>
        private void OnEnable() { if (!All.Contains(this)) All.Add(this); }
        private void OnDisable() { All.Remove(this); }

        // ---------------- полет ----------------
        // Полёт на смоле из груза, вверх/вниз Jump/Crouch. Бак в секундах.
        // Без топлива или при низком здоровье опускается.
        public bool Flying { get { return !float.IsNegativeInfinity(m_liftY); } }
        /// <summary>
        /// Set only in UpdateFlight, so it holds its last value while hooked or on a non-owner.
        /// </summary>
        public float Altitude { get; private set; }
        public float FuelSeconds { get { return m_fuel; } }

        private const string LiftKey = "oblefen_dread_lift";
        /// <summary>
        /// Target height while flying; negative infinity means not flying, and Flying tests exactly
        /// that.
        /// </summary>
        private float m_liftY = float.NegativeInfinity;
        private float m_fuel;
        /// <summary>
        /// Earliest Time.time for the next no-fuel message.
        /// </summary>
        private float m_fuelMsg;
        /// <summary>
        /// Cached by Cargo on first successful lookup.
        /// </summary>
        private Container m_cargo;
        /// <summary>
        /// Filled lazily by UpdateJetFx from children named JetFx.
        /// </summary>
        private readonly List<GameObject> m_jetFx = new List<GameObject>();
        private void UpdateFlight(float dt)
        {
            // Without a zone system the ground is taken at the mech's own height, giving altitude
            // 0.
            float ground = ZoneSystem.instance != null
                ? ZoneSystem.instance.GetGroundHeight(transform.position) : transform.position.y;
            Altitude = Mathf.Max(0f, transform.position.y - ground);
            bool ctrl = m_piloting && !InputBlocked();
            bool up = ctrl && (ZInput.GetButton("Jump") || ZInput.GetButton("JoyJump"));
            bool down = ctrl && (ZInput.GetButton("Crouch") || ZInput.GetButton("JoyCrouch"));
            // Below 30% health it cannot take off or climb, and it sinks faster.
            bool lowHp = m_wear != null && m_wear.GetHealthPercentage() < 0.3f;
            float rate = CorvettePlugin.DreadFlyClimbRate.Value;

            // Takeoff sets the target 0.5 above the current height, so the lift controller starts
            // by rising.
            if (up && !Flying)
            {
                if (lowHp) Message("$oblefen_dread_noclimb");
                else if (!HaveFuel()) Message("$oblefen_dread_nofuel");
                else m_liftY = transform.position.y + 0.5f;
            }
            // Everything below runs only while Flying.
            if (!Flying) return;

            m_fuel = Mathf.Max(0f, m_fuel - dt);
            // The tank stops at empty, so flying on without fuel runs up no debt for later tar to
            // repay; HaveFuel takes a new piece only when the tank is empty.
            bool fuel = m_fuel > 0f || HaveFuel();
            // Example: climb rate 4 and dt 0.02 move the target up 0.08 per tick while Jump is
            // held.
            if (up && !lowHp && fuel) m_liftY += rate * dt;
            else if (down) m_liftY -= rate * dt;
            else m_liftY -= rate * CorvettePlugin.DreadFlySinkFraction.Value * dt; // без ввода медленно оседает
            // This sink adds to the branch above: with no input and no fuel the target falls at
            // rate times (sink fraction + 0.5).
            if (!fuel || lowHp) m_liftY -= rate * 0.5f * dt;
            // The target never rises past the configured altitude over the ground under the mech.
            m_liftY = Mathf.Min(m_liftY, ground + CorvettePlugin.DreadFlyMaxAltitude.Value);
            // Once the target is within 0.05 of the ground, flight ends; FixedUpdate then writes
            // negative infinity to the ZDO.
            if (m_liftY <= ground + 0.05f) m_liftY = float.NegativeInfinity;

            // The no-fuel message repeats at most every 5 s.
            if (!fuel && Time.time > m_fuelMsg)
            {
                m_fuelMsg = Time.time + 5f;
                Message("$oblefen_dread_nofuel");
            }
        }

        /// Бак пуст — берёт одну смолу из груза.
        private bool HaveFuel()
        {
            // A non-empty tank returns true without taking tar, so only an empty tank draws a new
            // piece.
            if (m_fuel > 0f) return true;
            Inventory inv = Cargo();
            if (inv == null) return false;
            // Takes the first tar stack found, removes one item and adds the configured seconds
            // per tar.
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                if (item.m_stack <= 0 || item.m_shared == null || item.m_shared.m_name != "$item_tar") continue;
                inv.RemoveOneItem(item);
                m_fuel += CorvettePlugin.DreadFlySecondsPerTar.Value;
                return true;
            }
            return false;
        }

        private Inventory Cargo()
        {
            // Searches inactive children too, and caches the first Container found.
            if (m_cargo == null) m_cargo = GetComponentInChildren<Container>(true);
            return m_cargo != null ? m_cargo.GetInventory() : null;
        }

        private static bool InputBlocked()
        {
            // Any open chat, console, text box, menu, inventory or map stops mech input.
            return (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() ||
                   TextInput.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible() || Minimap.IsOpen();
        }

        private void Message(string token)
        {
            Player p = Player.m_localPlayer;
            // Only the local pilot sees messages; others flying or hooking get nothing.
            if (p != null && m_piloting) p.Message(MessageHud.MessageType.Center, token, 0, null);
        }

        /// Выхлопы видны только в полёте.
        private void UpdateJetFx()
        {
            // The search repeats on each call until at least one JetFx is found, then the list is
            // kept.
            if (m_jetFx.Count == 0)
            {
                Transform mech = transform.Find("dread");
                if (mech != null)
                    foreach (Transform t in mech.GetComponentsInChildren<Transform>(true))
                        if (t.name == "JetFx") m_jetFx.Add(t.gameObject);
                if (m_jetFx.Count == 0) return;
            }
            bool on = Flying;
            foreach (GameObject g in m_jetFx)
                if (g != null && g.activeSelf != on) g.SetActive(on);
        }

        public static bool IsPiloting(Player player, out Dreadnought mech)
        {
            mech = null;
            if (player == null) return false;
            // The player counts as piloting only when the controller in use is a
            // DreadnoughtControls with a mech.
            DreadnoughtControls dc = player.GetDoodadController() as DreadnoughtControls;
            if (dc == null) return false;
            mech = dc.Mech;
            return mech != null;
        }

        private void Awake()
        {
            // All four lookups are on this object or its children; later methods check them for
            // null.
            m_nview = GetComponent<ZNetView>();
            m_body = GetComponent<Rigidbody>();
            m_wear = GetComponent<WearNTear>();
            m_controls = GetComponentInChildren<DreadnoughtControls>(true);
            // спавн: вырастает наполовину в землю — поднять один раз, сцена у всех одна
            if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner()
                && m_nview.GetZDO().GetInt(DroppedKey, 0) == 0)
            {
                // The flag is set first, so the 2.5 m lift happens once per object.
                m_nview.GetZDO().Set(DroppedKey, 1);
                transform.position += Vector3.up * 2.5f;
            }
            if (m_nview != null && m_nview.IsValid())
                m_liftY = m_nview.GetZDO().GetFloat(LiftKey, float.NegativeInfinity);
            Transform dread = transform.Find("dread");
            if (dread != null)
            {
                m_upper = dread.Find("Upper");
                // Torso and shoulders sit under Upper when it exists so they turn with it; hips
                // hang from the mech root and follow the hull.
                Transform root = m_upper != null ? m_upper : dread;
                m_torso = root.Find("torso");
                m_hipR = dread.Find("HipR");
                m_hipL = dread.Find("HipL");
                m_shoulderR = root.Find("ShoulderR");
                m_shoulderL = root.Find("ShoulderL");
            }
        }

        private void Update()
        {
            // Without a valid view or body there is nothing to animate or steer.
            if (m_nview == null || !m_nview.IsValid() || m_body == null) return;
            Watchdog.Crumb("dread.update");
            float dt = Time.deltaTime;

            // вход/выход с камерой
            bool pilot = m_controls != null && m_controls.IsLocalUser;
            // Acts only on change; leaving restores the body, which the cockpit view may have
            // hidden.
            if (pilot != m_piloting)
            {
                m_piloting = pilot;
                if (pilot) { VehicleCamera.Enter(CorvettePlugin.DreadCameraDistance.Value); }
                else { VehicleCamera.Exit(); SetBodyVisible(true); }
            }
            if (m_piloting)
            {
                if (!InputBlocked() && ZInput.GetKeyDown(CorvettePlugin.StormravenCameraKey.Value, true))
                {
                    // Returns the new cockpit state; the body is hidden in cockpit view so it does
                    // not block the camera.
                    bool cockpit = VehicleCamera.ToggleCockpit(m_controls != null ? m_controls.m_cameraPoint : null);
                    Message(cockpit ? "$oblefen_sr_cam_first" : "$oblefen_sr_cam_third");
                    SetBodyVisible(!cockpit);
                }
                VehicleCamera.Keep();
                if (VehicleCamera.CockpitOn && m_controls != null && m_controls.m_cameraPoint != null)
                {
                    // The cockpit point turns with the upper body: at yaw 90 the offset (0, 5.1,
                    // 0.9) becomes (0.9, 5.1, 0).
                    Vector3 eye = Quaternion.Euler(0f, m_upperYaw, 0f) * (CockpitCam * Scale);
                    // Writes only when the position differs.
                    if (m_controls.m_cameraPoint.localPosition != eye)
                        m_controls.m_cameraPoint.localPosition = eye;
                }
            }

            UpdateHookInput();

            // шаг по скорости вперед
            float fwd = Vector3.Dot(m_body.linearVelocity, transform.forward);
            float speed = Mathf.Abs(fwd);
            // Example: 2 m/s forward with dt 0.02 adds about 0.097 rad; under 0.3 m/s the legs
            // stop cycling.
            if (speed > 0.3f) m_phase += fwd * dt * 2.41661f;
            // Swing reaches ±26° at 2 m/s or more; at 1 m/s it is ±13°.
            float swing = Mathf.Sin(m_phase) * 26f * Mathf.Clamp01(speed / 2f);
            if (m_hipR != null) m_hipR.localRotation = Quaternion.Euler(swing, 0f, 0f);
            if (m_hipL != null) m_hipL.localRotation = Quaternion.Euler(-swing, 0f, 0f);
            if (m_torso != null)
                m_torso.localPosition = new Vector3(0f, Mathf.Abs(Mathf.Sin(m_phase)) * 0.05f * Mathf.Clamp01(speed / 2f), 0f);
            // удар ноги о землю
            int step = Mathf.FloorToInt(m_phase / Mathf.PI);
            // Steps below 1 m/s are not recorded, so the next faster step fires the shock at once.
            if (step != m_lastStep && speed > 1f)
            {
                m_lastStep = step;
                bool right = (step & 1) == 0;
                ShockFx.Play(transform.TransformPoint(new Vector3(right ? Hip.x : -Hip.x, 0.1f, 0.3f) * Scale), 1.2f * Scale);
            }

            // верх корпуса поворачивается за камерой, без пилота возвращается к курсу
            if (m_piloting && GameCamera.instance != null && m_upper != null)
            {
                Vector3 camFwd = GameCamera.instance.transform.forward;
                camFwd.y = 0f;
                // A camera looking straight down has no usable heading, so the upper body keeps
                // its yaw.
                if (camFwd.sqrMagnitude > 1e-4f)
                {
                    // DeltaAngle gives the camera heading relative to the hull in -180..180.
                    float target = Mathf.DeltaAngle(transform.eulerAngles.y,
                        Quaternion.LookRotation(camFwd.normalized, Vector3.up).eulerAngles.y);
                    m_upperYaw = Mathf.MoveTowardsAngle(m_upperYaw, target,
                        Mathf.Max(120f, CorvettePlugin.DreadTurnRate.Value * 360f) * dt);
                }
                m_upper.localRotation = Quaternion.Euler(0f, m_upperYaw, 0f);
            }
            else if (m_upper != null)
            {
                // Without a pilot the upper body returns to the hull heading at 90°/s.
                m_upperYaw = Mathf.MoveTowardsAngle(m_upperYaw, 0f, 90f * dt);
                m_upper.localRotation = Quaternion.Euler(0f, m_upperYaw, 0f);
            }

            // плечи наводятся за камерой
            if (m_piloting && GameCamera.instance != null)
            {
                // Aim is measured in upper-body space, so the shoulders' limits are relative to
                // the torso.
                Vector3 aimLocal = (m_upper != null ? m_upper : transform)
                    .InverseTransformDirection(GameCamera.instance.transform.forward);
                // Side aim is clamped to ±60° from the torso's front.
                float az = Mathf.Clamp(Mathf.Atan2(aimLocal.x, aimLocal.z) * Mathf.Rad2Deg, -60f, 60f);
                // Pitch is the negated arcsine of the vertical part, so looking 30° up gives -30
                // (up in Unity), then clamped to -45..35.
                Quaternion q = Quaternion.Euler(Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(aimLocal.y, -1f, 1f)) * Mathf.Rad2Deg, -45f, 35f), az, 0f);
                // Slerp with dt × 10 eases the shoulders toward the aim rather than snapping.
                if (m_shoulderR != null) m_shoulderR.localRotation = Quaternion.Slerp(m_shoulderR.localRotation, q, dt * 10f);
                if (m_shoulderL != null) m_shoulderL.localRotation = Quaternion.Slerp(m_shoulderL.localRotation, q, dt * 10f);
            }
            else
            {
                // Without a pilot the shoulders ease back to rest at the slower dt × 4.
                if (m_shoulderR != null)
                    m_shoulderR.localRotation = Quaternion.Slerp(m_shoulderR.localRotation, Quaternion.identity, dt * 4f);
                if (m_shoulderL != null)
                    m_shoulderL.localRotation = Quaternion.Slerp(m_shoulderL.localRotation, Quaternion.identity, dt * 4f);
            }
        }

        private void FixedUpdate()
        {
            if (m_nview == null || !m_nview.IsValid() || m_body == null) return;
            // Non-owners do no physics; they only copy the lift to show or hide the jets.
            if (!m_nview.IsOwner())
            {
                m_liftY = m_nview.GetZDO().GetFloat(LiftKey, float.NegativeInfinity);
                UpdateJetFx();
                return;
            }
            Watchdog.Crumb("dread.fixed");
            float dt = Time.fixedDeltaTime;
            // While hooked, flight, walking and the lift write are all skipped, so m_liftY and the
            // ZDO keep the negative infinity that ToggleHook set.
            if (UpdateHooked())
            {
                UpdateJetFx();
                return;
            }
            UpdateFlight(dt);
            UpdateJetFx();
            // Negative infinity minus itself is NaN, so Approximately fails for two negative
            // infinities; the second test stops a write every tick while grounded.
            float stored = m_nview.GetZDO().GetFloat(LiftKey, float.NegativeInfinity);
            if (!Mathf.Approximately(stored, m_liftY)
                && (!float.IsNegativeInfinity(stored) || !float.IsNegativeInfinity(m_liftY)))
                m_nview.GetZDO().Set(LiftKey, m_liftY);

            // ход относительно камеры
            Vector3 move = m_piloting && m_controls != null && !InputBlocked() ? m_controls.MoveDir : Vector3.zero;
            move.y = 0f;
            if (move.sqrMagnitude > 0.01f)
            {
                Vector3 camFwd = GameCamera.instance != null ? GameCamera.instance.transform.forward : transform.forward;
                camFwd.y = 0f;
                if (camFwd.sqrMagnitude < 1e-4f) camFwd = transform.forward;
                // Input is turned into the camera's heading: forward input with the camera facing
                // east moves the mech east.
                move = Quaternion.LookRotation(camFwd.normalized, Vector3.up) * move;
            }
            bool run = m_piloting && m_controls != null && m_controls.Run;
            // Walking is half of DreadSpeed, running is full, and flying multiplies either.
            float speed = CorvettePlugin.DreadSpeed.Value * (run ? 1f : 0.5f)
                * (Flying ? CorvettePlugin.DreadFlySpeedMult.Value : 1f);
            Vector3 vel = m_body.linearVelocity;
            Vector3 flat = new Vector3(vel.x, 0f, vel.z);
            Vector3 target = move.sqrMagnitude > 0.01f ? move.normalized * speed : Vector3.zero;
            float accel = move.sqrMagnitude > 0.01f ? 8f : 12f;
            // Speeds up at 8 and brakes at 12 m/s²: at 6 m/s and dt 0.02 it gains 0.16 per tick,
            // reaching full speed in about 0.75 s.
            flat = Vector3.MoveTowards(flat, target, accel * dt);
            float vy = vel.y;
            if (Flying)
            {
                m_body.useGravity = false;
                float rate = CorvettePlugin.DreadFlyClimbRate.Value;
                // Vertical speed is twice the gap to the target, clamped to ±1.5 × rate: 3 m below
                // with rate 4 gives 6, the cap.
                vy = Mathf.Clamp((m_liftY - transform.position.y) * 2f, -rate * 1.5f, rate * 1.5f);
            }
            else
            {
                m_body.useGravity = true;
                WaterVolume volume = null;
                // The mech counts as submerged once its base is 1.2 × Scale below the water
                // surface.
                float water = Floating.GetWaterLevel(transform.position, ref volume) - 1.2f * Scale;
                if (transform.position.y < water)
                    vy = Mathf.Max(vy, Mathf.Min(3f, (water - transform.position.y) * 2f));
            }

            // ноги держат корпус на высоте над самой высокой опорой под ступнями
            if (!Flying)
            {
                // float.MinValue marks that no ray hit anything.
                float top = float.MinValue;
                Quaternion yaw = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
                foreach (float side in s_sides)
                {
                    // Each ray starts 1.5 × Scale above the base and 0.05 forward, and reaches 3 ×
                    // Scale, so it covers 1.5 above to 1.5 below the base.
                    Vector3 origin = transform.position + yaw * (new Vector3(side, 0f, 0.05f) * Scale) + Vector3.up * (1.5f * Scale);
                    int count = Physics.RaycastNonAlloc(origin, Vector3.down, s_hits, 3f * Scale, s_groundMask, QueryTriggerInteraction.Ignore);
                    for (int i = 0; i < count; i++)
                    {
                        Collider col = s_hits[i].collider;
                        // The mech's own colliders are skipped so it does not stand on itself.
                        if (col == null || col.transform.IsChildOf(transform)) continue;
                        if (s_hits[i].point.y > top) top = s_hits[i].point.y;
                    }
                }
                if (top > float.MinValue)
                {
                    float gap = top + CorvettePlugin.DreadGroundClearance.Value - transform.position.y;
                    // Example: clearance 0.5, top 10, y 10.2 gives gap 0.3 and vy 1.8; at y 11 the
                    // gap is -0.5, so gravity takes over and vy is left as is.
                    if (gap > -0.35f)
                    {
                        m_body.useGravity = false;
                        // Clamped to -3..6, so it rises onto a ledge faster than it lowers.
                        vy = Mathf.Clamp(gap * 6f, -3f, 6f);
                        // Within 0.01 of the target it stops, so it does not jitter.
                        if (Mathf.Abs(gap) < 0.01f) vy = 0f;
                    }
                    else m_body.useGravity = true;
                }
            }
            // Velocity is set outright each tick; zero spin keeps collisions from tipping the
            // mech.
            m_body.linearVelocity = new Vector3(flat.x, vy, flat.z);
            m_body.angularVelocity = Vector3.zero;

            // корпус разворачивается по ходу; задний ход — не разворачиваясь
            if (m_piloting && move.sqrMagnitude > 0.01f)
            {
                Vector3 face = move.normalized;
                // Movement more than about 107° from the hull heading (dot < -0.3) turns the hull
                // the other way, so the mech backs up.
                if (Vector3.Dot(face, transform.forward) < -0.3f) face = -face;
                Quaternion look = Quaternion.LookRotation(face, Vector3.up);
                // Turns at least 60°/s, or DreadTurnRate × 180 if larger.
                float turn = Mathf.Max(60f, CorvettePlugin.DreadTurnRate.Value * 180f);
                m_body.MoveRotation(Quaternion.RotateTowards(m_body.rotation, look, turn * dt));
            }
        }

        /// Прячет корпус и груз в кабинном виде; частицы не трогает.
        private void SetBodyVisible(bool visible)
        {
            // Unchanged visibility returns at once.
            if (m_bodyHidden == !visible) return;
            m_bodyHidden = !visible;
            if (m_bodyRenderers == null)
            {
                Transform dread = transform.Find("dread");
                // Renderers under the mech are collected once, inactive ones included.
                m_bodyRenderers = dread != null ? dread.GetComponentsInChildren<Renderer>(true) : new Renderer[0];
            }
            foreach (Renderer r in m_bodyRenderers)
                if (r != null && !(r is ParticleSystemRenderer)) r.enabled = visible;
            // The cargo is looked up on each call, and its renderers follow the same rule.
            Container cargo = GetComponentInChildren<Container>(true);
            Transform cargoTf = cargo != null ? cargo.transform : null;
            if (cargoTf != null)
                foreach (Renderer r in cargoTf.GetComponentsInChildren<Renderer>(true))
                    if (!(r is ParticleSystemRenderer)) r.enabled = visible;
        }

        public Vector3 AimDirection()
        {
            // Weapons aim along the camera when there is one, else along the hull.
            return GameCamera.instance != null ? GameCamera.instance.transform.forward : transform.forward;
        }

        /// Точка ствола по имени; не нашлась — перед мехом на высоте 3 м.
        public Vector3 Muzzle(string name, out Transform tf)
        {
            // A cached null triggers a fresh search, so a name that never matches is searched on
            // every call.
            if (!m_muzzles.TryGetValue(name, out tf) || tf == null)
            {
                tf = null;
                Transform dread = transform.Find("dread");
                if (dread != null)
                {
                    foreach (Transform t in dread.GetComponentsInChildren<Transform>(true))
                    {
                        if (t.name == name)
                        {
                            tf = t;
                            break;
                        }
                    }
                }
                m_muzzles[name] = tf;
            }
            // With no match the shot starts 3 m in front of and 3 m above the mech's origin.
            return tf != null ? tf.position : transform.position + transform.forward * 3f + Vector3.up * 3f;
        }

        /// <summary>
        /// Read from the ZDO, so every client agrees on the hook state.
        /// </summary>
        public bool Hooked { get {return m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetZDOID(HookKey) != ZDOID.None;}}

        /// Ближайший носитель в радиусе и по высоте.
        public Ship HookCandidate()
        {
            // уже на хуке — свой носитель, без поиска ближайшего
            if (Hooked)
            {
                // The held ship is returned when loaded; otherwise the search below runs.
                Ship held = ResolveHookShip();
                if (held != null) return held;
            }
            Ship argmin = null;
            float best = float.MaxValue;
            // Ship.Instances holds IMonoUpdater entries; only ships with an IMechCarrier are
            // considered.
            foreach (IMonoUpdater u in Ship.Instances)
            {
                Ship s = u as Ship;
                IMechCarrier carrier = s != null ? s.GetComponent<IMechCarrier>() : null;
                if (carrier == null) continue;
                Vector3 delta = s.transform.position - transform.position;
                float dy = delta.y;
                delta.y = 0f;
                // Example: a carrier 20 m up and 5 m away horizontally with radius 7 qualifies,
                // since 20 lies between its minimum height and 32.
                if (dy < carrier.HookMinHeight || dy > HookHeight || delta.magnitude > carrier.HookRadius) continue;
                // The nearest is judged by horizontal distance only.
                if (delta.magnitude < best) { best = delta.magnitude; argmin = s; }
            }
            return argmin;
        }

        private Ship ResolveHookShip()
        {
            // Cached after the first lookup; ToggleHook clears it on release.
            if (m_hookShip != null) return m_hookShip;
            ZDOID uid = m_nview.GetZDO().GetZDOID(HookKey);
            if (uid == ZDOID.None || ZNetScene.instance == null) return null;
            // FindInstance gives null when the ship is not loaded, and the lookup is tried again
            // next call.
            GameObject go = ZNetScene.instance.FindInstance(uid);
            m_hookShip = go != null ? go.GetComponent<Ship>() : null;
            return m_hookShip;
        }

        /// Первый слот носителя, не занятый другими мехами.
        private static int FreeSlot(Ship ship, Dreadnought self)
        {
            IMechCarrier carrier = ship.GetComponent<IMechCarrier>();
            ZNetView sView = ship.GetComponent<ZNetView>();
            if (carrier == null || sView == null || !sView.IsValid()) return -1;
            ZDOID uid = sView.GetZDO().m_uid;
            HashSet<int> used = new HashSet<int>();
            foreach (Dreadnought d in All)
            {
                // Self is skipped, so this mech's own slot does not count as taken.
                if (d == self || d.m_nview == null || !d.m_nview.IsValid()) continue;
                if (d.m_nview.GetZDO().GetZDOID(HookKey) == uid)
                    used.Add(d.m_nview.GetZDO().GetInt(SlotKey, 0));
            }
            // Lowest free index wins: with two slots and another mech in slot 0 it returns 1; with
            // both taken, -1.
            for (int i = 0; i < carrier.SlotCount; i++)
                if (!used.Contains(i)) return i;
            return -1;
        }
    }
}
