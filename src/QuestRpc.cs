/*
 * Turns game events into quest progress on the client of the player who earned it. Kills are
 * credited directly or sent by RPC to the attacker's own client. Boss deaths are broadcast to
 * every client through a routed RPC. Harmony and per-player components record built pieces,
 * explored positions and seconds spent in a hold zone. The hold tracker also spawns seeded
 * creature waves around the quest point.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public class QuestRpc : MonoBehaviour
    {
        private const string Rpc = "OBLEFEN_QuestKill";
        private const string BossRpc = "OBLEFEN_BossSlain";
        private static ZRoutedRpc s_bossRpcRegistered;

        /// <summary>
        /// Remote attackers get the credit through their own ZNetView, whose registered handler in
        /// Awake acts only on the client where that player is local.
        /// </summary>
        public static void Credit(Player attacker, string prefab, string bossQuestId)
        {
            if (attacker == Player.m_localPlayer)
            {
                Handle(attacker, prefab, bossQuestId);
                return;
            }

            ZNetView nv = attacker.GetComponent<ZNetView>();
            if (nv != null && nv.IsValid()) nv.InvokeRPC(Rpc, prefab, bossQuestId);
        }

        /// <summary>
        /// Target 0L sends the routed RPC to every peer. Without a routed RPC instance, the death
        /// is applied locally.
        /// </summary>
        public static void BroadcastBossSlain(string questId)
        {
            if (ZRoutedRpc.instance == null)
            {
                BossQuests.OnBossDied(null, questId);
                return;
            }

            ZRoutedRpc.instance.InvokeRoutedRPC(0L, BossRpc, questId);
        }

        public static void EnsureBossRpc()
        {
            // Remembering the instance stops a second Register call for the same RPC name, and a
            // new game session's instance gets its own.
            if (s_bossRpcRegistered == ZRoutedRpc.instance || ZRoutedRpc.instance == null) return;
            // Passes null for the first argument, as the local paths do.
            ZRoutedRpc.instance.Register<string>(BossRpc, (sender, questId) => BossQuests.OnBossDied(null, questId));
            s_bossRpcRegistered = ZRoutedRpc.instance;
        }

        /// <summary>
        /// A non-empty boss id takes priority, and the prefab then adds no hunt progress.
        /// </summary>
        private static void Handle(Player player, string prefab, string bossQuestId)
        {
            if (!string.IsNullOrEmpty(bossQuestId))
            {
                BossQuests.OnBossDied(null, bossQuestId);
                return;
            }

            Quests.AddProgress(player, QuestKind.Hunt, prefab, null);
        }

        private void Awake()
        {
            var nv = GetComponent<ZNetView>();
            // Without a valid view the component removes itself, so it never registers the kill
            // handler.
            if (nv == null || !nv.IsValid()) { Destroy(this); return; }
            nv.Register<string, string>(Rpc, (sender, prefab, boss) =>
            {
                var p = GetComponent<Player>();
                if (p != null && p == Player.m_localPlayer) Handle(p, prefab, boss);
            });
        }
    }

    [HarmonyPatch(typeof(Piece), "SetCreator")]
    public static class QuestBuildPatch
    {
        /// <summary>
        /// Credits only pieces whose creator id matches the local player, using the prefab name
        /// without the clone suffix.
        /// </summary>
        private static void Postfix(Piece __instance, long uid)
        {
            Player p = Player.m_localPlayer;
            if (p == null || uid != p.GetPlayerID()) return;
            Quests.AddProgress(p, QuestKind.Build, Utils.GetPrefabName(__instance.gameObject), null);
        }
    }

    // Exploration tracking: every 2 s on the local player.
    public class QuestExploreTracker : MonoBehaviour
    {
        private float m_timer;

        private void Update()
        {
            // The timer starts at zero, so the first Update already runs a check.
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = 2f;
            Player p = Player.m_localPlayer;
            if (p == null || p != GetComponent<Player>()) return;
            Quests.AddProgress(p, QuestKind.Explore, null, p.transform.position);
            Quests.NotifyGatherReady(p);
        }
    }

    // The hold-out fight.
    public class QuestHoldTracker : MonoBehaviour
    {
        /// <summary>
        /// Ids of hold quests the player was inside at the last check, used to report entering and
        /// leaving only once.
        /// </summary>
        private readonly HashSet<string> m_inside = new HashSet<string>();
        private float m_timer;

        private void Update()
        {
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = 1f;
            Player p = Player.m_localPlayer;
            if (p == null || p != GetComponent<Player>() || ZNetScene.instance == null) return;

            var mine = Quests.Load(p);
            bool dirty = false;
            foreach (var q in mine)
            {
                // Distance is measured on x and z only, so height does not matter. Each one-second
                // tick inside the radius adds one to Progress.
                if (q.Kind != QuestKind.Hold || !q.Accepted || q.Done || q.Progress >= q.Amount) continue;
                Vector3 pos = p.transform.position;
                bool inside = Vector2.Distance(new Vector2(pos.x, pos.z), new Vector2(q.Point.x, q.Point.z)) <= Quests.HoldRadius;
                if (!inside)
                {
                    if (m_inside.Remove(q.Id)) p.Message(MessageHud.MessageType.Center, "$oblefen_hold_left");
                    continue;
                }
                Watchdog.Crumb("quest.hold");

                if (m_inside.Add(q.Id))
                    p.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_hold_start") + " " + Quests.Describe(q));
                q.Progress += 1;
                dirty = true;
                // With a wave length of 30 and Amount 90, waves 0, 1 and 2 spawn at progress 1, 31
                // and 61. At 61, 61 + 30 = 91 exceeds 90, so that wave is flagged last.
                if (q.Progress % Quests.HoldWaveSeconds == 1) SpawnWave(p, q, q.Progress / Quests.HoldWaveSeconds, q.Progress + Quests.HoldWaveSeconds > q.Amount);

                if (q.Progress >= q.Amount)
                {
                    q.Notified = true;
                    p.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_quest_ready") + "：" + Quests.Describe(q));
                }
                else if (q.Progress % 60 == 0)
                    p.Message(MessageHud.MessageType.TopLeft, Quests.Describe(q) + "  " + Quests.Status(q, p));
            }
            // Saves only when some quest advanced.
            if (dirty) Quests.Save(p, mine);
        }

        private static void SpawnWave(Player player, Quest q, int wave, bool last)
        {
            // The seed comes from the quest id and the wave, so a given wave rolls the same picks
            // each time. With 3 stars (band 2) on wave 1, 2 + 1 + 1 = 4 creatures spawn. Level is
            // 1 for waves 0 to 2, 2 for waves 3 to 5, and 3 after that.
            int band = Mathf.Clamp(q.Stars - 1, 0, 3);
            var rng = new System.Random(q.Id.GetStableHashCode() + wave * 7919);
            int count = 2 + wave + band / 2;
            int level = 1 + Mathf.Min(2, wave / 3);

            var pool = Quests.HuntPool(band);
            int spawned = 0;
            for (int i = 0; i < count; i++)
                if (SpawnOne(rng, pool, q.Point, level) != null) spawned++;

            // Elites come on waves 2, 5, 8 and so on, or on the last wave. They are drawn from the
            // next band up, capped at 3, at level 3, with two on the last wave.
            bool elite = wave > 0 && (wave % 3 == 2 || last);
            if (elite)
            {
                var elitePool = Quests.HuntPool(Mathf.Min(3, band + 1));
                int n = last ? 2 : 1;
                for (int i = 0; i < n; i++) SpawnOne(rng, elitePool, q.Point, 3);
                player.Message(MessageHud.MessageType.Center,
                    Localization.instance.Localize("$oblefen_hold_wave", (wave + 1).ToString()) + " — " + Localization.instance.Localize("$oblefen_hold_elite"));
            }
            else
                player.Message(MessageHud.MessageType.Center,
                    Localization.instance.Localize("$oblefen_hold_wave", (wave + 1).ToString()));

            CorvettePlugin.Log.LogInfo(string.Format(
                "Hold quest {0}: wave {1}, {2} creatures (level {3}){4}.", q.Id, wave + 1, spawned, level, elite ? " + elite" : ""));
        }

        private static GameObject SpawnOne(System.Random rng, string[] pool, Vector3 center, int level)
        {
            GameObject prefab = null;
            // Makes up to six random picks until one names a known prefab, and returns null at
            // once for an empty pool.
            for (int tries = 0; tries < 6 && prefab == null && pool.Length > 0;
                prefab = ZNetScene.instance.GetPrefab(pool[rng.Next(pool.Length)]), tries++) { }
            if (prefab == null) return null;

            float ang = (float)(rng.NextDouble() * Math.PI * 2.0);
            // Places the creature on a 25 to 40 unit ring around the point, lifted to ground
            // height when the zone system reports it.
            float dist = 25f + (float)rng.NextDouble() * 15f;
            var pos = new Vector3(center.x + Mathf.Cos(ang) * dist, center.y, center.z + Mathf.Sin(ang) * dist);
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(pos, out float h)) pos.y = h + 0.3f;
            var go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.Euler(0f, (float)(rng.NextDouble() * 360.0), 0f));

            var c = go.GetComponent<Character>();
            if (c != null)
            {
                if (level > 1) c.SetLevel(level);
                var ai = c.GetBaseAI();
                if (ai != null) ai.Alert();
            }
            return go;
        }
    }
}
