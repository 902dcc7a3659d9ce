/*
 * Decides, for the local player whose client owns the ship they sail, when sea threats appear.
 * Every 10 s it measures the distance to land; near the coast it rolls for a drake pack, and out
 * at sea it rolls first for an invasion of several longships, then for a single one. Each threat's
 * cooldown is set before its chance roll, so a failed roll still waits a full interval. Pirate
 * ships are VikingShip instances with a PirateShip component; their crew spawns on deck over a few
 * frames through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Pirates and sea dragons for the owner of a sailing ship.
    /// Pirates: VikingShip longships with enemy crews that jump aboard, far from land.
    /// Dragons: a drake pack near the coast.
    /// </summary>
    public class SeaThreats : MonoBehaviour
    {
        /// <summary>
        /// The first check comes 20 s after the component wakes, then every 10 s.
        /// </summary>
        private float m_timer = 20f;
        private Player m_player;
        private float m_nextDragon;
        private float m_nextPirate;
        private float m_nextInvasion;
        private float m_nextSkipLog;
        /// <summary>
        /// Static, so it is shared by every instance; until a pirate ship or invasion has spawned,
        /// the single-pirate chance roll is skipped.
        /// </summary>
        private static bool s_firstPirateDone;

        /// <summary>
        /// Each list has four names; SpawnCrew appends a brute, giving five members for the five
        /// DeckSlots.
        /// </summary>
        private static readonly string[] SkeletonCrew = { "Skeleton", "Skeleton", "Skeleton", "Skeleton_Poison" };
        private static readonly string[] DvergerCrew = { "Dverger", "Dverger", "DvergerMageIce", "DvergerMageSupport" };
        private static readonly string[] GoblinCrew = { "Goblin", "Goblin", "GoblinArcher", "GoblinShaman" };
        /// <summary>
        /// Ship-local positions, turned into world points with TransformPoint at each spawn.
        /// </summary>
        private static readonly Vector3[] DeckSlots =
        {
            new Vector3(-0.8f, 2.2f, 2.5f), new Vector3(0.8f, 2.2f, 1f), new Vector3(-0.8f, 2.2f, -0.5f),
            new Vector3(0.8f, 2.2f, -2f), new Vector3(0f, 2.4f, 0.3f),
        };

        private void Awake()
        {
            m_player = GetComponent<Player>();
        }

        private void Update()
        {
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = 10f;

            if (CorvettePlugin.SeaThreatsEnabled == null || !CorvettePlugin.SeaThreatsEnabled.Value) return;
            // The component sits on every player object; only the local player's copy runs.
            if (m_player == null || m_player != Player.m_localPlayer) return;
            if (ZoneSystem.instance == null || ZNetScene.instance == null) return;
            Ship ship = Ship.GetLocalShip();
            if (ship == null) return;
            ZNetView ownerNv = ship.GetComponent<ZNetView>();
            // Only the ship's owner runs the checks, so passengers on other clients do not spawn
            // duplicates.
            if (ownerNv == null || !ownerNv.IsValid() || !ownerNv.IsOwner()) return;

            Watchdog.Crumb("sea.threats");
            Vector3 pos = m_player.transform.position;
            float land = NearestLand(pos, 220f);
            // Logs at most once per 120 s why pirates are not spawning.
            if (land < CorvettePlugin.PirateMinLandDistance.Value && Time.time >= m_nextSkipLog)
            {
                m_nextSkipLog = Time.time + 120f;
                CorvettePlugin.Log.LogInfo("Sea threats: land " + land.ToString("F0") + " m away (pirates need >= "
                    + CorvettePlugin.PirateMinLandDistance.Value.ToString("F0") + " m of open sea).");
            }

            if (land <= CorvettePlugin.DragonLandDistance.Value && Time.time >= m_nextDragon)
            {
                m_nextDragon = Time.time + CorvettePlugin.DragonIntervalMinutes.Value * 60f;
                if (Random.value < CorvettePlugin.DragonChance.Value) SpawnDragons(pos);
            }
            // The invasion roll comes first; when it fires it also pushes the single-pirate timer
            // a full interval and returns, so no lone ship spawns on the same tick.
            if (land >= CorvettePlugin.PirateMinLandDistance.Value && Time.time >= m_nextInvasion)
            {
                m_nextInvasion = Time.time + CorvettePlugin.InvasionIntervalMinutes.Value * 60f;
                if (Random.value < CorvettePlugin.InvasionChance.Value)
                {
                    StartCoroutine(Invasion(pos));
                    m_nextPirate = Time.time + CorvettePlugin.PirateIntervalMinutes.Value * 60f;
                    return;
                }
            }
            if (land >= CorvettePlugin.PirateMinLandDistance.Value && Time.time >= m_nextPirate)
            {
                m_nextPirate = Time.time + CorvettePlugin.PirateIntervalMinutes.Value * 60f;
                if (!s_firstPirateDone || Random.value < CorvettePlugin.PirateChance.Value)
                {
                    // 2π: a random bearing in radians.
                    if (SpawnPirates(pos, Random.Range(0f, Mathf.PI * 2f), false))
                    {
                        // Only a successful spawn ends the guaranteed first roll and shows the
                        // message; a failed one still used up the interval set above.
                        s_firstPirateDone = true;
                        m_player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_sea_pirates"));
                    }
                }
            }
        }

        /// <summary>Manual trigger from console: corvette_pirates / corvette_invasion.</summary>
        public void ForcePirates(int ships)
        {
            // Skips the sailing, ownership, land-distance and enabled checks that Update makes.
            if (m_player == null || ZoneSystem.instance == null || ZNetScene.instance == null) return;
            Vector3 pos = m_player.transform.position;
            // One ship tries bearings 0°, 90°, 180° and 270° and stops at the first success. More
            // goes to Invasion, which reads the ship count from config, not from this argument.
            if (ships <= 1)
            {
                bool any = false;
                for (int i = 0; i < 4 && !any; i++) any = SpawnPirates(pos, i * Mathf.PI * 0.5f, false);
                m_player.Message(MessageHud.MessageType.Center,
                    any ? Localization.instance.Localize("$oblefen_sea_pirates") : "No deep water nearby");
                s_firstPirateDone |= any;
            }
            else
            {
                StartCoroutine(Invasion(pos));
            }
        }

        /// <summary>
        /// Ships are spaced evenly from a random start bearing, for example four ships 90° apart,
        /// with 0.6 s between spawns. All are placed around the position captured at the start,
        /// even if the player moves. quiet suppresses per-ship logs, leaving one total at the end.
        /// </summary>
        private IEnumerator Invasion(Vector3 pos)
        {
            int ships = CorvettePlugin.InvasionShips.Value;
            int made = 0;
            float a0 = Random.Range(0f, Mathf.PI * 2f);
            s_firstPirateDone = true;
            m_player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_sea_invasion"));
            for (int i = 0; i < ships; i++)
            {
                if (SpawnPirates(pos, a0 + i * Mathf.PI * 2f / ships, true)) made++;
                yield return new WaitForSeconds(0.6f);
            }
            CorvettePlugin.Log.LogInfo("Sea threats: pirate invasion, " + made + " ships.");
        }

        /// <summary>
        /// Searches rings 20 m apart out to max, with 16 bearings 22.5° apart on each, and counts
        /// ground more than 0.5 m above water level as land. It returns the first ring's radius, so
        /// land first seen on the 60 m ring gives 60 even if it lies closer.
        /// </summary>
        private static float NearestLand(Vector3 pos, float max)
        {
            float water = ZoneSystem.instance.m_waterLevel;
            for (float r = 0f; r <= max; r += 20f)
            {
                for (int d = 0; d < 16; d++)
                {
                    float dir = d * Mathf.PI * 2f / 16f;
                    Vector3 p = pos + new Vector3(Mathf.Cos(dir) * r, 0f, Mathf.Sin(dir) * r);
                    if (ZoneSystem.instance.GetGroundHeight(p, out float h) && h > water + 0.5f) return r;
                    // At radius 0 all 16 bearings are the same point, so the centre is tested
                    // once.
                    if (r == 0f) break;
                }
            }
            // Larger than any ring searched, so a result with no land clears any land-distance
            // test a ring result would clear.
            return 999f;
        }

        /// <summary>
        /// Returns null with a warning if the prefab is missing. Otherwise the creature gets a
        /// random yaw, a level only when above 1, and an alerted AI.
        /// </summary>
        private static GameObject SpawnCreature(string prefabName, Vector3 pos, int level)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null)
            {
                CorvettePlugin.Log.LogWarning("Sea threats: prefab missing " + prefabName);
                return null;
            }
            GameObject go = Object.Instantiate(prefab, pos, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            Character c = go.GetComponent<Character>();
            if (c != null)
            {
                if (level > 1) c.SetLevel(level);
                BaseAI ai = c.GetBaseAI();
                if (ai != null) ai.Alert();
            }
            return go;
        }

        /// <summary>
        /// Drakes sit on a 45 m circle, each 0.5 rad (about 29°) farther round from a random start,
        /// 22 m above pos plus 3 m per drake; the third is 28 m up. The message shows even when
        /// DragonCount is 0.
        /// </summary>
        private void SpawnDragons(Vector3 pos)
        {
            int n = CorvettePlugin.DragonCount.Value;
            float a0 = Random.Range(0f, Mathf.PI * 2f);
            for (int i = 0; i < n; i++)
            {
                float a = a0 + i * 0.5f;
                Vector3 spot = pos + new Vector3(Mathf.Cos(a) * 45f, 22f + i * 3f, Mathf.Sin(a) * 45f);
                SpawnCreature(SeaDrake.Ready ? SeaDrake.PrefabName : "Hatchling", spot, CorvettePlugin.DragonLevel.Value);
            }
            m_player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_sea_dragons"));
            CorvettePlugin.Log.LogInfo("Sea threats: " + n + " drakes attack near the coast.");
        }

        /// <summary>
        /// Loops crewNames.Length + 1 times, and the last pass spawns the brute one level higher.
        /// Slot indices clamp, so extra members share the last slot. The loop stops early if the
        /// ship or component is destroyed; otherwise CrewReady is set after it, arming PirateShip's
        /// empty-crew check.
        /// </summary>
        private IEnumerator SpawnCrew(PirateShip pirate, GameObject shipGo, string[] crewNames, string brute, int level)
        {
            for (int i = 0; i <= crewNames.Length; i++)
            {
                if (shipGo == null || pirate == null) yield break;
                bool isBrute = i == crewNames.Length;
                string prefabName = isBrute ? brute : crewNames[i];
                Vector3 slot = DeckSlots[Mathf.Min(i, DeckSlots.Length - 1)];
                GameObject spawned = SpawnCreature(prefabName, shipGo.transform.TransformPoint(slot), isBrute ? level + 1 : level);
                if (spawned != null) pirate.Crew.Add(spawned.GetComponent<Character>());
                yield return new WaitForSeconds(0.15f);
            }
            pirate.CrewReady = true;
        }

        /// <summary>Spawns one pirate longship near bearing a0, PirateSpawnDistance away in deep water.
        /// Returns false if no deep water was found.</summary>
        private bool SpawnPirates(Vector3 pos, float a0, bool quiet)
        {
            GameObject shipPrefab = ZNetScene.instance.GetPrefab("VikingShip");
            if (shipPrefab == null)
            {
                CorvettePlugin.Log.LogWarning("Sea threats: VikingShip prefab missing.");
                return false;
            }
            float water = ZoneSystem.instance.m_waterLevel;
            float spawnDist = CorvettePlugin.PirateSpawnDistance.Value;
            Vector3 spot = Vector3.zero;
            bool found = false;
            // Six candidate bearings at offsets 0, −0.25, +0.25, −0.5, +0.5 and −0.75 rad from a0,
            // each spawnDist away. The first with ground more than 3 m below water level wins, and
            // the ship is placed at water height.
            for (int i = 0; i < 6 && !found; i++)
            {
                float a = a0 + ((i % 2 == 0) ? 1f : -1f) * ((i + 1) / 2) * 0.25f;
                Vector3 cand = pos + new Vector3(Mathf.Cos(a) * spawnDist, 0f, Mathf.Sin(a) * spawnDist);
                if (ZoneSystem.instance.GetGroundHeight(cand, out float g) && g < water - 3f)
                {
                    spot = new Vector3(cand.x, water, cand.z);
                    found = true;
                }
            }
            if (!found)
            {
                CorvettePlugin.Log.LogInfo("Sea threats: no deep water for a pirate ship.");
                return false;
            }
            // Flattened so the bow faces the player horizontally.
            Vector3 dir = pos - spot;
            dir.y = 0f;
            GameObject go = Object.Instantiate(shipPrefab, spot, Quaternion.LookRotation(dir.normalized, Vector3.up));
            PirateShip pirate = go.AddComponent<PirateShip>();
            PirateShip.SetFlag(go, true);

            // Random.Range with ints excludes 3, so kind is 0, 1 or 2; the same index picks crew,
            // brute and log name.
            int kind = Random.Range(0, 3);
            string[] crew = kind == 1 ? DvergerCrew : (kind == 0 ? SkeletonCrew : GoblinCrew);
            string brute = kind == 1 ? "SeekerBrute" : (kind == 0 ? "Draugr_Elite" : "GoblinBrute");
            pirate.Kind = kind;
            int level = CorvettePlugin.PirateCrewLevel.Value;
            StartCoroutine(SpawnCrew(pirate, go, crew, brute, level));
            if (!quiet) CorvettePlugin.Log.LogInfo("Sea threats: pirate longship ("
                + (kind == 1 ? "dvergr" : kind == 0 ? "skeleton" : "fuling") + " crew) at "
                + spawnDist.ToString("F0") + " m.");
            return true;
        }
    }
}
