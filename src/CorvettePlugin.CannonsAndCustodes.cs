/*
 * Builds content for a ship-and-arms mod on top of Jotunn's managers. It provides a captain's seat
 * cloned into a ship hierarchy, a stationary cannon piece and a cannon cart, and the Custodes
 * armor set with its spear item. It also binds the spear and diving config entries. Prefab
 * builders look up vanilla prefabs first and log and return when one is missing. They share
 * AddCannon for the cannon model, RenderIcon for icons and BuildRequirements for costs. Safe wraps
 * each registration step with a shared static stopwatch and a running total that LogRegisterTotal
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Corvette
{
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Clones the vanilla throne under root at a local position. It strips the clone down to a
        /// seat that is only part of root's hierarchy, then makes every collider of the throne
        /// usable as the same chair.
        /// </summary>
        private void AddCaptainSeat(Transform root, Vector3 position)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(ThronePrefab);
            // Without the throne prefab the ship is simply left without a seat; nothing else
            // depends on the return value.
            if (prefab == null)
            {
                Logger.LogWarning("Vanilla prefab " + ThronePrefab + " not found; Corvette has no captain's seat.");
                return;
            }

            // The parent is passed to Instantiate, and the local transform is reset right after,
            // so position is relative to root and the prefab's own rotation and scale are
            // discarded.
            GameObject go = UnityEngine.Object.Instantiate(prefab, root);
            go.name = CaptainSeatName;
            go.transform.localPosition = position;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            // keep only the moose throne itself (Base + fabric); drop floor pieces and decay visuals
            foreach (Transform child in Children(go.transform))
            {
                // Children returns a snapshot list, so destroying entries here does not disturb
                // the loop. Only direct children are tested, and the names must match exactly,
                // except for the floor_ prefix test.
                if (child.name == "Worn" || child.name == "Broken" || child.name == "Destruction" || child.name.StartsWith("floor_"))
                {
                    // DestroyImmediate removes the objects at once, so their colliders are already
                    // gone when GetComponentsInChildren runs further down and get no Chair.
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
            }

            // WearNTear, Piece and ZNetView are removed so the clone no longer carries the
            // components of a standalone building piece.
            WearNTear wearNTear = go.GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                UnityEngine.Object.DestroyImmediate(wearNTear);
            }
            Piece piece = go.GetComponent<Piece>();
            if (piece != null)
            {
                UnityEngine.Object.DestroyImmediate(piece);
            }
            ZNetView znet = go.GetComponent<ZNetView>();
            if (znet != null)
            {
                UnityEngine.Object.DestroyImmediate(znet);
            }

            // A throne without a Chair on its root keeps only its mesh and colliders; no seat
            // behaviour is added.
            Chair template = go.GetComponent<Chair>();
            if (template == null)
            {
                return;
            }
            // m_inShip is set on the template and on every copy below, so each entry point uses
            // the same ship seating mode.
            template.m_inShip = true;
            // The true argument includes inactive colliders. The root collider and any collider
            // that already has a Chair are skipped, so no object ends up with two chairs.
            foreach (Collider collider in go.GetComponentsInChildren<Collider>(true))
            {
                if (collider.gameObject == go || collider.GetComponent<Chair>() != null)
                {
                    continue;
                }
                // Each copy takes the template's attach point and offsets, so interacting with any
                // part of the throne seats the player at the same spot.
                Chair extra = collider.gameObject.AddComponent<Chair>();
                extra.m_name = template.m_name;
                extra.m_useDistance = template.m_useDistance;
                extra.m_attachPoint = template.m_attachPoint;
                extra.m_detachOffset = template.m_detachOffset;
                extra.m_attachAnimation = template.m_attachAnimation;
                extra.m_hoverOffset = template.m_hoverOffset;
                extra.m_inShip = true;
            }
        }


        // ================= CANNON =================

        private void CreateCannon()
        {
            // Checked before cloning so that no half-built cannon prefab is created when the
            // turret is missing.
            if (PrefabManager.Instance.GetPrefab(TurretPrefab) == null)
            {
                Logger.LogError("Missing vanilla prefab " + TurretPrefab + "; Cannon not registered.");
                return;
            }

            // The clone keeps the turret's root components. The stock Turret behaviour and every
            // direct child without an EffectArea are removed, and the visuals are rebuilt by
            // AddCannon.
            GameObject cannon = PrefabManager.Instance.CreateClonedPrefab(CannonPrefabName, TurretPrefab);
            Transform root = cannon.transform;
            Turret stockTurret = cannon.GetComponent<Turret>();
            if (stockTurret != null)
            {
                UnityEngine.Object.DestroyImmediate(stockTurret);
            }
            foreach (Transform child in Children(root))
            {
                if (child.GetComponent<EffectArea>() == null)
                {
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
            }

            // The box is scaled with the model, and its centre is raised by half its height. For
            // example, at scale 1 the size is 1.05 x 0.9 x 2.1 and the centre is at y 0.45, so the
            // bottom sits at y 0 for any scale.
            float scale = FieldCannonScale;
            BoxCollider collider = cannon.GetComponent<BoxCollider>();
            if (collider != null)
            {
                collider.size = new Vector3(1.05f * scale, 0.9f * scale, 2.1f * scale);
                collider.center = new Vector3(0f, 0.45f * scale, 0.1f * scale);
            }
            // The rebuilt model sits at the prefab origin with yaw 0, using the prefab's layer so
            // it renders and collides like the original.
            GameObject rebuilt = AddCannon(root, Vector3.zero, 0f, scale, "CorvetteCannon_0_field", cannon.layer);

            // All three damage states point at the same rebuilt model, so wear never swaps in
            // stripped visuals. Fragments are switched off and given an empty root list.
            WearNTear wearNTear = cannon.GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                wearNTear.m_new = rebuilt;
                wearNTear.m_worn = rebuilt;
                wearNTear.m_broken = rebuilt;
                wearNTear.m_fragmentRoots = new GameObject[0];
                wearNTear.m_autoCreateFragments = false;
            }
            cannon.AddComponent<CannonDurability>();
            cannon.AddComponent<CorvetteGuns>();
            Piece piece = cannon.GetComponent<Piece>();
            if (piece != null)
            {
                // m_canBeRemoved is set explicitly so players can deconstruct the cannon with the
                // hammer.
                piece.m_canBeRemoved = true;
            }
            PieceConfig config = new PieceConfig();
            config.Name = "$piece_oblefen_cannon";
            config.Description = "$piece_oblefen_cannon_desc";
            config.PieceTable = PieceTables.Hammer;
            config.CraftingStation = CraftingStations.Workbench;
            // The icon is rendered after the rebuild, so it shows the new model rather than the
            // turret.
            config.Icon = RenderIcon(cannon);
            // Any requirement item that does not exist is dropped, and the piece still registers
            // with the remaining costs.
            config.Requirements = BuildRequirements(new[] { "Iron", "BlackMetal", "FineWood" }, new[] { 15, 10, 10 });
            PieceManager.Instance.AddPiece(new CustomPiece(cannon, false, config));
            Logger.LogInfo("Cannon registered.");
        }

        /// <summary>
        /// Same pattern as CreateCannon, but it keeps the cart's own children and collider and
        /// mounts a smaller, rear-facing cannon on top.
        /// </summary>
        private void CreateCannonCart()
        {
            if (PrefabManager.Instance.GetPrefab(CartPrefab) == null)
            {
                Logger.LogError("Missing vanilla prefab " + CartPrefab + "; Cannon cart not registered.");
                return;
            }
            GameObject cart = PrefabManager.Instance.CreateClonedPrefab(CannonCartPrefabName, CartPrefab);
            // The cannon is turned by 180 degrees of yaw, raised by 0.5 and moved back by 0.25 in
            // the cart's local space, and scaled to 0.9.
            AddCannon(cart.transform, new Vector3(0f, 0.5f, -0.25f), 180f, 0.9f, "CorvetteCannon_0_field", cart.layer);
            cart.AddComponent<CorvetteGuns>();
            // The VehiclePaint key is the same string passed to MeshLib.Build for the carriage
            // mesh in AddCannon.
            cart.AddComponent<VehiclePaint>().Keys = new[] { "carriage" };
            PieceConfig config = new PieceConfig();
            config.Name = "$piece_oblefen_cannoncart";
            config.Description = "$piece_oblefen_cannoncart_desc";
            config.PieceTable = PieceTables.Hammer;
            config.Icon = RenderIcon(cart);
            config.Requirements = BuildRequirements(new[] { "Iron", "BlackMetal", "FineWood", "BronzeNails" }, new[] { 15, 10, 30, 10 });
            config.CraftingStation = CraftingStations.Workbench;
            PieceManager.Instance.AddPiece(new CustomPiece(cart, false, config));
            Logger.LogInfo("Cannon cart registered.");
        }

        /// <summary>
        /// Builds the cannon model hierarchy and returns its root. The carriage goes under
        /// NeckRotation, the barrel under BodyRotation at m_axisHeight, and an Eye marker sits on
        /// the barrel's local forward axis.
        /// </summary>
        private GameObject AddCannon(Transform parent, Vector3 position, float yaw, float scale, string name, int layer)
        {
            GameObject cannon = new GameObject(name) { layer = layer };
            cannon.transform.SetParent(parent, false);
            cannon.transform.localPosition = position;
            cannon.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            // Child offsets live in this scaled space. For example, with scale 0.9 the barrel
            // pivot ends up at 0.9 times m_axisHeight above the cannon origin.
            cannon.transform.localScale = Vector3.one * scale;

            GameObject neckRotation = new GameObject("NeckRotation") { layer = layer };
            neckRotation.transform.SetParent(cannon.transform, false);
            MeshLib.Build("cannon_carriage", neckRotation.transform, layer, "carriage");

            GameObject bodyRotation = new GameObject("BodyRotation") { layer = layer };
            bodyRotation.transform.SetParent(cannon.transform, false);
            // The barrel is raised on its own node, so turning BodyRotation pivots the barrel
            // around that height rather than the ground.
            bodyRotation.transform.localPosition = new Vector3(0f, m_axisHeight, 0f);
            MeshLib.Build("cannon_barrel", bodyRotation.transform, layer, "barrel");
            GameObject eye = new GameObject("Eye") { layer = layer };
            eye.transform.SetParent(bodyRotation.transform, false);
            // The Eye offset uses FieldCannonScale, not the scale argument; the parent scale is
            // still applied on top of it.
            eye.transform.localPosition = new Vector3(0f, 0f, FieldCannonScale);
            return cannon;
        }

        // ================= HELPERS =================

        private Material FindVanillaMaterial(string prefabName, string materialName)
        {
            // Returns the first shared material on any renderer of the prefab, including inactive
            // ones, whose name matches exactly. It returns null when the prefab or the material is
            // missing, so callers must supply their own fallback.
            GameObject prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab != null)
            {
                foreach (MeshRenderer renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
                {
                    foreach (Material material in renderer.sharedMaterials)
                    {
                        if (material != null && material.name == materialName)
                        {
                            return material;
                        }
                    }
                }
            }
            Logger.LogWarning("Vanilla material '" + materialName + "' on '" + prefabName + "' not found; using fallback.");
            return null;
        }

        private void Update()
        {
            // Tick runs before the crumb each frame, and LateUpdate adds a second crumb later in
            // the same frame.
            Watchdog.Tick();
            Watchdog.Crumb("plugin.update");
        }

        private void LateUpdate()
        {
            Watchdog.Crumb("plugin.late");
        }

        /// Isolates prefab creation so one failing asset doesn't silently abort the rest
        /// of Awake. Logs the duration of any step that takes 20 ms or more.
        private void Safe(string what, Action action)
        {
            // The crumb is recorded before the action runs, so a step that hangs or crashes is the
            // last name noted.
            Watchdog.Crumb("register:" + what);
            // One static stopwatch is restarted per step. The time of a failed step is still
            // measured and added to the total.
            s_registerClock.Restart();
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so the next Safe call in the caller still
                // runs.
                Logger.LogError("Failed to create '" + what + "': " + e);
            }
            s_registerClock.Stop();
            double ms = s_registerClock.Elapsed.TotalMilliseconds;
            s_registerTotalMs += ms;
            // For example, a 35 ms step is logged on its own, while a 12 ms step only counts
            // toward the total.
            if (ms >= 20.0)
            {
                Logger.LogInfo(string.Format("Register '{0}': {1:F0} ms", what, ms));
            }
        }

        private void LogRegisterTotal()
        {
            // Reports the sum of every Safe step measured so far.
            Logger.LogInfo(string.Format("Register total: {0:F0} ms", s_registerTotalMs));
        }

        /// <summary>
        /// Copies only the immediate children into a new list, so callers can destroy objects while
        /// iterating without changing the enumeration.
        /// </summary>
        private static List<Transform> Children(Transform parent)
        {
            List<Transform> result = new List<Transform>();
            foreach (Transform child in parent)
            {
                result.Add(child);
            }
            return result;
        }

        public static Sprite RenderIconStatic(GameObject prefab)
        {
            // Returns null when no plugin instance has been stored in s_instance.
            return s_instance != null ? s_instance.RenderIcon(prefab) : null;
        }

        /// <summary>
        /// Renders an isometric icon with a narrow 20 degree field of view and a slightly larger
        /// distance. Any exception becomes a warning and a null sprite, so registration continues
        /// without an icon.
        /// </summary>
        private Sprite RenderIcon(GameObject prefab)
        {
            try
            {
                return RenderManager.Instance.Render(new RenderManager.RenderRequest(prefab)
                {
                    Rotation = RenderManager.IsometricRotation,
                    FieldOfView = 20f,
                    DistanceMultiplier = 1.1f
                });
            }
            catch (Exception e)
            {
                Logger.LogWarning("Icon render failed for " + prefab.name + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// items and amounts are parallel arrays: amounts must have at least as many entries as
        /// items, and amounts[i] belongs to items[i].
        /// </summary>
        private RequirementConfig[] BuildRequirements(string[] items, int[] amounts)
        {
            List<RequirementConfig> result = new List<RequirementConfig>();
            for (int i = 0; i < items.Length; i++)
            {
                // Unknown items are skipped rather than failing. For example, if BronzeNails were
                // missing, the cart would cost only iron, black metal and fine wood.
                if (PrefabManager.Instance.GetPrefab(items[i]) == null)
                {
                    Logger.LogWarning("Requirement item '" + items[i] + "' not found, skipped.");
                    continue;
                }
                // The arguments are item, amount, 0 extra per upgrade level, and recovery on
                // deconstruction.
                result.Add(new RequirementConfig(items[i], amounts[i], 0, true));
            }
            return result.ToArray();
        }

        // ->  CUSTODES MOD

        private void CreateCustodes()
        {
            SE_Stats set = ScriptableObject.CreateInstance<SE_Stats>();
            set.name = "OBLEFEN_CustodesSet";
            set.m_name = "$oblefen_custodes_set";
            set.m_tooltip = "$oblefen_custodes_set_desc";
            // The config value is treated as a percentage; for example, 10 becomes a speed
            // modifier of 0.1.
            set.m_speedModifier = AstartesSpeed.Value / 100f;
            set.m_healthRegenMultiplier = 2.0f;
            set.m_staminaRegenMultiplier = 1.5f;
            set.m_eitrRegenMultiplier = 1.5f;
            set.m_addMaxCarryWeight = 300f;
            // A fall damage modifier of -1 removes fall damage, and -0.5 halves the stamina cost
            // of blocking.
            set.m_fallDamageModifier = -1f;
            set.m_blockStaminaUseModifier = -0.5f;
            set.m_mods = new List<HitData.DamageModPair> { new HitData.DamageModPair { m_type = HitData.DamageType.Poison, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Fire, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Frost, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Lightning, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Spirit, m_modifier = HitData.DamageModifier.Resistant } };
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(set, false));
            // The hash is taken after the name is set, so it matches the registered effect.
            Custodes.SetHash = set.NameHash();

            ArmorSetSpec spec = new ArmorSetSpec();
            spec.Key = "custodes"; spec.HelmetName = CustodesHelmetName;
            spec.ChestName = CustodesChestName; spec.LegsName = CustodesLegsName;
            spec.SetName = CustodesSetName; spec.Mesh = "custodes";
            spec.Tint = CustodesGold;
            spec.ArmorMult = CustodesArmor.Value;
            spec.Set = set; spec.Paintable = false;
            // Each Custodes piece consumes the matching Astartes piece once, plus gold, flametal
            // and eitr. The third argument is the extra amount per upgrade level.
            spec.HelmetReq = new RequirementConfig[] { new RequirementConfig(AstartesHelmetName, 1, 0, true), new RequirementConfig("Gold", 15, 5, true), new RequirementConfig("FlametalNew", 10, 3, true), new RequirementConfig("Eitr", 10, 3, true) };
            spec.ChestReq = new RequirementConfig[] { new RequirementConfig(AstartesChestName, 1, 0, true), new RequirementConfig("Gold", 25, 8, true), new RequirementConfig("FlametalNew", 15, 5, true), new RequirementConfig("Eitr", 15, 5, true) };
            spec.LegsReq = new RequirementConfig[] { new RequirementConfig(AstartesLegsName, 1, 0, true), new RequirementConfig("Gold", 20, 6, true), new RequirementConfig("FlametalNew", 12, 4, true), new RequirementConfig("Eitr", 12, 4, true) };
            CreateArmorSet(spec);
            CreateCustodesSpear();
        }

        /// Plugin-level halberd reach (config-only, safe anywhere).
        private static float CustodesPluginReach()
        {
            // Falls back to 1.3, which is also the bound default, when the config has not been
            // bound yet.
            return SpearReachMult != null ? SpearReachMult.Value : 1.3f;
        }

        // ================= CUSTODES SPEAR =================

        private void CreateCustodesSpear()
        {
            // All three prefabs must exist: the item is cloned from the base, takes its shot from
            // the swivel gun and its melee and block from the atgeir.
            GameObject baseClone = PrefabManager.Instance.GetPrefab(SwivelHandBase);
            GameObject swivelPrefab = PrefabManager.Instance.GetPrefab(SwivelHandName);
            GameObject atgeirPrefab = PrefabManager.Instance.GetPrefab("AtgeirBlackmetal");
            ItemDrop swivel = swivelPrefab ? swivelPrefab.GetComponent<ItemDrop>() : null;
            ItemDrop atgeir = atgeirPrefab ? atgeirPrefab.GetComponent<ItemDrop>() : null;
            if (baseClone == null || swivel == null || atgeir == null)
            {
                Logger.LogWarning("Custodes spear not registered (frost staff / hand swivel gun / black metal atgeir missing).");
                return;
            }
            // A temporary object holds the spear mesh just long enough to render the icon and is
            // destroyed right after.
            GameObject iconScratch = new GameObject("OBLEFEN_CustodesSpearIcon");
            MeshLib.Build("custodes_spear", iconScratch.transform, 0, "spear");
            Sprite icon = RenderIcon(iconScratch);
            UnityEngine.Object.DestroyImmediate(iconScratch);

            CustomItem item = new CustomItem(CustodesSpearName, SwivelHandBase, new ItemConfig
            {
                Name = CustodesSpearToken,
                Description = "$item_oblefen_custodesspear_desc",
                Amount = 1,
                CraftingStation = CraftingStations.BlackForge,
                Icons = icon != null ? new[] { icon } : null,
                Requirements = new[] {
                    new RequirementConfig(SwivelHandName, 1, 0, true),
                    new RequirementConfig("Gold", 20, 6, true),
                    new RequirementConfig("FlametalNew", 10, 3, true),
                    new RequirementConfig("Eitr", 10, 3, true) }
            });

            // The clone's shared data is overwritten field by field from the two donor items.
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            ItemDrop.ItemData.SharedData swivelShared = swivel.m_itemData.m_shared;
            ItemDrop.ItemData.SharedData atgeirShared = atgeir.m_itemData.m_shared;
            shared.m_damages = swivelShared.m_damages;
            // Per-level damage is zeroed, so upgrading to quality 4 does not raise damage.
            shared.m_damagesPerLevel = default(HitData.DamageTypes);
            shared.m_maxQuality = 4;
            shared.m_useDurability = false;
            shared.m_attackForce = swivelShared.m_attackForce;
            shared.m_attackStatusEffect = null;
            shared.m_skillType = Skills.SkillType.Polearms;
            shared.m_blockPower = atgeirShared.m_blockPower;
            shared.m_timedBlockBonus = atgeirShared.m_timedBlockBonus;
            shared.m_deflectionForce = atgeirShared.m_deflectionForce;
            // attack is edited in place and never assigned back, so these edits define the item's
            // primary attack.
            Attack attack = shared.m_attack;
            attack.m_attackProjectile = swivelShared.m_attack.m_attackProjectile;
            // The pellet count comes from SwivelHandPellets, and the shot costs neither eitr nor
            // stamina.
            attack.m_projectiles = SwivelHandPellets.Value;
            attack.m_projectileAccuracy = swivelShared.m_attack.m_projectileAccuracy;
            // The minimum accuracy and velocity are zeroed instead of copied.
            attack.m_projectileAccuracyMin = 0f;
            attack.m_projectileVel = swivelShared.m_attack.m_projectileVel;
            attack.m_projectileVelMin = 0f;
            attack.m_attackEitr = 0f;
            attack.m_attackStamina = 0f;
            attack.m_burstInterval = swivelShared.m_attack.m_burstInterval;
            attack.m_projectileBursts = 1;

            // The atgeir's attack is cloned, so scaling the range here leaves the atgeir itself
            // unchanged. For example, a range of 3 becomes 3.9 with the default 1.3 reach.
            shared.m_secondaryAttack = atgeirShared.m_attack.Clone();
            shared.m_secondaryAttack.m_attackRange *= CustodesPluginReach();

            // The base model's renderers are only disabled, not destroyed, so the hierarchy under
            // attach stays intact.
            Transform attach = item.ItemDrop.transform.Find("attach");
            if (attach != null)
            {
                foreach (MeshRenderer mr in attach.GetComponentsInChildren<MeshRenderer>(true))
                {
                    mr.enabled = false;
                }
                GameObject visual = MeshLib.Build("custodes_spear", attach, item.ItemDrop.gameObject.layer, "spear");
                // The roll around the spear's own axis comes from config, and the model is pushed
                // 0.35 forward along attach.
                visual.transform.localRotation = Quaternion.Euler(0f, 0f, CustodesSpearRoll.Value);
                visual.transform.localPosition = new Vector3(0f, 0f, 0.35f);
                // muzzle for projectile effects, placed ahead of the blade
                GameObject muzzle = new GameObject("OBLEFEN_Muzzle");
                muzzle.transform.SetParent(visual.transform, false);
                // The muzzle is a child of the visual, so it follows the configured roll and
                // offset.
                muzzle.transform.localPosition = new Vector3(0f, 0f, 1.155f);
                // Projectiles start at the muzzle joint, with height, range and offset zeroed.
                // This is only set when attach exists; otherwise the primary attack keeps the base
                // item's origin.
                attack.m_attackOriginJoint = "OBLEFEN_Muzzle";
                attack.m_useCharacterFacing = false;
                attack.m_attackHeight = 0f;
                attack.m_attackRange = 0f;
                attack.m_attackOffset = 0f;
            }
            // The item is registered only after all shared data and attack edits are done.
            ItemManager.Instance.AddItem(item);
            // Blade guard: the storm shields' kind of energy layer holding SpearGuardAbsorb;
            // SpearControlState raises it during secondary attacks.
            SpearControlState.GuardHash = Wh40kArms.Layer("OBLEFEN_SpearGuard", "$oblefen_spear_guard", SpearGuardAbsorb.Value);
            Logger.LogInfo("Custodes spear registered.");
        }

        /// <summary>
        /// Every entry goes to the Custodes section with a value range and the admin attributes.
        /// These must be bound before CreateCustodesSpear runs, or the reach falls back to 1.3.
        /// </summary>
        private void BindSpearConfig(ConfigurationManagerAttributes admin)
        {
            SpearChargeShots = Config.Bind("Custodes", "SpearChargeShots", 5,
                new ConfigDescription("Halberd: ammo (shots) consumed by a charged shot.",
                    new AcceptableValueRange<int>(1, 30), admin));
            SpearChargeSeconds = Config.Bind("Custodes", "SpearChargeSeconds", 2.0f,
                new ConfigDescription("Halberd: seconds to hold the attack button for a charged shot.",
                    new AcceptableValueRange<float>(0.3f, 10f), admin));
            SpearChargeMult = Config.Bind("Custodes", "SpearChargeMultiplier", 2.0f,
                new ConfigDescription("Halberd: damage multiplier of the charged canister shot (without the Custodian set).",
                    new AcceptableValueRange<float>(1f, 10f), admin));
            SpearBrandSeconds = Config.Bind("Custodes", "SpearBrandSeconds", 8f,
                new ConfigDescription("Halberd: seconds a canister hit brands the target.",
                    new AcceptableValueRange<float>(0f, 60f), admin));
            SpearBrandBonus = Config.Bind("Custodes", "SpearBrandBonusPercent", 20f,
                new ConfigDescription("Halberd: extra damage (percent) Custodian wearers deal to branded targets.",
                    new AcceptableValueRange<float>(0f, 200f), admin));
            SpearBrandBurst = Config.Bind("Custodes", "SpearBrandBurst", 60f,
                new ConfigDescription("Halberd: true damage added when the blade detonates a brand (also staggers).",
                    new AcceptableValueRange<float>(0f, 1000f), admin));
            SpearSweepShots = Config.Bind("Custodes", "SpearSweepShots", 5,
                new ConfigDescription("Halberd: shots reloaded per enemy hit by the blade (max 3 enemies per swing).",
                    new AcceptableValueRange<int>(0, 30), admin));
            SpearSweepStamina = Config.Bind("Custodes", "SpearSweepStamina", 15f,
                new ConfigDescription("Halberd: stamina restored per enemy hit by the blade.",
                    new AcceptableValueRange<float>(0f, 100f), admin));
            SpearCounterSeconds = Config.Bind("Custodes", "SpearCounterSeconds", 3f,
                new ConfigDescription("Halberd: after a blade hit, the next shot within this many seconds deals double damage and costs no ammo.",
                    new AcceptableValueRange<float>(0f, 30f), admin));
            // The reach is read once by CreateCustodesSpear when the item is built, which is why
            // the description says it applies on game start.
            SpearReachMult = Config.Bind("Custodes", "SpearReachMultiplier", 1.3f,
                new ConfigDescription("Halberd: blade reach multiplier (applies on game start).",
                    new AcceptableValueRange<float>(1f, 3f), admin));
            SpearLargeStagger = Config.Bind("Custodes", "SpearLargeStagger", 1.5f,
                new ConfigDescription("Halberd: stagger multiplier of canister hits on large creatures and bosses.",
                    new AcceptableValueRange<float>(1f, 5f), admin));
            SpearComboFraction = Config.Bind("Custodes", "SpearComboDamage", 0.7f,
                new ConfigDescription("Halberd: damage multiplier per blade hit during the rapid combo (hold secondary attack).",
                    new AcceptableValueRange<float>(0f, 3f), admin));
            SpearComboInterval = Config.Bind("Custodes", "SpearComboInterval", 0.3f,
                new ConfigDescription("Halberd: seconds between rapid combo hits.",
                    new AcceptableValueRange<float>(0.1f, 2f), admin));
            SpearGuardAbsorb = Config.Bind("Custodes", "SpearGuardAbsorb", 300f,
                new ConfigDescription("Halberd: damage absorbed by the blade guard raised during secondary attacks (click and hold).",
                    new AcceptableValueRange<float>(0f, 10000f), admin));
            SpearComboStamina = Config.Bind("Custodes", "SpearComboStaminaPerSecond", 10f,
                new ConfigDescription("Halberd: stamina per second while holding the rapid combo.",
                    new AcceptableValueRange<float>(0f, 100f), admin));
        }

        // ================= DIVING =================

        private void BindDiveConfig(ConfigurationManagerAttributes admin)
        {
            DiveEnabled = Config.Bind("Diving", "Enabled", true,
                new ConfigDescription("Allow diving: hold Crouch while swimming to go down, hold Jump to come up, release both to float up slowly.",
                    null, admin));
            DiveSpeed = Config.Bind("Diving", "DiveSpeed", 3f,
                new ConfigDescription("Vertical speed (m/s) while diving down or swimming up.",
                    new AcceptableValueRange<float>(0.5f, 10f), admin));
            DiveFloatSpeed = Config.Bind("Diving", "FloatUpSpeed", 1.5f,
                new ConfigDescription("Vertical speed (m/s) at which you drift back up when no key is held.",
                    new AcceptableValueRange<float>(0f, 10f), admin));
            // The lower bound of 0 allows turning the extra depth drain off entirely.
            DiveStaminaPerMeter = Config.Bind("Diving", "StaminaPerMeterPerSecond", 1f,
                new ConfigDescription("Extra stamina drained per second for every metre below the surface (on top of normal swimming). " +
                    "Out of stamina underwater = drowning damage as in vanilla.",
                    new AcceptableValueRange<float>(0f, 20f), admin));
        }
    }
}
