/*
 * Registers one consumable paint can per chapter colour and tints a player's armor renderers in a
 * chosen colour. Create clones a base item prefab once per preset and names each item with the
 * token prefix plus the chapter key. The use patch strips that prefix back off to get the key.
 * TryGetColor maps the key to a colour, and Apply pushes that colour onto renderers through a
 * property block.
 */
using HarmonyLib;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Astartes armor paint cans — one item per chapter palette. Use one from the
    /// inventory and your marine's armor is repainted in that chapter's livery.
    /// The chosen chapter is stored in customData + a ZDO key, so it
    /// persists on the character and syncs to other players (observer sync re-applies).
    /// </summary>
    public static class ArmorPaint
    {
        public struct Preset { public string key; public Color color; public Preset(string k, Color c) { key = k; color = c; } }

        /// <summary>
        /// Order matters: the sync component falls back to the first entry's colour when a stored
        /// key matches no preset, the empty key included.
        /// </summary>
        public static readonly Preset[] Presets = new Preset[]
        {
            new Preset("ultramarines",   new Color(0.13f, 0.22f, 0.62f)),
            new Preset("bloodangels",    new Color(0.70f, 0.08f, 0.08f)),
            new Preset("darkangels",     new Color(0.05f, 0.25f, 0.12f)),
            new Preset("imperialfists",  new Color(0.92f, 0.72f, 0.10f)),
            new Preset("blacktemplars",  new Color(0.08f, 0.08f, 0.09f)),
            new Preset("spacewolves",    new Color(0.45f, 0.58f, 0.68f)),
            new Preset("whitescars",     new Color(0.88f, 0.88f, 0.84f)),
            new Preset("salamanders",    new Color(0.10f, 0.55f, 0.25f)),
            new Preset("ironhands",      new Color(0.30f, 0.30f, 0.33f)),
        };

        /// <summary>
        /// Serves as both the player's customData key and the ZDO key, so the local and networked
        /// values share one name.
        /// </summary>
        public const string DataKey = "oblefen_astartes_paint";
        public const string Prefix = "OBLEFEN_Paint_";
        /// <summary>
        /// The use patch matches item names against this same literal, so a change here must be
        /// mirrored there.
        /// </summary>
        public const string TokenPrefix = "$item_oblefen_paint_";

        /// <summary>Registers one paint can per chapter.</summary>
        public static void Create(ManualLogSource log)
        {
            // Every can is cloned from this prefab, so without it nothing is registered.
            if (PrefabManager.Instance.GetPrefab("MeadTasty") == null)
            {
                log.LogWarning("Paint cans not registered (MeadTasty missing).");
                return;
            }
            foreach (var p in Presets)
            {
                string key = p.key; Color color = p.color;
                string name = Prefix + key;
                // Name becomes the shared item name, e.g. "$item_oblefen_paint_bloodangels", and
                // the use patch reads the key back from it.
                var cfg = new ItemConfig
                {
                    Name = TokenPrefix + key,
                    Description = "$item_oblefen_paint_desc",
                    Amount = 1,
                    CraftingStation = CraftingStations.Workbench,
                    Icons = new[] { MakeIcon(color) },
                    Requirements = new[] { new RequirementConfig("Resin", 2, 0, true), new RequirementConfig("Coal", 1, 0, true) },
                };
                var item = new CustomItem(name, "MeadTasty", cfg);
                var shared = item.ItemDrop.m_itemData.m_shared;
                // Zeroing the cloned item's food values and status effect means using a can gives
                // no food or effect of its own.
                shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                shared.m_consumeStatusEffect = null; shared.m_food = 0f; shared.m_foodStamina = 0f;
                shared.m_foodRegen = 0f; shared.m_foodBurnTime = 0f; shared.m_foodEitr = 0f;
                shared.m_maxStackSize = 1; shared.m_weight = 0.5f;
                ItemManager.Instance.AddItem(item);
            }
            log.LogInfo("Astartes paint cans registered (" + Presets.Length + ").");
        }

        private static Sprite MakeIcon(Color c)
        {
            var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false) { hideFlags = HideFlags.DontUnloadUnusedAsset };
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // Draws a 3-pixel dark frame and a grey lid band on interior rows 23 to 28.
                    // Those rows are the top, since texture row 0 is the bottom. For example,
                    // pixel (10,25) is lid grey, while pixel (10,10) takes the chapter colour.
                    bool border = x < 3 || y < 3 || x >= 29 || y >= 29;
                    bool lid = y >= 23 && !border;
                    tex.SetPixel(x, y, border ? new Color(0.12f, 0.10f, 0.08f) : (lid ? new Color(0.55f, 0.52f, 0.48f) : c));
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        }

        public static bool TryGetColor(string key, out Color color)
        {
            // Exact, case-sensitive linear match; on a miss it returns false with white.
            foreach (var p in Presets) if (p.key == key) { color = p.color; return true; }
            color = Color.white; return false;
        }

        /// <summary>Repaints the armor segments of a player in the chosen livery.</summary>
        public static void Apply(Player player, Color color)
        {
            // One block is reused for every renderer. GetPropertyBlock refills it from each
            // renderer first, so that renderer's other overrides survive and only _Color changes.
            var mpb = new MaterialPropertyBlock();
            foreach (var t in player.GetComponentsInChildren<ArmorPaintTarget>(true))
            {
                if (!t.Paintable) continue;
                foreach (var r in t.GetComponentsInChildren<Renderer>(true))
                {
                    if (r is ParticleSystemRenderer) continue;
                    // Among the mesh renderers only the flat-colour "ultra" pads take the livery
                    // colour; other mesh segments keep their original materials.
                    if (r is MeshRenderer && r.gameObject.name != "ultra") continue;
                    r.GetPropertyBlock(mpb);
                    mpb.SetColor("_Color", color);
                    r.SetPropertyBlock(mpb);
                }
            }
        }
    }
}
