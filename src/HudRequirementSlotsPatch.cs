/*
 * Before the game fills the piece info panel, this grows the array of requirement icons so every
 * resource, plus one icon for a crafting station, has a slot. Each new slot is a copy of the last
 * existing one under the same parent. It is offset from the slot before it by the gap between the
 * two slots before that, so a row keeps its spacing. The grown array replaces the field, so later
 * calls find enough slots and return early.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Corvette
{
    // Hud.SetupPieceInfo has a fixed set of cost icons. When a piece needs more, extra slots are
    // cloned from the last one and laid out by the same step as the last two.
    [HarmonyPatch(typeof(Hud), "SetupPieceInfo")]
    public static class HudRequirementSlotsPatch
    {
        private static void Prefix(Hud __instance, Piece piece)
        {
            if (piece == null || __instance.m_requirementItems == null || __instance.m_requirementItems.Length == 0)
            {
                return;
            }
            // Example: 5 resources and a station need 6 slots; with 4 existing slots, two clones
            // are made.
            int needed = piece.m_resources.Length + (piece.m_craftingStation != null ? 1 : 0);
            if (needed <= __instance.m_requirementItems.Length)
            {
                return;
            }
            Watchdog.Crumb("hud.pieceinfo");
            var slots = new System.Collections.Generic.List<GameObject>(__instance.m_requirementItems);
            GameObject template = slots[slots.Count - 1];
            while (slots.Count < needed)
            {
                GameObject slot = Object.Instantiate(template, template.transform.parent);
                slot.name = template.name + "_extra" + slots.Count;
                RectTransform r = slot.GetComponent<RectTransform>();
                RectTransform prev = slots[slots.Count - 1].GetComponent<RectTransform>();
                // With only one original slot there is no gap to measure, so clones keep the
                // template's position.
                if (r != null && prev != null && slots.Count >= 2)
                {
                    Vector2 step = prev.anchoredPosition - slots[slots.Count - 2].GetComponent<RectTransform>().anchoredPosition;
                    r.anchoredPosition = prev.anchoredPosition + step;
                }
                slots.Add(slot);
            }
            __instance.m_requirementItems = slots.ToArray();
        }
    }
}
