/*
 * Drives cannons mounted as children of a ship or cart. Each frame it decides whether the guns are
 * manned, picks a target for each cannon from a shared per-frame list of nearby hostiles, solves a
 * leading aim and turns the barrel at a fixed rate. On the network owner it spawns shell or
 * canister projectiles once a barrel is aimed and off cooldown. Awake collects the cannons, and
 * Setup lazily borrows prefabs, damage and effects from existing staff and turret prefabs; Update
 * does nothing until Setup succeeds. Ship guns share an on/off flag in the network object's data,
 * and the static caches are shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Gives a ship or cart cannons that track and engage hostile creatures
    /// near it. Runs on every client so each turret's rotation is already in
    /// place everywhere; only the instance the owner is simulating actually
    /// fires the shot and applies its cooldown.
    /// </summary>
    public class CorvetteGuns : MonoBehaviour
    {
        /// <summary>
        /// Registry of enabled instances, kept up to date by OnEnable and OnDisable.
        /// </summary>
        public static readonly List<CorvetteGuns> All = new List<CorvetteGuns>();

        /// <summary>
        /// Seconds between target scans per cannon. Awake randomises each cannon's first scan
        /// within this window, so cannons on one hull do not all scan on the same frame.
        /// </summary>
        private const float ScanInterval = 0.5f;
        /// <summary>
        /// Degrees per second given to Quaternion.RotateTowards. At 60 fps a barrel turns 1.5
        /// degrees per frame, so a 90-degree swing takes about one second.
        /// </summary>
        private const float TurnRate = 90f;
        /// <summary>
        /// Pitch limits in degrees. Solve negates the arcsine, so a raised barrel has negative
        /// pitch: MaxPitchUp bounds negative pitch and MaxPitchDown bounds positive pitch.
        /// </summary>
        private const float MaxPitchUp = 40f;
        private const float MaxPitchDown = 25f;
        /// <summary>
        /// Angle in degrees between the barrel and its goal below which Rotate reports the cannon
        /// as aimed, which allows Update to fire.
        /// </summary>
        private const float FireAimTolerance = 3f;

        /// <summary>
        /// Noise value handed to the projectile's Setup. A canister volley passes it for its first
        /// pellet only.
        /// </summary>
        private const float HitNoise = 40f;

        /// <summary>
        /// Compared squared against the rigidbody's squared speed, so 0.3 m/s becomes a threshold
        /// of 0.09.
        /// </summary>
        private const float CartMaxSpeed = 0.3f;   // below this speed the cart counts as parked

        /// <summary>
        /// Distance in metres from a seat's attach point within which a player counts as sitting
        /// there. Used by the toggle check and by IsSeatOccupied.
        /// </summary>
        private const float SeatRadius = 0.6f;

        /// <summary>
        /// Radius of the sphere swept along the firing line, so a near miss of a hull or building
        /// also blocks the shot.
        /// </summary>
        private const float FriendlyCheckRadius = 0.4f;
        /// <summary>
        /// Shared result buffer for SphereCastNonAlloc. It holds at most 64 hits per sweep.
        /// </summary>
        private static readonly RaycastHit[] s_hits = new RaycastHit[64];
        /// <summary>
        /// Per-character size cache used by SizeOf. It is emptied all at once after it grows past
        /// 512 entries.
        /// </summary>
        private static readonly Dictionary<Character, float> s_size = new Dictionary<Character, float>();
        /// <summary>
        /// Set once the canister-unavailable warning has been logged, so no instance logs it again.
        /// </summary>
        private static bool s_canisterWarned;

        /// <summary>
        /// Per-cannon state built in Awake from a child transform. It holds the transforms the
        /// cannon turns and fires from, its kind parsed from the name suffix, and its target, aim
        /// and cooldown state.
        /// </summary>
        private class Cannon
        {
            public Transform Mount;
            public Transform Body;
            public Transform Neck;
            public Transform Eye;
            public string Kind;     // "chaser" | "broadside" | "field" | "swivel" — from the prefab name
            /// <summary>
            /// Current target. It is refreshed by each scan and cleared when unmanned, dead or
            /// unsolvable.
            /// </summary>
            public Character Target;
            /// <summary>
            /// Counts down to the next FindTarget call for this cannon.
            /// </summary>
            public float ScanTimer;
            /// <summary>
            /// Time.time at which this cannon may fire again, including any burst pause added by
            /// Fire or FireCanister.
            /// </summary>
            public float ReadyTime;
            /// <summary>
            /// This frame's Rotate result toward the target. It is reset to false each manned frame
            /// before the aim is solved.
            /// </summary>
            public bool Aimed;
            public bool AtRest; // last frame fully restored
            // Per-gun volley bookkeeping: shell and bolt each keep their own rhythm.
            public int ShotsInBurst;
            /// <summary>
            /// Canister volleys fired in the current burst. Fire resets it to zero, so firing a
            /// shell restarts the canister burst count.
            /// </summary>
            public int CanisterVolleys;
        }

        private readonly List<Cannon> m_cannons = new List<Cannon>();
        /// <summary>
        /// Per-frame cache for Candidates. It is valid while m_candidateFrame equals
        /// Time.frameCount, and -1 forces the first call to fill it.
        /// </summary>
        private readonly List<Character> m_candidates = new List<Character>();
        private int m_candidateFrame = -1;
        private ZNetView m_nview;
        private Ship m_ship;
        /// <summary>
        /// Optional wear component. It can veto firing through CanFire and is told of each shot
        /// through AddShot; when it is a CannonDurability, its RangeFraction scales land range.
        /// </summary>
        private IGunWear m_wear;
        private Vagon m_cart;
        /// <summary>
        /// Seat attach points used both for the toggle key and for the crew test. Either one may be
        /// null.
        /// </summary>
        private Transform m_captainSeat;
        private Transform m_helmSeat;
        private Rigidbody m_body;

        /// <summary>
        /// Shell data copied in Setup from the cluster-bomb staff and the shell prefab. Solve reads
        /// the speed and gravity, and Fire reads the spread and damage.
        /// </summary>
        private EffectList m_shootEffect;
        private ItemDrop.ItemData m_staff;
        private GameObject m_projectilePrefab;
        private float m_projectileVel;
        private float m_projectileGravity;
        private float m_projectileAccuracy;

        /// <summary>
        /// Canister data from the lightning staff. m_canisterStaff stays null when that staff or
        /// the bolt prefab is missing, and UseCanister reads that as no canister.
        /// </summary>
        private ItemDrop.ItemData m_canisterStaff;
        private GameObject m_canisterPrefab;
        private float m_canisterVel;
        private float m_canisterGravity;
        private float m_canisterSpread;
        /// <summary>
        /// Layers that block line of sight in FindTarget.
        /// </summary>
        private int m_losMask;
        /// <summary>
        /// Layers swept for friendly structures and vehicles before a shot.
        /// </summary>
        private int m_friendlyMask;
        /// <summary>
        /// Set once Setup has succeeded. Until then Update returns early every frame and calls
        /// Setup again.
        /// </summary>
        private bool m_ready;
        private bool m_allRested;   // every cannon at its rest pose: nothing to drive until someone re-mans

        /// <summary>
        /// Per-ship master switch, shared through network data.
        /// </summary>
        private const string GunsKey = "oblefen_guns_on";

        /// <summary>
        /// Countdown to the next re-read of crew and toggle state. Setting it to zero forces a
        /// refresh on the next Update.
        /// </summary>
        private float m_stateTimer;
        /// <summary>
        /// Cached manned states for the main guns and for the swivels, refreshed four times a
        /// second.
        /// </summary>
        private bool m_activeCached;
        private bool m_swivelActiveCached;

        /// <summary>
        /// A missing or invalid network view counts as enabled. Otherwise the shared integer
        /// defaults to 1, so a ship whose flag was never written has its guns on.
        /// </summary>
        private bool GunsEnabled() =>
            m_nview == null || !m_nview.IsValid() || m_nview.GetZDO().GetInt(GunsKey, 1) == 1;

        /// <summary>
        /// The toggle key, while seated at the helm or the captain's chair,
        /// toggles the ship's guns.
        /// </summary>
        private void PollGunsToggle()
        {
            Player local = Player.m_localPlayer;
            // Continues only when there is a local player and the configured toggle key went down
            // this frame.
            if (local == null || !ZInput.GetKeyDown(CorvettePlugin.GunsToggleKey.Value))
            {
                return;
            }
            // Ignores the press while chat, console, text input, menu or inventory is open, so
            // typing the key elsewhere does not flip the guns.
            if ((Chat.instance != null && Chat.instance.HasFocus()) ||
                Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible())
            {
                return;
            }
            // Seats are matched by distance from the attach point, not by an attached state, so
            // anyone standing within 0.6 m of either seat also counts.
            bool atHelm = m_helmSeat != null && Vector3.Distance(local.transform.position, m_helmSeat.position) < SeatRadius;
            bool atCaptain = m_captainSeat != null && Vector3.Distance(local.transform.position, m_captainSeat.position) < SeatRadius;
            if (!(atHelm || atCaptain))
            {
                return;
            }
            // The new state inverts the current shared flag, so two presses restore the original
            // state.
            bool on = !GunsEnabled();
            // Ownership is claimed first when this client does not hold it, and only then is the
            // shared flag written.
            if (!m_nview.IsOwner())
            {
                m_nview.ClaimOwnership();
            }
            m_nview.GetZDO().Set(GunsKey, on ? 1 : 0);
            m_stateTimer = 0f; // re-read on the next frame
            // The message strings are localisation keys.
            local.Message(MessageHud.MessageType.Center, on ? "$oblefen_guns_on" : "$oblefen_guns_off");
        }

        /// <summary>
        /// Adds this instance to All at most once, even if it is enabled repeatedly.
        /// </summary>
        private void OnEnable()
        {
            if (!All.Contains(this))
            {
                All.Add(this);
            }
        }

        private void OnDisable() => All.Remove(this);

        /// <summary>
        /// Caches sibling components and seat attach points, then builds a Cannon for each direct
        /// child whose name starts with CorvetteCannon_.
        /// </summary>
        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_ship = GetComponent<Ship>();
            m_wear = GetComponent<IGunWear>();
            m_cart = GetComponent<Vagon>();
            Transform captain = transform.Find("CaptainSeat");
            // The captain seat is found through a child named CaptainSeat and a Chair under it,
            // including inactive objects. If either is missing, m_captainSeat stays null and only
            // the helm counts.
            Chair chair = captain ? captain.GetComponentInChildren<Chair>(true) : null;
            m_captainSeat = chair ? chair.m_attachPoint : null;
            // Only a ship with controls has a helm seat; carts get none.
            m_helmSeat = m_ship != null && m_ship.m_shipControlls != null ? m_ship.m_shipControlls.m_attachPoint : null;
            m_body = GetComponent<Rigidbody>();

            // Iterating a Transform yields only its direct children, so cannons nested deeper are
            // not found.
            foreach (Transform child in transform)
            {
                if (!child.name.StartsWith("CorvetteCannon_"))
                {
                    continue;
                }
                // Kind is the text after the last underscore; for example,
                // CorvetteCannon_Port_broadside gives broadside. Any kind other than swivel,
                // chaser or field gets the broadside arc in Solve.
                Cannon cannon = new Cannon
                {
                    Mount = child,
                    Body = Utils.FindChild(child, "BodyRotation"),
                    Neck = Utils.FindChild(child, "NeckRotation"),
                    Eye = Utils.FindChild(child, "Eye"),
                    Kind = child.name.Substring(child.name.LastIndexOf('_') + 1),
                    ScanTimer = Random.Range(0f, ScanInterval)
                };
                // A child without BodyRotation or Eye is skipped, because aiming turns Body and
                // firing starts from Eye. Neck is optional.
                if (cannon.Body == null || cannon.Eye == null)
                {
                    continue;
                }
                m_cannons.Add(cannon);
            }

            m_losMask = LayerMask.GetMask("terrain", "static_solid", "Default", "piece");
            m_friendlyMask = LayerMask.GetMask("piece", "piece_nonsolid", "vehicle");
        }

        /// <summary>
        /// Resolves borrowed prefabs and staff data once the scene's prefab registry exists. It
        /// returns false while anything required is missing, so Update tries again next frame.
        /// </summary>
        private bool Setup()
        {
            if (m_ready)
            {
                return true;
            }
            if (ZNetScene.instance == null)
            {
                return false;
            }
            GameObject staffPrefab = ZNetScene.instance.GetPrefab("StaffClusterbomb");
            ItemDrop staffDrop = staffPrefab ? staffPrefab.GetComponent<ItemDrop>() : null;
            if (staffDrop == null)
            {
                return false;
            }
            m_staff = staffDrop.m_itemData;
            Attack attack = m_staff.m_shared.m_attack;
            // A dedicated shell prefab is preferred; if it is absent, the cluster-bomb staff's own
            // projectile is used.
            m_projectilePrefab = ZNetScene.instance.GetPrefab("OBLEFEN_CannonShell");
            if (m_projectilePrefab == null)
            {
                m_projectilePrefab = attack.m_attackProjectile;
            }
            if (m_projectilePrefab == null)
            {
                return false;
            }
            // Shell speed is the larger of the staff's speed and the configured speed; for
            // example, staff 20 and config 60 gives 60.
            m_projectileVel = Mathf.Max(attack.m_projectileVel, CorvettePlugin.ShellSpeed.Value);
            m_projectileAccuracy = attack.m_projectileAccuracy;
            Projectile projectile = m_projectilePrefab.GetComponent<Projectile>();
            // A prefab without a Projectile gives zero gravity, which makes Solve aim in a
            // straight line.
            m_projectileGravity = projectile != null ? projectile.m_gravity : 0f;

            // Canister shot throws the lightning staff's bolt as a cluster of
            // small projectiles, without shipping a new item or effect.
            GameObject boltStaff = ZNetScene.instance.GetPrefab("StaffLightning");
            ItemDrop boltDrop = boltStaff ? boltStaff.GetComponent<ItemDrop>() : null;
            m_canisterPrefab = CorvettePlugin.CanisterPrefab;
            // Canister data is loaded only when both the lightning staff and the bolt prefab
            // exist.
            if (boltDrop != null && m_canisterPrefab != null)
            {
                m_canisterStaff = boltDrop.m_itemData;
                Attack boltAttack = m_canisterStaff.m_shared.m_attack;
                m_canisterVel = boltAttack.m_projectileVel;
                // The staff's accuracy becomes the canister spread in degrees for non-swivel
                // cannons.
                m_canisterSpread = boltAttack.m_projectileAccuracy;
                Projectile boltProjectile = m_canisterPrefab.GetComponent<Projectile>();
                m_canisterGravity = boltProjectile != null ? boltProjectile.m_gravity : 0f;
            }
            else if (!s_canisterWarned)
            {
                s_canisterWarned = true;
                CorvettePlugin.Log.LogWarning(
                    $"Canister shot unavailable (Dundr item={boltDrop != null}, bolt prefab={m_canisterPrefab != null}); cannons fire shells only.");
            }

            GameObject turretPrefab = ZNetScene.instance.GetPrefab("piece_turret");
            Turret turret = turretPrefab ? turretPrefab.GetComponent<Turret>() : null;
            // Without a turret prefab an empty EffectList is used, so shots still fire with no
            // muzzle effect.
            m_shootEffect = turret ? turret.m_shootEffect : new EffectList();
            // Set even when canister data failed to load, so Setup does not look for it again.
            m_ready = true;
            return true;
        }

        private void Update()
        {
            // Nothing runs without a valid network view and a completed Setup.
            if (m_nview == null || !m_nview.IsValid() || !Setup())
            {
                return;
            }
            float dt = Time.deltaTime;
            Watchdog.Crumb("guns.update");
            // Crew and gun state change on human timescales: re-read them
            // four times a second rather than every frame.
            m_stateTimer -= dt;
            if (m_stateTimer <= 0f)
            {
                m_stateTimer = 0.25f;
                // A ship is active when it is commanded. An object with neither ship nor cart is
                // always active.
                m_activeCached = m_ship == null || IsShipCommanded();
                if (m_cart != null)
                {
                    // For a cart, the emplacement test replaces the result.
                    m_activeCached = IsCartEmplaced();
                }
                // Swivels on a ship need only a player nearby; on anything else they follow the
                // main guns.
                m_swivelActiveCached = m_ship != null ? IsAnyPlayerNearShip() : m_activeCached;
                // The shared toggle applies to ships only, and it switches off both groups.
                if (m_ship != null && !GunsEnabled())
                {
                    m_activeCached = false;
                    m_swivelActiveCached = false;
                }
            }
            // The toggle is polled every frame rather than on the quarter-second timer, so no key
            // press is missed.
            if (m_ship != null) PollGunsToggle();
            bool active = m_activeCached;
            bool swivelActive = m_swivelActiveCached;
            // All guns at rest and nothing manning them: nothing to scan,
            // rotate, or aim.
            if (!active && !swivelActive && m_allRested)
            {
                return;
            }

            bool owner = m_nview.IsOwner();
            bool allRested = true;
            foreach (Cannon cannon in m_cannons)
            {
                // Swivels follow the swivel crew state, and every other kind follows the main crew
                // state.
                bool manned = cannon.Kind == "swivel" ? swivelActive : active;
                if (!manned)
                {
                    // Nobody at this gun: return to and hold the rest pose.
                    cannon.Target = null;
                    if (!cannon.AtRest)
                    {
                        cannon.AtRest = RestoreRest(cannon, dt);
                    }
                    if (!cannon.AtRest)
                    {
                        allRested = false;
                    }
                    continue;
                }
                // A manned cannon is marked as not at rest, so the early exit above waits until it
                // is unmanned and has settled again.
                cannon.AtRest = false;
                allRested = false;

                // Each cannon rescans on its own timer, every ScanInterval seconds.
                cannon.ScanTimer -= dt;
                if (cannon.ScanTimer <= 0f)
                {
                    cannon.ScanTimer = ScanInterval;
                    Watchdog.Crumb("guns.scan");
                    cannon.Target = FindTarget(cannon);
                }

                cannon.Aimed = false;
                // A dead or unsolvable target is dropped, and the barrel turns back toward rest
                // until a later scan finds another target. Aimed stays false, so nothing fires.
                if (cannon.Target != null && !cannon.Target.IsDead() &&
                    Solve(cannon, cannon.Target, out float yaw, out float pitch))
                {
                    cannon.Aimed = Rotate(cannon, yaw, pitch, dt);
                }
                else
                {
                    cannon.Target = null;
                    Rotate(cannon, 0f, 0f, dt);
                }

                // Fire range: ships use the ship range. On land, swivels use the full fire range
                // and other kinds use a fraction of it; for example, 100 m at fraction 0.4 gives
                // 40 m.
                float range = m_ship != null
                    ? CorvettePlugin.ShipFireRange.Value
                    : CorvettePlugin.FireRange.Value * (cannon.Kind == "swivel"
                        ? 1f
                        : LandRangeFraction());
                // Firing needs ownership, an aimed barrel and an elapsed cooldown. Aimed being
                // true implies that Target is non-null this frame.
                if (owner && cannon.Aimed && Time.time >= cannon.ReadyTime)
                {
                    // A wear component, when present, can refuse the shot.
                    if (m_wear == null || m_wear.CanFire())
                    {
                        // Line at the eye, not the mount.
                        float dist = Vector3.Distance(cannon.Target.transform.position, cannon.Eye.position);
                        // Distance is measured to the target's transform, while the friendly and
                        // player-safety checks use its centre point. Both checks must be clear to
                        // fire.
                        if (dist <= range && !IsFriendlyInLineOfFire(cannon.Eye.position, cannon.Target.GetCenterPoint()) &&
                            !IsPlayerInFiringZone(cannon.Eye.position, cannon.Target.GetCenterPoint()))
                        {
                            Watchdog.Crumb("guns.fire");
                            // The choice between canister and shell is made again at firing time,
                            // from the current distance.
                            if (UseCanister(cannon, cannon.Target))
                            {
                                FireCanister(cannon);
                            }
                            else
                            {
                                Fire(cannon);
                            }
                            // Wear is charged once per trigger pull, whether it launched one shell
                            // or a whole canister volley.
                            m_wear?.AddShot();
                        }
                    }
                }
            }
            // Only a pass in which every cannon was unmanned and settled leaves this true.
            m_allRested = allRested;
            Watchdog.Crumb("guns.end");
        }

        /// <summary>
        /// One frame of an unmanned cannon's return to its rest pose. Returns
        /// whether that cannon has settled.
        /// </summary>
        private static bool RestoreRest(Cannon cannon, float dt)
        {
            // Turns toward identity at the turn rate. The 0.05-degree settle threshold is much
            // tighter than the 3-degree aim tolerance, so the barrel completes its return before
            // it is left alone.
            Rotate(cannon, 0f, 0f, dt);
            return Quaternion.Angle(cannon.Body.localRotation, Quaternion.identity) <= 0.05f;
        }

        /// <summary>
        /// True if a living player stands within the safety range, inside the
        /// safety cone around the line of fire.
        /// </summary>
        private static bool IsPlayerInFiringZone(Vector3 eye, Vector3 point)
        {
            float safetyRange = CorvettePlugin.CannonPlayerSafetyRange.Value;
            // A safety range of zero or less switches the check off.
            if (safetyRange <= 0f)
            {
                return false;
            }
            Vector3 aim = point - eye;
            // With the target on top of the eye there is no aim direction to build a cone around,
            // so the check passes.
            if (aim.sqrMagnitude < 0.01f)
            {
                return false;
            }
            aim.Normalize();
            // Cosine of the cone's half-angle. A player whose unit direction has a dot product
            // with the aim at least this large is inside the cone; for example, 10 degrees gives
            // about 0.985.
            float minDot = Mathf.Cos(CorvettePlugin.CannonPlayerSafetyAngle.Value * Mathf.Deg2Rad);
            List<Player> players = Player.GetAllPlayers();
            for (int i = 0; i < players.Count; ++i)
            {
                Player player = players[i];
                // Every living player counts, the local player included, not just the crew.
                if (player == null || player.IsDead())
                {
                    continue;
                }
                Vector3 toPlayer = player.GetCenterPoint() - eye;
                float dist = toPlayer.magnitude;
                // Players beyond the safety range, or at the eye itself, are ignored.
                if (dist > safetyRange || dist < 0.01f)
                {
                    continue;
                }
                if (Vector3.Dot(toPlayer / dist, aim) >= minDot)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The live hostile candidates near this ship for this frame, cached
        /// per frame. The returned list is shared — consume it, do not mutate.
        /// </summary>
        private List<Character> Candidates()
        {
            // Later cannons in the same frame reuse the list built by the first caller.
            if (m_candidateFrame == Time.frameCount)
            {
                return m_candidates;
            }
            m_candidateFrame = Time.frameCount;
            m_candidates.Clear();
            // Reach is the largest configured search range plus a 20 m margin, so one list serves
            // every cannon kind. For example, ranges of 60, 80 and 40 give 100 m, compared as
            // squared distance from the object's origin.
            float reach = Mathf.Max(CorvettePlugin.Range.Value, CorvettePlugin.ShipRange.Value, CorvettePlugin.SwivelRange.Value) + 20f;
            float reachSq = reach * reach;
            Vector3 origin = transform.position;
            List<Character> all = Hostiles();
            for (int i = 0; i < all.Count; ++i)
            {
                Character candidate = all[i];
                if (candidate == null)
                {
                    continue;
                }
                if ((candidate.transform.position - origin).sqrMagnitude > reachSq)
                {
                    continue;
                }
                m_candidates.Add(candidate);
            }
            return m_candidates;
        }

        /// <summary>The fraction of the engagement range this emplacement has left.</summary>
        private float LandRangeFraction() =>
            m_wear is CannonDurability plant ? plant.RangeFraction : CorvettePlugin.DefenseLockFraction.Value;

        /// <summary>
        /// Returns the candidate with the lowest tier, then the lowest distance, that passes every
        /// filter, or null. Cheap tests run first, so raycasts happen only for candidates that
        /// would beat the current best.
        /// </summary>
        private Character FindTarget(Cannon cannon)
        {
            // Search range: swivels use the swivel range, other ship guns the ship range, and
            // other land guns the land range.
            float range = cannon.Kind == "swivel"
                ? CorvettePlugin.SwivelRange.Value
                : m_ship != null ? CorvettePlugin.ShipRange.Value : CorvettePlugin.Range.Value;
            if (m_ship == null && cannon.Kind != "swivel")
            {
                // A land emplacement searches no farther than its remaining fire range.
                range = Mathf.Min(range, CorvettePlugin.FireRange.Value * LandRangeFraction());
            }
            float minRange = CorvettePlugin.MinRange.Value;
            Player localPlayer = Player.m_localPlayer;
            Vector3 origin = cannon.Eye.position;
            // Swivels aim topside, which changes tiering and skips the big-gun exemptions below.
            bool topside = cannon.Kind == "swivel";
            Character best = null;
            float bestScore = float.MaxValue;
            int bestTier = int.MaxValue;
            // Best is the lowest (tier, distance) pair.
            List<Character> candidates = Candidates();
            for (int i = 0; i < candidates.Count; ++i)
            {
                Character c = candidates[i];
                if (c == null)
                {
                    continue;
                }
                // Distance is measured from the eye to the target's transform, not to its centre.
                float dist = (c.transform.position - origin).magnitude;
                if (dist > range)
                {
                    continue;
                }
                // Swivels prefer what flies and what is small.
                int tier = topside && (c.IsFlying() || IsSmall(c)) ? 0 : 1;
                // A candidate is skipped unless it beats the best so far, either by a lower tier
                // or by the same tier and a strictly shorter distance. For example, with a tier-1
                // best at 30 m, a tier-0 candidate at 50 m still wins, but a tier-1 candidate at
                // 30 m does not.
                if (tier > bestTier || (tier == bestTier && dist >= bestScore))
                {
                    continue;
                }
                // Targets inside the minimum range are kept only when this cannon would fire
                // canister at them.
                if (dist < minRange && !UseCanister(cannon, c))
                {
                    continue;
                }
                // Hostility is judged against the local player's faction. With no local player,
                // this filter is skipped.
                if (localPlayer != null && !BaseAI.IsEnemy(localPlayer, c))
                {
                    continue;
                }
                // Big guns skip passive animals unless the operator asks for
                // them (CorvettePlugin.TargetPassiveAnimals), and small flyers.
                if (!topside)
                {
                    BaseAI ai = c.GetBaseAI();
                    if ((ai is AnimalAI && !CorvettePlugin.TargetPassiveAnimals.Value) || IsSmallFlyer(c))
                    {
                        continue;
                    }
                }
                // Solve rejects targets outside the gun's arc or beyond its ballistic reach.
                if (!Solve(cannon, c, out _, out _))
                {
                    continue;
                }
                // Terrain, static, default or building geometry between the eye and the target's
                // centre blocks it.
                if (Physics.Linecast(origin, c.GetCenterPoint(), m_losMask))
                {
                    continue;
                }
                if (IsFriendlyInLineOfFire(origin, c.GetCenterPoint()))
                {
                    continue;
                }
                best = c;
                bestScore = dist;
                bestTier = tier;
            }
            return best;
        }

        /// <summary>
        /// Leads the target and solves the barrel's yaw and pitch in the
        /// mount's frame. False if the shot cannot reach or lies outside the
        /// gun's arc.
        /// </summary>
        private bool Solve(Cannon cannon, Character target, out float yaw, out float pitch)
        {
            yaw = 0f;
            pitch = 0f;
            Vector3 origin = cannon.Eye.position;
            Vector3 center = target.GetCenterPoint();
            bool canister = UseCanister(cannon, target);
            // Flight time is the straight distance divided by muzzle speed, used for one lead
            // step. For example, 60 m at 30 m/s gives 2 s, so a target moving at 5 m/s is led by
            // 10 m.
            float speed = canister ? m_canisterVel : m_projectileVel;
            float flightTime = Vector3.Distance(center, origin) / speed;
            Vector3 lead = center + target.GetVelocity() * flightTime - origin;
            Vector3 flat = new Vector3(lead.x, 0f, lead.z);
            float horizontal = flat.magnitude;
            // A lead point straight above or below the eye has no horizontal direction to yaw
            // toward, so it is rejected.
            if (horizontal < 0.01f)
            {
                return false;
            }
            float gravity = canister ? m_canisterGravity : m_projectileGravity;
            float elevation;
            if (gravity > 0.01f)
            {
                // Low ballistic arc.
                float speedSq = speed * speed;
                // Low-angle launch solution: tan θ = (v² − √(v⁴ − g(gx² + 2yv²))) / (gx). For
                // example, v = 30, g = 10, x = 60, y = 0 gives about 20.9 degrees. A negative
                // discriminant means the point is out of reach at this speed.
                float discriminant = speedSq * speedSq - gravity * (gravity * horizontal * horizontal + 2f * lead.y * speedSq);
                if (discriminant < 0f)
                {
                    return false;
                }
                elevation = Mathf.Atan((speedSq - Mathf.Sqrt(discriminant)) / (gravity * horizontal));
            }
            else
            {
                // Without meaningful gravity the barrel points straight at the lead point.
                elevation = Mathf.Atan2(lead.y, horizontal);
            }
            Vector3 direction = flat / horizontal * Mathf.Cos(elevation) + Vector3.up * Mathf.Sin(elevation);
            // The world direction is converted into the mount's frame, so yaw and pitch are
            // relative to how the mount sits on the hull.
            Vector3 local = cannon.Mount.InverseTransformDirection(direction);
            yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            // The sign is negated so that a target above the eye gives negative pitch, matching
            // Unity's rotation about x.
            pitch = -Mathf.Asin(Mathf.Clamp(local.y, -1f, 1f)) * Mathf.Rad2Deg;
            if (cannon.Kind == "swivel")
            {
                // Swivels have no yaw limit and may depress down to 55 degrees.
                return pitch >= -MaxPitchUp && pitch <= 55f;
            }
            float arc = cannon.Kind == "chaser"
                ? CorvettePlugin.ChaserArc.Value
                : cannon.Kind == "field" ? CorvettePlugin.FieldArc.Value : CorvettePlugin.BroadsideArc.Value;
            // Other kinds must lie within their configured yaw arc either side of the mount's
            // forward and within the fixed pitch limits.
            return Mathf.Abs(yaw) <= arc && pitch >= -MaxPitchUp && pitch <= MaxPitchDown;
        }

        /// <summary>
        /// Turns the barrel toward the given yaw and pitch at the turn rate;
        /// the neck follows the yaw. True once within the aim tolerance.
        /// </summary>
        private static bool Rotate(Cannon cannon, float yaw, float pitch, float dt)
        {
            // The goal is set on Body's local rotation, relative to the mount. Passing zero yaw
            // and pitch means the rest pose.
            Quaternion goal = Quaternion.Euler(pitch, yaw, 0f);
            cannon.Body.localRotation = Quaternion.RotateTowards(cannon.Body.localRotation, goal, TurnRate * dt);
            if (cannon.Neck != null)
            {
                // The neck copies only the yaw of the body, so it turns but never tilts.
                cannon.Neck.localRotation = Quaternion.Euler(0f, cannon.Body.localEulerAngles.y, 0f);
            }
            return Quaternion.Angle(cannon.Body.localRotation, goal) <= FireAimTolerance;
        }

        /// <summary>
        /// True if something our crew built — a player piece, a ship hull or a
        /// cart — sits in the flight path, swept with a sphere of
        /// FriendlyCheckRadius.
        /// </summary>
        private bool IsFriendlyInLineOfFire(Vector3 eye, Vector3 point)
        {
            Vector3 delta = point - eye;
            float dist = delta.magnitude;
            // With the target closer than 0.1 m there is nothing to sweep.
            if (dist < 0.1f)
            {
                return false;
            }
            Vector3 aim = delta / dist;
            int count = Physics.SphereCastNonAlloc(eye,
                FriendlyCheckRadius, aim, s_hits, dist, m_friendlyMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; ++i)
            {
                Collider collider = s_hits[i].collider;
                // Colliders in this object's own hierarchy never block, so its own hull and
                // cannons do not stop its shots.
                if (collider == null || collider.transform.IsChildOf(transform))
                {
                    continue;
                }
                // Another ship's hull is equally off-limits.
                if (collider.GetComponentInParent<Ship>() != null)
                {
                    return true;
                }
                if (collider.GetComponentInParent<Vagon>() != null)
                {
                    return true;
                }
                Piece piece = collider.GetComponentInParent<Piece>();
                // A piece blocks only when a player placed it.
                if (piece != null && piece.IsPlacedByPlayer())
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsShipCommanded()
        {
            // With nobody aboard, the ship is never commanded.
            if (!m_ship.HasPlayerOnboard())
            {
                return false;
            }
            // Crew-free mode: any player aboard counts.
            if (!CorvettePlugin.RequireCrew.Value)
            {
                return true;
            }
            // With crew required, a player must be at the helm or the captain's seat.
            return IsSeatOccupied(m_helmSeat) || IsSeatOccupied(m_captainSeat);
        }

        /// <summary>
        /// Height in metres of a character's capsule collider, cached until
        /// the cache is trimmed; negative means it has none.
        /// </summary>
        private static float SizeOf(Character c)
        {
            if (s_size.TryGetValue(c, out float cached))
            {
                return cached;
            }
            // Past 512 entries the cache is emptied completely, dropping entries for live
            // characters along with the rest.
            if (s_size.Count > 512)
            {
                s_size.Clear();
            }
            CapsuleCollider capsule = c.GetComponent<CapsuleCollider>();
            // Size is the larger of height and diameter, scaled by the y scale only; for example,
            // height 2 and radius 0.5 at scale 1.5 gives 3.
            cached = capsule == null ? -1f : Mathf.Max(capsule.height, capsule.radius * 2f) * c.transform.localScale.y;
            s_size[c] = cached;
            return cached;
        }

        /// <summary>
        /// A character without a capsule never counts as small.
        /// </summary>
        private static bool IsSmall(Character c)
        {
            float size = SizeOf(c);
            return size >= 0f && size <= CorvettePlugin.SmallUnitSize.Value;
        }

        /// <summary>
        /// A small flyer the big guns leave alone. A size of zero or less
        /// disables the exemption.
        /// </summary>
        private static bool IsSmallFlyer(Character c)
        {
            // The size limit is checked only for characters that are flying.
            float floor = CorvettePlugin.SmallFlyerSize.Value;
            if (floor <= 0f || !c.IsFlying())
            {
                return false;
            }
            float size = SizeOf(c);
            return size >= 0f && size <= floor;
        }

        /// <summary>
        /// A player aboard, or within the swivel crew range of the ship's box.
        /// </summary>
        private bool IsAnyPlayerNearShip()
        {
            // A player aboard always counts.
            if (m_ship.HasPlayerOnboard())
            {
                return true;
            }
            float reach = CorvettePlugin.SwivelCrewRange.Value;
            foreach (Player player in Player.GetAllPlayers())
            {
                if (player == null)
                {
                    continue;
                }
                // In the ship's own frame against its box.
                Vector3 local = transform.InverseTransformPoint(player.transform.position);
                // The ship's box has half-extents of 4.5 × 6 × 13.5 m in local space, each grown
                // by the reach. For example, with a reach of 5, a player 18 m ahead along local z
                // counts and one at 19 m does not. Local coordinates include the transform's
                // scale.
                if (Mathf.Abs(local.x) <= 4.5f + reach &&
                    Mathf.Abs(local.z) <= 13.5f + reach &&
                    Mathf.Abs(local.y) <= 6f + reach)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any player within SeatRadius of the seat counts, seated or not.
        /// </summary>
        private static bool IsSeatOccupied(Transform seat) =>
            seat != null && Player.GetClosestPlayer(seat.position, SeatRadius) != null;

        private bool IsCartEmplaced()
        {
            // A cart that is in use cannot act as a gun platform.
            if (m_cart.InUse())
            {
                return false;
            }
            // A cart being dragged is not a gun platform.
            if (m_body != null && m_body.linearVelocity.sqrMagnitude > CartMaxSpeed * CartMaxSpeed)
            {
                return false;
            }
            // Also needs some player within the cart crew range of the cart's origin.
            return Player.IsPlayerInRange(transform.position, CorvettePlugin.CartCrewRange.Value);
        }

        private bool UseCanister(Cannon cannon, Character target)
        {
            // Without canister data every shot is a shell.
            if (m_canisterStaff == null)
            {
                return false;
            }
            if (cannon.Kind == "swivel")
            {
                // Swivels fire canister whenever it is available, at any distance.
                return true;
            }
            float canisterRange = CorvettePlugin.CanisterRange.Value;
            // A canister range of zero or less disables canister for other kinds.
            return canisterRange > 0f && Vector3.Distance(target.transform.position, cannon.Eye.position) <= canisterRange;
        }

        /// <summary>
        /// One pass over the world's characters per frame, shared by every
        /// ship's cannons: living, untamed non-players only.
        /// </summary>
        private static int s_hostileFrame = -1;
        private static readonly List<Character> s_hostiles = new List<Character>();

        /// <summary>
        /// The first caller each frame rebuilds the list, and every later caller, from any
        /// instance, gets the same list back.
        /// </summary>
        private static List<Character> Hostiles()
        {
            if (s_hostileFrame == Time.frameCount)
            {
                return s_hostiles;
            }
            s_hostileFrame = Time.frameCount;
            s_hostiles.Clear();
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c == null || c.IsDead() || c.IsPlayer() || c.IsTamed())
                {
                    continue;
                }
                s_hostiles.Add(c);
            }
            return s_hostiles;
        }

        private void Fire(Cannon cannon)
        {
            // A shell resets the canister burst count but keeps its own shell count.
            cannon.CanisterVolleys = 0;
            // Cooldown plus up to 0.8 s of random jitter, so cannons drift out of step with each
            // other.
            cannon.ReadyTime = Time.time + CorvettePlugin.Cooldown.Value + Random.Range(0f, 0.8f);
            int burstSize = CorvettePlugin.BurstSize.Value;
            if (burstSize > 0)
            {
                // After BurstSize shells the burst pause is added. For example, size 3, cooldown 2
                // and burst cooldown 6 give waits of about 2, 2, then 8 seconds. A size of zero or
                // less disables bursts.
                if (++cannon.ShotsInBurst >= burstSize)
                {
                    cannon.ShotsInBurst = 0;
                    cannon.ReadyTime += CorvettePlugin.BurstCooldown.Value;
                }
            }
            Transform bore = cannon.Eye;
            m_shootEffect.Create(bore.position, bore.rotation, null, 1f);
            // The shot follows the Eye's current forward, which Rotate has brought within the aim
            // tolerance, not the exact solved direction.
            Vector3 shotDirection = bore.forward;
            // Jitter the aim by the projectile accuracy: tilt about the
            // horizontal axis across the bore first, then spin about up.
            Vector3 tilt = Vector3.Cross(shotDirection, Vector3.up);
            // The pitch limits keep the bore off vertical, so this cross product never collapses
            // to zero.
            float spread = m_projectileAccuracy;
            shotDirection = Quaternion.AngleAxis(Random.Range(-spread, spread), tilt) * shotDirection;
            shotDirection = Quaternion.AngleAxis(Random.Range(-spread, spread), Vector3.up) * shotDirection;

            // The shell is attributed to the local player only when aboard.
            Player gunner = Player.m_localPlayer;
            // On a ship the local player is credited only while aboard. On land or a cart, the
            // local player stays credited.
            if (gunner != null && m_ship != null && !m_ship.IsPlayerInBoat(gunner))
            {
                gunner = null; // not aboard: the shell is the hull's, not theirs
            }

            HitData volley = new HitData();
            volley.m_toolTier = (short)m_staff.m_shared.m_toolTier;
            volley.m_pushForce = m_staff.m_shared.m_attackForce;
            volley.m_backstabBonus = m_staff.m_shared.m_backstabBonus;
            volley.m_staggerMultiplier = m_staff.m_shared.m_attack.m_staggerMultiplier;
            var attack = m_staff.m_shared.m_attack;
            // Damage is the staff's at maximum quality for the world level, times the staff
            // multiplier (1 when unset or non-positive), times the configured multiplier; for
            // example, 100 × 1 × 1.5 = 150.
            volley.m_damage.Add(m_staff.GetDamage(m_staff.m_shared.m_maxQuality, Game.m_worldLevel));
            volley.m_damage.Modify(attack.m_damageMultiplier > 0f ? attack.m_damageMultiplier : 1f);
            volley.m_damage.Modify(CorvettePlugin.DamageMultiplier.Value);
            volley.m_blockable = m_staff.m_shared.m_blockable;
            volley.m_dodgeable = m_staff.m_shared.m_dodgeable;
            volley.m_skill = m_staff.m_shared.m_skillType;
            volley.m_itemWorldLevel = (byte)Game.m_worldLevel;
            volley.m_hitType = HitData.HitType.Turret; // structure-damage attribution, as turrets
            if (m_staff.m_shared.m_attackStatusEffect != null)
            {
                volley.m_statusEffectHash = m_staff.m_shared.m_attackStatusEffect.NameHash();
            }

            GameObject go = Instantiate(m_projectilePrefab, bore.position, Quaternion.LookRotation(shotDirection));
            // The added CorvetteShell records the firing object, the gunner, the base damage and
            // the skill.
            var shell = go.AddComponent<CorvetteShell>();
            shell.Ship = transform;
            shell.Gunner = gunner;
            shell.BaseDamage = volley.m_damage.GetTotalDamage();
            shell.Skill = volley.m_skill;
            // The launch velocity is the jittered direction times shell speed. Setup is called
            // only when the prefab has an IProjectile.
            go.GetComponent<IProjectile>()?.Setup(gunner, shotDirection * m_projectileVel, HitNoise, volley, m_staff, null);

        }

        /// <summary>
        /// A close-range shot: several small lightning bolts along the bore,
        /// jittered by the canister spread. Attributed like the shell.
        /// </summary>
        private void FireCanister(Cannon cannon)
        {
            bool swivel = cannon.Kind == "swivel";
            // Swivels use their own cooldown without jitter; other kinds use the canister cooldown
            // plus up to 0.8 s.
            cannon.ReadyTime = Time.time + (swivel ? CorvettePlugin.SwivelCooldown.Value : CorvettePlugin.CanisterCooldown.Value + Random.Range(0f, 0.8f));
            // Bounded volleys: after the burst count the gun waits out the
            // burst cooldown. Swivels keep their own counts.
            int volleys = swivel ? CorvettePlugin.SwivelBurstSize.Value : CorvettePlugin.CanisterBurstSize.Value;
            // ShotsInBurst is not reset here, so shells fired between canister volleys keep
            // counting toward the shell burst.
            if (volleys > 0 && ++cannon.CanisterVolleys >= volleys)
            {
                cannon.CanisterVolleys = 0;
                cannon.ReadyTime += swivel ? CorvettePlugin.SwivelBurstCooldown.Value : CorvettePlugin.CanisterBurstCooldown.Value;
            }
            Transform bore = cannon.Eye;
            m_shootEffect.Create(bore.position, bore.rotation, null, 1f);

            Player gunner = Player.m_localPlayer;
            if (gunner != null && m_ship != null && !m_ship.IsPlayerInBoat(gunner))
            {
                gunner = null;
            }
            // One payload per volley — identical across the burst's pellets;
            // only position and aim vary inside the loop.
            Attack boltAttack = m_canisterStaff.m_shared.m_attack;
            // Built once per volley. Each pellet's HitData is given this same damage.
            HitData.DamageTypes damage = default;
            damage.Add(m_canisterStaff.GetDamage(m_canisterStaff.m_shared.m_maxQuality, Game.m_worldLevel));
            damage.Modify(boltAttack.m_damageMultiplier > 0f ? boltAttack.m_damageMultiplier : 1f);
            damage.Modify(CorvettePlugin.DamageMultiplier.Value);
            // Adds pierce equal to a percentage of total damage; for example, 40 total at 25 adds
            // 10 pierce, raising the total to 50.
            damage.m_pierce += damage.GetTotalDamage() * CorvettePlugin.CanisterPierce.Value / 100f;

            Watchdog.Crumb("guns.canister");
            int count = swivel ? CorvettePlugin.SwivelPellets.Value : CorvettePlugin.CanisterPellets.Value;
            // Swivels use their configured spread, and other kinds use the lightning staff's
            // accuracy.
            float canisterSpread = swivel ? CorvettePlugin.SwivelSpread.Value : m_canisterSpread;
            Vector3 tilt = Vector3.Cross(bore.forward, Vector3.up);
            for (int i = 0; i < count; ++i)
            {
                // Each pellet gets its own random tilt and turn within plus or minus the spread,
                // in degrees.
                Vector3 dir = Quaternion.AngleAxis(Random.Range(-canisterSpread, canisterSpread), tilt) * bore.forward;
                dir = Quaternion.AngleAxis(Random.Range(-canisterSpread, canisterSpread), Vector3.up) * dir;
                HitData hit = new HitData();
                hit.m_damage = damage;
                hit.m_toolTier = (short)m_canisterStaff.m_shared.m_toolTier;
                hit.m_pushForce = m_canisterStaff.m_shared.m_attackForce;
                hit.m_backstabBonus = m_canisterStaff.m_shared.m_backstabBonus;
                hit.m_staggerMultiplier = boltAttack.m_staggerMultiplier;
                hit.m_blockable = m_canisterStaff.m_shared.m_blockable;
                hit.m_dodgeable = m_canisterStaff.m_shared.m_dodgeable;
                hit.m_skill = m_canisterStaff.m_shared.m_skillType;
                hit.m_itemWorldLevel = (byte)Game.m_worldLevel;
                hit.m_hitType = HitData.HitType.Turret;
                GameObject go = Instantiate(m_canisterPrefab, bore.position, Quaternion.LookRotation(dir));
                var bolt = go.AddComponent<CorvetteShell>();
                bolt.Ship = transform;
                bolt.Gunner = gunner;
                bolt.Skill = hit.m_skill;
                bolt.Canister = true;
                // Only the first pellet makes noise, so a volley is heard as a single loud shot.
                go.GetComponent<IProjectile>()?.Setup(gunner, dir * m_canisterVel, i == 0 ? HitNoise : 0f, hit, m_canisterStaff, null);
            }
        }
    }
}
