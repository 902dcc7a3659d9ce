/*
 * Intercepts use of a paint can and keeps the chosen tint applied over time. The ConsumeItem
 * prefix stores the chapter key in customData and the ZDO, repaints and clears the sync state. The
 * Awake postfix gives each player an ArmorPaintSync, which periodically reads the key and repaints
 * when the key or the target count changed.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>Using a paint can: record the chapter on the wearer and repaint the armor.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
    public static class ArmorPaintUsePatch
    {
        static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // Any other item falls through to the normal ConsumeItem.
            if (item == null || item.m_shared == null || !item.m_shared.m_name.StartsWith("$item_oblefen_paint_")) return true;
            // The text after the token prefix is the chapter key, e.g.
            // "$item_oblefen_paint_bloodangels" gives "bloodangels".
            string key = item.m_shared.m_name.Substring("$item_oblefen_paint_".Length);
            if (__instance.m_customData == null) __instance.m_customData = new Dictionary<string, string>();
            // customData stays with the character, while the ZDO value is what other clients read;
            // the ZDO is written only when the net view is valid.
            __instance.m_customData[ArmorPaint.DataKey] = key;
            var nview = __instance.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid()) nview.GetZDO().Set(ArmorPaint.DataKey, key);
            // An unknown key repaints nothing here, though the next sync pass paints the first
            // preset's colour.
            if (ArmorPaint.TryGetColor(key, out Color c)) ArmorPaint.Apply(__instance, c);
            ArmorPaintSync.Invalidate(__instance);   // keep observers in sync next tick
            __instance.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_paint_applied") + " " + Localization.instance.Localize(item.m_shared.m_name), 0, null);
            __instance.GetInventory().RemoveOneItem(item);
            __result = true;
            // Returning false skips the original method, and __result true reports the item as
            // consumed.
            return false;
        }
    }

    /// <summary>Keeps a player's armor tinted for ourselves and for observers (~every 2 s).</summary>
    public class ArmorPaintSync : MonoBehaviour
    {
        Player m_player;
        float m_timer;
        string m_applied;
        /// <summary>
        /// -1 differs from any real count, so the first pass always applies.
        /// </summary>
        int m_appliedParts = -1;

        /// <summary>
        /// A null m_applied forces a repaint on the next timed pass, because want is never null.
        /// </summary>
        public static void Invalidate(Player p) { var s = p ? p.GetComponent<ArmorPaintSync>() : null; if (s != null) s.m_applied = null; }

        void Awake() { m_player = GetComponent<Player>(); }

        void Update()
        {
            m_timer -= Time.deltaTime;
            // The timer starts at 0, so the first Update runs a pass at once and then one every 2
            // s.
            if (m_timer > 0f || m_player == null) return;
            m_timer = 2f;

            var nview = m_player.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;
            string want;
            if (m_player == Player.m_localPlayer)
            {
                want = m_player.m_customData != null && m_player.m_customData.TryGetValue(ArmorPaint.DataKey, out var v) ? v : "";
                // Only the owner writes, and only when the value differs, so an unchanged key
                // causes no ZDO write.
                if (nview.IsOwner() && nview.GetZDO().GetString(ArmorPaint.DataKey, "") != want) nview.GetZDO().Set(ArmorPaint.DataKey, want);
            }
            else want = nview.GetZDO().GetString(ArmorPaint.DataKey, "");

            // Re-apply if the chapter changed OR the target count changed (observer not yet synced).
            int parts = m_player.GetComponentsInChildren<ArmorPaintTarget>(true).Length;
            if (want == m_applied && parts == m_appliedParts) return;
            m_applied = want;
            m_appliedParts = parts;
            // With no targets yet, the state is still recorded; once targets appear, the count
            // differs and a later pass repaints.
            if (parts == 0) return;
            Color c = ArmorPaint.TryGetColor(want, out Color col) ? col : ArmorPaint.Presets[0].color;
            ArmorPaint.Apply(m_player, c);
        }
    }

    [HarmonyPatch(typeof(Player), "Awake")]
    public static class ArmorPaintAttachPatch
    {
        static void Postfix(Player __instance)
        {
            // Checking first keeps a player from getting a second sync component.
            if (__instance.GetComponent<ArmorPaintSync>() == null) __instance.gameObject.AddComponent<ArmorPaintSync>();
        }
    }
}
