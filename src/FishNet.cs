/*
 * Runs a baited fishing net that, on the peer owning its network object, draws nearby fish in and
 * turns them into items in its own container. Awake settles the net height once, Update runs a 2 s
 * grab pass plus a slower configurable scan that fills the pull list or lures something in, and
 * FixedUpdate moves pulled fish via the mouth to the center. A fish reaching the center is caught,
 * which spends one bait and adds one item, or stays trapped and may be handed to another net. The
 * shared static registry of nets lets every net see which fish any other net already holds.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace Corvette
{
    public class FishNet : MonoBehaviour
    {
        /// <summary>
        /// Registry of enabled nets, kept by OnEnable and OnDisable and read by Held and
        /// NearestWithRoom.
        /// </summary>
        public static readonly List<FishNet> All = new List<FishNet>();

        private ZNetView m_nview;
        private Container m_container;
        /// <summary>
        /// Starts at 5 so the first full scan waits 5 s after spawn; later scans reset it to
        /// FishNetScanSeconds.
        /// </summary>
        private float m_timer = 5f;
        /// <summary>
        /// Starts at 0, so the first scan that finds no fish may lure at once.
        /// </summary>
        private float m_lureTimer;
        /// <summary>
        /// Handed by ref to Floating.GetWaterLevel so the water volume found is reused on later
        /// InWater calls.
        /// </summary>
        private WaterVolume m_volume;

        /// <summary>
        /// Vertical distance from the pivot down to the net floor; it sets the first placement
        /// above ground, the InWater threshold and the Center offset (2.1 - 1.2 = 0.9 m below the
        /// pivot).
        /// </summary>
        public const float Depth = 2.1f;

        private void OnEnable()
        {
            // The Contains check keeps a net from being listed twice when it is enabled again.
            if (!All.Contains(this)) All.Add(this);
        }

        private void OnDisable()
        {
            All.Remove(this);
        }

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_container = GetComponent<Container>();
            // Only the owner moves the net and writes its ZDO.
            if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
            {
                ZDO zdo = m_nview.GetZDO();
                // On first wake the net settles once: at the surface over deep enough water, otherwise Depth above the ground.
                WaterVolume volume = null;
                // A reading below -1000 is replaced by the zone's water level, or 30 when there is
                // no ZoneSystem.
                float water = Floating.GetWaterLevel(transform.position + Vector3.up * 0.5f, ref volume);
                if (water < -1000f) water = ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
                float ground = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(transform.position) : transform.position.y;
                // Example: pivot 29.9, water 30, ground 27 gives 29.9 > 29.7 and 3 > 1.2, so
                // submerged is true; over 1 m of water it is false whatever the height.
                bool submerged = transform.position.y > water - 0.3f && water - ground > 1.2f;
                float y = transform.position.y;
                // The "oblefen_sunk" flag lives on the ZDO, so the one-time placement survives
                // reloads and ownership changes.
                if (zdo.GetInt("oblefen_sunk", 0) == 0)
                {
                    zdo.Set("oblefen_sunk", 1);
                    // Example: water 30 over ground 27 puts the net at 30; on land with ground
                    // 29.5 it goes to 31.6.
                    y = submerged ? water : ground + Depth;
                }
                else if (submerged && y > water + 0.3f)
                    y = water;
                // The new height goes into the ZDO as well, so the stored position matches the
                // transform.
                if (!Mathf.Approximately(y, transform.position.y))
                {
                    transform.position = new Vector3(transform.position.x, y, transform.position.z);
                    zdo.SetPosition(transform.position);
                }
            }
        }

        private static readonly string[] MeatExtra = { "RawMeat", "CookedMeat", "NeckTail", "NeckTailGrilled", "BugMeat", "SerpentMeatCooked", "Sausages", "Entrails" };

        // Bait items count as meat; any other item whose prefab starts with "Fish" does not.
        public static bool IsMeat(ItemDrop.ItemData item)
        {
            // The FishingBait test comes before the Fish prefix test, and the Fish prefix test
            // before the Meat substring test, so a name starting with "Fish" that contains "Meat"
            // returns false.
            if (item == null || item.m_dropPrefab == null) return false;
            string name = item.m_dropPrefab.name;
            if (name.StartsWith("FishingBait")) return true;
            if (name.StartsWith("Fish")) return false;
            if (name.Contains("Meat")) return true;
            foreach (var extra in MeatExtra)
                if (name == extra) return true;
            return false;
        }

        private ItemDrop.ItemData FindBait()
        {
            Inventory inventory = m_container != null ? m_container.GetInventory() : null;
            if (inventory == null) return null;
            // Returns the first stack with items in inventory order; Catch removes one unit from
            // exactly this stack.
            foreach (var item in inventory.GetAllItems())
                if (item.m_stack > 0 && IsMeat(item)) return item;
            return null;
        }

        private bool InWater()
        {
            // The floor sits Depth below the pivot and water must rise 0.5 m above it: with the
            // pivot at 30 the water level must exceed 28.4. The level is kept in m_lastWater for
            // the depth clamp in PullFish and for the logs.
            float water = Floating.GetWaterLevel(transform.position + Vector3.up * 0.5f, ref m_volume);
            float level = ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
            if (water < -1000f) water = level;
            m_lastWater = water;
            return water > transform.position.y - Depth + 0.5f;
        }

        private float m_lastWater;

        private void Update()
        {
            // Peers that do not own the net, or nets without a container, do nothing.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_container == null) return;
            float dt = Time.deltaTime;
            m_timer -= dt;
            m_lureTimer -= dt;
            // Fish within grab range, checked every 2 s.
            m_nearTimer -= dt;
            // This quick grab pass runs every 2 s, apart from the slower scan, and only takes fish
            // within 12 m that no net holds yet, so a fish handed on stays with the net that took
            // it; the pull list never grows past 8.
            if (m_nearTimer <= 0f)
            {
                m_nearTimer = 2f;
                // The grab pass needs bait and water, like the full scan.
                if (FindBait() != null && InWater())
                {
                    Vector3 near = Center();
                    foreach (var updater in Fish.Instances)
                    {
                        Fish nearby = updater as Fish;
                        if (nearby == null || m_pulling.Count >= 8) continue;
                        Vector3 off = nearby.transform.position - near;
                        if (off.sqrMagnitude > 12f * 12f || Held(nearby)) continue;
                        // Fish without a ZNetView are skipped here and in the scan because
                        // PullFish drops them anyway.
                        if (nearby.GetComponent<ZNetView>() == null) continue;
                        m_pulling.Add(nearby);
                    }
                }
            }
            // Everything below runs only when the scan timer has run out.
            if (m_timer > 0f) return;
            m_timer = CorvettePlugin.FishNetScanSeconds.Value;
            Watchdog.Crumb("fishnet");
            ItemDrop.ItemData bait = FindBait();
            bool water = InWater();
            if (bait == null || !water)
            {
                // Only the pull list is cleared; trapped fish stay held and FixedUpdate keeps
                // working on them.
                m_pulling.Clear();
                if (CorvettePlugin.FishNetDebugLog.Value) CorvettePlugin.Log.LogInfo("Fish net idle: bait=" + (bait != null ? bait.m_dropPrefab.name : "none") + " water=" + m_lastWater.ToString("F1") + " netY=" + transform.position.y.ToString("F1") + (water ? "" : " (not submerged: water must reach 0.5 m above the net floor)"));
                return;
            }
            float radius = CorvettePlugin.FishNetRadius.Value;
            Vector3 center = Center();
            // Counts every fish in radius, including those another net already holds, so a lure
            // happens only when none are in range at all.
            int seen = 0;
            foreach (var updater in Fish.Instances)
            {
                Fish fish = updater as Fish;
                if (fish == null || Vector3.Distance(fish.transform.position, center) > radius) continue;
                if (fish.GetComponent<ZNetView>() == null) continue;
                seen++;
                if (!Held(fish) && m_pulling.Count < 8)
                    m_pulling.Add(fish);
            }
            if (CorvettePlugin.FishNetDebugLog.Value)
                CorvettePlugin.Log.LogInfo("Fish net scan: bait=" + bait.m_dropPrefab.name + " fish within " + radius.ToString("F0") + " m: " + seen + ", pulling " + m_pulling.Count + (seen == 0 ? ", lure in " + Mathf.Max(0f, m_lureTimer).ToString("F0") + " s" : ""));
            // Luring is limited by m_lureTimer, which Update lowers every frame and which is reset
            // to FishNetLureSeconds here.
            if (seen == 0 && m_lureTimer <= 0f)
            {
                m_lureTimer = CorvettePlugin.FishNetLureSeconds.Value;
                Lure(center);
            }
        }

        // Whether any net already pulls the fish or holds it trapped.
        private static bool Held(Fish fish) => All.Exists(n => n.m_pulling.Contains(fish) || n.m_trapped.Contains(fish));

        private Vector3 Center()
        {
            // The center lies 0.9 m below the pivot.
            return transform.position + Vector3.up * -(Depth - 1.2f);
        }

        private Vector3 Mouth()
        {
            // The mouth lies 3.4 m along the net's forward axis, at the same depth as the center.
            return transform.position + transform.forward * 3.4f + Vector3.up * -(Depth - 1.2f);
        }

        /// <summary>
        /// Turns off collisions between every collider of the fish and every non-trigger collider
        /// of the net, so the fish can pass through the walls; m_passed makes this happen once per
        /// fish.
        /// </summary>
        private void LetPass(Fish fish)
        {
            if (fish == null || m_passed.Contains(fish)) return;
            m_passed.Add(fish);
            foreach (var fc in fish.GetComponentsInChildren<Collider>(true))
                foreach (var mc in GetComponentsInChildren<Collider>(true))
                    if (fc != null && mc != null && !mc.isTrigger) Physics.IgnoreCollision(fc, mc, true);
        }

        /// <summary>
        /// Zeroes the velocity and moves the body with MovePosition; a kinematic body also gets its
        /// transform set directly.
        /// </summary>
        private static void Move(Fish fish, Rigidbody body, Vector3 next)
        {
            body.linearVelocity = Vector3.zero;
            body.MovePosition(next);
            if (body.isKinematic) fish.transform.position = next;
        }

        private void PullFish(float dt)
        {
            Vector3 center = Center();
            Vector3 mouth = Mouth();
            float step = CorvettePlugin.FishNetPullSpeed.Value * dt;
            // Iterates backwards so RemoveAt does not skip the next entry.
            for (int i = m_pulling.Count - 1; i >= 0; i--)
            {
                Fish fish = m_pulling[i];
                if (fish == null) { m_pulling.RemoveAt(i); continue; }
                ZNetView nv = fish.GetComponent<ZNetView>();
                if (nv == null || !nv.IsValid()) { m_pulling.RemoveAt(i); continue; }
                // The net claims the fish's ownership before moving it.
                if (!nv.IsOwner()) nv.ClaimOwnership();
                Rigidbody body = fish.GetComponent<Rigidbody>();
                if (body == null) { m_pulling.RemoveAt(i); continue; }
                LetPass(fish);
                Vector3 at = fish.transform.position;
                // Steer to the mouth first; once at the mouth or close in behind it, straight to the center.
                Vector3 aim = Vector3.Distance(at, mouth) < 1.0f || (Vector3.Dot(transform.InverseTransformPoint(at), Vector3.forward) < 2.4f && Vector3.Distance(at, center) < 3.2f) ? center : mouth;
                // Within 1.8 m of the center a fish counts as arrived and leaves the pull list,
                // either caught or trapped.
                if (Vector3.Distance(at, center) < 1.8f)
                {
                    m_pulling.RemoveAt(i);
                    if (!Catch(fish, nv) && !m_trapped.Contains(fish))
                        m_trapped.Add(fish);
                    continue;
                }
                // Keep the fish below the surface.
                Vector3 next = Vector3.MoveTowards(at, aim, step);
                // Holds the fish 0.3 m under the water level measured by the last InWater call.
                next.y = Mathf.Min(next.y, m_lastWater - 0.3f);
                Move(fish, body, next);
            }
            // Trapped fish are kept within 1.6 m of the center and Catch is retried every physics
            // step until there is bait and room.
            for (int i = m_trapped.Count - 1; i >= 0; i--)
            {
                Fish fish = m_trapped[i];
                if (fish == null) { m_trapped.RemoveAt(i); continue; }
                ZNetView nv = fish.GetComponent<ZNetView>();
                Rigidbody body = fish.GetComponent<Rigidbody>();
                if (nv == null || !nv.IsValid() || body == null) { m_trapped.RemoveAt(i); continue; }
                if (!nv.IsOwner()) nv.ClaimOwnership();
                Vector3 off = fish.transform.position - center;
                if (off.magnitude > 1.6f)
                    Move(fish, body, center + off.normalized * 1.6f);
                if (Catch(fish, nv))
                    m_trapped.RemoveAt(i);
                else if (Time.time > m_handoverTime)
                {
                    // m_handoverTime belongs to the net, so once one fish triggers a handover
                    // attempt, the other trapped fish wait the same 3 s.
                    m_handoverTime = Time.time + 3f;
                    FishNet receiver = NearestWithRoom(fish);
                    if (receiver != null)
                    {
                        m_trapped.RemoveAt(i);
                        // The receiver puts the fish in its pull list, and its own FixedUpdate
                        // drags it from there.
                        receiver.Accept(fish);
                        if (CorvettePlugin.FishNetDebugLog.Value)
                            CorvettePlugin.Log.LogInfo("Fish net full: handing " + Utils.GetPrefabName(fish.gameObject) + " to the net " + Vector3.Distance(transform.position, receiver.transform.position).ToString("F0") + " m away.");
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            // Nothing to move when both lists are empty.
            if ((m_pulling.Count == 0 && m_trapped.Count == 0) || m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            PullFish(Time.fixedDeltaTime);
        }

        // The yield is the fish's own item, or its pickup item.
        private static ItemDrop.ItemData FishData(Fish fish)
        {
            ItemDrop drop = fish.GetComponent<ItemDrop>();
            // The fish's own ItemDrop is tried first, then the ItemDrop on its pickup item.
            ItemDrop.ItemData data = drop != null ? drop.m_itemData.Clone() : null;
            if (data == null && fish.m_pickupItem != null)
            {
                ItemDrop pickup = fish.m_pickupItem.GetComponent<ItemDrop>();
                data = pickup != null ? pickup.m_itemData.Clone() : null;
            }
            if (data == null) return null;
            // The stack is the fish's pickup stack size, at least 1: a size of 0 gives 1.
            data.m_stack = Mathf.Max(1, fish.m_pickupItemStackSize);
            // With its own ItemDrop, the fish uses that item's drop prefab, or else the prefab
            // looked up by the fish object's prefab name; without one it uses the pickup item.
            data.m_dropPrefab = drop != null ? drop.m_itemData.m_dropPrefab ?? Jotunn.Managers.PrefabManager.Instance.GetPrefab(Utils.GetPrefabName(fish.gameObject)) : fish.m_pickupItem;
            return data;
        }

        public bool HasRoomFor(Fish fish)
        {
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_container == null) return false;
            ItemDrop.ItemData data = FishData(fish);
            Inventory inventory = m_container.GetInventory();
            // A receiving net must be owned, baited and in water, able to take the whole stack,
            // and pulling fewer than 8 fish.
            return data != null && inventory != null && FindBait() != null && InWater() && inventory.CanAddItem(data, data.m_stack) && m_pulling.Count < 8;
        }

        public void Accept(Fish fish)
        {
            // Accept ignores a fish that is already being pulled and takes it off the trapped
            // list, so the fish sits in only one list.
            if (fish == null || m_pulling.Contains(fish)) return;
            m_trapped.Remove(fish);
            m_pulling.Add(fish);
        }

        private FishNet NearestWithRoom(Fish fish)
        {
            FishNet best = null;
            // The bound starts at the handover range and shrinks to each better distance, so only
            // nets strictly closer qualify; HasRoomFor runs only after the distance test passes.
            float bestDist = CorvettePlugin.FishNetHandoverRange.Value;
            foreach (var other in All)
            {
                if (other == null || other == this) continue;
                float dist = Vector3.Distance(other.transform.position, transform.position);
                if (dist >= bestDist || !other.HasRoomFor(fish)) continue;
                best = other;
                bestDist = dist;
            }
            return best;
        }

        /// <summary>
        /// Catch spends one bait per fish; a false result leaves the fish for the caller to keep
        /// trapped.
        /// </summary>
        private bool Catch(Fish fish, ZNetView fv)
        {
            ItemDrop.ItemData data = FishData(fish);
            if (data == null) return false;
            Inventory inventory = m_container.GetInventory();
            ItemDrop.ItemData bait = FindBait();
            if (inventory == null || bait == null || !inventory.CanAddItem(data, data.m_stack))
            {
                // The full-box message is limited to once every 30 s.
                if (Time.time > m_fullMsg)
                {
                    m_fullMsg = Time.time + 30f;
                    if (CorvettePlugin.FishNetDebugLog.Value)
                        CorvettePlugin.Log.LogInfo("Fish net: fish in the net but the box is full or the bait is gone; keeping it trapped.");
                }
                return false;
            }
            inventory.RemoveOneItem(bait);
            inventory.AddItem(data);
            // The fish is destroyed through ZNetScene after its item is stored.
            ZNetScene.instance.Destroy(fish.gameObject);
            if (CorvettePlugin.FishNetDebugLog.Value) CorvettePlugin.Log.LogInfo("Fish net caught " + Utils.GetPrefabName(fish.gameObject) + ".");
            return true;
        }

        private float m_fullMsg;
        private float m_handoverTime;
        private float m_nearTimer;
        /// <summary>
        /// Fish being moved toward the net.
        /// </summary>
        private readonly List<Fish> m_pulling = new List<Fish>();
        /// <summary>
        /// Fish that reached the center but could not be caught yet.
        /// </summary>
        private readonly List<Fish> m_trapped = new List<Fish>();
        /// <summary>
        /// Fish whose collisions with the net are already off; nothing removes entries.
        /// </summary>
        private readonly HashSet<Fish> m_passed = new HashSet<Fish>();

        // No fish near the net: by chance a sea drake or a serpent is summoned; otherwise a fish native to the biome
        // is spawned in open water near the net and pulled in.
        private void Lure(Vector3 center)
        {
            // A roll in [0, drake) summons a drake and a roll in [drake, drake + serpent) a
            // serpent; anything else spawns a fish. Example: drake 5 and serpent 3 send a roll of
            // 6 to the serpent. If the serpent fails, the drake check is false and the code goes
            // on to spawn a fish.
            float roll = Random.value * 100f;
            float drake = CorvettePlugin.FishNetDrakeChance.Value;
            if (roll >= drake && roll < drake + CorvettePlugin.FishNetSerpentChance.Value)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab("Serpent");
                if (prefab != null)
                    for (int attempt = 0; attempt < 10; attempt++)
                    {
                        float heading = Random.Range(0f, Mathf.PI * 2f);
                        // Each try picks a point on a 30 m ring, which needs 3 m of depth; the
                        // serpent appears 1 m under the surface, facing the net.
                        Vector3 spot = transform.position + new Vector3(Mathf.Cos(heading) * 30f, 0f, Mathf.Sin(heading) * 30f);
                        WaterVolume volume = null;
                        float water = Floating.GetWaterLevel(spot, ref volume);
                        float ground = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(spot) : spot.y;
                        if (water - ground < 3f) continue; // the serpent needs water at least 3 m deep
                        spot.y = water - 1f;
                        Object.Instantiate(prefab, spot, Quaternion.LookRotation((transform.position - spot).normalized));
                        if (CorvettePlugin.FishNetDebugLog.Value) CorvettePlugin.Log.LogInfo("Fish net lured a serpent.");
                        return;
                    }
            }
            if (roll < drake)
            {
                // The modded sea drake when it is ready, the hatchling otherwise.
                GameObject prefab = ZNetScene.instance.GetPrefab(SeaDrake.Ready ? "OBLEFEN_SeaDrake" : "Hatchling");
                if (prefab != null)
                {
                    float heading = Random.Range(0f, Mathf.PI * 2f);
                    // The drake appears 25 m out and 18 m above the pivot, facing the net, at
                    // level DragonLevel but at least 1.
                    Vector3 spot = transform.position + new Vector3(Mathf.Cos(heading) * 25f, 18f, Mathf.Sin(heading) * 25f);
                    GameObject drakeObj = Object.Instantiate(prefab, spot, Quaternion.LookRotation((transform.position - spot).normalized));
                    var ch = drakeObj.GetComponent<Character>();
                    if (ch != null) ch.SetLevel(System.Math.Max(1, CorvettePlugin.DragonLevel.Value));
                    if (CorvettePlugin.FishNetDebugLog.Value) CorvettePlugin.Log.LogInfo("Fish net lured a sea drake.");
                    return;
                }
            }
            Heightmap.Biome biome = Heightmap.FindBiome(transform.position);
            string[] candidates;
            switch (biome)
            {
                // Fish1 is listed twice, so each Meadows pick is twice as likely to choose it.
                case Heightmap.Biome.Meadows: candidates = new[] { "Fish1", "Fish1", "Fish2" }; break;
                case Heightmap.Biome.BlackForest: candidates = new[] { "Fish1", "Fish2" }; break;
                case Heightmap.Biome.Swamp: candidates = new[] { "Fish2", "Fish5" }; break;
                case Heightmap.Biome.Mountain: candidates = new[] { "Fish2", "Fish9" }; break;
                case Heightmap.Biome.Plains: candidates = new[] { "Fish3", "Fish7", "Fish8" }; break;
                case Heightmap.Biome.Ocean: candidates = new[] { "Fish3", "Fish6", "Fish7" }; break;
                case Heightmap.Biome.Mistlands: candidates = new[] { "Fish10", "Fish12" }; break;
                case Heightmap.Biome.DeepNorth: candidates = new[] { "Fish9" }; break;
                case Heightmap.Biome.AshLands: candidates = new[] { "Fish11" }; break;
                default: candidates = new[] { "Fish1", "Fish2" }; break;
            }
            GameObject fishPrefab = null;
            // Makes up to as many random picks as there are candidates, possibly repeating one,
            // until a prefab resolves; then Fish1 is tried, and with no prefab there is no lure.
            for (int pick = 0; pick < candidates.Length && fishPrefab == null; pick++)
                fishPrefab = ZNetScene.instance.GetPrefab(candidates[Random.Range(0, candidates.Length)]);
            if (fishPrefab == null) fishPrefab = ZNetScene.instance.GetPrefab("Fish1");
            if (fishPrefab == null) return;
            // Only water at least 0.9 m deep, searched a little wider each attempt.
            for (int attempt = 0; attempt < 16; attempt++)
            {
                float heading = Random.Range(0f, Mathf.PI * 2f);
                // The outer radius grows by 1 m per try: 3–6 m on the first and 3–21 m on the
                // sixteenth.
                float radius = Random.Range(3f, 6f + attempt);
                Vector3 spot = transform.position + new Vector3(Mathf.Cos(heading) * radius, 0f, Mathf.Sin(heading) * radius);
                WaterVolume volume = null;
                float water = Floating.GetWaterLevel(spot, ref volume);
                if (water < -1000f) water = ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
                float ground = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(spot) : spot.y;
                if (water - ground < 0.9f) continue;
                // The fish spawns 0.4 m below the surface or lower, to at most the depth minus
                // 0.3, clamped to 0.5–3 m. For 1 m of water that means 0.4–0.7 m down, and for 10
                // m it means 0.4–3 m.
                spot.y = water - Random.Range(0.4f, Mathf.Max(0.5f, Mathf.Min(3f, water - ground - 0.3f)));
                Fish fish = Object.Instantiate(fishPrefab, spot, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f)).GetComponent<Fish>();
                // A lured fish goes straight onto this net's pull list without the Held check.
                if (fish != null) m_pulling.Add(fish);
                if (CorvettePlugin.FishNetDebugLog.Value) CorvettePlugin.Log.LogInfo("Fish net lured a " + fishPrefab.name + " at " + radius.ToString("F0") + " m.");
                return;
            }
            if (CorvettePlugin.FishNetDebugLog.Value) CorvettePlugin.Log.LogInfo("Fish net: no water at least 0.9 m deep within 20 m to lure a fish into.");
        }
    }
}
