/*
 * Registers a three-piece armor set that shares one set bonus, plus a pool of boosted boss armor
 * and weapons, and later hands that loot out as rewards. CreateAstartes builds the set status
 * effect and passes a spec to CreateArmorSet. CreateArmorSet clones the Flametal helmet, chest and
 * legs, hangs built meshes on rig joints, recolours them, tags paint targets and scales their
 * armor through Setup. CreateBossLoot clones the listed boss prefabs once per boost or weapon
 * effect and records the new names in s_bossArmor and s_bossWeapon. GiveBossReward then picks from
 * those and GiveNamed puts a tagged copy into the player's inventory, so the names built at
 * registration and at reward time must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        private void CreateAstartes()
        {
            // The speed modifier comes from a percentage setting, so AstartesSpeed 10 gives 0.1.
            // The negative fall-damage and block-stamina values cut those costs by 75% and 25%.
            SE_Stats set = ScriptableObject.CreateInstance<SE_Stats>();
            set.name = "OBLEFEN_AstartesSet";
            set.m_name = "$oblefen_astartes_set";
            set.m_tooltip = "$oblefen_astartes_set_desc";
            set.m_speedModifier = AstartesSpeed.Value / 100f;
            set.m_healthRegenMultiplier = 1.5f;
            set.m_staminaRegenMultiplier = 1.25f;
            set.m_addMaxCarryWeight = 150f;
            set.m_fallDamageModifier = -0.75f;
            set.m_blockStaminaUseModifier = -0.25f;
            set.m_mods = new List<HitData.DamageModPair>
            {
                new HitData.DamageModPair { m_type = HitData.DamageType.Poison, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Fire, m_modifier = HitData.DamageModifier.Resistant },
            };
            // The effect is registered and its hash stored before any piece is built, so the three
            // pieces can reference it through the spec.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(set, false));
            Astartes.SetHash = set.NameHash();

            // Each piece consumes its own Flametal counterpart as the first requirement, at amount
            // 1 with nothing added per level, plus scaled Flametal, ceramic and surtling costs.
            CreateArmorSet(new ArmorSetSpec
            {
                Key = "astartes",
                HelmetName = AstartesHelmetName,
                ChestName = AstartesChestName,
                LegsName = AstartesLegsName,
                SetName = AstartesSetName,
                Mesh = "astartes",
                Tint = AstartesBlue,
                ArmorMult = AstartesArmor.Value,
                Set = set,
                Paintable = true,
                HelmetReq = new[] { new RequirementConfig("HelmetFlametal", 1, 0, true), new RequirementConfig("FlametalNew", 15, 5, true), new RequirementConfig("CeramicPlate", 10, 5, true), new RequirementConfig("SurtlingCore", 5, 2, true) },
                ChestReq = new[] { new RequirementConfig("ArmorFlametalChest", 1, 0, true), new RequirementConfig("FlametalNew", 25, 8, true), new RequirementConfig("CeramicPlate", 15, 5, true), new RequirementConfig("SurtlingCore", 8, 3, true) },
                LegsReq = new[] { new RequirementConfig("ArmorFlametalLegs", 1, 0, true), new RequirementConfig("FlametalNew", 20, 6, true), new RequirementConfig("CeramicPlate", 12, 4, true), new RequirementConfig("SurtlingCore", 6, 2, true) },
            });
        }

        private void CreateArmorSet(ArmorSetSpec s)
        {
            // All three Flametal prefabs are the clone sources, so if any is missing the whole set
            // is skipped and no piece is registered, although the set effect registered by the
            // caller remains.
            if (PrefabManager.Instance.GetPrefab("HelmetFlametal") == null ||
                PrefabManager.Instance.GetPrefab("ArmorFlametalChest") == null ||
                PrefabManager.Instance.GetPrefab("ArmorFlametalLegs") == null)
            {
                Logger.LogWarning("Flametal armor not found; " + s.Key + " armor skipped.");
                return;
            }
            StatusEffect set = s.Set;
            float mult = s.ArmorMult;

            // This check runs before any item is created, so a failure here also leaves no partial
            // set.
            if (!Rig.Init())
            {
                Logger.LogWarning("Player rig not found; " + s.Key + " armor skipped.");
                return;
            }

            CustomItem helmet = new CustomItem(s.HelmetName, "HelmetFlametal", new ItemConfig
            {
                Name = "$item_oblefen_" + s.Key + "_helmet",
                Description = "$item_oblefen_" + s.Key + "_helmet_desc",
                CraftingStation = CraftingStations.BlackForge,
                Requirements = s.HelmetReq,
            });
            GameObject helmetPrefab = helmet.ItemDrop.gameObject;
            // The cloned helmet reuses its existing "attach" child or gets a new one, and that
            // child is emptied so that only the built mesh remains under it.
            Transform attach = helmetPrefab.transform.Find("attach");
            if (attach == null)
            {
                attach = new GameObject("attach").transform;
                attach.SetParent(helmetPrefab.transform, false);
            }
            foreach (Transform child in Children(attach))
            {
                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
            GameObject helmetMesh = MeshLib.Build(s.Mesh + "_helmet", attach, helmetPrefab.layer, "helmet");
            // Place on the head bone with the configured offset and rotation
            Rig.Place(helmetMesh, "Head", Rig.Joint("Head") + AstartesHelmetOffset.Value, Quaternion.Euler(AstartesHelmetRotation.Value));
            helmetMesh.AddComponent<AstartesHelmetAligner>();
            // Non-paintable sets have their "ultra" surfaces recoloured now. Paintable sets keep
            // them and only carry the tint as the paint target's base colour through MarkPaint.
            if (!s.Paintable)
            {
                TintUltra(helmetPrefab, s.Tint);
            }
            MarkPaint(helmetPrefab, s);
            Setup(helmet, mult, set, s.SetName);
            ItemManager.Instance.AddItem(helmet);

            // Chest: full body - pauldrons follow the shoulder joints, limbs the arm joints
            CustomItem chest = new CustomItem(s.ChestName, "ArmorFlametalChest", new ItemConfig
            {
                Name = "$item_oblefen_" + s.Key + "_chest",
                Description = "$item_oblefen_" + s.Key + "_chest_desc",
                CraftingStation = CraftingStations.BlackForge,
                Requirements = s.ChestReq,
            });
            GameObject chestPrefab = chest.ItemDrop.gameObject;
            // TintAll runs before any mesh is attached, so it recolours only the cloned Flametal
            // visuals. The meshes added below are reached only by TintUltra, and only for
            // non-paintable sets.
            TintAll(chestPrefab, s.Tint);
            // The chest mesh hangs on a root named after JumpPackJoint, offset from that joint by
            // the configured vector.
            Rig.Place(Attach(chestPrefab, JumpPackJoint, s.Mesh + "_chest", "chest"), JumpPackJoint, Rig.Joint(JumpPackJoint) + AstartesChestOffset.Value, Quaternion.Euler(AstartesChestRotation.Value));
            foreach (string side in new[] { "Left", "Right" })
            {
                // ox mirrors the left side. With a pauldron offset of (0.2, 0.1, 0) and scale 1.2,
                // the left pauldron sits at joint plus (-0.2, 0.1, 0) with scale (-1.2, 1.2, 1.2),
                // and the negative x scale flips the mesh.
                float ox = side == "Left" ? -1f : 1f;
                Vector3 mirror = new Vector3(ox, 1f, 1f);
                string shoulder = side + "Arm";
                string arm = side + "ForeArm";
                string wrist = side + "Hand";

                Vector3 po = AstartesPauldronOffset.Value;
                GameObject pauldron = Attach(chestPrefab, shoulder, s.Mesh + "_pauldron", "pauldron");
                Rig.Place(pauldron, shoulder, Rig.Joint(shoulder) + new Vector3(po.x * ox, po.y, po.z), Quaternion.identity);
                pauldron.transform.localScale = mirror * AstartesPauldronScale.Value;
                // With limbs off the chest carries only the torso mesh and both pauldrons.
                if (AstartesLimbs.Value)
                {
                    GameObject upperArm = Attach(chestPrefab, shoulder, "astartes_upperarm", "upperarm");
                    // The configured arm rotation is applied after the rotation Rig.Along returns,
                    // and both segments share the same setting.
                    Rig.Place(upperArm, shoulder, Rig.Joint(shoulder), Rig.Along(shoulder, arm) * Quaternion.Euler(AstartesArmRotation.Value));
                    upperArm.transform.localScale = mirror;

                    GameObject forearm = Attach(chestPrefab, arm, "astartes_forearm", "forearm");
                    Rig.Place(forearm, arm, Rig.Joint(arm), Rig.Along(arm, wrist) * Quaternion.Euler(AstartesArmRotation.Value));
                    forearm.transform.localScale = mirror;
                }
            }
            if (!s.Paintable)
            {
                TintUltra(chestPrefab, s.Tint);
            }
            MarkPaint(chestPrefab, s);
            Setup(chest, mult, set, s.SetName);
            ItemManager.Instance.AddItem(chest);

            // Legs: thigh, shin and boot on the leg joints
            CustomItem legs = new CustomItem(s.LegsName, "ArmorFlametalLegs", new ItemConfig
            {
                Name = "$item_oblefen_" + s.Key + "_legs",
                Description = "$item_oblefen_" + s.Key + "_legs_desc",
                CraftingStation = CraftingStations.BlackForge,
                Requirements = s.LegsReq,
            });
            GameObject legsPrefab = legs.ItemDrop.gameObject;
            TintAll(legsPrefab, s.Tint);
            // With limbs off the legs piece gets no new meshes and shows only its tinted cloned
            // visuals.
            if (AstartesLimbs.Value)
            {
                foreach (string side in new[] { "Left", "Right" })
                {
                    Vector3 mirror = new Vector3(side == "Left" ? -1f : 1f, 1f, 1f);
                    string thigh = side + "UpLeg";
                    string shin = side + "Leg";
                    string foot = side + "Foot";

                    GameObject upperLeg = Attach(legsPrefab, thigh, "astartes_thigh", "thigh");
                    Rig.Place(upperLeg, thigh, Rig.Joint(thigh), Rig.Along(thigh, shin) * Quaternion.Euler(AstartesLegRotation.Value));
                    upperLeg.transform.localScale = mirror;

                    GameObject lowerLeg = Attach(legsPrefab, shin, "astartes_shin", "shin");
                    Rig.Place(lowerLeg, shin, Rig.Joint(shin), Rig.Along(shin, foot) * Quaternion.Euler(AstartesLegRotation.Value));
                    lowerLeg.transform.localScale = mirror;

                    GameObject boot = Attach(legsPrefab, foot, "astartes_boot", "boot");
                    // The boot uses only the configured rotation and is not aligned along a bone
                    // pair.
                    Rig.Place(boot, foot, Rig.Joint(foot), Quaternion.Euler(AstartesBootRotation.Value));
                    boot.transform.localScale = mirror;
                }
            }
            if (!s.Paintable)
            {
                TintUltra(legsPrefab, s.Tint);
            }
            MarkPaint(legsPrefab, s);
            Setup(legs, mult, set, s.SetName);
            ItemManager.Instance.AddItem(legs);

            // With mult 1.5 the message reads "astartes armor registered (armor x1.50)."
            Logger.LogInfo(string.Format("{0} armor registered (armor x{1:F2}).", s.Key, mult));
        }

        // Marks the piece's attach roots as paint targets with the set's key and base colour.
        private static void MarkPaint(GameObject prefab, ArmorSetSpec s)
        {
            // Only direct children are checked. Both "attach" and each "attach_<bone>" root match
            // the prefix, and an existing paint component is reused instead of duplicated.
            foreach (Transform child in prefab.transform)
            {
                if (!child.name.StartsWith("attach"))
                {
                    continue;
                }
                ArmorPaintTarget target = child.gameObject.GetComponent<ArmorPaintTarget>() ?? child.gameObject.AddComponent<ArmorPaintTarget>();
                target.Key = s.Key;
                target.Paintable = s.Paintable;
                target.BaseColor = s.Tint;
            }
        }

        /// <summary>
        /// Armor and per-level armor scale by the same factor, so 28 base armor with mult 1.5
        /// becomes 42. A set size of 3 means all three pieces, which share this set name and
        /// effect, must be worn to activate it.
        /// </summary>
        private static void Setup(CustomItem item, float mult, StatusEffect set, string setName)
        {
            ItemDrop.ItemData.SharedData data = item.ItemDrop.m_itemData.m_shared;
            data.m_armor *= mult;
            data.m_armorPerLevel *= mult;
            data.m_setName = setName;
            data.m_setSize = 3;
            data.m_setStatusEffect = set;
        }

        // Builds the mesh under a new, inactive attach root named after the bone it wears.
        private static GameObject Attach(GameObject prefab, string bone, string mesh, string objectName)
        {
            // The root takes the prefab's layer and is parented without keeping world position, so
            // the mesh sits in the prefab's local space.
            GameObject root = new GameObject("attach_" + bone) { layer = prefab.layer };
            root.transform.SetParent(prefab.transform, false);
            GameObject go = MeshLib.Build(mesh, root.transform, prefab.layer, objectName);
            // The root is deactivated after the mesh is built, so the piece is hidden until
            // something activates that root.
            root.SetActive(false);
            return go;
        }

        // Recolours the surfaces named "ultra", sharing one tinted material per colour.
        private static void TintUltra(GameObject go, Color color)
        {
            // Inactive children are included. Renderers not named "ultra", or with no material,
            // are left untouched.
            foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (mr.gameObject.name != "ultra" || mr.sharedMaterial == null)
                {
                    continue;
                }
                // The cache is keyed only by colour, so the first "ultra" material seen for a
                // colour becomes the template for every later renderer tinted with that colour,
                // even one whose own material differed.
                if (!s_ultraTints.TryGetValue(color, out Material tinted))
                {
                    tinted = new Material(mr.sharedMaterial) { hideFlags = HideFlags.DontUnloadUnusedAsset };
                    if (tinted.HasProperty("_Color"))
                    {
                        tinted.SetColor("_Color", color);
                    }
                    s_ultraTints[color] = tinted;
                }
                mr.sharedMaterial = tinted;
            }
        }

        private static void TintAll(GameObject go, Color color)
        {
            // Particle renderers keep their materials. Every other material slot gets its own
            // fresh tinted copy, with no sharing between renderers.
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is ParticleSystemRenderer)
                {
                    continue;
                }
                Material[] mats = renderer.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i] == null)
                    {
                        continue;
                    }
                    Material tinted = new Material(mats[i]) { hideFlags = HideFlags.DontUnloadUnusedAsset };
                    if (tinted.HasProperty("_Color"))
                    {
                        tinted.SetColor("_Color", color);
                    }
                    mats[i] = tinted;
                }
                // The array read from sharedMaterials is a copy, so it has to be assigned back for
                // the new materials to apply.
                renderer.sharedMaterials = mats;
            }
        }

        private void CreateBossLoot()
        {
            // Builds one base effect per boost name. The per-item copies made below are cloned
            // from these.
            Dictionary<string, SE_Stats> boosts = new Dictionary<string, SE_Stats>();
            foreach (string boost in BossBoosts)
            {
                SE_Stats effect = ScriptableObject.CreateInstance<SE_Stats>();
                effect.name = "OBLEFEN_Boost_" + boost;
                effect.m_name = "$oblefen_boost_" + boost;
                effect.m_tooltip = "$oblefen_boost_" + boost + "_desc";
                // With BossGearBonus 20, bonus is 0.2. Vitality gives 1.2 health regen and 40
                // extra carry weight, stamina gives 1.2 stamina regen and 0.04 speed, power gives
                // a 1.2 damage multiplier, and skills add 10 levels.
                float bonus = BossGearBonus.Value / 100f;
                switch (boost)
                {
                    case "vitality":
                        effect.m_healthRegenMultiplier = 1f + bonus;
                        effect.m_addMaxCarryWeight = 100f * bonus * 2f;
                        break;
                    case "stamina":
                        effect.m_staminaRegenMultiplier = 1f + bonus;
                        effect.m_speedModifier = 0.1f * bonus * 2f;
                        break;
                    case "power":
                        effect.m_modifyAttackSkill = Skills.SkillType.All;
                        effect.m_damageModifier = 1f + bonus;
                        break;
                    case "skills":
                        effect.m_skillLevel = Skills.SkillType.All;
                        effect.m_skillLevelModifier = 50f * bonus;
                        break;
                    // Resist ignores the bonus and marks seven damage types Resistant. A boost
                    // name with no case gets an effect with only its name and tooltip.
                    case "resist":
                        foreach (HitData.DamageType type in new[] { HitData.DamageType.Blunt, HitData.DamageType.Slash, HitData.DamageType.Pierce, HitData.DamageType.Fire, HitData.DamageType.Frost, HitData.DamageType.Poison, HitData.DamageType.Lightning })
                        {
                            effect.m_mods.Add(new HitData.DamageModPair { m_type = type, m_modifier = HitData.DamageModifier.Resistant });
                        }
                        break;
                }
                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
                boosts[boost] = effect;
            }

            foreach (string[] set in BossSets)
            {
                foreach (string prefab in set)
                {
                    // Missing prefabs are skipped one by one, so a set can end up only partly
                    // registered.
                    if (PrefabManager.Instance.GetPrefab(prefab) == null)
                    {
                        continue;
                    }
                    foreach (string boost in BossBoosts)
                    {
                        // Names follow "OBLEFEN_Boss_<prefab>_<boost>", which GiveBossReward
                        // rebuilds when it grants armor.
                        string name = "OBLEFEN_Boss_" + prefab + "_" + boost;
                        string itemName = PrefabManager.Instance.GetPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
                        CustomItem custom = new CustomItem(name, prefab, new ItemConfig
                        {
                            Name = "$oblefen_boss_gear " + itemName,
                            Description = "$oblefen_boss_gear_desc",
                        });
                        ItemDrop.ItemData.SharedData data = custom.ItemDrop.m_itemData.m_shared;
                        // Each item gets its own copy of the boost so that every piece registers a
                        // separately named effect. The prefab suffix keeps the names unique, for
                        // example "OBLEFEN_Boost_power_" plus the prefab name.
                        SE_Stats effect = UnityEngine.Object.Instantiate(boosts[boost]);
                        effect.name = boosts[boost].name + "_" + prefab;
                        ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
                        data.m_equipStatusEffect = effect;
                        // Armor uses the same percentage as the boosts, so 20 gives a 1.2
                        // multiplier. Max quality 1 leaves the piece with no upgrade levels.
                        data.m_armor *= 1f + BossGearBonus.Value / 100f;
                        data.m_maxQuality = 1;
                        ItemManager.Instance.AddItem(custom);
                        s_bossArmor.Add(name);
                    }
                }
            }

            // Each weapon is registered once per entry in WeaponEffects, under the name
            // "OBLEFEN_Boss_<prefab>_<effect>".
            foreach (string prefab in BossWeapons)
            {
                if (PrefabManager.Instance.GetPrefab(prefab) == null)
                {
                    continue;
                }
                foreach (string effect in WeaponEffects)
                {
                    string name = "OBLEFEN_Boss_" + prefab + "_" + effect;
                    string itemName = PrefabManager.Instance.GetPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
                    CustomItem custom = new CustomItem(name, prefab, new ItemConfig
                    {
                        Name = "$oblefen_boss_gear " + itemName,
                        Description = "$oblefen_boss_weapon_desc",
                    });
                    ItemDrop.ItemData.SharedData data = custom.ItemDrop.m_itemData.m_shared;
                    data.m_damages.Modify(1f + BossGearBonus.Value / 100f);
                    data.m_damagesPerLevel.Modify(1f + BossGearBonus.Value / 100f);
                    // The elemental bonus is 30% of the already-scaled total, so base 100 damage
                    // with a 20% bonus becomes 120 and Burning adds 36 fire. Per-level damage gets
                    // no elemental share.
                    float totalDamage = data.m_damages.GetTotalDamage();
                    if (effect == "Burning")
                    {
                        data.m_damages.m_fire += totalDamage * 0.3f;
                    }
                    else if (effect == "Poison")
                    {
                        data.m_damages.m_poison += totalDamage * 0.3f;
                    }
                    else
                    {
                        // Any other effect name is looked up as a status effect prefab. If none is
                        // found, the weapon is still registered with only its scaled damage.
                        StatusEffect status = PrefabManager.Cache.GetPrefab<StatusEffect>(effect);
                        if (status != null)
                        {
                            data.m_attackStatusEffect = status;
                            data.m_attackStatusEffectChance = 0.5f;
                        }
                    }
                    ItemManager.Instance.AddItem(custom);
                    s_bossWeapon.Add(name);
                    SuperWeapons.Add(name);
                }
            }
            Logger.LogInfo(string.Format("Boss loot registered: {0} armor pieces, {1} weapons.", s_bossArmor.Count, s_bossWeapon.Count));
        }

        /// <summary>
        /// Lowercases without regard to the current culture.
        /// </summary>
        private static string Lower(string s)
        {
            return s.ToLowerInvariant();
        }

        // Grants a random boss armor set or weapon, tagged with the boss name.
        public static void GiveBossReward(Player player, string bossName)
        {
            // Armor is chosen when some armor exists and either no weapon exists or a 50% roll
            // passes. Otherwise a weapon is given if any exists, and with neither the player only
            // gets the message.
            System.Random rng = new System.Random();
            List<string> granted = new List<string>();
            if (s_bossArmor.Count > 0 && (s_bossWeapon.Count == 0 || rng.NextDouble() < 0.5))
            {
                // The set and boost are drawn from the source arrays, not from s_bossArmor. A
                // piece whose prefab was skipped at registration has no prefab, so GiveNamed
                // returns null for it and the null is dropped below.
                string[] set = BossSets[rng.Next(BossSets.Length)];
                string boost = BossBoosts[rng.Next(BossBoosts.Length)];
                foreach (string prefab in set)
                {
                    // This name must follow the same "OBLEFEN_Boss_<prefab>_<boost>" pattern used
                    // when the armour was registered, or the lookup returns nothing.
                    granted.Add(GiveNamed(player, "OBLEFEN_Boss_" + prefab + "_" + boost, bossName));
                }
            }
            else if (s_bossWeapon.Count > 0)
            {
                granted.Add(GiveNamed(player, s_bossWeapon[rng.Next(s_bossWeapon.Count)], bossName));
            }
            // Only granted item names remain, so the message lists exactly what was handed out and
            // can end with nothing after the reward text.
            granted.RemoveAll(string.IsNullOrEmpty);
            player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_quest_reward") + " " + string.Join(", ", granted.ToArray()));
        }

        private static string GiveNamed(Player player, string prefab, string bossName)
        {
            // The Unity object test also treats a destroyed object as missing. An absent prefab or
            // one without an ItemDrop yields null and nothing is granted.
            GameObject go = PrefabManager.Instance.GetPrefab(prefab);
            ItemDrop drop = go ? go.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                return null;
            }
            // A clone is given instead of the prefab's own data. It is reset to a single item at
            // quality 1 with full durability.
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_stack = 1;
            item.m_quality = 1;
            item.m_durability = item.GetMaxDurability();
            if (item.m_customData == null)
            {
                item.m_customData = new Dictionary<string, string>();
            }
            // The boss tag is stored in the item's custom data, created if it is absent.
            item.m_customData["oblefen_boss"] = bossName;
            if (!player.GetInventory().AddItem(item))
            {
                // When the inventory refuses the item, it is dropped as one unit one metre up and
                // one metre in front of the player.
                ItemDrop.DropItem(item, 1, player.transform.position + Vector3.up + player.transform.forward, Quaternion.identity);
            }
            // The returned text pairs the boss name with the localized item name for the reward
            // message.
            return bossName + " " + Localization.instance.Localize(item.m_shared.m_name);
        }
    }
}
