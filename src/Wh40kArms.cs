using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// The black forge arms: chainsword, chain axe, power fist, storm shield and relic storm
    /// shield, each a vanilla Ashlands item with its own model and stats, and the two energy
    /// layers a raised storm shield keeps up. Their rules live in Shockwaves.cs and HoldCombat.cs.
    /// </summary>
    public static class Wh40kArms
    {
        private const string ChainSwordToken = "$item_oblefen_chainsword";
        private const string ChainAxeToken = "$item_oblefen_chainaxe";
        private const string PowerFistToken = "$item_oblefen_powerfist";
        private const string StormToken = "$item_oblefen_stormshield";
        private const string RelicToken = "$item_oblefen_stormshield_relic";
        private const string ShieldBase = "ShieldFlametalTower";

        public static int StormLayerHash;
        public static int RelicLayerHash;

        /// <summary>The black metal atgeir's spin; null when that atgeir is missing.</summary>
        public static EffectList SpinFx;

        /// <summary>Weapons with hold attacks of their own (HoldCombat), which the Custodes charge leaves alone.</summary>
        public static readonly HashSet<string> NoChargeWeapons = new HashSet<string> { ChainSwordToken, ChainAxeToken, PowerFistToken };

        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> LeftItem =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem");

        /// <summary>The models on the two shield prefabs; a re-equip instantiates them with the current placement.</summary>
        private static readonly List<Transform> s_shieldModels = new List<Transform>();

        public static void Create(ManualLogSource log)
        {
            StormLayerHash = Layer("OBLEFEN_StormLayer", "$oblefen_storm_layer", CorvettePlugin.StormShieldLayerAbsorb.Value);
            RelicLayerHash = Layer("OBLEFEN_RelicLayer", "$oblefen_relic_layer", CorvettePlugin.RelicShieldLayerAbsorb.Value);
            // Without the layers the shields still block; StormShieldState skips a zero hash.
            if (StormLayerHash == 0) log.LogWarning("Staff of Protection shield effect not found; storm shields have no energy layer.");

            GameObject atgeir = PrefabManager.Instance.GetPrefab("AtgeirBlackmetal");
            ItemDrop atgeirDrop = atgeir ? atgeir.GetComponent<ItemDrop>() : null;
            Attack spin = atgeirDrop ? atgeirDrop.m_itemData.m_shared.m_secondaryAttack : null;
            if (spin != null && spin.m_triggerEffect != null && spin.m_triggerEffect.HasEffects()) SpinFx = spin.m_triggerEffect;

            int count = 0;
            // Chainsword: slash x1.2, swings cost 20% less stamina.
            CustomItem item = Item(log, "OBLEFEN_ChainSword", "SwordNiedhogg", ChainSwordToken, "chainsword", out _, new[]
            {
                new RequirementConfig("FlametalNew", 20, 5, true),
                new RequirementConfig("BlackMetal", 10, 3, true),
                new RequirementConfig("SurtlingCore", 4, 1, true),
            });
            if (item != null)
            {
                ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
                sd.m_damages.m_slash *= 1.2f;
                sd.m_attack.m_attackStamina *= 0.8f;
                sd.m_secondaryAttack.m_attackStamina *= 0.8f;
                Add(item, ref count);
            }

            // Chain axe: slash x1.3, chop x2; the one-swing felling and Rend are patches.
            item = Item(log, "OBLEFEN_ChainAxe", "AxeJotunBane", ChainAxeToken, "chainaxe", out _, new[]
            {
                new RequirementConfig("FlametalNew", 20, 5, true),
                new RequirementConfig("BlackMetal", 10, 3, true),
                new RequirementConfig("SurtlingCore", 4, 1, true),
            });
            if (item != null)
            {
                ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
                sd.m_damages.m_slash *= 1.3f;
                sd.m_damages.m_chop *= 2f;
                Add(item, ref count);
            }

            // Power fist: blunt and lightning from the settings, mines like a pickaxe, triple
            // knockback, -25% move speed. Damage does not rise with quality.
            item = Item(log, "OBLEFEN_PowerFist", "FistFenrirClaw", PowerFistToken, "powerfist", out _, new[]
            {
                new RequirementConfig("FlametalNew", 25, 6, true),
                new RequirementConfig("BlackMetal", 10, 3, true),
                new RequirementConfig("SurtlingCore", 6, 2, true),
            });
            if (item != null)
            {
                ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
                float blunt = CorvettePlugin.PowerFistBlunt.Value;
                sd.m_damages = new HitData.DamageTypes { m_blunt = blunt, m_lightning = CorvettePlugin.PowerFistLightning.Value, m_pickaxe = blunt };
                sd.m_damagesPerLevel = default(HitData.DamageTypes);
                sd.m_toolTier = 4;
                sd.m_attackForce *= 3f;
                sd.m_movementModifier = -0.25f;
                Add(item, ref count);
            }

            // Storm shield: the tower shield at x1.5 block power with half its movement penalty.
            item = Item(log, "OBLEFEN_StormShield", ShieldBase, StormToken, "stormshield", out Transform model, new[]
            {
                new RequirementConfig("FlametalNew", 30, 8, true),
                new RequirementConfig("BlackMetal", 15, 4, true),
                new RequirementConfig("Eitr", 10, 3, true),
            });
            if (item != null)
            {
                Shield(item.ItemDrop.m_itemData.m_shared, 1.5f, model);
                Add(item, ref count);
            }

            // Relic storm shield: the storm shield at x1.2, made from one.
            item = Item(log, "OBLEFEN_StormShieldRelic", ShieldBase, RelicToken, "stormshield_relic", out model, new[]
            {
                new RequirementConfig("OBLEFEN_StormShield", 1, 0, true),
                new RequirementConfig("Gold", 20, 5, true),
                new RequirementConfig("FlametalNew", 20, 5, true),
                new RequirementConfig("Eitr", 20, 5, true),
                new RequirementConfig("TrophyFader", 1, 0, true),
            });
            if (item != null)
            {
                Shield(item.ItemDrop.m_itemData.m_shared, 1.5f * 1.2f, model);
                Add(item, ref count);
            }

            PlaceShields();
            CorvettePlugin.StormShieldRotation.SettingChanged += (s, e) => PlaceShields();
            CorvettePlugin.StormShieldOffset.SettingChanged += (s, e) => PlaceShields();
            log.LogInfo("Wh40k arms registered (" + count + " of 5).");
        }

        /// <summary>
        /// Clones the base item for the black forge and swaps its look for the named model, set
        /// where the base's own model sat. Null when the base item is missing.
        /// </summary>
        private static CustomItem Item(ManualLogSource log, string name, string baseName, string token, string mesh,
            out Transform model, RequirementConfig[] requirements)
        {
            model = null;
            if (PrefabManager.Instance.GetPrefab(baseName) == null)
            {
                log.LogWarning(name + " not registered (" + baseName + " missing).");
                return null;
            }
            GameObject iconRoot = new GameObject(name + "Icon");
            MeshLib.Build(mesh, iconRoot.transform, 0, mesh);
            Sprite icon = CorvettePlugin.RenderIconStatic(iconRoot);
            Object.DestroyImmediate(iconRoot);

            CustomItem item = new CustomItem(name, baseName, new ItemConfig
            {
                Name = token,
                Description = token + "_desc",
                Amount = 1,
                CraftingStation = CraftingStations.BlackForge,
                Icons = icon != null ? new[] { icon } : null,
                Requirements = requirements
            });
            Transform attach = item.ItemDrop.transform.Find("attach");
            if (attach != null)
            {
                // The new model takes the vanilla model's place (the tower shield's for the
                // shields); the vanilla renderers are hidden, not destroyed.
                MeshRenderer vanilla = attach.GetComponentInChildren<MeshRenderer>(true);
                GameObject align = new GameObject("OBLEFEN_Align");
                align.transform.SetParent(attach, false);
                if (vanilla != null)
                {
                    align.transform.position = vanilla.transform.position;
                    align.transform.rotation = vanilla.transform.rotation;
                }
                foreach (MeshRenderer mr in attach.GetComponentsInChildren<MeshRenderer>(true)) mr.enabled = false;
                model = MeshLib.Build(mesh, align.transform, item.ItemDrop.gameObject.layer, mesh).transform;
            }
            return item;
        }

        private static void Add(CustomItem item, ref int count)
        {
            ItemManager.Instance.AddItem(item);
            count++;
        }

        private static void Shield(ItemDrop.ItemData.SharedData sd, float blockMult, Transform model)
        {
            sd.m_blockPower *= blockMult;
            sd.m_movementModifier *= 0.5f;
            if (model != null) s_shieldModels.Add(model);
        }

        /// <summary>StormShieldRotation and StormShieldOffset on top of the alignment to the tower shield.</summary>
        private static void PlaceShields()
        {
            Vector3 rot = CorvettePlugin.StormShieldRotation.Value;
            foreach (Transform model in s_shieldModels)
            {
                if (model == null) continue;
                model.localPosition = CorvettePlugin.StormShieldOffset.Value;
                model.localRotation = Quaternion.Euler(rot.x, rot.y, rot.z);
            }
        }

        /// <summary>A copy of the Staff of Protection's shield holding the given pool until it breaks; 0 when missing.</summary>
        internal static int Layer(string name, string token, float absorb)
        {
            GameObject staff = PrefabManager.Instance.GetPrefab("StaffShield");
            ItemDrop drop = staff ? staff.GetComponent<ItemDrop>() : null;
            SE_Shield source = drop ? drop.m_itemData.m_shared.m_attackStatusEffect as SE_Shield : null;
            if (source == null) return 0;
            SE_Shield layer = Object.Instantiate(source);
            layer.name = name;
            layer.m_name = token;
            layer.m_tooltip = token + "_desc";
            layer.m_ttl = 0f;
            layer.m_ttlPerItemLevel = 0;
            layer.m_absorbDamage = absorb;
            layer.m_absorbDamagePerSkillLevel = 0f;
            layer.m_absorbDamageWorldLevel = 0f;
            layer.m_levelUpSkillOnBreak = Skills.SkillType.None;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(layer, false));
            return layer.NameHash();
        }

        public static bool IsStormShield(ItemDrop.ItemData item)
        {
            return item != null && (item.m_shared.m_name == StormToken || item.m_shared.m_name == RelicToken);
        }

        public static bool IsRelic(ItemDrop.ItemData item)
        {
            return item != null && item.m_shared.m_name == RelicToken;
        }

        /// <summary>What the humanoid blocks with: the left-hand item, else the weapon.</summary>
        public static ItemDrop.ItemData Blocker(Humanoid h)
        {
            return LeftItem(h) ?? h.GetCurrentWeapon();
        }

        public static bool RaisedStormShield(Character c, out bool relic)
        {
            relic = false;
            Humanoid h = c as Humanoid;
            if (h == null || !h.IsBlocking()) return false;
            ItemDrop.ItemData shield = Blocker(h);
            if (!IsStormShield(shield)) return false;
            relic = IsRelic(shield);
            return true;
        }

        /// <summary>Whether the local player's current weapon has this name token.</summary>
        public static bool LocalHolds(string token)
        {
            Player p = Player.m_localPlayer;
            ItemDrop.ItemData w = p ? p.GetCurrentWeapon() : null;
            return w != null && w.m_shared.m_name == token;
        }
    }
}
