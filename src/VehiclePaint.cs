using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Paint a WHOLE VEHICLE: the paint key is stored on the vehicle's ZDO and applied as a _Color
    // tint to the named renderers of its body. Wooden parts are tinted relative to an average plank
    // colour; the rest get the paint colour straight. An unknown or empty key reverts the tint.
    public class VehiclePaint : MonoBehaviour
    {
        public const string Key = "oblefen_paint";

        ZNetView m_nview;
        float m_timer;
        string m_applied;

        // Painted renderers, collected on the first Apply
        Renderer[] m_targets;

        void Awake()
        {
            m_nview = GetComponent<ZNetView>();
        }

        void Update()
        {
            m_timer -= Time.deltaTime;
            // The ZDO is polled every 2 seconds rather than every frame.
            if (m_timer > 0f) return;
            m_timer = 2f; // paint set by other clients is picked up within a couple of seconds

            if (m_nview == null || !m_nview.IsValid()) return;
            string key = m_nview.GetZDO().GetString(Key, "");
            if (key != m_applied) Apply(key);
        }

        public void Set(string key)
        {
            if (m_nview == null || !m_nview.IsValid()) return;
            // Only the owner's write to the ZDO carries to other clients, so ownership is claimed
            // first.
            if (!m_nview.IsOwner()) m_nview.ClaimOwnership();
            m_nview.GetZDO().Set(Key, key); // empty = revert
            // Applied at once locally instead of waiting for the next poll.
            Apply(key);
        }

        // Names of the renderers painted on this vehicle (set per prefab)
        public string[] Keys = { "hull_band", "carriage", "bulwark_in", "env_a", "env_b" };
        // Of those, the wooden ones, tinted relative to the average plank colour
        static readonly string[] WoodKeys = { "hull_band", "carriage", "bulwark_in", "rail", "hull_dark" };
        static readonly Color WoodAvg = new Color(0.36f, 0.27f, 0.165f); // ~average plank albedo - pieces tint relative to it

        void Apply(string key)
        {
            // Recorded first, so a key that fails to resolve is not retried every poll.
            m_applied = key;

            // Collect from the entire body, at any depth, by renderer name
            if (m_targets == null)
            {
                List<Renderer> found = new List<Renderer>();
                foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
                    if (r is MeshRenderer && System.Array.IndexOf(Keys, r.gameObject.name) >= 0) found.Add(r);
                m_targets = found.ToArray();
            }
            bool known = ArmorPaint.TryGetColor(key, out Color c);
            // One MaterialPropertyBlock per pass, reused for every renderer
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            foreach (Renderer r in m_targets)
            {
                if (r == null) continue;
                // Clearing the block also drops any other property overrides on that renderer.
                if (!known) r.SetPropertyBlock(null); // revert
                else
                {
                    Color tint = c;
                    // Relative tint: a paint equal to WoodAvg gives 0.55 per channel, so the plank
                    // texture is darkened rather than flattened to one colour.
                    if (System.Array.IndexOf(WoodKeys, r.gameObject.name) >= 0)
                        tint = new Color(
                            Mathf.Clamp(c.r / WoodAvg.r * 0.55f, 0f, 2.5f),
                            Mathf.Clamp(c.g / WoodAvg.g * 0.55f, 0f, 2.5f),
                            Mathf.Clamp(c.b / WoodAvg.b * 0.55f, 0f, 2.5f));
                    // Existing block values are read first so other properties on the renderer are
                    // kept.
                    r.GetPropertyBlock(block);
                    block.SetColor("_Color", tint);
                    r.SetPropertyBlock(block);
                }
            }
        }
    }

    // Using a paint item while hovering a vehicle paints the vehicle and consumes one paint;
    // anything else falls through to the normal item use.
    [HarmonyPatch(typeof(Player), "ConsumeItem")]
    [HarmonyPriority(Priority.High)]
    public static class VehiclePaintUsePatch
    {
        static readonly AccessTools.FieldRef<Player, GameObject> Hovering = AccessTools.FieldRefAccess<Player, GameObject>("m_hovering");

        /// <summary>
        /// High priority so this runs before other prefixes and can take over the item use.
        /// </summary>
        static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            if (item == null || item.m_shared == null || !item.m_shared.m_name.StartsWith("$item_oblefen_paint_")) return true;
            GameObject hover = Hovering(__instance);
            VehiclePaint vp = hover ? hover.GetComponentInParent<VehiclePaint>() : null;
            if (vp == null) return true; // not a vehicle: normal item use
            // The paint key is the item token with the prefix removed.
            string key = item.m_shared.m_name.Substring("$item_oblefen_paint_".Length);
            vp.Set(key);
            __instance.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_paint_vehicle") + " " + Localization.instance.Localize(item.m_shared.m_name));
            // Exactly one paint is used per application, whether or not the key is known.
            __instance.GetInventory().RemoveOneItem(item);
            __result = true;
            return false;
        }
    }
}
