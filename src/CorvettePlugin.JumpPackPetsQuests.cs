/*
 * Registers custom content with the Jotunn managers: a back-worn jump pack cloned from a vanilla
 * item, a mooring post, the pet items and chaos altar, the bounty board with its quest tokens, and
 * the sea-threat config entries. The item and piece builders follow one pattern. They fetch or
 * create a prefab, strip the default renderers, mesh filters and colliders, build visuals with
 * MeshLib on the prefab's layer, and add game components. The result then goes to ItemManager or
 * PieceManager. Cloned items depend on their vanilla base prefab and are skipped when it is
 * missing, so one absent base does not stop the rest from registering.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace Corvette
{
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Jump pack: a back-worn item built on the feather cape, with its own
        /// status effect and a storage prefab.
        /// </summary>
        private void CreateJumpPack()
        {
            // The chain relies on Unity's bool conversion of objects, so a missing prefab or
            // component yields null instead of throwing. The base item's equip effect must be an
            // SE_Stats, because that is the template copied below.
            GameObject baseObj = PrefabManager.Instance.GetPrefab(JumpPackBase);
            ItemDrop baseDrop = baseObj ? baseObj.GetComponent<ItemDrop>() : null;
            SE_Stats baseEffect =
                baseDrop ? baseDrop.m_itemData.m_shared.m_equipStatusEffect as SE_Stats : null;
            // The method returns before anything is created, so a failed lookup leaves no
            // half-registered effect, container or item behind.
            if (baseDrop == null || baseEffect == null)
            {
                Logger.LogWarning("Jump pack not registered: feather cape or its effect not found.");
                return;
            }

            // The pack's effect: no cape jump bonus, extra carry weight, no fall damage.
            SE_Stats packEffect = Object.Instantiate(baseEffect);
            packEffect.name = JumpPackEffectName;
            packEffect.m_name = "$oblefen_jumppack_effect";
            packEffect.m_tooltip = "$oblefen_jumppack_effect_desc";
            packEffect.m_jumpModifier = Vector3.zero;
            // The carry bonus is copied from config once, at registration, so a later config
            // change has no effect until the next registration.
            packEffect.m_addMaxCarryWeight = JumpPackCarryWeight.Value;
            packEffect.m_fallDamageModifier = -1f;
            // The effect is registered here, before the item. The same instance is assigned as the
            // item's equip effect further down.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(packEffect, false));

            // Storage prefab for the pack: a non-persistent container.
            GameObject store = PrefabManager.Instance.CreateEmptyPrefab(JumpPackStoreName);
            foreach (Renderer r in store.GetComponents<Renderer>())
            {
                Object.DestroyImmediate(r);
            }
            foreach (MeshFilter mf in store.GetComponents<MeshFilter>())
            {
                Object.DestroyImmediate(mf);
            }
            foreach (Collider c in store.GetComponents<Collider>())
            {
                Object.DestroyImmediate(c);
            }
            // The null check covers a prefab without a ZNetView. When one is present, clearing
            // m_persistent stops its network object from being kept in the world save.
            ZNetView szn = store.GetComponent<ZNetView>();
            if (szn != null)
            {
                szn.m_persistent = false;
            }
            // An 8 by 8 grid gives 64 slots. Turning off the guard stone check means the container
            // does not ask for ward access.
            Container scont = store.AddComponent<Container>();
            scont.m_name = JumpPackToken;
            scont.m_width = 8;
            scont.m_height = 8;
            scont.m_checkGuardStone = false;
            PrefabManager.Instance.AddPrefab(store);

            // Icon shows the pack piece.
            GameObject iconBody = new GameObject("OBLEFEN_JumpPackIcon");
            MeshLib.Build("jumppack", iconBody.transform, 0, "pack");
            Sprite packIcon = RenderIcon(iconBody);
            Object.DestroyImmediate(iconBody);

            ItemConfig itemConfig = new ItemConfig();
            itemConfig.Name = JumpPackToken;
            itemConfig.Description = "$item_oblefen_jumppack_desc";
            itemConfig.Amount = 1;
            itemConfig.CraftingStation = CraftingStations.Workbench;
            // If RenderIcon returns null, Icons stays null instead of being an array that holds a
            // null sprite.
            itemConfig.Icons = packIcon ? new[] { packIcon } : null;
            // Each requirement adds nothing per upgrade level, which matches m_maxQuality of 1
            // below. The last argument makes the materials recoverable.
            itemConfig.Requirements = new[]
            {
                new RequirementConfig("FlametalNew", 10, 0, true),
                new RequirementConfig("Blackwood", 10, 0, true),
                new RequirementConfig("Iron", 20, 0, true),
                new RequirementConfig("SurtlingCore", 10, 0, true),
            };
            // The pack is cloned from the base item, so it starts with the base's item type and
            // child objects. The loop below removes the attach children it inherits.
            CustomItem item = new CustomItem(JumpPackName, JumpPackBase, itemConfig);

            GameObject packGo = item.ItemDrop.gameObject;

            // Remove the cape's attach children and build our own pack on a spine bone.
            foreach (Transform child in Children(packGo.transform))
            {
                // Only children whose names start with "attach" are removed. The dropped-item
                // model added later is not removed.
                if (child.name.StartsWith("attach"))
                {
                    Object.DestroyImmediate(child.gameObject);
                }
            }
            // The new attach child carries the pack mesh for the worn look. Its name ends in the
            // spine bone it targets.
            GameObject attach = new GameObject("attach_Spine2");
            attach.layer = packGo.layer;
            attach.transform.SetParent(packGo.transform, false);
            GameObject pack = MeshLib.Build("jumppack", attach.transform, packGo.layer, "pack");
            // Offset and rotation come from config and are read once here, so the worn placement
            // is fixed for this registration.
            pack.transform.localPosition = JumpPackOffset.Value;
            pack.transform.localRotation = Quaternion.Euler(JumpPackRotation.Value);
            // The paint target sits on the attach object, so it covers the worn mesh built under
            // it, with navy blue as the starting colour.
            ArmorPaintTarget paint = attach.AddComponent<ArmorPaintTarget>();
            paint.Key = "jumppack";
            paint.Paintable = true;
            paint.BaseColor = new Color(0.16f, 0.26f, 0.8f); // navy blue pack
            // The worn mesh is hidden on the item prefab itself. dropPack, parented directly to
            // packGo, stays the visible model of the dropped item.
            attach.SetActive(false);

            // Dropped item model.
            GameObject dropPack = MeshLib.Build("jumppack", packGo.transform, packGo.layer, "pack_drop");
            // The drop model is raised 0.35 units above the item's origin.
            dropPack.transform.localPosition = new Vector3(0f, 0.35f, 0f);

            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            // This replaces the inherited base effect with the copy made above, so equipping the
            // pack applies the carry bonus and fall rule instead.
            shared.m_equipStatusEffect = packEffect;
            // A movement modifier of 0 means no speed penalty. Max quality 1 rules out upgrades,
            // and with durability off the pack never wears down.
            shared.m_movementModifier = 0f;
            shared.m_maxQuality = 1;
            shared.m_useDurability = false;
            // Light armor; an existing fire modifier becomes resistant.
            shared.m_armor = 2f;
            // Only entries already of type Fire are rewritten to Resistant. If the inherited list
            // has no Fire entry, none is added, and other damage types keep their modifiers.
            for (int di = 0; di < shared.m_damageModifiers.Count; di++)
            {
                if (shared.m_damageModifiers[di].m_type == HitData.DamageType.Fire)
                {
                    shared.m_damageModifiers[di] =
                        new HitData.DamageModPair { m_type = HitData.DamageType.Fire, m_modifier = HitData.DamageModifier.Resistant };
                }
            }
            // Zero armour per level keeps armour at 2, matching the single quality level.
            shared.m_armorPerLevel = 0f;

            // AddItem comes last, after every prefab and shared-data edit above.
            ItemManager.Instance.AddItem(item);
            Logger.LogInfo("Jump pack registered.");
        }

        /// <summary>
        /// Builds a hammer-placed wooden piece that carries a MooringPost component, with
        /// collision, health and destruction handled by WearNTear.
        /// </summary>
        private void CreateMooringPost()
        {
            // Mooring post piece.
            GameObject prefab = PrefabManager.Instance.CreateEmptyPrefab(MooringPrefabName);
            foreach (Renderer r in prefab.GetComponents<Renderer>()) { Object.DestroyImmediate(r); }
            foreach (MeshFilter mf in prefab.GetComponents<MeshFilter>()) { Object.DestroyImmediate(mf); }
            foreach (Collider c in prefab.GetComponents<Collider>()) { Object.DestroyImmediate(c); }

            // The piece layer is set on the root and passed to MeshLib, so the built visual
            // children use the same layer.
            int pieceLayer = LayerMask.NameToLayer("piece");
            prefab.layer = pieceLayer;
            GameObject visual = MeshLib.Build("mooring", prefab.transform, pieceLayer, "visual");

            // A centre of 0.7 and a height of 1.4 put the box from y 0 to y 1.4, so the collider
            // starts at the prefab's base.
            BoxCollider bc = prefab.AddComponent<BoxCollider>();
            bc.center = new Vector3(0f, 0.7f, 0f);
            bc.size = new Vector3(0.4f, 1.4f, 0.4f);

            // Each of the new, worn and broken states points at the same visual, so damage does
            // not change how the post looks. m_supports false means the post gives no structural
            // support to pieces built on it.
            WearNTear wnt = prefab.AddComponent<WearNTear>();
            wnt.m_health = 500f;
            wnt.m_noRoofWear = false;
            wnt.m_noSupportWear = false;
            wnt.m_supports = false;
            wnt.m_new = visual;
            wnt.m_worn = visual;
            wnt.m_broken = visual;
            wnt.m_materialType = WearNTear.MaterialType.Wood;

            Piece piece = prefab.AddComponent<Piece>();
            piece.m_canBeRemoved = true;
            piece.m_groundPiece = false;
            piece.m_waterPiece = false;
            piece.m_noInWater = false;

            prefab.AddComponent<MooringPost>();

            // Recipe: Wood x10, Resin x4.
            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
            {
                Name = "$piece_oblefen_mooring",
                Description = "$piece_oblefen_mooring_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = CraftingStations.Workbench,
                Icon = RenderIcon(prefab),
                Requirements = BuildRequirements(new[] { "Wood", "Resin" }, new[] { 10, 4 }),
            }));

            Logger.LogInfo("Mooring post registered.");
        }

        /// <summary>
        /// Pet system: the chaos egg, the throwable soul core and the chaos altar.
        /// </summary>
        private void CreatePetSystem()
        {
            // Chaos egg: a single-stack, non-food variant of the chicken egg.
            if (PrefabManager.Instance.GetPrefab("ChickenEgg") != null)
            {
                CustomItem egg = new CustomItem(ChaosEggName, "ChickenEgg", new ItemConfig
                {
                    Name = "$item_oblefen_chaosegg",
                    Description = "$item_oblefen_chaosegg_desc",
                });
                ItemDrop.ItemData.SharedData es = egg.ItemDrop.m_itemData.m_shared;
                // A stack size of 1, the Misc item type and zeroed food values keep the clone from
                // acting as food. Weight is fixed at 2.
                es.m_maxStackSize = 1;
                es.m_itemType = ItemDrop.ItemData.ItemType.Misc;
                es.m_food = 0f;
                es.m_foodStamina = 0f;
                es.m_foodRegen = 0f;
                es.m_foodBurnTime = 0f;
                es.m_useDurability = false;
                es.m_weight = 2f;
                Tint(egg.ItemDrop.gameObject, new Color(0.45f, 0.1f, 0.6f));
                ItemManager.Instance.AddItem(egg);

                // Strip out the vanilla egg's grow script.
                foreach (Component c in egg.ItemDrop.GetComponents<Component>())
                {
                    // The match uses the component's type name string, so no compile-time
                    // reference to that type is needed. Every component with that name on the
                    // egg's ItemDrop object is destroyed.
                    if (c != null && c.GetType().Name == "EggGrow")
                    {
                        Object.DestroyImmediate(c);
                    }
                }
            }

            // Soul core: the thrown item. We clone the lava bomb's projectile,
            // strip the explosion and damage, and attach our soul core projectile.
            GameObject bombPrefab = PrefabManager.Instance.GetPrefab("BombLava");
            ItemDrop bomb = bombPrefab ? bombPrefab.GetComponent<ItemDrop>() : null;
            GameObject bombProj = bomb ? bomb.m_itemData.m_shared.m_attack.m_attackProjectile : null;

            if (bomb != null && bombProj != null)
            {
                // The soul core uses its own cloned projectile, so the lava bomb keeps its
                // original projectile and explosion.
                GameObject coreProj = PrefabManager.Instance.CreateClonedPrefab(SoulCoreProjectileName, bombProj);
                Projectile cp = coreProj.GetComponent<Projectile>();
                if (cp != null)
                {
                    // Clearing the spawn-on-hit prefab, the random spawn list, the area radius,
                    // the damage and the knockback leaves a projectile that spawns nothing and
                    // hurts nothing on impact. The SoulCoreProjectile component added next is the
                    // only extra behaviour.
                    cp.m_spawnOnHit = null;
                    cp.m_randomSpawnOnHit = new List<GameObject>();
                    cp.m_aoe = 0f;
                    cp.m_damage = new HitData.DamageTypes();
                    cp.m_attackForce = 0f;
                }
                coreProj.AddComponent<SoulCoreProjectile>();
                // The projectile prefab is registered before the soul core item points its attack
                // at it.
                PrefabManager.Instance.AddPrefab(coreProj);

                CustomItem core = new CustomItem(SoulCoreName, "BombLava", new ItemConfig
                {
                    Name = "$item_oblefen_soulcore",
                    Description = "$item_oblefen_soulcore_desc",
                });
                ItemDrop.ItemData.SharedData cs = core.ItemDrop.m_itemData.m_shared;
                // The thrown item does not stack. Its attack launches the stripped projectile, and
                // clearing m_damages removes the bomb's own damage values.
                cs.m_maxStackSize = 1;
                cs.m_attack.m_attackProjectile = coreProj;
                cs.m_damages = new HitData.DamageTypes();
                Tint(core.ItemDrop.gameObject, new Color(0.3f, 0.9f, 1f));
                ItemManager.Instance.AddItem(core);
            }

            // Chaos altar piece.
            GameObject prefab = PrefabManager.Instance.CreateEmptyPrefab(ChaosAltarName);
            foreach (Renderer r in prefab.GetComponents<Renderer>()) { Object.DestroyImmediate(r); }
            foreach (MeshFilter mf in prefab.GetComponents<MeshFilter>()) { Object.DestroyImmediate(mf); }
            foreach (Collider c in prefab.GetComponents<Collider>()) { Object.DestroyImmediate(c); }

            int pieceLayer = LayerMask.NameToLayer("piece");
            prefab.layer = pieceLayer;
            // The altar follows the same build pattern as the mooring post. It is larger and
            // stone, and has 2000 health.
            GameObject visual = MeshLib.Build("altar", prefab.transform, pieceLayer, "visual");

            BoxCollider bc = prefab.AddComponent<BoxCollider>();
            bc.center = new Vector3(0f, 0.7f, 0f);
            // A centre height of 0.7 and a height of 1.4 again run from y 0 to y 1.4. The
            // footprint is 2.4 by 1.6.
            bc.size = new Vector3(2.4f, 1.4f, 1.6f);

            WearNTear wnt = prefab.AddComponent<WearNTear>();
            wnt.m_health = 2000f;
            // With m_noRoofWear true, the altar does not take weather wear when left uncovered,
            // unlike the mooring post.
            wnt.m_noRoofWear = true;
            wnt.m_noSupportWear = false;
            wnt.m_supports = false;
            wnt.m_new = visual;
            wnt.m_worn = visual;
            wnt.m_broken = visual;
            wnt.m_materialType = WearNTear.MaterialType.Stone;

            Piece piece = prefab.AddComponent<Piece>();
            piece.m_canBeRemoved = true;
            piece.m_groundPiece = false;

            // The altar's container.
            Container container = prefab.AddComponent<Container>();
            container.m_name = "$piece_oblefen_altar";
            // A 5 by 3 grid gives the altar 15 storage slots. Guard stone checks are off, as on
            // the pack storage.
            container.m_width = 5;
            container.m_height = 3;
            container.m_checkGuardStone = false;

            prefab.AddComponent<ChaosAltar>();

            // Recipe: Stone x40, Crystal x4, Surtling core x5.
            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
            {
                Name = "$piece_oblefen_altar",
                Description = "$piece_oblefen_altar_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = CraftingStations.Workbench,
                Icon = RenderIcon(prefab),
                Requirements = BuildRequirements(new[] { "Stone", "Crystal", "SurtlingCore" }, new[] { 40, 4, 5 }),
            }));

            // This is called only after the altar piece has been added to PieceManager.
            BossPowerEmbed.Create();

            Logger.LogInfo("Chaos egg, soul core and chaos altar registered.");
        }

        /// <summary>
        /// Gives each renderer its own copy of its shared material, so tinting does not change the
        /// material the base prefab shares with vanilla objects.
        /// </summary>
        private static void Tint(GameObject go, Color color)
        {
            // Passing true includes renderers on inactive children.
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers and renderers with no material are left alone. A material
                // without a _Color property is still swapped for a copy, but the copy keeps its
                // colour.
                if (r is ParticleSystemRenderer || r.sharedMaterial == null) { continue; }
                // DontUnloadUnusedAsset stops Unity from unloading the copied material when it is
                // referenced only by a prefab and not by the scene.
                Material m = new Material(r.sharedMaterial) { hideFlags = HideFlags.DontUnloadUnusedAsset };
                if (m.HasProperty("_Color")) { m.SetColor("_Color", color); }
                r.sharedMaterial = m;
            }
        }

        /// <summary>
        /// Bounty board piece, plus the scroll and stone items used by its quests.
        /// </summary>
        private void CreateQuestSystem()
        {
            GameObject prefab = PrefabManager.Instance.CreateEmptyPrefab(BoardPrefabName);
            foreach (Renderer r in prefab.GetComponents<Renderer>()) { Object.DestroyImmediate(r); }
            foreach (MeshFilter mf in prefab.GetComponents<MeshFilter>()) { Object.DestroyImmediate(mf); }
            foreach (Collider c in prefab.GetComponents<Collider>()) { Object.DestroyImmediate(c); }

            int pieceLayer = LayerMask.NameToLayer("piece");
            prefab.layer = pieceLayer;
            GameObject visual = MeshLib.Build("board", prefab.transform, pieceLayer, "visual");

            BoxCollider bc = prefab.AddComponent<BoxCollider>();
            // A centre of 1.3 and a height of 2.6 span y 0 to 2.6. The board is 2.2 wide and 0.4
            // deep.
            bc.center = new Vector3(0f, 1.3f, 0f);
            bc.size = new Vector3(2.2f, 2.6f, 0.4f);

            WearNTear wnt = prefab.AddComponent<WearNTear>();
            wnt.m_health = 400f;
            // The board skips weather wear, like the altar, but has wooden material and 400
            // health.
            wnt.m_noRoofWear = true;
            wnt.m_noSupportWear = false;
            wnt.m_supports = false;
            wnt.m_new = visual;
            wnt.m_worn = visual;
            wnt.m_broken = visual;
            wnt.m_materialType = WearNTear.MaterialType.Wood;

            Piece piece = prefab.AddComponent<Piece>();
            piece.m_canBeRemoved = true;
            piece.m_groundPiece = false;

            prefab.AddComponent<BountyBoard>();

            // Recipe: Fine wood x10, Wood x20, Bronze nails x10.
            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
            {
                Name = "$piece_oblefen_board",
                Description = "$piece_oblefen_board_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = CraftingStations.Workbench,
                Icon = RenderIcon(prefab),
                Requirements = BuildRequirements(new[] { "FineWood", "Wood", "BronzeNails" }, new[] { 10, 20, 10 }),
            }));
            // Both scrolls are cloned from Amber, with different tints. If Amber is missing,
            // CreateTokenItem skips them without a warning.
            CreateTokenItem(ScrollStatName, "Amber", new Color(1f, 0.85f, 0.3f), "$item_oblefen_scrollstat", "$item_oblefen_scrollstat_desc");
            CreateTokenItem(ScrollEffectName, "Amber", new Color(0.7f, 0.4f, 1f), "$item_oblefen_scrolleffect", "$item_oblefen_scrolleffect_desc");
            // Stones: gray, blue, yellow.
            CreateTokenItem(StoneNames[0], "Ruby", new Color(0.6f, 0.6f, 0.6f), "$item_oblefen_stone1", "$item_oblefen_stone_desc");
            CreateTokenItem(StoneNames[1], "Ruby", new Color(0.3f, 0.6f, 1f), "$item_oblefen_stone2", "$item_oblefen_stone_desc");
            CreateTokenItem(StoneNames[2], "Ruby", new Color(1f, 0.75f, 0.2f), "$item_oblefen_stone3", "$item_oblefen_stone_desc");

            Logger.LogInfo("Bounty board and quest items registered.");
        }

        /// <summary>
        /// Clones a small stackable token from baseItem. It does nothing and logs nothing when the
        /// base prefab is missing.
        /// </summary>
        private void CreateTokenItem(string name, string baseItem, Color tint, string nameToken, string descToken)
        {
            if (PrefabManager.Instance.GetPrefab(baseItem) == null)
            {
                return;
            }

            CustomItem token = new CustomItem(name, baseItem, new ItemConfig
            {
                Name = nameToken,
                Description = descToken,
            });
            ItemDrop.ItemData.SharedData ts = token.ItemDrop.m_itemData.m_shared;
            // Tokens stack to 50 and have a value of 0.
            ts.m_maxStackSize = 50;
            ts.m_value = 0;
            // This works like Tint, but it only covers MeshRenderer, so skinned or particle
            // renderers keep their materials. Passing true includes inactive children.
            foreach (MeshRenderer mr in token.ItemDrop.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (mr.sharedMaterial == null) { continue; }
                Material m = new Material(mr.sharedMaterial) { hideFlags = HideFlags.DontUnloadUnusedAsset };
                if (m.HasProperty("_Color")) { m.SetColor("_Color", tint); }
                mr.sharedMaterial = m;
            }
            ItemManager.Instance.AddItem(token);
        }

        /// <summary>
        /// Binds every sea-threat setting in the SeaThreats section, attaching the same admin
        /// attributes object to each entry. The key strings are what the config file stores. Some
        /// differ from the field names, such as PirateMinLandDistanceM and PirateShipSpeedMps, so
        /// renaming a key drops the saved value for that setting.
        /// </summary>
        private void BindSeaConfig(ConfigurationManagerAttributes admin)
        {
            // Enabled is the only entry here without an AcceptableValueRange. Every other entry is
            // limited to its stated range, for example DragonChance to 0 through 1.
            SeaThreatsEnabled = Config.Bind("SeaThreats", "Enabled", true,
                new ConfigDescription("Sea threats while sailing: drakes near coasts, pirate longships (skeletons or dvergr with a brute) on open water.", null, admin));
            DragonIntervalMinutes = Config.Bind("SeaThreats", "DragonIntervalMinutes", 6f,
                new ConfigDescription("Minutes between drake attack rolls while sailing near land.", new AcceptableValueRange<float>(1f, 120f), admin));
            DragonChance = Config.Bind("SeaThreats", "DragonChance", 0.5f,
                new ConfigDescription("Chance per roll that drakes attack.", new AcceptableValueRange<float>(0f, 1f), admin));
            // Integer entries use AcceptableValueRange<int>. DragonCount allows 1 to 10 drakes per
            // attack, and DragonLevel treats 1 as no star.
            DragonCount = Config.Bind("SeaThreats", "DragonCount", 3,
                new ConfigDescription("Drakes per attack.", new AcceptableValueRange<int>(1, 10), admin));
            DragonLevel = Config.Bind("SeaThreats", "DragonLevel", 2,
                new ConfigDescription("Drake level (1 = no star).", new AcceptableValueRange<int>(1, 5), admin));
            DragonLandDistance = Config.Bind("SeaThreats", "DragonLandDistance", 80f,
                new ConfigDescription("Drakes can attack when land is within this many metres of the ship.", new AcceptableValueRange<float>(20f, 300f), admin));
            PirateIntervalMinutes = Config.Bind("SeaThreats", "PirateIntervalMinutes", 10f,
                new ConfigDescription("Minutes between pirate rolls while sailing on open water.", new AcceptableValueRange<float>(1f, 120f), admin));
            PirateChance = Config.Bind("SeaThreats", "PirateChance", 0.5f,
                new ConfigDescription("Chance per roll that a pirate longship appears.", new AcceptableValueRange<float>(0f, 1f), admin));
            // Pirates require no land within 60 metres by default, while drakes require land
            // within 80. So at the defaults there is a band from 60 to 80 metres where either
            // roll's land condition can hold.
            PirateMinLandDistance = Config.Bind("SeaThreats", "PirateMinLandDistanceM", 60f,
                new ConfigDescription("Pirates only appear when no land is within this many metres.", new AcceptableValueRange<float>(0f, 500f), admin));
            PirateSpawnDistance = Config.Bind("SeaThreats", "PirateSpawnDistance", 130f,
                new ConfigDescription("Distance at which the pirate longship appears.", new AcceptableValueRange<float>(50f, 400f), admin));
            PirateShipSpeed = Config.Bind("SeaThreats", "PirateShipSpeedMps", 12f,
                new ConfigDescription("Top speed (m/s) of the pirate longship.", new AcceptableValueRange<float>(1f, 30f), admin));
            PirateDrownSeconds = Config.Bind("SeaThreats", "PirateDrownSeconds", 30f,
                new ConfigDescription("A pirate that has been in deep water this many seconds dies.", new AcceptableValueRange<float>(5f, 600f), admin));
            PirateCrewLevel = Config.Bind("SeaThreats", "PirateCrewLevel", 2,
                new ConfigDescription("Level of the pirate crew (the brute gets one more).", new AcceptableValueRange<int>(1, 5), admin));
            InvasionIntervalMinutes = Config.Bind("SeaThreats", "InvasionIntervalMinutes", 30f,
                new ConfigDescription("Minutes between pirate invasion rolls while sailing on open water.", new AcceptableValueRange<float>(1f, 600f), admin));
            InvasionChance = Config.Bind("SeaThreats", "InvasionChance", 0.25f,
                new ConfigDescription("Chance per roll of a pirate invasion event.", new AcceptableValueRange<float>(0f, 1f), admin));
            // InvasionShips starts at 2, so an invasion always has at least two longships.
            InvasionShips = Config.Bind("SeaThreats", "InvasionShips", 5,
                new ConfigDescription("Pirate longships per invasion.", new AcceptableValueRange<int>(2, 12), admin));
        }
    }
}
