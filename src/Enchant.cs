/*
 * Adds gear enchanting for the game plus a few world tweaks. An enchantment is two string entries
 * in an item's custom data: a stat percent and an effect name. Attempt writes them, and
 * StatPercent and Effect read them back. Harmony postfixes scale weapon damage, body-armor armor
 * and shield block power by the percent, and two damage prefixes roll the configured effect
 * chance, one on the local player's weapon hits and one on hits taken while wearing enchanted
 * gear. EnchantTable opens EnchantGui, a static panel built once whose selection, page and stone
 * counts are reset on each open and redrawn by Refresh after every button. The remaining patches
 * keep fireplaces fueled and disable or cancel the bat raid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using HarmonyLib;

using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;

using UnityEngine;
using UnityEngine.UI;

namespace Corvette {
    public static class Enchant {
        /// <summary>
        /// Keys into ItemData.m_customData; both values are strings, so the percent is stored as
        /// decimal text and parsed on every read.
        /// </summary>
        public const string StatKey = "oblefen_ench_stat";
        public const string EffectKey = "oblefen_ench_effect";

        /// <summary>
        /// Attempt picks one uniformly; the names must match the case labels in AddEffectToHit and
        /// ApplyEffectTo and, lowercased, the localization tokens built in Describe.
        /// </summary>
        private static readonly string[] Effects = { "Burning", "Frost", "Poison", "Lightning" };
        /// <summary>
        /// Per-stone chance bonus indexed rough, fine, perfect, the same order as StoneNames and
        /// the GUI counters.
        /// </summary>
        private static readonly int[] StoneBonus = { 5, 10, 20 };

        /// <summary>
        /// Covers armor, shields and every weapon type; a null item gives false, so it can filter
        /// inventory lists directly.
        /// </summary>
        public static bool IsEnchantable(ItemDrop.ItemData item) {
            if (item == null) return false;
            switch (item.m_shared.m_itemType) {
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return true;
            }
            return false;
        }

        /// <summary>
        /// Has no null check; EnchantEffectPatch only reaches it after Effect returned a value,
        /// which needs a non-null item.
        /// </summary>
        public static bool IsWeapon(ItemDrop.ItemData item) {
            switch (item.m_shared.m_itemType) {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon: return true;
            }
            return false;
        }

        /// <summary>
        /// Yields 0 when the item, the dictionary or the key is missing or the text isn't an
        /// integer; 0 means no stat everywhere else.
        /// </summary>
        public static int StatPercent(ItemDrop.ItemData item) {
            string s;
            int v;
            return item?.m_customData != null && item.m_customData.TryGetValue(StatKey, out s) && int.TryParse(s, out v)
                ? v : 0;
        }

        // Effect added to an outgoing weapon hit.
        public static void AddEffectToHit(HitData hit, string effect, float fraction = 0.30f) {
            // Base damage is read before anything is added, so the bonus is a share of the
            // pre-effect total: 40 damage at 0.30 adds 12 fire, while 10 damage gives 3, raised to
            // the floor of 5.
            if (hit == null || string.IsNullOrEmpty(effect)) return;
            float baseDamage = hit.GetTotalDamage();
            switch (effect) {
                case "Burning":
                    hit.m_damage.m_fire += Mathf.Max(5f, baseDamage * fraction);
                    break;
                case "Poison":
                    hit.m_damage.m_poison += Mathf.Max(5f, baseDamage * fraction);
                    break;
                case "Frost":
                    // Frost and Lightning only fill an empty status slot, so a status effect the
                    // hit already carries is kept.
                    if (hit.m_statusEffectHash == 0) hit.m_statusEffectHash = SEMan.s_statusEffectFrost;
                    break;
                case "Lightning":
                    if (hit.m_statusEffectHash == 0) hit.m_statusEffectHash = SEMan.s_statusEffectLightning;
                    break;
            }
        }

        // Effect applied directly onto the target (worn-armor hits).
        public static void ApplyEffectTo(Character target, string effect, float damage, Character attacker) {
            // Dead or missing targets are skipped so no damage lands on a corpse.
            if (target == null || target.IsDead()) return;
            // Fire and poison arrive as a separate hit that can't be blocked or dodged, so a proc
            // that passed its roll always lands.
            if (effect == "Burning" || effect == "Poison") {
                var eh = new HitData();
                if (effect == "Burning") eh.m_damage.m_fire = damage; else eh.m_damage.m_poison = damage;
                eh.m_point = target.GetCenterPoint();
                eh.m_hitType = HitData.HitType.PlayerHit;
                eh.m_blockable = false;
                eh.m_dodgeable = false;
                // Setting the attacker credits the damage to the wearer rather than leaving it
                // unattributed.
                if (attacker != null) eh.SetAttacker(attacker);
                target.Damage(eh);
            } else {
                // Any effect other than Burning, Poison or Frost falls through to lightning.
                int h = effect == "Frost" ? SEMan.s_statusEffectFrost : SEMan.s_statusEffectLightning;
                target.GetSEMan()?.AddStatusEffect(h, resetTime: true);
            }
        }

        /// <summary>
        /// Returns null for a null item, no dictionary or no entry; callers treat null as
        /// unenchanted.
        /// </summary>
        public static string Effect(ItemDrop.ItemData item) {
            string s;
            return item?.m_customData != null && item.m_customData.TryGetValue(EffectKey, out s) ? s : null;
        }

        /// <summary>
        /// Clamped to 0..95 so success is never certain; with a base of 30, two rough and one
        /// perfect stone give 30 + 10 + 20 = 60.
        /// </summary>
        public static int Chance(int rough, int fine, int perfect) {
            return Mathf.Clamp(CorvettePlugin.EnchantBaseChance.Value
                + rough * StoneBonus[0] + fine * StoneBonus[1] + perfect * StoneBonus[2], 0, 95);
        }

        /// <summary>
        /// Returns an empty string for an unenchanted item; Refresh and the info pane test its
        /// length before showing it.
        /// </summary>
        public static string Describe(ItemDrop.ItemData item) {
            int pct = StatPercent(item);
            string eff = Effect(item);
            if (pct == 0 && eff == null) return "";
            // The label follows which patch uses the percent: weapons damage, shields block,
            // everything else armor.
            string statKey = IsWeapon(item) ? "$oblefen_ench_damage" : (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
                ? "$oblefen_ench_block" : "$oblefen_ench_armor");
            string s = pct != 0 ? Localization.instance.Localize(statKey) + string.Format(" +{0}%", pct) : "";
            // The effect token is built from the lowercased name, for example Burning becomes
            // $oblefen_ench_effect_burning.
            if (eff != null) s += (s.Length > 0 ? "  " : "") + Localization.instance.Localize("$oblefen_ench_effect_" + eff.ToLowerInvariant());
            return s;
        }

        /// <summary>
        /// Returns a raw token when materials are missing and already localized text otherwise; the
        /// GUI localizes the result again either way.
        /// </summary>
        public static string Attempt(Player player, ItemDrop.ItemData item, int rough, int fine, int perfect) {
            var inv = player.GetInventory();
            string scrollStat = Quests.ItemToken("OBLEFEN_ScrollStat");
            string scrollEffect = Quests.ItemToken("OBLEFEN_ScrollEffect");
            // Every material is checked before any is removed, so a failed check consumes nothing.
            if (!inv.HaveItem(scrollStat) || !inv.HaveItem(scrollEffect))
                return "$oblefen_ench_need_scrolls";
            string[] stones = CorvettePlugin.StoneNames.Select(Quests.ItemToken).ToArray();
            int[] counts = { rough, fine, perfect };
            // Zero counts skip the check, so stones not chosen need not be owned.
            for (int i = 0; i < 3; i++)
                if (counts[i] > 0 && inv.CountItems(stones[i]) < counts[i]) return "$oblefen_ench_need_stones";

            // Scrolls and stones are spent before the roll, whatever the outcome.
            inv.RemoveItem(scrollStat, 1);
            inv.RemoveItem(scrollEffect, 1);
            for (int i = 0; i < 3; i++) if (counts[i] > 0) inv.RemoveItem(stones[i], counts[i]);

            int chance = Chance(rough, fine, perfect);
            var rng = new System.Random();
            // A fresh dictionary is needed before the writes below on items that never had custom
            // data.
            if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
            // On success the stat is 10..25 because Next's upper bound is exclusive, and any
            // earlier enchantment is overwritten.
            if (rng.Next(100) < chance) {
                item.m_customData[StatKey] = rng.Next(10, 26).ToString();
                item.m_customData[EffectKey] = Effects[rng.Next(Effects.Length)];
                return Localization.instance.Localize("$oblefen_ench_success") + " " + Describe(item);
            }
            // A failed roll splits evenly: a weak stat of 3..8 with the effect removed, or the
            // item is broken.
            if (rng.NextDouble() < 0.5) {
                item.m_customData[StatKey] = rng.Next(3, 9).ToString();
                item.m_customData.Remove(EffectKey);
                return Localization.instance.Localize("$oblefen_ench_partial") + " " + Describe(item);
            }
            // The broken item stays in the inventory with durability 0, and its custom data is
            // left as it was.
            item.m_durability = 0f;
            return Localization.instance.Localize("$oblefen_ench_broken");
        }

        public static string Dismantle(Player player, ItemDrop.ItemData item) {
            // Only items whose drop prefab name is listed in SuperWeapons can be dismantled.
            if (item == null || item.m_dropPrefab == null || !CorvettePlugin.SuperWeapons.Contains(item.m_dropPrefab.name))
                return "$oblefen_ench_not_boss";
            // The piece is unequipped before removal so it isn't still worn after leaving the
            // inventory.
            if (item.m_equipped) player.UnequipItem(item, false);
            player.GetInventory().RemoveItem(item);
            // Unity's integer Range excludes its maximum, so this yields 1 to 3 scrolls.
            int count = 1 + UnityEngine.Random.Range(0, 3);
            var prefab = PrefabManager.Instance.GetPrefab("OBLEFEN_ScrollEffect");
            if (prefab != null) {
                // Prefab item data is cloned before the stack is set; if the inventory has no room
                // the stack is dropped just above the player.
                var drop = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
                drop.m_stack = count;
                if (!player.GetInventory().AddItem(drop)) ItemDrop.DropItem(drop, count, player.transform.position + Vector3.up, Quaternion.identity);
            }
            return Localization.instance.Localize("$oblefen_ench_dismantled") + " ×" + count;
        }
    }

    // Enchantment stat applies to damage, armor and block power.
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage), typeof(int), typeof(float))]
    public static class EnchantDamagePatch {
        /// <summary>
        /// A 20 percent stat multiplies every damage type by 1.2; non-weapons are left alone here.
        /// </summary>
        private static void Postfix(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result) {
            int pct = Enchant.StatPercent(__instance);
            if (pct != 0 && Enchant.IsWeapon(__instance)) __result.Modify(1f + pct / 100f);
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetArmor), typeof(int), typeof(float))]
    public static class EnchantArmorPatch {
        /// <summary>
        /// Scales armor for worn pieces only; weapons and shields get their bonus from the other
        /// two patches.
        /// </summary>
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result) {
            int pct = Enchant.StatPercent(__instance);
            if (pct != 0 && !Enchant.IsWeapon(__instance) && __instance.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield)
                __result *= 1f + pct / 100f;
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBaseBlockPower), typeof(int))]
    public static class EnchantBlockPatch {
        /// <summary>
        /// Shields alone take the percent on base block power, for example 50 block at 10 percent
        /// becomes 55.
        /// </summary>
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result) {
            int pct = Enchant.StatPercent(__instance);
            if (pct != 0 && __instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                __result *= 1f + pct / 100f;
        }
    }

    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    public static class EnchantEffectPatch {
        /// <summary>
        /// Field references read the humanoid's private equipment slots without reflection on every
        /// hit.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> Chest = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_chestItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> Legs = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_legItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> Helmet = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_helmetItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> Shoulder = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_shoulderItem");
        /// <summary>
        /// The left-hand slot can hold a shield or a weapon; weapons are skipped in the loop below.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> LeftItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem");

        // Wearing an enchanted piece grants its effect: proc onto the attacker.
        private static void Prefix(Character __instance, HitData hit) {
            if (hit == null) return;
            var attacker = hit.GetAttacker();
            // The config value is a percent, turned into the 0..1 fraction that Random.value is
            // compared against.
            float chance = CorvettePlugin.EnchantEffectChance.Value / 100f;
            var humanoid = __instance as Humanoid;
            // Only humanoid victims are checked, and self-inflicted or attackerless hits never
            // proc.
            if (humanoid != null && attacker != null && attacker != __instance) {
                // Slots roll in this order and the loop stops at the first success, so one hit
                // procs at most one effect.
                foreach (var gear in new[] { Chest(humanoid), Legs(humanoid), Helmet(humanoid), Shoulder(humanoid), LeftItem(humanoid) }) {
                    string effect = Enchant.Effect(gear);
                    if (effect == null || Enchant.IsWeapon(gear)) continue;
                    if (UnityEngine.Random.value >= chance) continue;
                    // The proc deals 30 percent of the incoming damage, at least 5, back to the
                    // attacker in the wearer's name.
                    Enchant.ApplyEffectTo(attacker, effect, Mathf.Max(5f, hit.GetTotalDamage() * 0.30f), __instance);
                    break;
                }
            }
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    public static class EnchantAttackPatch {
        /// <summary>
        /// Runs before every Character.Damage but acts only on hits dealt by the local player.
        /// </summary>
        private static void Prefix(HitData hit) {
            if (hit == null) return;
            var attacker = hit.GetAttacker() as Player;
            if (attacker == null || attacker != Player.m_localPlayer) return;
            // Uses the effect of the weapon currently held, if it is enchanted.
            string effect = Enchant.Effect(attacker.GetCurrentWeapon());
            if (effect == null) return;
            if (UnityEngine.Random.value >= CorvettePlugin.EnchantEffectChance.Value / 100f) return;
            // With the default fraction of 0.30, the added damage is 30 percent of the hit, at
            // least 5.
            Enchant.AddEffectToHit(hit, effect);
        }
    }

    // The crafting table piece: opens the enchantment panel.
    public class EnchantTable : MonoBehaviour, Hoverable, Interactable {
        public string GetHoverName() {
            return Localization.instance.Localize("$piece_oblefen_enchant");
        }
        public string GetHoverText() {
            return Localization.instance.Localize("$piece_oblefen_enchant\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");
        }
        public float GetHoverOffset() { return 0f; }
        public bool Interact(Humanoid user, bool hold, bool alt) {
            // Hold interactions and anyone other than the local player are ignored.
            if (hold || !(user is Player p) || p != Player.m_localPlayer) return false;
            EnchantGui.Open(p);
            return true;
        }
        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
    }

    // The enchantment panel: pick a piece, set stone counts, attempt.
    public static class EnchantGui {
        /// <summary>
        /// Number of piece rows shown per page.
        /// </summary>
        private const int PerPage = 6;
        /// <summary>
        /// Built lazily on first open and then only shown or hidden, so static state outlives a
        /// single opening.
        /// </summary>
        private static GameObject s_panel;
        private static Player s_player;
        private static ItemDrop.ItemData s_selected;
        private static int s_page;
        /// <summary>
        /// Chosen stone counts, indexed rough, fine, perfect, as Attempt expects.
        /// </summary>
        private static readonly int[] s_stones = new int[3];
        /// <summary>
        /// Row texts and select buttons made by the last Refresh, destroyed at the start of the
        /// next one.
        /// </summary>
        private static readonly List<GameObject> s_rows = new List<GameObject>();
        private static GameObject s_info, s_result;

        public static bool IsOpen => s_panel != null && s_panel.activeSelf;

        /// <summary>
        /// Each opening clears the selection, page and stone counts and blocks game input until
        /// Close.
        /// </summary>
        public static void Open(Player player) {
            s_player = player;
            s_selected = null;
            s_page = 0;
            Array.Clear(s_stones, 0, 3);
            if (s_panel == null) Build();
            s_panel.SetActive(true);
            GUIManager.BlockInput(true);
            SetResult("");
            Refresh();
        }

        /// <summary>
        /// Close only hides the panel; the built objects are reused by the next Open.
        /// </summary>
        public static void Close() {
            if (s_panel == null) return;
            s_panel.SetActive(false);
            GUIManager.BlockInput(false);
        }

        private static void Build() {
            var gui = GUIManager.Instance;
            s_panel = gui.CreateWoodpanel(GUIManager.CustomGUIFront.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, 980, 640, false);
            s_panel.name = "OBLEFEN_EnchantPanel";
            gui.CreateText(Localization.instance.Localize("$piece_oblefen_enchant"), s_panel.transform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, -32), gui.AveriaSerifBold, 28, gui.ValheimOrange, true, Color.black, 600f, 40f, false);

            // Page buttons.
            Btn("$oblefen_quest_prev", new Vector2(-380f, -70f), 110f, () => { if (s_page > 0) s_page--; Refresh(); }, 0.5f);
            // Next increments without a bound; Refresh clamps the page to the last one.
            Btn("$oblefen_quest_next", new Vector2(-250f, -70f), 110f, () => { s_page++; Refresh(); }, 0.5f);
            Btn("$oblefen_quest_close", new Vector2(380f, -70f), 140f, Close, 0.5f);

            // Info pane: selected piece + stone inventory.
            s_info = gui.CreateText("", s_panel.transform, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(560f, -120f),
                gui.AveriaSerifBold, 18, Color.white, true, Color.black, 400f, 150f, false);
            s_info.GetComponent<Text>().alignment = TextAnchor.UpperLeft;
            s_info.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);

            // Stone selectors.
            string[] stoneLabels = { "$item_oblefen_stone1", "$item_oblefen_stone2", "$item_oblefen_stone3" };
            for (int i = 0; i < 3; i++) {
                // A copy per iteration so each button's lambda captures its own index and not the
                // final loop value.
                int idx = i;
                float y = -300f - i * 44;
                var lbl = gui.CreateText(Localization.instance.Localize(stoneLabels[i]), s_panel.transform, new Vector2(0f, 1f), new Vector2(0f, 1f),
                    new Vector2(560f, y), gui.AveriaSerifBold, 18, Color.white, true, Color.black, 220f, 34f, false);
                lbl.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                lbl.GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
                // Minus floors at zero while plus is unbounded; Attempt refuses counts above what
                // the inventory holds.
                Btn("-", new Vector2(800f, y), 40f, () => { s_stones[idx] = Mathf.Max(0, s_stones[idx] - 1); Refresh(); }, anchorX: 0f);
                Btn("+", new Vector2(850f, y), 40f, () => { s_stones[idx]++; Refresh(); }, anchorX: 0f);
            }

            Btn("$oblefen_ench_do", new Vector2(160f, -470f), 160f, () => {
                if (s_selected == null) { SetResult(Localization.instance.Localize("$oblefen_ench_pick")); return; }
                // Refresh afterwards shows spent materials and the item's new description.
                SetResult(Localization.instance.Localize(Enchant.Attempt(s_player, s_selected, s_stones[0], s_stones[1], s_stones[2])));
                Refresh();
            }, 0.5f);
            Btn("$oblefen_ench_dismantle", new Vector2(330f, -470f), 160f, () => {
                if (s_selected == null) { SetResult(Localization.instance.Localize("$oblefen_ench_pick")); return; }
                SetResult(Localization.instance.Localize(Enchant.Dismantle(s_player, s_selected)));
                // The selection is cleared because a successful dismantle removes the item.
                s_selected = null; Refresh();
            }, 0.5f);
            Btn("$oblefen_power_embed", new Vector2(-50f, -470f), 220f, () => {
                if (s_selected == null) { SetResult(Localization.instance.Localize("$oblefen_ench_pick")); return; }
                SetResult(Localization.instance.Localize(BossPowerEmbed.Attempt(s_player, s_selected)));
                Refresh();
            }, 0.5f);
            s_result = gui.CreateText("", s_panel.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 40f),
                gui.AveriaSerifBold, 20, gui.ValheimOrange, true, Color.black, 900f, 40f, false);
            s_result.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// Anchors the button to the panel's top edge at the given horizontal anchor, so positions
        /// are offsets from there.
        /// </summary>
        private static void Btn(string token, Vector2 pos, float width, UnityEngine.Events.UnityAction onClick, float anchorX = 0.5f) {
            var btn = GUIManager.Instance.CreateButton(Localization.instance.Localize(token), s_panel.transform, new Vector2(anchorX, 1f),
                new Vector2(anchorX, 1f), pos, width, 36f);
            btn.GetComponent<Button>().onClick.AddListener(onClick);
        }

        private static void SetResult(string text) {
            if (s_result != null) s_result.GetComponent<Text>().text = text;
        }

        /// <summary>
        /// Rebuilds all rows from scratch each time instead of updating them in place.
        /// </summary>
        private static void Refresh() {
            var gui = GUIManager.Instance;
            foreach (var r in s_rows) UnityEngine.Object.Destroy(r);
            s_rows.Clear();
            if (s_player == null) return;

            // Piece list for this page.
            var items = s_player.GetInventory().GetAllItems().Where(Enchant.IsEnchantable).ToList();
            // The selection is dropped when the item is no longer in the inventory, for example
            // after a dismantle.
            if (s_selected != null && !items.Contains(s_selected)) s_selected = null;
            // At least one page even when empty; 13 items give 3 pages, and a page index of 5 is
            // clamped to 2.
            int pages = Mathf.Max(1, Mathf.CeilToInt(items.Count / (float)PerPage));
            s_page = Mathf.Clamp(s_page, 0, pages - 1);
            float y = -120f;
            foreach (var it in items.Skip(s_page * PerPage).Take(PerPage)) {
                string label = Localization.instance.Localize(it.m_shared.m_name)
                    + (it.m_quality > 1 ? string.Format(" ★{0}", it.m_quality) : "");
                string desc = Enchant.Describe(it);
                if (desc.Length > 0) label += "  <color=#80c0ff>" + desc + "</color>";
                var row = gui.CreateText(label, s_panel.transform, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(30f, y),
                    gui.AveriaSerifBold, 18, it == s_selected ? gui.ValheimOrange : Color.white, true, Color.black, 360f, 56f, false);
                row.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                row.GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
                s_rows.Add(row);
                // The item is copied to a local so each select button selects its own row's item.
                var captured = it;
                var sel = gui.CreateButton(Localization.instance.Localize("$oblefen_ench_select"), s_panel.transform, new Vector2(0f, 1f),
                    new Vector2(0f, 1f), new Vector2(460f, y), 100f, 34f);
                sel.GetComponent<Button>().onClick.AddListener(() => { s_selected = captured; Refresh(); });
                s_rows.Add(sel);
                y -= 60f;
            }

            // Info pane.
            var info = new System.Text.StringBuilder();
            info.AppendLine(Localization.instance.Localize("$oblefen_ench_selected") + " "
                + (s_selected != null ? Localization.instance.Localize(s_selected.m_shared.m_name) : "-"));
            // The enchantment line is added only when the selected item has one.
            if (s_selected != null && Enchant.Describe(s_selected).Length > 0) info.AppendLine(Enchant.Describe(s_selected));
            var inv = s_player.GetInventory();
            info.AppendLine(Localization.instance.Localize("$item_oblefen_scrollstat") + " ×" + inv.CountItems(Quests.ItemToken("OBLEFEN_ScrollStat"))
                + "   " + Localization.instance.Localize("$item_oblefen_scrolleffect") + " ×" + inv.CountItems(Quests.ItemToken("OBLEFEN_ScrollEffect")));
            info.AppendLine(Localization.instance.Localize("$oblefen_ench_stones") + string.Format(" {0} / {1} / {2}", s_stones[0], s_stones[1], s_stones[2]));
            // Shows the chance from the current stone counts, including the 95 percent cap.
            info.AppendLine(Localization.instance.Localize("$oblefen_ench_chance") + string.Format(" {0}%", Enchant.Chance(s_stones[0], s_stones[1], s_stones[2])));
            s_info.GetComponent<Text>().text = info.ToString();
        }
    }

    // Closes the panel on Esc or the Inventory key.
    [HarmonyPatch(typeof(Player), "Update")]
    public static class EnchantGuiClosePatch {
        /// <summary>
        /// Only the local player's update closes the panel, and only while it is open.
        /// </summary>
        private static void Postfix(Player __instance) {
            if (!EnchantGui.IsOpen || __instance != Player.m_localPlayer) return;
            if (ZInput.GetKeyDown(KeyCode.Escape) || ZInput.GetButtonDown("Inventory")) EnchantGui.Close();
        }
    }

    [HarmonyPatch(typeof(Fireplace), "Awake")]
    public static class EternalFirePatch {
        // Keeps fires burning without fuel; tops owned ones up to full fuel.
        private static void Postfix(Fireplace __instance) {
            // When the config is off, fireplaces keep their normal fuel behaviour.
            if (!CorvettePlugin.EternalFire.Value) return;
            __instance.m_infiniteFuel = true;
            var nview = __instance.GetComponent<ZNetView>();
            // Only the owner of the network object writes the fuel value, avoiding conflicting
            // writes from other clients.
            if (nview != null && nview.IsValid() && nview.IsOwner()
                && nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) < __instance.m_maxFuel)
                nview.GetZDO().Set(ZDOVars.s_fuel, __instance.m_maxFuel);
        }
    }

    [HarmonyPatch(typeof(RandEventSystem), "Start")]
    public static class EventsPatch {
        // Disables the bat raid event entries.
        private static void Postfix(RandEventSystem __instance) {
            // Does nothing when the config is off or the event list is missing.
            if (!CorvettePlugin.DisableBatsEvent.Value || __instance.m_events == null) return;
            int count = 0;
            foreach (var ev in __instance.m_events)
                if (ev != null && ev.m_name == "bats") { ev.m_enabled = false; count++; }
            CorvettePlugin.Log.LogInfo("Events: bat raid disabled (" + count + " entries).");
        }
    }

    [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.SetRandomEvent))]
    public static class EventsCancelBatsPatch {
        // Safety net: if a bat raid still gets set, cancel it on the spot.
        private static void Postfix(RandEventSystem __instance, RandomEvent ev) {
            // Any bat raid that is still selected is reset right away.
            if (!CorvettePlugin.DisableBatsEvent.Value || ev == null || ev.m_name != "bats") return;
            __instance.ResetRandomEvent();
            CorvettePlugin.Log.LogInfo("Events: bat raid cancelled.");
        }
    }
}
