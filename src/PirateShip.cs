/*
 * Runs a spawned longship as an enemy on the client that owns it. Each physics step it drops dead
 * crew, drowns crew stuck deep in water, picks the nearest living player within 600 m, launches
 * the crew at that player once, and otherwise turns and pushes the hull toward them with torque
 * and force. A flag on the ship's ZDO marks it as a pirate, and the WearNTear patch below reads
 * that flag. SeaThreats fills Crew and sets CrewReady only after the last spawn, because an empty
 * crew only ends the AI once CrewReady is true.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Pirate longship AI: VikingShip prefab pushed by forces toward the nearest player, with the helm
    /// held at half speed. Crew jumps aboard and attacks; boarders stuck in the water drown after a grace
    /// period. Despawns after 20 minutes or when no player is left.
    /// </summary>
    public class PirateShip : MonoBehaviour
    {
        /// <summary>
        /// Hashed once into FlagHash; a stored value of 1 marks a pirate and 0 clears the mark.
        /// </summary>
        public const string FlagKey = "oblefen_pirate";
        private static readonly int FlagHash = FlagKey.GetStableHashCode();
        /// <summary>
        /// Accessor for Ship's m_speed field; LateUpdate writes through it to hold the helm at half
        /// speed.
        /// </summary>
        private static readonly AccessTools.FieldRef<Ship, Ship.Speed> SpeedField =
            AccessTools.FieldRefAccess<Ship, Ship.Speed>("m_speed");

        /// <summary>
        /// May hold null or dead entries until CrewAlive prunes them; a despawn destroys every
        /// non-null member along with the ship.
        /// </summary>
        public readonly List<Character> Crew = new List<Character>();
        public int Kind;
        public bool CrewReady;
        /// <summary>
        /// Never reset once set, so Board runs at most once per ship; m_boardTime starts the 20 s
        /// pause in steering.
        /// </summary>
        private bool m_boarded;
        private float m_boardTime;
        /// <summary>
        /// Seconds each crew member has been submerged without a break; the entry is removed on
        /// surfacing or after the drowning hit.
        /// </summary>
        private readonly Dictionary<Character, float> m_wet = new Dictionary<Character, float>();
        private ZNetView m_nview;
        private Rigidbody m_body;
        private Ship m_ship;
        private float m_spawnTime;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_body = GetComponent<Rigidbody>();
            m_ship = GetComponent<Ship>();
            m_spawnTime = Time.time;
        }

        /// <summary>
        /// Does nothing when the object is null or its view is not valid.
        /// </summary>
        public static void SetFlag(GameObject ship, bool on)
        {
            ZNetView nv = ship ? ship.GetComponent<ZNetView>() : null;
            if (nv != null && nv.IsValid()) nv.GetZDO().Set(FlagHash, on ? 1 : 0);
        }

        /// <summary>
        /// False for a null ship, an invalid view or a missing key, which reads as the default 0.
        /// </summary>
        public static bool IsPirate(Ship ship)
        {
            ZNetView nv = ship ? ship.GetComponent<ZNetView>() : null;
            return nv != null && nv.IsValid() && nv.GetZDO().GetInt(FlagHash, 0) == 1;
        }

        private bool CrewAlive()
        {
            // Walks backward so RemoveAt never shifts an entry that has not been checked yet.
            for (int i = Crew.Count - 1; i >= 0; i--)
            {
                if (Crew[i] == null || Crew[i].IsDead()) Crew.RemoveAt(i);
            }
            return Crew.Count > 0;
        }

        private void FixedUpdate()
        {
            // Only the owning client simulates, so forces, drowning and despawns are applied once.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_body == null) return;
            Watchdog.Crumb("pirate.ship");

            // Before CrewReady the list is still filling over several frames, so an empty list is
            // not yet checked. When the crew is gone, only this component is destroyed and the
            // flag cleared; the longship stays as an ordinary ship.
            if (CrewReady && !CrewAlive())
            {
                SetFlag(gameObject, false);
                Destroy(this);
                return;
            }
            DrownCheck(Time.fixedDeltaTime);

            Player target = null;
            // 360000 is 600 m squared, so comparing sqrMagnitude skips a square root and players
            // farther than 600 m are never chosen.
            float best = 360000f;
            foreach (Player p in Player.GetAllPlayers())
            {
                if (p == null || p.IsDead()) continue;
                float d = (p.transform.position - transform.position).sqrMagnitude;
                if (d < best) { best = d; target = p; }
            }
            // Fires with no player in range or 1200 s (20 minutes) after Awake; removal goes
            // through ZNetScene, so crew and hull go together.
            if (target == null || Time.time - m_spawnTime > 1200f)
            {
                foreach (Character c in Crew)
                {
                    if (c != null) ZNetScene.instance.Destroy(c.gameObject);
                }
                ZNetScene.instance.Destroy(gameObject);
                return;
            }

            Vector3 to = target.transform.position - transform.position;
            to.y = 0f;
            float dist = to.magnitude;

            // A player on land is boarded from 28 m; one standing on a ship or swimming only from
            // 14 m.
            bool targetShore = target.GetStandingOnShip() == null && !target.IsSwimming();
            if (!m_boarded && dist < (targetShore ? 28f : 14f)) Board(target);
            // For 20 s after the jump, and within 12 m, no force is applied and the hull only
            // drifts.
            if (m_boarded && Time.time - m_boardTime < 20f) return;
            if (dist < 12f) return;

            Vector3 dir = to / dist;
            float yawErr = Vector3.SignedAngle(transform.forward, dir, Vector3.up);
            // Turn rate scales with the heading error, for example 15° gives steer 0.5 and a
            // torque of 0.3 × mass; errors past 30° give full torque, and the sign picks the
            // turning direction.
            float steer = Mathf.Clamp(yawErr / 30f, -1f, 1f);
            m_body.AddTorque(Vector3.up * steer * m_body.mass * 0.6f, ForceMode.Force);
            float fwd = Vector3.Dot(m_body.linearVelocity, transform.forward);
            float maxSpeed = CorvettePlugin.PirateShipSpeed.Value;
            // Thrust only below the configured speed and while the target is within 90° of the
            // bow, so a target behind is turned toward rather than driven away from.
            if (fwd < maxSpeed && Mathf.Abs(yawErr) < 90f)
                m_body.AddForce(transform.forward * m_body.mass * 4.5f, ForceMode.Force);
        }

        private void DrownCheck(float dt)
        {
            float grace = CorvettePlugin.PirateDrownSeconds.Value;
            foreach (Character c in Crew)
            {
                if (c == null || c.IsDead()) continue;
                // Counts as submerged when the liquid surface is more than 1.2 m above the
                // member's transform position.
                bool inWater = c.GetLiquidLevel() - c.transform.position.y > 1.2f;
                if (!inWater) { m_wet.Remove(c); continue; }
                // A missing entry yields 0, so a newly submerged member starts its timer at dt.
                m_wet.TryGetValue(c, out float t);
                t += dt;
                m_wet[c] = t;
                // At the grace limit an unblockable, undodgeable drowning hit of ten times max
                // health is dealt; removing the entry lets the timer start over if the member
                // survives.
                if (t >= grace)
                {
                    HitData hit = new HitData();
                    hit.m_damage.m_damage = c.GetMaxHealth() * 10f;
                    hit.m_point = c.GetCenterPoint();
                    hit.m_dir = Vector3.down;
                    hit.m_hitType = HitData.HitType.Drowning;
                    hit.m_blockable = false;
                    hit.m_dodgeable = false;
                    c.Damage(hit);
                    m_wet.Remove(c);
                }
            }
        }

        /// <summary>
        /// Flight time is distance / 9 clamped to 0.9–2.2 s. Horizontal velocity covers the gap in
        /// that time, and the lift that cancels a 9.81 m/s² drop over it, plus 1.5 m/s, is added
        /// upward. Example: an 18 m gap gives t = 2 s, 9 m/s across and 11.31 m/s extra up. The
        /// jitter lands each member within 2.5 m of the target.
        /// </summary>
        private void Board(Player target)
        {
            m_boarded = true;
            m_boardTime = Time.time;
            int aboard = 0;
            foreach (Character c in Crew)
            {
                if (c == null || c.IsDead()) continue;
                Vector3 jitter = new Vector3(Random.Range(-2.5f, 2.5f), 0f, Random.Range(-2.5f, 2.5f));
                Vector3 targetPoint = target.transform.position + jitter;
                Vector3 toTarget = targetPoint - c.transform.position;
                float flightTime = Mathf.Clamp(toTarget.magnitude / 9f, 0.9f, 2.2f);
                Vector3 vel = toTarget / flightTime;
                vel.y += 0.5f * 9.81f * flightTime + 1.5f;
                c.ForceJump(vel, true);
                BaseAI ai = c.GetBaseAI();
                if (ai != null) ai.Alert();
                aboard++;
            }
            CorvettePlugin.Log.LogInfo("Sea threats: " + aboard + " pirates boarding ("
                + (target.GetStandingOnShip() != null ? "ship" : "shore") + ").");
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so this overrides whatever the helm
        /// set; it stops once Crew is empty, and exceptions from the write are swallowed.
        /// </summary>
        private void LateUpdate()
        {
            if (m_ship != null && Crew.Count > 0)
            {
                try { SpeedField(m_ship) = Ship.Speed.Half; } catch { }
            }
        }
    }

    [HarmonyPatch(typeof(WearNTear), "Damage")]
    public static class PirateShipSelfDamagePatch
    {
        /// <summary>
        /// Returning false skips WearNTear.Damage. Hits with no attacker, or from players or tamed
        /// creatures, pass, as do hits on pieces outside a pirate ship. Any other creature's hit on
        /// a pirate ship is dropped, and that includes its own crew. The Ship may be on the piece
        /// itself or on a parent, so both are searched.
        /// </summary>
        private static bool Prefix(WearNTear __instance, HitData hit)
        {
            if (hit == null) return true;
            Character attacker = hit.GetAttacker();
            if (attacker == null || attacker.IsPlayer() || attacker.IsTamed()) return true;
            Ship ship = __instance.GetComponent<Ship>() ?? __instance.GetComponentInParent<Ship>();
            if (ship == null || !PirateShip.IsPirate(ship)) return true;
            return false;
        }
    }
}
