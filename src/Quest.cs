/*
 * Defines quest records and the static logic that stores, creates, tracks and pays them out for a
 * player. Each player's quest list is kept as a single string in the player's custom data under
 * one key: one line per quest and pipe-separated fields. Load and Save keep a one-entry cache, so
 * every caller gets the same list object until the stored string changes. Ensure refills the list
 * with generated quests. Accept, AddProgress, NotifyGatherReady, Abandon and Complete each load
 * that list, change one quest and save it again. Complete also records the quest id in a separate
 * comma-separated history, which Accept checks so a completed id cannot be taken again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public enum QuestKind { Hunt, Gather, Build, Explore, Hold, Boss }

    /// <summary>
    /// One quest, stored and shared as a single text line through Serialize and Parse; shared
    /// copies keep the same Id, so the completion history matches across players.
    /// </summary>
    public class Quest
    {
        /// <summary>
        /// Short random hex id from Generate, used to find a player's own copy of a quest. Non-boss
        /// quests that have no stored reward also seed their reward roll from this id.
        /// </summary>
        public string Id;
        public QuestKind Kind;
        public int Stars;             // 1..5 difficulty
        public string Target;         // prefab or item prefab
        public int Amount;            // required count (or seconds for Hold)
        public int Progress;          // hunt/build/explore: count; hold: seconds elapsed
        public Vector3 Point;         // explore/hold/boss destination
        public bool Accepted;         // committed by player
        public bool Done;             // reward paid
        public bool Notified;         // "ready" message already shown

        public string SharedBy = "";  // who shared this quest (empty = original)
        public string BossName = "";
        /// <summary>
        /// Reward dice as "prefab:count" pairs joined by ';'; boss quests leave it empty and are
        /// paid through GiveBossReward instead.
        /// </summary>
        public string Reward = "";
        /// <summary>
        /// Writes 15 fields in the order Parse reads them, using the invariant culture so a comma
        /// decimal separator cannot break the numbers. The point is rounded to one decimal. Pipes
        /// in SharedBy, BossName and Reward become spaces so they cannot shift later fields.
        /// </summary>
        public string Serialize()
        {
            var ci = CultureInfo.InvariantCulture;
            return string.Join("|", Id, ((int)Kind).ToString(ci), Stars.ToString(ci), Target ?? "",
                Amount.ToString(ci), Progress.ToString(ci),
                Point.x.ToString("F1", ci), Point.y.ToString("F1", ci), Point.z.ToString("F1", ci),
                Accepted ? "1" : "0", Done ? "1" : "0", (SharedBy ?? "").Replace('|', ' '), (BossName ?? "").Replace('|', ' '), (Reward ?? "").Replace('|', ' '),
                Notified ? "1" : "0");
        }

        /// <summary>
        /// Returns null for any malformed line, including a null line, a bad number or fewer than
        /// 12 fields. Fields 12 to 14 are optional, so a 12-field line parses with an empty boss
        /// name, an empty reward and Notified false.
        /// </summary>
        public static Quest Parse(string line)
        {
            try
            {
                var ci = CultureInfo.InvariantCulture;
                var f = line.Split('|');
                if (f.Length < 12) return null;
                return new Quest
                {
                    Id = f[0], Kind = (QuestKind)int.Parse(f[1], ci), Stars = int.Parse(f[2], ci), Target = f[3],
                    Amount = int.Parse(f[4], ci), Progress = int.Parse(f[5], ci),
                    Point = new Vector3(float.Parse(f[6], ci), float.Parse(f[7], ci), float.Parse(f[8], ci)),
                    Accepted = f[9] == "1", Done = f[10] == "1", SharedBy = f[11], BossName = f.Length > 12 ? f[12] : "", Reward = f.Length > 13 ? f[13] : "",
                    Notified = f.Length > 14 && f[14] == "1",
                };
            }
            catch { return null; }
        }

        public Quest Copy()
        {
            // Round-tripping through the text form yields a separate object with the same Id,
            // target, point and reward; the player state is then cleared below.
            var q = Parse(Serialize());
            q.Accepted = false;
            q.Progress = 0;
            q.Done = false;
            q.Notified = false;
            return q;
        }
    }

    public static class Quests
    {
        public const string DataKey = "oblefen_quests";
        public const int Count = 30;

        /// <summary>
        /// Creatures whose faction equals this cast value are gathered by DeepNorthPool.
        /// </summary>
        const Character.Faction DeepNorthFaction = (Character.Faction)13;

        static string[] s_deepNorth;
        /// <summary>
        /// Scans every prefab registered in the scene once and keeps non-boss, non-player
        /// characters of that faction. Once built, the array is reused even when empty. While no
        /// scene exists, an empty array is returned without caching, so a later call scans again.
        /// </summary>
        public static string[] DeepNorthPool()
        {
            if (s_deepNorth != null) return s_deepNorth;
            if (ZNetScene.instance == null) return new string[0];
            var l = new List<string>();
            foreach (var go in ZNetScene.instance.m_prefabs)
            {
                if (go == null) continue;
                var c = go.GetComponent<Character>();
                if (c == null || c.m_faction != DeepNorthFaction || c.m_boss || c is Player) continue;
                l.Add(go.name);
            }
            s_deepNorth = l.ToArray();
            CorvettePlugin.Log.LogInfo("Quests: Deep North pool = " + (s_deepNorth.Length == 0 ? "(none)" : string.Join(", ", s_deepNorth)));
            return s_deepNorth;
        }

        /// <summary>
        /// Only the highest tier (4-star quests) adds the faction pool to its fixed list.
        /// Out-of-range tiers are clamped, so -1 behaves as 0 and 7 behaves as 3.
        /// </summary>
        public static string[] HuntPool(int tier)
        {
            tier = Mathf.Clamp(tier, 0, 3);
            return tier == 3 ? HuntTargets[3].Concat(DeepNorthPool()).ToArray() : HuntTargets[tier];
        }
        public const int HoldWaveSeconds = 45;     // each wave interval while holding
        public const float HoldRadius = 30f;       // explore completes within this radius of the spot
        const string DoneKey = "oblefen_quests_done"; // history of completed quest IDs

        /// <summary>
        /// One-entry cache keyed by player and by the exact string reference last read or written.
        /// Any new string stored under the key forces a reparse.
        /// </summary>
        static Player s_cachePlayer;
        static string s_cacheRaw;
        static List<Quest> s_cacheList;

        /// <summary>
        /// Returns the cached list itself when nothing changed, so edits made by a caller show up
        /// in later Load calls even before Save. A missing or empty entry gives a fresh uncached
        /// empty list. A non-boss quest that has no reward gets one rolled from a generator seeded
        /// by its Id's stable hash, so repeated loads show the same reward until it is saved.
        /// </summary>
        public static List<Quest> Load(Player player)
        {
            var list = new List<Quest>();
            if (player == null) return list;
            if (player.m_customData != null && player.m_customData.TryGetValue(DataKey, out var raw) && !string.IsNullOrEmpty(raw))
            {
                if (player == s_cachePlayer && ReferenceEquals(raw, s_cacheRaw) && s_cacheList != null) return s_cacheList;
                foreach (var l in raw.Split(new[] { '\n' }))
                {
                    var q = Quest.Parse(l);
                    if (q != null)
                    {
                        if (q.Kind != QuestKind.Boss && string.IsNullOrEmpty(q.Reward))
                            q.Reward = RollReward(new System.Random(q.Id.GetStableHashCode()), q.Stars);
                        list.Add(q);
                    }
                }
                s_cachePlayer = player;
                s_cacheRaw = raw;
                s_cacheList = list;
            }
            return list;
        }

        /// <summary>
        /// Replaces the stored string and makes this list the cache, so the next Load returns the
        /// same object without parsing.
        /// </summary>
        public static void Save(Player player, List<Quest> list)
        {
            if (player == null) return;
            if (player.m_customData == null) player.m_customData = new Dictionary<string, string>();
            var raw = string.Join("\n", list.Select(q => q.Serialize()).ToArray());
            player.m_customData[DataKey] = raw;
            s_cachePlayer = player;
            s_cacheRaw = raw;
            s_cacheList = list;
        }

        /// <summary>Make sure the pool is full.</summary>
        public static List<Quest> Ensure(Player player, bool refreshAll)
        {
            // Finished quests are always dropped. With refreshAll, all unaccepted offers are
            // dropped as well, so only accepted, unfinished quests carry over.
            var list = Load(player);
            Watchdog.Crumb("quests.ensure");
            if (refreshAll) list.RemoveAll(q => !q.Accepted);
            list.RemoveAll(q => q.Done);

            var rng = new System.Random();
            int guard = 0;
            // Refills to Count; for example, 22 kept quests lead to 8 new ones. Generate returns
            // null when no target prefab resolves, and the 500-attempt guard stops the loop if
            // that keeps happening.
            while (list.Count < Count && guard++ < 500)
            {
                var q = Generate(rng, player.transform.position);
                if (q != null) list.Add(q);
            }
            Save(player, list);
            return list;
        }

        static int RollStars(System.Random rng)
        {
            // Roll: 20% × 1, 30% × 2, 30% × 3, 20% × 4, 5★ only through boss quests
            double r = rng.NextDouble();
            // For example, r = 0.55 fails the 0.20 and 0.50 checks and passes 0.80, giving 3
            // stars.
            return r < 0.20 ? 1 : r < 0.50 ? 2 : r < 0.80 ? 3 : 4;
        }

        public static Quest Generate(System.Random rng, Vector3 origin)
        {
            // The finally block runs after GenerateInner has set Kind and Stars, so the returned
            // quest leaves with a reward rolled from the same generator. A boss quest is skipped.
            var q = new Quest { Id = Guid.NewGuid().ToString("N").Substring(0, 8) };
            try { return GenerateInner(rng, origin, q); }
            finally
            {
                if (q.Kind != QuestKind.Boss && string.IsNullOrEmpty(q.Reward)) q.Reward = RollReward(rng, q.Stars);
            }
        }
        static Quest GenerateInner(System.Random rng, Vector3 origin, Quest q)
        {
            // Rare: a boss quest, at the configured chance
            if (rng.NextDouble() < CorvettePlugin.BossChance.Value / 100.0)
            {
                // If no boss prefab resolves, the code falls through and builds an ordinary quest
                // instead. A boss quest gets no Point here; Accept assigns one.
                var bp = Pick(rng, BossQuests.Pool);
                if (bp != null)
                {
                    q.Kind = QuestKind.Boss; q.Stars = 5; q.Target = bp;
                    q.Amount = 1; q.BossName = BossQuests.RandomName(rng);
                    return q;
                }
            }

            // Stars 1 to 4 map to tier 0 to 3, the index into every table below. For example, 3
            // stars give tier 2: 10 kills, 40 items, 540 s of holding at about 900 m, or exploring
            // at about 1200 m.
            q.Stars = RollStars(rng);
            int tier = q.Stars - 1;
            var kinds = new[] { QuestKind.Hunt, QuestKind.Gather, QuestKind.Build,
                                QuestKind.Explore, QuestKind.Hold };
            // Each of the five ordinary kinds has the same chance.
            q.Kind = kinds[rng.Next(kinds.Length)];

            switch (q.Kind)
            {
                case QuestKind.Hunt:
                    q.Target = Pick(rng, HuntPool(tier));
                    q.Amount = HuntAmount[tier]; break;
                case QuestKind.Gather:
                    q.Target = Pick(rng, GatherTargets[tier]);
                    q.Amount = GatherAmount[tier]; break;
                case QuestKind.Build:
                    q.Target = Pick(rng, BuildTargets[tier]);
                    q.Amount = BuildAmount[tier]; break;
                case QuestKind.Explore:
                case QuestKind.Hold:
                    q.Amount = q.Kind == QuestKind.Hold ? HoldSeconds[tier] : 1;
                    q.Point = PickLand(rng, origin, q.Kind == QuestKind.Hold ? HoldDistance[tier] : ExploreDistance[tier]);
                    break;
            }
            // Hunt, gather and build quests need a resolvable target; Explore and Hold only need
            // the point.
            if (q.Kind != QuestKind.Explore && q.Kind != QuestKind.Hold && q.Target == null) return null;
            return q;
        }

        static string Pick(System.Random rng, string[] pool)
        {
            // Only names the prefab manager can resolve are eligible, so entries that cannot be
            // resolved are skipped silently. Returns null when none resolve.
            var valid = pool.Where(n => PrefabManager.Instance.GetPrefab(n) != null).ToArray();
            if (valid.Length == 0) return null;
            return valid[rng.Next(valid.Length)];
        }

        static Vector3 PickLand(System.Random rng, Vector3 origin, float distance)
        {
            // Keep it on land: sample at an angle and check the actual terrain height
            for (int k = 0; k < 40; k++)
            {
                double ang = rng.NextDouble() * Math.PI * 2;
                // The distance varies between 0.8 and 1.2 times the requested value; for example,
                // 600 gives 480 to 720.
                float d = distance * (0.8f + (float)rng.NextDouble() * 0.4f);
                var p = new Vector3(origin.x + Mathf.Cos((float)ang) * d, 0f, origin.z + Mathf.Sin((float)ang) * d);
                // Points farther than 9500 from the world origin are rejected.
                if (p.magnitude > 9500f) continue;
                // Without a world generator, 35 is used, so the first point in range is accepted.
                float h = WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(p.x, p.z) : 35f;
                if (h > 31f) { p.y = h; return p; }
            }
            // After 40 failed samples, the point is placed straight along +x at the full distance,
            // keeping the origin's height, without a terrain check.
            return origin + new Vector3(distance, 0f, 0f);
        }

        /// <summary>
        /// Tries item, then creature, then building-piece names, and returns the raw prefab string
        /// when none apply or the prefab is unknown.
        /// </summary>
        public static string ItemName(string prefab)
        {
            var p = PrefabManager.Instance.GetPrefab(prefab);
            if (p == null) return prefab;
            var item = p.GetComponent<ItemDrop>();
            if (item != null) return Localization.instance.Localize(item.m_itemData.m_shared.m_name);
            var c = p.GetComponent<Character>();
            if (c != null) return Localization.instance.Localize(c.m_name);
            var piece = p.GetComponent<Piece>();
            if (piece != null) return Localization.instance.Localize(piece.m_name);
            return prefab;
        }

        /// <summary>
        /// Always pads to five symbols when n is 5 or less; for example, 3 gives ★★★☆☆.
        /// </summary>
        public static string Stars(int n) => new string('★', n) + new string('☆', Mathf.Max(0, 5 - n));

        public static string Describe(Quest q)
        {
            switch (q.Kind)
            {
                case QuestKind.Hunt:
                    return Localization.instance.Localize("$oblefen_quest_hunt") + string.Format(" {0} ×{1}",
                        ItemName(q.Target), q.Amount);
                case QuestKind.Gather:
                    return Localization.instance.Localize("$oblefen_quest_gather") + string.Format(" {0} ×{1}",
                        ItemName(q.Target), q.Amount);
                case QuestKind.Build:
                    return Localization.instance.Localize("$oblefen_quest_build") + string.Format(" {0} ×{1}",
                        ItemName(q.Target), q.Amount);
                case QuestKind.Explore:
                    return Localization.instance.Localize("$oblefen_quest_explore") + string.Format(" ({0:F0}, {1:F0})",
                        q.Point.x, q.Point.z);
                case QuestKind.Hold:
                    return Localization.instance.Localize("$oblefen_quest_hold") + string.Format(" ({0:F0}, {1:F0}) {2} min",
                        q.Point.x, q.Point.z, q.Amount / 60);
                default:
                    return Localization.instance.Localize("$oblefen_quest_boss") + " " + q.BossName + " (" + ItemName(q.Target) + ")";
            }
        }

        public static string Status(Quest q, Player player)
        {
            if (q.Done) return Localization.instance.Localize("$oblefen_quest_done");
            if (!q.Accepted) return "";
            if (q.Kind == QuestKind.Boss)
                return Localization.instance.Localize(q.Progress >= q.Amount ? "$oblefen_boss_dead" : q.Progress < 0 ? "$oblefen_boss_alive" : "$oblefen_boss_waiting");
            if (q.Kind == QuestKind.Gather)
            {
                // Gather progress is never stored; it is counted from the live inventory and
                // capped at Amount for display.
                int have = player.GetInventory().CountItems(ItemToken(q.Target));
                return string.Format("{0}/{1}", Mathf.Min(have, q.Amount), q.Amount);
            }
            if (q.Kind == QuestKind.Hold)
            {
                int el = Mathf.Min(q.Progress, q.Amount);
                // For example, 75 of 300 seconds shows "1:15 / 5:00".
                return $"{el / 60}:{el % 60:D2} / {q.Amount / 60}:{q.Amount % 60:D2}";
            }
            return string.Format("{0}/{1}", Mathf.Min(q.Progress, q.Amount), q.Amount);
        }

        /// <summary>Game-side item name (matches inventory tokens).</summary>
        public static string ItemToken(string prefab)
        {
            var p = PrefabManager.Instance.GetPrefab(prefab);
            var item = p ? p.GetComponent<ItemDrop>() : null;
            return item != null ? item.m_itemData.m_shared.m_name : prefab;
        }

        public static bool CanComplete(Quest q, Player player)
        {
            // Gather quests are judged by current inventory; every other kind is judged by the
            // stored Progress.
            if (!q.Accepted || q.Done) return false;
            if (q.Kind == QuestKind.Gather)
                return player.GetInventory().CountItems(ItemToken(q.Target)) >= q.Amount;
            return q.Progress >= q.Amount;
        }

        public static bool IsDone(Player player, string id)
        {
            // Wrapping both sides in commas keeps one id from matching inside another, for example
            // "ab12" inside "ab123".
            return player.m_customData != null && player.m_customData.TryGetValue(DoneKey, out var s)
                && ("," + s + ",").Contains("," + id + ",");
        }

        /// <summary>
        /// Keeps the history free of duplicates and at most 300 ids, dropping the oldest first.
        /// Does nothing when the player has no custom data.
        /// </summary>
        static void MarkDone(Player player, string id)
        {
            if (player.m_customData == null) return;
            player.m_customData.TryGetValue(DoneKey, out var s);
            var list = new List<string>((s ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            if (!list.Contains(id)) list.Add(id);
            while (list.Count > 300) list.RemoveAt(0);
            player.m_customData[DoneKey] = string.Join(",", list.ToArray());
        }

        /// <summary>Claim this player's copy of a shared quest.</summary>
        public static void Accept(Player player, Quest q)
        {
            // Ids in the completion history cannot be accepted again, including copies shared by
            // others with the same id.
            if (IsDone(player, q.Id))
            { player.Message(MessageHud.MessageType.Center, "$oblefen_quest_already"); return; }
            var list = Load(player);
            var mine = list.FirstOrDefault(x => x.Id == q.Id);
            // A quest offered from outside is added as a fresh copy that keeps the sender's Id and
            // SharedBy, so later lookups by Id find this copy.
            if (mine == null) { mine = q.Copy(); mine.Id = q.Id; mine.SharedBy = q.SharedBy; list.Add(mine); }
            mine.Accepted = true;

            if (mine.Kind == QuestKind.Boss)
            {
                // Boss quest — this is where it finally gets a DESTINATION.
                mine.Point = BossQuests.PickBossPoint(player.transform.position);
                mine.Progress = 0;
                if (Minimap.instance != null)
                    Minimap.instance.AddPin(mine.Point, Minimap.PinType.Boss, mine.BossName, true, false);
            }

            // Save runs before the explore and hold pins are added, so the accepted state is
            // stored even if pin creation fails.
            Save(player, list);
            if (mine.Kind == QuestKind.Explore && Minimap.instance != null)
                Minimap.instance.AddPin(mine.Point, Minimap.PinType.Icon3,
                    Localization.instance.Localize("$oblefen_quest_explore") + " " + Stars(mine.Stars), true, false);
            if (mine.Kind == QuestKind.Hold && Minimap.instance != null)
                Minimap.instance.AddPin(mine.Point, Minimap.PinType.Icon3,
                    Localization.instance.Localize("$oblefen_quest_hold") + " " + Stars(mine.Stars), true, false);
            player.Message(MessageHud.MessageType.Center, "$oblefen_quest_accepted");
        }

        /// <summary>
        /// Keeps the quest in the list as an unaccepted offer with its progress cleared; an unknown
        /// id is ignored.
        /// </summary>
        public static void Abandon(Player player, Quest q)
        {
            var list = Load(player);
            var mine = list.FirstOrDefault(x => x.Id == q.Id);
            if (mine == null) return;
            mine.Accepted = false; mine.Progress = 0;
            Save(player, list);
        }

        public static void NotifyGatherReady(Player player)
        {
            var list = Load(player);
            bool dirty = false;
            foreach (var q in list)
            {
                if (q.Kind != QuestKind.Gather || !q.Accepted || q.Done) continue;
                bool ok = Quests.CanComplete(q, player);
                // Notified makes the ready message show once per change into the ready state. It
                // is cleared when the items drop below Amount, so the message can show again
                // later.
                if (ok && !q.Notified) { q.Notified = true; dirty = true;
                    player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_quest_ready") + "：" + Quests.Describe(q)); }
                else if (!ok && q.Notified) { q.Notified = false; dirty = true; }
            }
            // The list is written only when a flag changed, which keeps the cached string
            // reference stable otherwise.
            if (dirty) Save(player, list);
        }

        /// <summary>Add progress across the player's accepted quests of a kind.</summary>
        public static void AddProgress(Player player, QuestKind kind, string target, Vector3? at = null)
        {
            var list = Load(player);
            bool dirty = false;
            foreach (var q in list)
            {
                // Boss quests never advance here, and quests already at Amount stop counting.
                if (!q.Accepted || q.Done || q.Kind != kind || q.Progress >= q.Amount || q.Kind == QuestKind.Boss) continue;
                if (kind == QuestKind.Explore)
                {
                    // Explore uses horizontal distance only, so height differences do not matter.
                    // A report within HoldRadius (30) of the point counts.
                    if (!at.HasValue || Vector3.Distance(new Vector3(at.Value.x, 0f, at.Value.z), new Vector3(q.Point.x, 0f, q.Point.z)) > Quests.HoldRadius) continue;
                }
                else if (q.Target != target) continue;
                // Each matching call adds exactly one. For example, hunting 5 boars, the fourth
                // kill shows "… 4/5" at the top left and the fifth shows the ready message.
                q.Progress++; dirty = true;
                if (q.Progress >= q.Amount)
                {
                    q.Notified = true;
                    player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_quest_ready") + "：" + Quests.Describe(q));
                }
                else
                    player.Message(MessageHud.MessageType.TopLeft,
                        string.Format("{0}  {1}/{2}", Quests.Describe(q), q.Progress, q.Amount));
            }
            if (dirty) Save(player, list);
        }

        /// <summary>Turn in a completed quest for its reward.</summary>
        public static bool Complete(Player player, Quest q)
        {
            // Works on the player's own stored copy found by Id, not on the passed object, so
            // stale UI copies cannot be paid.
            var list = Load(player);
            var mine = list.FirstOrDefault(x => x.Id == q.Id);
            if (mine == null || !CanComplete(mine, player)) return false;

            // Gathered items are taken from the inventory only at turn-in, matched by the same
            // token used to count them.
            if (mine.Kind == QuestKind.Gather)
                player.GetInventory().RemoveItem(ItemToken(mine.Target), mine.Amount);

            mine.Done = true;
            // The id goes into the completion history before the quest list is saved, and both
            // happen before any reward is handed out.
            MarkDone(player, mine.Id);
            Save(player, list);
            player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_quest_completed") + "：" + Quests.Describe(mine));
            if (mine.Kind == QuestKind.Boss) CorvettePlugin.GiveBossReward(player, mine.BossName);
            else GiveReward(player, mine);
            return true;
        }

        // ---- Rewards ----

        public static string RollReward(System.Random rng, int stars)
        {
            // Up to three dice. Gear is hard-gated to its quality band.
            int tier = Mathf.Clamp(stars - 1, 0, 3);
            var parts = new List<string>();
            // One die, plus one at 3 stars and another at 4 or more. For example, 2 stars roll
            // once, and 4 stars roll three times.
            int dice = 1 + (stars >= 3 ? 1 : 0) + (stars >= 4 ? 1 : 0);
            for (int d = 0; d < dice; d++)
            {
                double r = rng.NextDouble();
                // Bands of one draw: below 0.20 gives gear ×1; 0.20 to 0.40 gives a consumable
                // ×(2+stars); 0.40 to 0.70 gives a resource entry with its count built in; 0.70 to
                // 0.85 gives a scroll; the rest gives a stone. The stone index is tier−1 or tier,
                // clamped to 0..2, so 1 star always gives index 0 and 4 stars give index 2, with a
                // count from 1 to stars.
                if (r < 0.20) parts.Add(Pick(rng, RewardGear[tier]) + ":1");
                else if (r < 0.40) parts.Add(Pick(rng, RewardItems) + ":" + (2 + stars));
                else if (r < 0.70) parts.Add(RewardResources[tier][rng.Next(RewardResources[tier].Length)]);
                else if (r < 0.85) parts.Add((rng.NextDouble() < 0.5 ? "OBLEFEN_ScrollStat" : "OBLEFEN_ScrollEffect") + ":1");
                else parts.Add(CorvettePlugin.StoneNames[Mathf.Clamp(tier - 1 + rng.Next(2), 0, 2)] + ":" + (1 + rng.Next(stars)));
            }
            return string.Join(";", parts.ToArray());
        }

        public static string RewardText(Quest q)
        {
            // Boss rewards are not listed from Reward; a fixed localized label stands in.
            if (q.Kind == QuestKind.Boss) return Localization.instance.Localize("$oblefen_boss_gear");
            if (string.IsNullOrEmpty(q.Reward)) return "?";
            var txt = new List<string>();
            foreach (var part in q.Reward.Split(';'))
            {
                var kv = part.Split(':');
                // Parts without a colon are skipped.
                if (kv.Length >= 2) txt.Add(ItemName(kv[0]) + " ×" + kv[1]);
            }
            return string.Join(", ", txt.ToArray());
        }

        public static void GiveReward(Player player, Quest q)
        {
            // A quest with no reward gets an unseeded roll at payout time.
            if (string.IsNullOrEmpty(q.Reward)) q.Reward = RollReward(new System.Random(), q.Stars);
            var given = new List<string>();
            foreach (var part in q.Reward.Split(';'))
            {
                var kv = part.Split(':');
                if (kv.Length >= 2) given.Add(Give(player, kv[0], int.Parse(kv[1])));
            }
            // Entries Give could not resolve come back null and are left out of the message.
            given.RemoveAll(string.IsNullOrEmpty);
            player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_quest_reward") + " " + string.Join(", ", given.ToArray()));
        }

        /// <summary>
        /// Returns null for an empty or unknown prefab, or for one without an item component, so
        /// nothing is handed out for it.
        /// </summary>
        static string Give(Player player, string prefab, int amount)
        {
            if (string.IsNullOrEmpty(prefab)) return null;
            var p = PrefabManager.Instance.GetPrefab(prefab);
            var drop = p ? p.GetComponent<ItemDrop>() : null;
            if (drop == null) return null;
            var item = drop.m_itemData.Clone();
            item.m_dropPrefab = p;
            // The stack is capped at the item's maximum stack size, so any count above it is cut
            // off rather than split into several stacks.
            item.m_stack = Mathf.Min(amount, item.m_shared.m_maxStackSize);
            item.m_quality = 1;
            // When the inventory cannot take the item, it is dropped one unit up and in front of
            // the player.
            if (!player.GetInventory().AddItem(item))
                ItemDrop.DropItem(item, item.m_stack, player.transform.position + Vector3.up + player.transform.forward, Quaternion.identity);
            return Localization.instance.Localize(item.m_shared.m_name) + (item.m_stack > 1 ? " ×" + item.m_stack : "");
        }

        /// <summary>
        /// Each table has four rows indexed by tier, so row 0 serves 1-star quests and row 3 serves
        /// 4-star quests.
        /// </summary>
        static readonly string[][] HuntTargets = {
            new [] { "Greyling", "Boar", "Neck", "Deer", "Skeleton", "Greydwarf" },
            new [] { "Greydwarf_Shaman", "Greydwarf_Elite", "Draugr", "Skeleton_Poison", "Troll",
                     "Leech", "Blob", "Surtling", "Abomination" },
            new [] { "Draugr_Elite", "Wraith", "Wolf", "Fenring", "StoneGolem",
                     "Goblin", "GoblinShaman", "Deathsquito", "BlobElite", "Hatchling", "Ulv", "Bat" },
            new [] { "GoblinBrute", "Lox", "Seeker", "SeekerBrute", "Gjall", "Tick", "Dverger",
                     "Charred_Melee", "Charred_Archer", "Morgen", "Volture", "Asksvin", "Serpent" },
        };
        static readonly string[][] GatherTargets = {
            new [] { "Wood", "Stone", "Resin", "Feathers", "Mushroom", "Raspberry", "Honey", "Flint" },
            new [] { "FineWood", "RoundLog", "CopperOre", "TinOre", "Blueberries", "Carrot", "Turnip", "TrollHide", "Bloodbag" },
            new [] { "IronScrap", "Chitin", "Guck", "ElderBark", "Cloudberry", "SilverOre", "WolfPelt", "Obsidian", "Crystal", "Ooze" },
            new [] { "BlackMetalScrap", "Flax", "Barley", "Tar", "LoxPelt", "Needle", "YggdrasilWood", "Sap", "BlackMarble", "Grausten", "Blackwood", "FlametalOreNew" },
        };
        static readonly string[][] BuildTargets = {
            new [] { "woodwall", "wood_floor", "wood_roof", "wood_beam", "wood_pole2" },
            new [] { "wood_door", "piece_workbench", "piece_chest_wood", "piece_sharpstakes", "bed" },
            new [] { "stone_wall_2x1", "stone_floor_2x2", "stone_pillar", "sign", "piece_table" },
            new [] { "blackmarble_floor", "Piece_grausten_wall_2x2", "piece_banner01" },
        };
        /// <summary>
        /// Required counts per tier; Hunt, Gather and Build read these directly.
        /// </summary>
        static readonly int[] HuntAmount = { 5, 8, 10, 12 };
        static readonly int[] GatherAmount = { 20, 30, 40, 50 };
        static readonly int[] BuildAmount = { 6, 8, 10, 12 };
        static readonly float[] ExploreDistance = { 300f, 600f, 1200f, 2000f };
        /// <summary>
        /// Seconds per tier; 300 to 600 s show as 5 to 10 minutes.
        /// </summary>
        static readonly int[] HoldSeconds = { 300, 420, 540, 600 };
        static readonly float[] HoldDistance = { 250f, 500f, 900f, 1500f };
        static readonly string[][] RewardGear = {
            new [] { "AxeBronze", "SwordBronze", "MaceBronze", "ShieldBronzeBuckler", "ArmorBronzeChest", "HelmetBronze", "Bow" },
            new [] { "AxeIron", "SwordIron", "MaceIron", "ShieldBanded", "ArmorIronChest", "HelmetIron", "BowHuntsman" },
            new [] { "SwordSilver", "MaceSilver", "ShieldSilver", "ArmorWolfChest", "HelmetDrake", "BowDraugrFang", "SpearWolfFang" },
            new [] { "AxeBlackMetal", "SwordBlackmetal", "ShieldBlackmetal", "ArmorPaddedCuirass", "HelmetPadded", "SledgeIron", "CrossbowArbalest" },
        };
        /// <summary>
        /// Entries already carry their counts in "prefab:count" form and are copied into Reward
        /// unchanged.
        /// </summary>
        static readonly string[][] RewardResources = {
            new [] { "Coins:40", "Bronze:5", "Wood:40", "Resin:20", "DeerHide:6" },
            new [] { "Coins:80", "Iron:6", "FineWood:30", "Chain:2", "Honey:10" },
            new [] { "Coins:150", "Silver:6", "WolfPelt:4", "Obsidian:15", "YggdrasilWood:10" },
            new [] { "Coins:300", "BlackMetal:8", "Tar:10", "Eitr:5", "FlametalNew:2" },
        };
        /// <summary>
        /// A single list for all tiers; only the count, 2+stars, grows with difficulty.
        /// </summary>
        static readonly string[] RewardItems = {
            "MeadHealthMedium", "MeadStaminaMedium", "MeadPoisonResist", "MeadFrostResist",
            "Sausages", "SerpentStew", "LoxPie", "FishWraps",
        };
    }
}
