/*
 * Runs boss quests from name to kill. RandomName builds a titled name, PickBossPoint chooses a
 * land point away from player bases, and BossSpawner, polling on the local player, calls Spawn
 * once the player is near an accepted quest's point. Spawn creates the creature, writes name,
 * quest id, level and scaled health into its ZDO, and tags it with BossMark. BossHitPatch
 * strengthens hits from marked creatures. On death the owning client hands the quest id to
 * QuestRpc.BroadcastBossSlain, and OnBossDied completes the local player's matching quest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public static class BossQuests
    {
        /// <summary>
        /// Prefab names of candidate boss creatures, from ordinary monsters to the world's bosses.
        /// </summary>
        public static readonly string[] Pool =
        {
            "Greydwarf_Elite", "Troll", "Abomination", "Draugr_Elite", "Wraith", "Fenring",
            "Fenring_Cultist", "StoneGolem", "GoblinBrute", "GoblinShaman", "Lox", "Seeker",
            "SeekerBrute", "Gjall", "Dverger", "Charred_Melee", "Charred_Mage", "Morgen",
            "Volture", "Asksvin", "FallenValkyrie", "Serpent", "BonemawSerpent", "Ulv", "Bat",
            "Eikthyr", "gd_king", "Bonemass", "Dragon", "GoblinKing", "SeekerQueen", "Fader"
        };
        /// <summary>
        /// Twenty prefixes times twenty suffixes give 400 names; with five titles, RandomName can
        /// produce 2000 different results.
        /// </summary>
        private static readonly string[] NamePrefixes =
        {
            "Skar", "Grim", "Hrod", "Ulf", "Vald", "Bran", "Thor", "Eir", "Sig", "Hal",
            "Ragn", "Frey", "Bjorn", "Kol", "Ast", "Yng", "Hild", "Orm", "Sva", "Tyr"
        };
        private static readonly string[] NameSuffixes =
        {
            "nvald", "mund", "gar", "rik", "heim", "ulf", "dis", "grim", "thar", "vik",
            "fast", "bjorg", "stein", "rune", "mar", "frid", "leif", "vard", "gard", "vir"
        };
        private static readonly string[] Titles = { "$oblefen_boss_title1", "$oblefen_boss_title2", "$oblefen_boss_title3", "$oblefen_boss_title4", "$oblefen_boss_title5" };
        public const string NameKey = "oblefen_boss_name";
        public const string QuestKey = "oblefen_boss_quest";
        public const float SpawnDistance = 80f;

        /// <summary>
        /// The caller supplies the Random, so it controls the seed.
        /// </summary>
        public static string RandomName(System.Random rng)
        {
            // For example, a prefix "Grim" and a suffix "rik" join with no separator into
            // "Grimrik".
            string name = NamePrefixes[rng.Next(NamePrefixes.Length)] + NameSuffixes[rng.Next(NameSuffixes.Length)];
            // The title token is localized at call time and placed before the name with one space.
            return Localization.instance.Localize(Titles[rng.Next(Titles.Length)]) + " " + name;
        }

        // Picks a point on land at least BossBaseDistance from every workbench, ward and
        // bed; if none is found, the candidate farthest from any base is used.
        public static Vector3 PickBossPoint(Vector3 origin)
        {
            // Horizontal positions of every workbench, ward and bed in the world, used as base
            // markers.
            var bases = new List<Vector3>();
            if (ZDOMan.instance != null)
            {
                foreach (string key in new[] { "piece_workbench", "guard_stone", "bed", "piece_bed02" })
                {
                    var found = new List<ZDO>();
                    // GetAllZDOsWithPrefabIterative keeps its position in iteratorRef and returns
                    // true once all matches are in the list; the guard stops after 2000 calls so
                    // the loop cannot run forever, keeping whatever was found.
                    var iteratorRef = 0;
                    for (int guard = 0; ; guard++)
                    {
                        if (ZDOMan.instance.GetAllZDOsWithPrefabIterative(key, found, ref iteratorRef) || guard >= 2000)
                        {
                            break;
                        }
                    }
                    foreach (var zdo in found)
                    {
                        bases.Add(zdo.GetPosition());
                    }
                }
            }
            var rng = new System.Random();
            // Fallback used when every attempt lands off the world or in water: a point
            // BossBaseDistance + 200 m along +x, with no height check.
            Vector3 best = origin + new Vector3(CorvettePlugin.BossBaseDistance.Value + 200f, 0f, 0f);
            // Starting at -1 lets the first land candidate always become the best one.
            float bestScore = -1f;
            for (int attempt = 0; attempt < 160; attempt++)
            {
                double angle = rng.NextDouble() * Math.PI * 2.0;
                // Candidates fall in a ring around origin; with BossBaseDistance 1000 they lie
                // 1000 to 2500 m away.
                float dist = CorvettePlugin.BossBaseDistance.Value + 1500f * (float)rng.NextDouble();
                var spot = new Vector3(origin.x + Mathf.Cos((float)angle) * dist, 0f, origin.z + Mathf.Sin((float)angle) * dist);
                // Measured from the world centre at height zero, not from origin.
                if (spot.magnitude > 9500f)
                {
                    continue; // beyond the world edge
                }
                // Without a world generator the height defaults to 35, which passes the water
                // check below.
                float ground = WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(spot.x, spot.z) : 35f;
                if (ground <= 31f)
                {
                    continue; // under water
                }
                spot.y = ground;
                // With no bases found, nearest stays at float.MaxValue, so the first land
                // candidate is returned at once.
                float nearest = float.MaxValue;
                foreach (var basePos in bases)
                {
                    // Heights are dropped so only horizontal distance counts.
                    nearest = Mathf.Min(nearest, Vector3.Distance(new Vector3(basePos.x, 0f, basePos.z), new Vector3(spot.x, 0f, spot.z)));
                }
                if (nearest >= CorvettePlugin.BossBaseDistance.Value)
                {
                    return spot; // far from every base - ideal
                }
                if (nearest > bestScore)
                {
                    bestScore = nearest;
                    best = spot;
                }
            }
            return best;
        }

        /// <summary>
        /// Does nothing if q.Target is not a known prefab.
        /// </summary>
        public static void Spawn(Quest q)
        {
            var prefab = PrefabManager.Instance.GetPrefab(q.Target);
            if (prefab == null)
            {
                return;
            }
            var spawnPos = q.Point;
            // The creature is set 0.5 m above the ground when its height is known; otherwise the
            // point's own height is kept.
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(spawnPos, out float ground))
            {
                spawnPos.y = ground + 0.5f;
            }
            var instance = UnityEngine.Object.Instantiate(prefab, spawnPos, Quaternion.identity);
            var nview = instance.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid())
            {
                nview.GetZDO().Set(NameKey, q.BossName);
                nview.GetZDO().Set(QuestKey, q.Id);
                nview.GetZDO().Set(ZDOVars.s_level, 1);
            }
            BossMark.Apply(instance, q.BossName, q.Id);
            var character = instance.GetComponent<Character>();
            if (character != null)
            {
                // Health is the base maximum times BossPower, then filled; for example, base 800
                // with BossPower 3 gives 2400.
                character.SetMaxHealth(character.GetMaxHealthBase() * CorvettePlugin.BossPower.Value);
                character.SetHealth(character.GetMaxHealth());
                // Store the scaled maximum health with the boss.
                if (nview != null && nview.IsValid())
                {
                    nview.GetZDO().Set(MaxHealthKey, character.GetMaxHealth());
                }
            }
            // Only the local player sees the announcement.
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_boss_appears") + " " + q.BossName);
        }

        public const string MaxHealthKey = "oblefen_max_hp";

        public const float KillRadius = 150f;

        // Completes the local player's accepted boss quest with this id.
        public static void OnBossDied(Character boss, string questId)
        {
            Player hero = Player.m_localPlayer;
            if (hero == null)
            {
                return;
            }

            // Only an accepted, unfinished quest with this id counts; kills of other players' or
            // already finished quests are ignored.
            List<Quest> quests = Quests.Load(hero);
            Quest quest = quests.FirstOrDefault(x => x.Id == questId && x.Accepted && !x.Done);
            if (quest == null)
            {
                return;
            }
            // Setting Progress to Amount marks the quest ready; Notified is set so the message
            // below is the only notice.
            quest.Progress = quest.Amount;
            quest.Notified = true;
            Quests.Save(hero, quests);
            hero.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_boss_slain") + " " + quest.BossName + "\n" + Localization.instance.Localize("$oblefen_quest_ready"));
        }
    }

    // Marks a creature as a quest boss: red name, boss flag and enlarged size.
    public class BossMark : MonoBehaviour
    {
        public string BossName;
        public string QuestId;
        private bool m_scaled;

        public static BossMark Apply(GameObject go, string name, string questId)
        {
            // An existing mark is reused, so repeated calls never add a second component.
            var mark = go.GetComponent<BossMark>() ?? go.AddComponent<BossMark>();
            mark.BossName = name;
            mark.QuestId = questId;
            var character = go.GetComponent<Character>();
            if (character != null)
            {
                character.m_name = "<color=#ff3030>" + name + "</color>";
                character.m_boss = true;
            }
            // m_scaled stops the size from compounding; with BossSize 1.5 a second call leaves the
            // creature at 1.5 times, not 2.25.
            if (!mark.m_scaled)
            {
                go.transform.localScale *= CorvettePlugin.BossSize.Value;
                mark.m_scaled = true;
            }
            return mark;
        }
    }

    // Boss hits are scaled by the boss power and may carry a random weapon effect.
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    public static class BossHitPatch
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            // Only hits whose attacker carries a BossMark are changed.
            var attacker = hit?.GetAttacker();
            if (attacker == null || attacker.GetComponent<BossMark>() == null)
            {
                return;
            }
            hit.ApplyModifier(CorvettePlugin.BossPower.Value);
            // When the hit has no status effect yet, there is a one-in-two chance to add one drawn
            // at random from WeaponEffects.
            if (hit.m_statusEffectHash == 0 && UnityEngine.Random.value < 0.5f)
            {
                Enchant.AddEffectToHit(hit, CorvettePlugin.WeaponEffects[UnityEngine.Random.Range(0, CorvettePlugin.WeaponEffects.Length)], 0.3f);
            }
        }
    }

    // The owner of a dying quest boss announces the kill.
    [HarmonyPatch(typeof(Character), "OnDeath")]
    public static class BossDeathPatch
    {
        private static readonly AccessTools.FieldRef<Character, HitData> LastHit = AccessTools.FieldRefAccess<Character, HitData>("m_lastHit");

        private static void Prefix(Character __instance)
        {
            var mark = __instance.GetComponent<BossMark>();
            if (mark == null || string.IsNullOrEmpty(mark.QuestId))
            {
                return;
            }
            var nview = __instance.GetComponent<ZNetView>();
            // Only the owner of the creature broadcasts, so each death is announced once.
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }
            QuestRpc.BroadcastBossSlain(mark.QuestId);
        }
    }

    // Spawns the boss of an accepted quest once the player comes near its point.
    public class BossSpawner : MonoBehaviour
    {
        private float m_timer;

        private void Update()
        {
            // m_timer starts at zero, so the first check runs at once and then every 1.5 s.
            m_timer -= Time.deltaTime;
            if (m_timer > 0f)
            {
                return;
            }
            m_timer = 1.5f;
            Player player = Player.m_localPlayer;
            // The component may sit on any Player object; only the local player's copy acts.
            if (player == null || player != GetComponent<Player>())
            {
                return;
            }
            List<Quest> quests = Quests.Load(player);
            bool changed = false;
            foreach (var quest in quests)
            {
                // Progress 0 means not yet spawned; the negated comparison makes a distance of
                // exactly SpawnDistance count as near.
                if (quest.Kind == QuestKind.Boss && quest.Accepted && !quest.Done && quest.Progress == 0
                    && !(Vector3.Distance(player.transform.position, quest.Point) > BossQuests.SpawnDistance))
                {
                    Watchdog.Crumb("boss.spawner");
                    BossQuests.Spawn(quest);
                    // Progress -1 marks the boss as spawned so it is not created again on later
                    // checks.
                    quest.Progress = -1;
                    changed = true;
                }
            }
            // Quests are written back only when a boss was spawned.
            if (changed)
            {
                Quests.Save(player, quests);
            }
        }
    }
}
