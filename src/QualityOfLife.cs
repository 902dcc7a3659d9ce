using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Corvette
{
    // Quality-of-life helpers for inventories and vehicles. Everything here is a config toggle.
    public static class QuickStash
    {
        private static readonly AccessTools.FieldRef<InventoryGui, Container> CurrentContainer =
            AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");

        // nobody else can call Inventory.Changed (inaccessible + multi-arg), so reflect it once
        private static readonly MethodInfo s_changed =
            AccessTools.Method(typeof(Inventory), "Changed", null, null);

        /// <summary>
        /// Consumables and both ammo kinds stay with the player on a stash.
        /// </summary>
        public static bool Keep(ItemDrop.ItemData item)
        {
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Consumable:
                case ItemDrop.ItemData.ItemType.Ammo:
                    return true;
            }
            return item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable;
        }

        /// <summary>
        /// Returns how many whole items moved. Only stacks the target accepts in full are moved,
        /// and an item is taken off the source only after AddItem reports success.
        /// </summary>
        public static int StashAll(Inventory from, Inventory to)
        {
            int moved = 0;
            // Iterate a copy, because RemoveItem changes the list being walked.
            foreach (ItemDrop.ItemData item in from.GetAllItems().ToList())
            {
                // Equipped items, the hotbar row (y == 0) and kept items never leave.
                if (item.m_equipped || item.m_gridPos.y == 0 || Keep(item)) continue;
                if (!to.CanAddItem(item)) continue;
                if (to.AddItem(item)) { from.RemoveItem(item); moved++; }
            }
            return moved;
        }

        // pack the given rows: identical items are merged into full stacks, ordered, and laid
        // back out from the first of those rows
        public static void Sort(Inventory inventory, int startRow)
        {
            // Equipped items are left where they are, so the layout below must step around them.
            List<ItemDrop.ItemData> items = inventory.GetAllItems().Where(
                i => !i.m_equipped && i.m_gridPos.y >= startRow).ToList();
            if (items.Count == 0) return;
            // Everything is lifted out first so the rows are empty when they are refilled.
            foreach (ItemDrop.ItemData i in items) inventory.RemoveItem(i);

            var packed = new List<ItemDrop.ItemData>();                 // stacks, grouped by identity
            // Items count as identical only when name, quality and variant all match, so different
            // variants never merge.
            foreach (var group in items.GroupBy(i => i.m_shared.m_name + "|" + i.m_quality + "|" + i.m_variant))
            {
                Watchdog.Crumb("stash.sort");
                // Largest stacks first, so the items that keep a stack are the fullest ones and
                // the rest drop out of the list.
                List<ItemDrop.ItemData> stacks = group.OrderByDescending(i => i.m_stack).ToList();
                int max = stacks[0].m_shared.m_maxStackSize;
                // Unstackable items pass through unchanged.
                if (max <= 1) { packed.AddRange(stacks); continue; }
                int total = stacks.Sum(i => i.m_stack), index = 0;
                // Refills existing items up to max. Example: stacks of 30, 20 and 10 with max 50
                // give 50 then 10, and the third item is not re-added.
                while (total > 0 && index < stacks.Count)
                {
                    int amount = Mathf.Min(max, total);
                    stacks[index].m_stack = amount;
                    packed.Add(stacks[index]);
                    total -= amount;
                    index++;
                }
            }

            // by item type, then by localized name, best quality first
            packed.Sort((a, b) =>
            {
                int by = a.m_shared.m_itemType.CompareTo(b.m_shared.m_itemType);
                if (by != 0) return by;
                by = string.CompareOrdinal(Localization.instance.Localize(a.m_shared.m_name),
                                           Localization.instance.Localize(b.m_shared.m_name));
                if (by != 0) return by;
                // Reversed operands put higher quality first.
                return b.m_quality.CompareTo(a.m_quality);
            });

            // lay the grouped stacks back out row by row, filling each row left to right
            int width = inventory.GetWidth(), height = inventory.GetHeight();
            int x = 0, y = startRow;
            foreach (ItemDrop.ItemData item in packed)
            {
                // Skip cells still taken by the equipped items that were left in place.
                while (y < height && inventory.GetItemAt(x, y) != null)
                {
                    if (++x >= width) { x = 0; y++; }
                }
                // The rows are full, so let the inventory find any free slot.
                if (y >= height)
                {
                    inventory.AddItem(item);
                }
                else
                {
                    // If the chosen cell is refused, try any slot. If that fails too, drop the
                    // item by the player so it is not lost.
                    if (!inventory.AddItem(item, new Vector2i(x, y)) && !inventory.AddItem(item))
                    {
                        Player player = Player.m_localPlayer;
                        if (player != null)
                            ItemDrop.DropItem(item, item.m_stack, player.transform.position + Vector3.up, Quaternion.identity);
                    }
                    // Advance past the cell just used, since the item may not be visible at it
                    // until the next lookup.
                    if (++x >= width) { x = 0; y++; }
                }
            }
            // Arguments are passed positionally to the reflected method, and nothing happens if it
            // was not found.
            s_changed?.Invoke(inventory, new object[] { false, false });
        }

        // a copy of the vanilla button template, localized, disconnected from everything and sitting wherever asked
        private static Button Clone(Button template, Transform parent, string name, string token, Vector2 offset)
        {
            // Instantiating the whole GameObject copies its persistent onClick listeners too, which
            // RemoveAllListeners leaves in place, so the clone gets a fresh click event below.
            GameObject go = UnityEngine.Object.Instantiate(template.gameObject, parent);
            go.name = name;
            Button button = go.GetComponent<Button>();
            button.onClick = new Button.ButtonClickedEvent();
            go.GetComponent<RectTransform>().anchoredPosition += offset;
            // the button face is a stack of labels (a key hint, the name, and sometimes a detail line);
            // keep just the name and drop the key hints
            TMPro.TMP_Text label = go.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (label != null) label.text = Localization.instance.Localize(token);
            foreach (TMPro.TMP_Text other in go.GetComponentsInChildren<TMPro.TMP_Text>(true))
                if (other != label) UnityEngine.Object.Destroy(other.gameObject);
            // anything else that goes with the key hints
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
                if (c != null && c.GetType().Name == "UIInputHint")
                    UnityEngine.Object.Destroy(c);
            return button;
        }

        /// <summary>
        /// Runs once per InventoryGui, after its own Awake has built the stack-all button.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "Awake")]
        private static class Setup
        {
            private static void Postfix(InventoryGui __instance)
            {
                if (__instance.m_stackAllButton == null || !CorvettePlugin.QuickStashButtons.Value) return;

                Button template = __instance.m_stackAllButton;
                // The width of one button plus a 6-unit gap, so the clones sit in a row to its
                // left.
                float w = template.GetComponent<RectTransform>().sizeDelta.x + 6f;
                // next to "stack all": move everything to the container, or sort it
                Button stash = Clone(template, template.transform.parent, "OBLEFEN_StashAll", "$oblefen_ui_stash",
                                     new Vector2(-w, 0f));
                stash.onClick.AddListener(delegate ()
                {
                    // Read at click time, because the open container changes over the life of the
                    // GUI.
                    Container container = CurrentContainer(__instance);
                    Player player = Player.m_localPlayer;
                    // No stashing while teleporting.
                    if (container == null || player == null || player.IsTeleporting()) return;
                    int moved = StashAll(player.GetInventory(), container.GetInventory());
                    player.Message(MessageHud.MessageType.Center,
                        Localization.instance.Localize("$oblefen_ui_stashed") + " " + moved);
                });
                Button sortContainer = Clone(template, template.transform.parent, "OBLEFEN_SortContainer",
                                             "$oblefen_ui_sort_container", new Vector2(-2f * w, 0f));
                sortContainer.onClick.AddListener(delegate ()
                {
                    Container container = CurrentContainer(__instance);
                    // Container sorts start at row 0, and players sort from row 1 to spare the
                    // hotbar.
                    if (container != null) Sort(container.GetInventory(), 0);
                });
                // sort the player's own inventory, leaving the hotbar row alone
                if (__instance.m_player != null)
                {
                    Button sortPlayer = Clone(template, __instance.m_player, "OBLEFEN_SortPlayer", "$oblefen_ui_sort_player",
                                              Vector2.zero);
                    RectTransform playerRect = sortPlayer.GetComponent<RectTransform>();
                    playerRect.anchorMin = new Vector2(1f, 1f);
                    playerRect.anchorMax = new Vector2(1f, 1f);
                    playerRect.pivot = new Vector2(1f, 1f);
                    // Pinned to the top-right corner of the player panel, above it.
                    playerRect.anchoredPosition = new Vector2(-12f, 38f);
                    sortPlayer.onClick.AddListener(delegate ()
                    {
                        Player player = Player.m_localPlayer;
                        if (player != null) Sort(player.GetInventory(), 1);
                    });
                }
            }
        }
    }

    // at the helm the camera backs off so the turret and the surroundings can be seen
    public class HelmCamera : MonoBehaviour
    {
        private static readonly AccessTools.FieldRef<GameCamera, float> Distance =
            AccessTools.FieldRefAccess<GameCamera, float>("m_distance");

        private Player m_player;
        private bool m_atHelm;
        private float m_savedDistance;
        private float m_savedMaxBoat;
        private float m_check;

        private void Awake() { m_player = GetComponent<Player>(); }

        /// <summary>
        /// Checks four times a second and acts only on a change of state, so zooming by hand at the
        /// helm is not overridden every frame.
        /// </summary>
        private void Update()
        {
            if (m_player == null || m_player != Player.m_localPlayer || GameCamera.instance == null) return;
            m_check -= Time.deltaTime;
            if (m_check > 0f) return;
            m_check = 0.25f;

            Ship ship = m_player.GetControlledShip();
            // Only CorvetteHull ships that are not Dreadnoughts.
            bool atHelm = ship != null && ship.GetComponent<CorvetteHull>() != null &&
                          ship.GetComponent<Dreadnought>() == null;
            if (atHelm == m_atHelm) return;
            m_atHelm = atHelm;

            // GameCamera owns the zoom distance; on a boat it is capped by m_maxDistanceBoat
            GameCamera cam = GameCamera.instance;
            if (atHelm)
            {
                // Save the values before changing them, so leaving can restore them.
                m_savedDistance = Distance(cam);
                m_savedMaxBoat = cam.m_maxDistanceBoat;
                float wanted = CorvettePlugin.HelmCameraDistance.Value;
                // Raise the boat cap just enough that the wanted distance is not clamped straight
                // back.
                cam.m_maxDistanceBoat = Mathf.Max(cam.m_maxDistanceBoat, wanted);
                Distance(cam) = wanted;
            }
            else
            {
                cam.m_maxDistanceBoat = m_savedMaxBoat;
                // Clamp to the on-foot cap, since the saved distance came from boat zoom.
                Distance(cam) = Mathf.Min(m_savedDistance, cam.m_maxDistance);
            }
        }
    }
}
