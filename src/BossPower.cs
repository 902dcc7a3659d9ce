/*
 * Lets items carry a world boss's power as a short-lived status effect that stays active while the
 * item is equipped. Create clones each boss's base power from the prefab cache into a 6-second,
 * cooldown-free effect and maps the boss key to its name hash. Attempt spends one living
 * world-boss core and, if the chance roll succeeds, writes the core's prefab into the item's
 * custom data under Key. BossPowerTicker runs Tick on the local player every 2 seconds, and Tick
 * re-adds the mapped effect for every equipped item with that entry. Tick only finds an effect
 * when the stored prefab equals a key of Pets.WorldBosses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public static class BossPowerEmbed
    {
        /// <summary>
        /// Custom-data key holding the embedded boss prefab; Attempt writes it, and Tick and the
        /// tooltip patch read it.
        /// </summary>
        public const string Key = "oblefen_ench_boss";
        /// <summary>
        /// Maps a Pets.WorldBosses key to the name hash of its cloned effect. An empty map means
        /// nothing has been registered yet.
        /// </summary>
        static readonly Dictionary<string, int> s_hashes = new Dictionary<string, int>();

        public static void Create()
        {
            // Registration runs at most once. If no base effect was found in the cache, the map
            // stays empty and later Create calls retry.
            if (s_hashes.Count > 0) return;
            foreach (KeyValuePair<string, string> boss in Pets.WorldBosses)
            {
                StatusEffect basePower = PrefabManager.Cache.GetPrefab<StatusEffect>(boss.Value);
                // Bosses whose base power is missing from the cache get no clone and no hash, so
                // items carrying them never receive an effect.
                if (basePower == null) continue;
                StatusEffect power = UnityEngine.Object.Instantiate(basePower);
                power.name = "OBLEFEN_Power_" + boss.Key;
                // A 6-second lifetime outlasts the 2-second tick interval, so the effect lapses
                // within seconds once the item is unequipped.
                power.m_ttl = 6f;
                power.m_cooldown = 0f;
                power.m_activationAnimation = "";
                // Show which boss's power this is, prefixed to the original name.
                power.m_name = "$oblefen_power_prefix " + basePower.m_name;
                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(power, false));
                s_hashes[boss.Key] = power.NameHash();
            }
        }

        // Consume a world boss core from the player's inventory and embed its power
        // into `item`. Returns a player-facing result message, or an error key.
        public static string Attempt(Player player, ItemDrop.ItemData item)
        {
            Inventory inventory = player.GetInventory();
            // Takes the first core flagged as a world core and not dead. Dead world cores are
            // ignored, so a player holding only dead cores gets the need-core message.
            ItemDrop.ItemData core = inventory.GetAllItems().FirstOrDefault(i =>
                Pets.IsCore(i) && Pets.Get(i, "oblefen_core_world") == "1"
                && Pets.Get(i, "oblefen_core_dead") != "1");
            if (core == null) return "$oblefen_power_need_core";
            string prefab = Pets.Get(core, "oblefen_core_prefab");

            Create();
            // The core is unequipped before removal so it does not stay in an equipped slot after
            // it leaves the inventory.
            if (core.m_equipped) player.UnequipItem(core);
            inventory.RemoveItem(core);

            // The core is already removed at this point, so a failed roll still spends it.
            // Range(0, 100) yields 0 to 99, so with a chance of 30 the rolls 0 to 29 succeed. A
            // chance of 100 always succeeds and 0 never does.
            if (UnityEngine.Random.Range(0, 100) >= CorvettePlugin.BossPowerChance.Value)
                return "$oblefen_power_failed";
            if (item.m_customData == null)
                item.m_customData = new Dictionary<string, string>();
            // Assigning by key replaces any power embedded earlier, so an item holds one power at
            // a time.
            item.m_customData[Key] = prefab;
            return Localization.instance.Localize("$oblefen_power_success") + " " + Pets.CreatureName(prefab);
        }

        public static void Tick(Player player)
        {
            if (player == null) return;
            // Retries registration in case the prefab cache was not ready when Create was last
            // tried.
            if (s_hashes.Count == 0) Create();
            if (s_hashes.Count == 0) return;
            SEMan seMan = player.GetSEMan();
            if (seMan == null) return;
            foreach (ItemDrop.ItemData item in player.GetInventory().GetEquippedItems())
            {
                string prefab = Pets.Get(item, Key);
                // Re-adding the effect on every tick keeps its 6-second timer from running out
                // while the item stays equipped.
                if (prefab != null && s_hashes.TryGetValue(prefab, out int hash))
                    seMan.AddStatusEffect(hash, true, 0, 0f);
            }
        }
    }

    public class BossPowerTicker : MonoBehaviour
    {
        /// <summary>
        /// Starts at zero, so the first Update ticks at once; after that Tick runs every 2 seconds.
        /// </summary>
        float m_timer;

        void Update()
        {
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = 2f;
            Player player = GetComponent<Player>();
            // The ticker may sit on any Player object, but powers are applied only for the local
            // player.
            if (player != null && player == Player.m_localPlayer) BossPowerEmbed.Tick(player);
        }
    }

    /// <summary>
    /// The parameter type list selects the exact GetTooltip overload to patch.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new[]
    {
        typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool)
    })]
    public static class ItemTooltipPatch
    {
        static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            // Items with no custom data keep the vanilla tooltip unchanged.
            if (item?.m_customData == null || item.m_customData.Count == 0) return;
            var lines = new List<string>();
            string name;
            if ((name = Pets.Get(item, "oblefen_egg_name")) != null)
                lines.Add(Localization.instance.Localize("$oblefen_egg_of") + " <color=orange>" + name + "</color>");
            if ((name = Pets.Get(item, "oblefen_core_name")) != null)
            {
                lines.Add(Localization.instance.Localize("$oblefen_core_of") + " <color=orange>" + name + "</color>"
                          + (Pets.Get(item, "oblefen_core_dead") == "1"
                             ? "  <color=red>" + Localization.instance.Localize("$oblefen_core_dead") + "</color>" : ""));
                string owner = Pets.Get(item, "oblefen_core_owner");
                if (!string.IsNullOrEmpty(owner))
                    lines.Add(Localization.instance.Localize("$oblefen_core_owner") + " " + owner);
                string petName = Pets.Get(item, "oblefen_core_petname");
                if (!string.IsNullOrEmpty(petName))
                    lines.Add(Localization.instance.Localize("$oblefen_core_petname") + " " + petName);
            }
            if ((name = Pets.Get(item, "oblefen_boss")) != null)
                lines.Add(Localization.instance.Localize("$oblefen_boss_from") + " <color=orange>" + name + "</color>");
            string enchant = Enchant.Describe(item);
            if (enchant.Length > 0) lines.Add("<color=#80c0ff>" + enchant + "</color>");
            if ((name = Pets.Get(item, BossPowerEmbed.Key)) != null)
                lines.Add("<color=#c080ff>" + Localization.instance.Localize("$oblefen_power_embedded")
                          + " " + Pets.CreatureName(name) + "</color>");
            // The extra lines are appended after the vanilla text, and only when at least one
            // applied.
            if (lines.Count > 0) __result = __result + "\n" + string.Join("\n", lines.ToArray());
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Player), "Update")]
    public static class PlayerComponentsPatch
    {
        /// <summary>
        /// Remembers the last local player that was set up, so a new Player instance such as one
        /// after respawn gets its components again.
        /// </summary>
        static Player s_done;

        static void Postfix(Player __instance)
        {
            // The breadcrumb is recorded every frame for the local player, before the setup guard.
            if (__instance == Player.m_localPlayer) Watchdog.Crumb("player.update");
            if (__instance != Player.m_localPlayer || s_done == __instance) return;
            s_done = __instance;
            GameObject go = __instance.gameObject;
            Add<JumpPackUser>(go);
            Add<AstartesShield>(go);
            Add<CustodesShield>(go);
            Add<StormShieldState>(go);
            Add<ChainswordState>(go);
            Add<SpearControlState>(go);
            Add<AltarSeeder>(go);
            Add<BossPowerTicker>(go);
            Add<QuestExploreTracker>(go);
            Add<QuestHoldTracker>(go);
            Add<BossSpawner>(go);
            Add<HelmCamera>(go);
            Add<AstartesDebug>(go);
            Add<AmmoHud>(go);
            Add<SeaThreats>(go);
            QuestRpc.EnsureBossRpc();
        }

        /// <summary>
        /// Returns the existing component if present, so repeated calls never stack duplicates.
        /// </summary>
        public static T Add<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        // Re-adds the component when the cache is null or belongs to another GameObject.
        public static T Cached<T>(Player p, ref T cache) where T : Component
        {
            if (cache == null || cache.gameObject != p.gameObject) cache = Add<T>(p.gameObject);
            return cache;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Player), "Awake")]
    public static class PlayerComponentsAwakePatch
    {
        /// <summary>
        /// Added on Awake for every Player, not only the local one, so each player object carries
        /// the RPC component.
        /// </summary>
        static void Postfix(Player __instance) => PlayerComponentsPatch.Add<QuestRpc>(__instance.gameObject);
    }
}
