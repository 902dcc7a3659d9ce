/*
 * Builds and registers three hammer pieces (a walking Dreadnought, an enchanting table and a water
 * fish net) and binds the Gungnir and hold-attack settings. The Dreadnought and fish net are
 * cloned from a vanilla chest prefab, while the table starts from an empty prefab. Each builder
 * strips the inherited visuals and colliders and rebuilds them from MeshLib meshes, then retunes
 * the kept Container, WearNTear and Piece components. It then attaches its behaviour components
 * and hands the prefab to PieceManager with a PieceConfig. The Dreadnought builder relies on the
 * Pivot and Box helpers to lay out its joint hierarchy.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Clones the base chest, strips it to a bare networked body, then rebuilds it. The rebuilt
        /// body is a scaled joint hierarchy with meshes, colliders, a rider seat, a roof chest,
        /// exhaust jets and a physics body, plus behaviour components and a flamer projectile
        /// prefab. Everything under "dread" scales with s automatically. Objects parented straight
        /// to the root (board collider, attach point, camera point) have s multiplied into their
        /// positions and sizes by hand.
        /// </summary>
        private void CreateDreadnought()
        {
            GameObject baseChest = PrefabManager.Instance.GetPrefab(DreadBasePrefab);
            // Without the base prefab nothing is cloned or registered, and none of the later steps
            // run.
            if (baseChest == null)
            {
                Logger.LogError("Missing vanilla prefab piece_chest_wood; Dreadnought not registered.");
                return;
            }

            GameObject mech = PrefabManager.Instance.CreateClonedPrefab(DreadnoughtPrefabName, baseChest);
            Transform root = mech.transform;
            // m_vehicleLayer is cached across calls, and zero is treated as "not looked up yet".
            // The first call resolves the "vehicle" layer by name and stores it for later builds.
            int vehicleLayer = m_vehicleLayer != 0 ? m_vehicleLayer : LayerMask.NameToLayer("vehicle");
            if (m_vehicleLayer == 0) m_vehicleLayer = vehicleLayer;

            // Strip the chest's children, colliders and mesh so we can rebuild it.
            foreach (Transform child in Children(root)) UnityEngine.Object.DestroyImmediate(child.gameObject);
            // Only components on the root itself are removed here; the children were already
            // destroyed above, so nothing of the chest's look or collision remains.
            foreach (Collider col in mech.GetComponents<Collider>()) UnityEngine.Object.DestroyImmediate(col);
            foreach (MeshRenderer r in mech.GetComponents<MeshRenderer>()) UnityEngine.Object.DestroyImmediate(r);
            foreach (MeshFilter mf in mech.GetComponents<MeshFilter>()) UnityEngine.Object.DestroyImmediate(mf);

            Container chestContainer = mech.GetComponent<Container>();
            // The effect lists are read before the Container is destroyed, so the new roof chest
            // can reuse them. A chest without a Container falls back to empty lists.
            var openFx = chestContainer != null ? chestContainer.m_openEffects : new EffectList();
            var closeFx = chestContainer != null ? chestContainer.m_closeEffects : new EffectList();
            // The root stops being a chest itself; storage moves to a child Container built
            // further down.
            if (chestContainer != null) UnityEngine.Object.DestroyImmediate(chestContainer);

            ZNetView nv = mech.GetComponent<ZNetView>();
            if (nv != null)
            {
                // Marks the mech's ZDO as persistent and prioritized so it is saved and synced
                // ahead of ordinary objects.
                nv.m_persistent = true;
                nv.m_type = ZDO.ObjectType.Prioritized;
            }

            // ---- visual ----
            float s = Mathf.Clamp(DreadScale.Value, 0.5f, 3f);
            // DreadScale is clamped, so 5 becomes 3 and 0.2 becomes 0.5. This local scale carries
            // every mesh, pivot and collider built under "dread".
            GameObject visual = new GameObject("dread") { layer = vehicleLayer };
            visual.transform.SetParent(root, false);
            visual.transform.localScale = Vector3.one * s;
            // "Upper" sits at the visual origin. Torso, arms, rack, roof chest and jets are all
            // hung under it, so they move together when it turns.
            GameObject upper = Pivot(visual.transform, "Upper", Vector3.zero, vehicleLayer);
            GameObject torso = MeshLib.Build("dread_torso", upper.transform, vehicleLayer, "torso");

            // Walking legs: pivot at the hip joint, geometry hangs down to the ground.
            GameObject legR = Pivot(visual.transform, "HipR", Dreadnought.Hip, vehicleLayer);
            // The left hip mirrors the right one across X. For example, a Hip of (0.8, 2, 0) gives
            // (-0.8, 2, 0).
            GameObject legL = Pivot(visual.transform, "HipL", new Vector3(-Dreadnought.Hip.x, Dreadnought.Hip.y, Dreadnought.Hip.z), vehicleLayer);
            MeshLib.Build("dread_leg", legR.transform, vehicleLayer, "leg");
            GameObject meshLegL = MeshLib.Build("dread_leg", legL.transform, vehicleLayer, "leg");
            // Only the left leg mesh gets the negative X scale, not its hip pivot. Rotations
            // applied to the pivot therefore stay unmirrored, while the geometry appears as a
            // mirror image of the right leg.
            meshLegL.transform.localScale = new Vector3(-1f, 1f, 1f);

            // Arms and weapon muzzles hang off the shoulders / chest joints.
            GameObject armR = Pivot(upper.transform, "ShoulderR", Dreadnought.Shoulder, vehicleLayer);
            // The left shoulder is the right shoulder with X negated, the same as the hips.
            GameObject armL = Pivot(upper.transform, "ShoulderL",
                new Vector3(-Dreadnought.Shoulder.x, Dreadnought.Shoulder.y, Dreadnought.Shoulder.z), vehicleLayer);
            MeshLib.Build("dread_arm_r", armR.transform, vehicleLayer, "arm");
            MeshLib.Build("dread_arm_l", armL.transform, vehicleLayer, "arm");

            // The muzzles are empty transforms in arm-local space. Because they are children of
            // the arm pivots, they follow the arms' rotation and the visual scale.
            Pivot(armR.transform, "MuzzleCannon", new Vector3(0.1f, -0.85f, 3.05f), vehicleLayer);
            Pivot(armR.transform, "MuzzleMelta", new Vector3(0.1f, -1.22f, 2.65f), vehicleLayer);
            Pivot(armL.transform, "MuzzleFlamer", new Vector3(-0.1f, -1.4f, 2.5f), vehicleLayer);
            Pivot(armL.transform, "Fist", new Vector3(-0.1f, -0.95f, 2.6f), vehicleLayer);
            // The rack pivot is a child of Upper, and its own muzzle is placed relative to the
            // rack.
            GameObject rackPivot = Pivot(upper.transform, "Rack", Dreadnought.RackPos, vehicleLayer);
            MeshLib.Build("dread_rack", rackPivot.transform, vehicleLayer, "rack");
            Pivot(rackPivot.transform, "MuzzleRack", new Vector3(0f, 0.25f, 0.4f), vehicleLayer);

            // ---- simple box colliders mirroring the look ----
            GameObject colliders = new GameObject("colliders") { layer = vehicleLayer };
            // The collider root sits under the visual, so every box and capsule is scaled by s. It
            // hangs from "dread" rather than Upper or the hips, so it does not follow those pivots
            // when they rotate.
            colliders.transform.SetParent(visual.transform, false);
            // Upper body: torso + pelvis bridge.
            Box(colliders.transform, "torso", new Vector3(0f, 3.45f, 0f), new Vector3(2.6f, 2.1f, 1.8f), vehicleLayer);
            Box(colliders.transform, "hatch", new Vector3(0f, 4.75f, -0.1f), new Vector3(1.4f, 0.5f, 1.2f), vehicleLayer);
            Box(colliders.transform, "pelvis", new Vector3(0f, 2.05f, 0f), new Vector3(1.7f, 0.5f, 1.2f), vehicleLayer);
            Box(colliders.transform, "shoulderR", new Vector3(1.75f, 4.1f, 0f), new Vector3(0.9f, 1.1f, 1.3f), vehicleLayer);
            Box(colliders.transform, "shoulderL", new Vector3(-1.75f, 4.1f, 0f), new Vector3(0.9f, 1.1f, 1.3f), vehicleLayer);
            // Legs: tall upright capsules.
            foreach (float side in new[] { 1f, -1f })
            {
                // Builds one capsule per side, with side +1 for right and -1 for left, offset
                // along X by SwivelAxis.
                GameObject leg = new GameObject(side > 0f ? "legR" : "legL") { layer = vehicleLayer };
                leg.transform.SetParent(colliders.transform, false);
                leg.transform.localPosition = new Vector3(side * SwivelAxis, 1.0f, 0.05f);
                var cap = leg.AddComponent<CapsuleCollider>();
                // A direction of 1 is Unity's Y axis. A height of 2 centred at local y 1 spans 0
                // to 2, so at s = 1.5 the leg reaches from the ground to 3.
                cap.direction = 1;
                cap.radius = 0.45f;
                cap.height = 2.0f;
                cap.center = Vector3.zero;
            }

            // ---- rider attach point, climb volume and camera pivot ----
            GameObject seatColl = new GameObject("OBLEFEN_Board") { layer = vehicleLayer };
            seatColl.transform.SetParent(root, false);
            seatColl.transform.localPosition = new Vector3(0f, 1.45f, 0.25f) * s;
            BoxCollider seatBox = seatColl.AddComponent<BoxCollider>();
            seatBox.size = new Vector3(1.0f, 1.1f, 1.5f) * s;

            GameObject attach = new GameObject("attachpoint");
            attach.transform.SetParent(root, false);
            // The attach and camera points are also root children, so their configured offsets are
            // scaled by hand the same way.
            attach.transform.localPosition = Dreadnought.Cockpit * s;
            GameObject camPoint = new GameObject("CockpitCam");
            camPoint.transform.SetParent(root, false);
            camPoint.transform.localPosition = Dreadnought.CockpitCam * s;

            // The seat logic lives on the board object and is given the attach and camera
            // transforms. The detach offset is not multiplied by s.
            DreadnoughtControls seat = seatColl.AddComponent<DreadnoughtControls>();
            seat.m_attachPoint = attach.transform;
            seat.m_cameraPoint = camPoint.transform;
            seat.m_detachOffset = new Vector3(0f, -1.6f, 1.6f);

            // ---- cargo storage in the hull roof (vanilla chest, 8x4) ----
            GameObject chestObj = new GameObject("piece_chest") { layer = vehicleLayer };
            chestObj.transform.SetParent(upper.transform, false);
            chestObj.transform.localPosition = new Vector3(0f, 3.1f, -1.38f);
            chestObj.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            chestObj.transform.localScale = Vector3.one;
            // The grid is 8 wide by 4 high, which gives 32 slots.
            Container chest = chestObj.AddComponent<Container>();
            chest.m_name = "$oblefen_dread_cargo";
            chest.m_width = 8;
            chest.m_height = 4;
            chest.m_openEffects = openFx;
            chest.m_closeEffects = closeFx;
            // The child chest has no ZNetView of its own, so the mech's view is handed in as the
            // root object override for its inventory data.
            chest.m_rootObjectOverride = nv;
            BoxCollider chestCol = chestObj.AddComponent<BoxCollider>();
            chestCol.center = Vector3.zero;
            chestCol.size = new Vector3(1.6f, 1.2f, 0.6f);
            // The rack mesh is reused, stretched on Y and flattened on Z, as the pack look of the
            // chest.
            GameObject packVisual = MeshLib.Build("dread_rack", chestObj.transform, vehicleLayer, "packvisual");
            packVisual.transform.localScale = new Vector3(1f, 1.6f, 0.9f);

            // ---- exhaust jets (effects start hidden) ----
            GameObject smelter = PrefabManager.Instance.GetPrefab(SmelterPrefab);
            // If the smelter prefab or its "_enabled" child is absent, the jets still get their
            // meshes, just without flame and smoke.
            Transform enabledFx = smelter != null ? smelter.transform.Find("_enabled") : null;
            // Builds one jet per side, at X of -1.05 and +1.05 in Upper space.
            foreach (float side in new[] { -1f, 1f })
            {
                GameObject jetMesh = MeshLib.Build("dread_jet", upper.transform, vehicleLayer, "jet");
                jetMesh.transform.localPosition = new Vector3(side * 1.05f, 3.6f, -1.45f);
                GameObject jet = new GameObject("JetFx") { layer = vehicleLayer };
                jet.transform.SetParent(jetMesh.transform, false);
                jet.transform.localPosition = new Vector3(0f, -1.45f, 0f);
                // Rotating 180° about X points the effect's local up axis downward. The holder is
                // deactivated so the copied effects stay hidden until something activates it.
                jet.transform.localRotation = Quaternion.Euler(180f, 0f, 0f);
                jet.SetActive(false);
                if (enabledFx != null)
                {
                    CloneEffect(enabledFx, "flames (1)", jet.transform, Vector3.zero);
                    CloneEffect(enabledFx, "smoke (1)", jet.transform, Vector3.zero);
                }
            }

            // Reuses a Rigidbody carried over from the clone, or adds one.
            Rigidbody rb = mech.GetComponent<Rigidbody>() ?? mech.AddComponent<Rigidbody>();
            rb.mass = 2500f;
            rb.linearDamping = 0.3f;
            rb.angularDamping = 3f;
            rb.useGravity = true;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            // Freezing X and Z rotation keeps the mech upright and lets it turn only about Y.
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            // The centre of mass scales with the model. For example, s = 2 puts it at y 2.6.
            rb.centerOfMass = new Vector3(0f, 1.3f * s, 0f);

            // Position, rotation and body velocity are synced so other clients see the mech move
            // smoothly.
            ZSyncTransform zsync = mech.GetComponent<ZSyncTransform>() ?? mech.AddComponent<ZSyncTransform>();
            zsync.m_syncPosition = true;
            zsync.m_syncRotation = true;
            zsync.m_syncBodyVelocity = true;

            // Reuse the chest's WearNTear / Piece with the torso as the visual.
            WearNTear wear = mech.GetComponent<WearNTear>();
            if (wear != null)
            {
                wear.m_new = torso;
                wear.m_worn = torso;
                wear.m_broken = torso;
                wear.m_fragmentRoots = new[] { torso };
                wear.m_health = DreadHealth.Value;
                wear.m_burnable = false;
                wear.m_noSupportWear = false;
                wear.m_supports = false;
            }
            // These flags on the cloned Piece let the mech be placed freely, on land or in water,
            // and be removed again, but not placed in dungeons.
            Piece piece = mech.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_canBeRemoved = true;
                piece.m_waterPiece = false;
                piece.m_noInWater = false;
                piece.m_groundPiece = false;
                piece.m_groundOnly = false;
                piece.m_clipGround = true;
                piece.m_noClipping = false;
                piece.m_allowedInDungeons = false;
            }

            var body = mech.AddComponent<Dreadnought>();
            // Handing the same clamped scale to the Dreadnought component keeps its runtime values
            // in step with the geometry built above.
            body.Scale = s;
            mech.AddComponent<DreadnoughtWeapons>();
            mech.AddComponent<DreadRam>();
            mech.AddComponent<ShipShield>();
            mech.AddComponent<VehiclePaint>().Keys = new[] { "ultra" };

            // The flamer's projectile: a copy of the staff fireball without gravity
            // and with a short lifetime.
            GameObject staffItem = PrefabManager.Instance.GetPrefab("StaffFireball");
            // Each lookup step falls back to null, so a missing item, ItemDrop or attack
            // projectile skips the flame prefab quietly.
            ItemDrop staff = staffItem != null ? staffItem.GetComponent<ItemDrop>() : null;
            GameObject staffProjectile = staff != null ? staff.m_itemData.m_shared.m_attack.m_attackProjectile : null;
            // The name check means the flame projectile is cloned and added at most once, even if
            // this builder runs again.
            if (staffProjectile != null && PrefabManager.Instance.GetPrefab(DreadFlamePrefabName) == null)
            {
                GameObject flame = PrefabManager.Instance.CreateClonedPrefab(DreadFlamePrefabName, staffProjectile);
                Projectile projectile = flame.GetComponent<Projectile>();
                if (projectile != null)
                {
                    // With zero gravity and a 0.7-second lifetime, the fireball flies straight and
                    // dies soon, which gives the flamer its short reach.
                    projectile.m_gravity = 0f;
                    projectile.m_ttl = 0.7f;
                    projectile.m_doOwnerRaytest = false;
                }
                PrefabManager.Instance.AddPrefab(flame);
            }

            // The cost is given as parallel arrays in matching order: 150 FlametalNew, 80 Gold, 40
            // MechanicalSpring and 60 CeramicPlate. RenderIcon receives the fully built mech.
            var pieceConfig = new PieceConfig
            {
                Name = "$piece_oblefen_dreadnought",
                Description = "$piece_oblefen_dreadnought_desc",
                PieceTable = PieceTables.Hammer,
                Icon = RenderIcon(mech),
                CraftingStation = CraftingStations.BlackForge,
                Requirements = BuildRequirements(
                    new[] { "FlametalNew", "Gold", "MechanicalSpring", "CeramicPlate" },
                    new[] { 150, 80, 40, 60 }),
            };
            PieceManager.Instance.AddPiece(new CustomPiece(mech, false, pieceConfig));
            Logger.LogInfo("Dreadnought registered.");
        }

        /// <summary>
        /// Creates an empty, named transform on the given layer at a local position under the
        /// parent. It is returned so callers can hang meshes, muzzles or further pivots from it.
        /// </summary>
        private static GameObject Pivot(Transform parent, string name, Vector3 local, int layer)
        {
            GameObject g = new GameObject(name) { layer = layer };
            g.transform.SetParent(parent, false);
            g.transform.localPosition = local;
            return g;
        }

        /// <summary>
        /// The collider centre stays at zero and the object itself is moved to the centre. Size is
        /// in the parent's local units, so the parent's scale applies on top.
        /// </summary>
        private static void Box(Transform parent, string name, Vector3 center, Vector3 size, int layer)
        {
            GameObject g = new GameObject(name) { layer = layer };
            g.transform.SetParent(parent, false);
            g.transform.localPosition = center;
            BoxCollider b = g.AddComponent<BoxCollider>();
            b.size = size;
        }

        // =====================================================================
        //  Enchanting table (hammer, workbench)
        // =====================================================================

        private void CreateEnchantTable()
        {
            // Starts from Jotunn's empty prefab with a ZNetView, then removes the empty prefab's
            // own renderer, mesh and collider before building the table. The table gets the
            // "enchant" mesh, a stone WearNTear, a Piece and an EnchantTable component.
            GameObject prefab = PrefabManager.Instance.CreateEmptyPrefab(EnchantPrefabName, true);
            // Strip the empty prefab's own renderer, mesh and collider so only the built visual remains.
            foreach (Renderer r in prefab.GetComponents<Renderer>()) UnityEngine.Object.DestroyImmediate(r);
            foreach (MeshFilter mf in prefab.GetComponents<MeshFilter>()) UnityEngine.Object.DestroyImmediate(mf);
            foreach (Collider c in prefab.GetComponents<Collider>()) UnityEngine.Object.DestroyImmediate(c);
            // Both the root and the built visual go on the "piece" layer.
            int layer = LayerMask.NameToLayer("piece");
            prefab.layer = layer;
            GameObject visual = MeshLib.Build("enchant", prefab.transform, layer, "visual");
            BoxCollider col = prefab.AddComponent<BoxCollider>();
            // A box centred at y 0.6 with height 1.2 spans from the ground (0) to 1.2, roughly 1.8
            // by 1.0 across.
            col.center = new Vector3(0f, 0.6f, 0f);
            col.size = new Vector3(1.8f, 1.2f, 1.0f);
            WearNTear wear = prefab.AddComponent<WearNTear>();
            wear.m_health = 600f;
            wear.m_noRoofWear = true;
            wear.m_noSupportWear = false;
            wear.m_supports = false;
            // One visual serves all three damage states, so the table does not change look as it
            // wears.
            wear.m_new = visual;
            wear.m_worn = visual;
            wear.m_broken = visual;
            wear.m_materialType = WearNTear.MaterialType.Stone;
            Piece piece = prefab.AddComponent<Piece>();
            piece.m_canBeRemoved = true;
            piece.m_groundPiece = false;
            prefab.AddComponent<EnchantTable>();

            // The cost is 30 Stone, 10 FineWood, 2 Crystal and 3 SurtlingCore, paired by position.
            // The table is built at a workbench.
            PieceConfig table = new PieceConfig
            {
                Name = "$piece_oblefen_enchant",
                Description = "$piece_oblefen_enchant_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = CraftingStations.Workbench,
                Icon = RenderIcon(prefab),
                Requirements = BuildRequirements(
                    new[] { "Stone", "FineWood", "Crystal", "SurtlingCore" },
                    new[] { 30, 10, 2, 3 }),
            };
            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, table));
            Logger.LogInfo("Enchanting table registered.");
        }

        // =====================================================================
        //  Fish net (hammer, workbench; placed in water)
        // =====================================================================

        private void CreateFishNet()
        {
            // Clones the base chest, keeps its ZNetView, Container, WearNTear and Piece, and
            // replaces its look and collision with a net hanging below the origin. It then adds
            // the FishNet component and registers the piece.
            GameObject baseChest = PrefabManager.Instance.GetPrefab(FishNetBase);
            if (baseChest == null)
            {
                Logger.LogWarning("Vanilla prefab piece_chest_wood missing; fish net not registered.");
                return;
            }

            // The clone's own layer is kept and reused for the new visual.
            GameObject net = PrefabManager.Instance.CreateClonedPrefab(FishNetPrefabName, baseChest);
            int layer = net.layer;
            // Passing true also catches components on inactive children. The children themselves
            // are destroyed in the final pass.
            foreach (Renderer r in net.GetComponentsInChildren<Renderer>(true)) UnityEngine.Object.DestroyImmediate(r);
            foreach (MeshFilter mf in net.GetComponentsInChildren<MeshFilter>(true)) UnityEngine.Object.DestroyImmediate(mf);
            foreach (Collider c in net.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.DestroyImmediate(c);
            foreach (Transform child in Children(net.transform)) UnityEngine.Object.DestroyImmediate(child.gameObject);

            // The net mesh hangs below the piece origin.
            GameObject visual = MeshLib.Build("fishnet", net.transform, layer, "visual");
            // The mesh sits 2.1 below the piece origin, so the placement point is near its top.
            visual.transform.localPosition = new Vector3(0f, -2.1f, 0f);

            // One wide box collider covering the whole net.
            BoxCollider col = net.AddComponent<BoxCollider>();
            // The centre is -0.8 and the height 2.6, so the box spans y -2.1 to 0.5. Its bottom
            // lines up with the mesh offset, and its 4.2 by 4.2 footprint covers the net.
            col.center = new Vector3(0f, -0.79999995f, 0f);
            col.size = new Vector3(4.2f, 2.6f, 4.2f);

            // Reuse the chest's container as a 4x2 basket without open/closed visuals.
            Container container = net.GetComponent<Container>();
            if (container != null)
            {
                container.m_name = "$piece_oblefen_fishnet";
                // A 4 by 2 grid gives 8 slots. With the open and closed objects cleared there is
                // no lid visual to toggle, and the net is kept even when empty.
                container.m_width = 4;
                container.m_height = 2;
                container.m_open = null;
                container.m_closed = null;
                container.m_autoDestroyEmpty = false;
            }

            // Reuse the chest's WearNTear with the net as the visual.
            WearNTear wear = net.GetComponent<WearNTear>();
            if (wear != null)
            {
                // All damage states use the net visual, and fragment roots are cleared.
                wear.m_new = visual;
                wear.m_worn = visual;
                wear.m_broken = visual;
                wear.m_fragmentRoots = null;
                wear.m_health = 400f;
                wear.m_noRoofWear = false;
                wear.m_noSupportWear = false;
                wear.m_supports = false;
            }
            Piece piece = net.GetComponent<Piece>();
            if (piece != null)
            {
                // Marked as a water piece and not barred from water, so it can be placed on water
                // as the heading says.
                piece.m_waterPiece = true;
                piece.m_noInWater = false;
                piece.m_groundPiece = false;
                piece.m_groundOnly = false;
                piece.m_canBeRemoved = true;
            }

            net.AddComponent<FishNet>();

            // The cost is 40 Wood, 16 Resin and 12 LeatherScraps, in matching order.
            PieceConfig netCfg = new PieceConfig
            {
                Name = "$piece_oblefen_fishnet",
                Description = "$piece_oblefen_fishnet_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = CraftingStations.Workbench,
                Icon = RenderIcon(net),
                Requirements = BuildRequirements(
                    new[] { "Wood", "Resin", "LeatherScraps" },
                    new[] { 40, 16, 12 }),
            };
            PieceManager.Instance.AddPiece(new CustomPiece(net, false, netCfg));
            Logger.LogInfo("Fish net registered.");
        }

        /// <summary>
        /// Binds every Gungnir setting under the "Gungnir" section, each with the shared admin
        /// attributes and an AcceptableValueRange. That range makes BepInEx clamp stored values, so
        /// for example a ThrowRangeM of 300 reads back as 200.
        /// </summary>
        private void BindGungnirConfig(ConfigurationManagerAttributes admin)
        {
            GungnirRange = Config.Bind("Gungnir", "ThrowRangeM", 50f,
                new ConfigDescription("Odin's spear: throw range (m). Everything along the line is hit.", new AcceptableValueRange<float>(5f, 200f), admin));
            GungnirRadius = Config.Bind("Gungnir", "LineRadiusM", 1.5f,
                new ConfigDescription("Odin's spear: radius (m) around the flight line that is hit.", new AcceptableValueRange<float>(0.2f, 8f), admin));
            GungnirCooldown = Config.Bind("Gungnir", "CooldownSeconds", 30f,
                new ConfigDescription("Odin's spear: seconds between throws.", new AcceptableValueRange<float>(0f, 600f), admin));
            GungnirChargeSeconds = Config.Bind("Gungnir", "ChargeSeconds", 2f,
                new ConfigDescription("Odin's spear: hold the throw key this long for a full-power throw.", new AcceptableValueRange<float>(0.1f, 10f), admin));
            GungnirChargeMult = Config.Bind("Gungnir", "ChargeMultiplier", 2f,
                new ConfigDescription("Odin's spear: damage multiplier of a fully charged throw (ramps from 1).", new AcceptableValueRange<float>(1f, 10f), admin));
            GungnirPierceBonus = Config.Bind("Gungnir", "PierceBonusPercent", 50f,
                new ConfigDescription("Odin's spear: extra pierce damage as a percentage of the base damage.", new AcceptableValueRange<float>(0f, 500f), admin));
            GungnirLightningBonus = Config.Bind("Gungnir", "LightningBonusPercent", 25f,
                new ConfigDescription("Odin's spear: extra lightning damage as a percentage of the base damage (the shock).", new AcceptableValueRange<float>(0f, 500f), admin));
            GungnirBlastRadius = Config.Bind("Gungnir", "ImpactRadiusM", 6f,
                new ConfigDescription("Odin's spear: radius (m) of the impact blast where the spear lands.", new AcceptableValueRange<float>(0f, 30f), admin));
            GungnirBlastFraction = Config.Bind("Gungnir", "ImpactDamageFraction", 0.6f,
                new ConfigDescription("Odin's spear: impact blast damage as a fraction of the throw damage.", new AcceptableValueRange<float>(0f, 3f), admin));
            GungnirParalyzeSeconds = Config.Bind("Gungnir", "ParalyzeSeconds", 3f,
                new ConfigDescription("Odin's spear: seconds a hit creature is paralysed (cannot move).", new AcceptableValueRange<float>(0f, 30f), admin));
            GungnirReturnSeconds = Config.Bind("Gungnir", "ReturnAfterSeconds", 3f,
                new ConfigDescription("Odin's spear: seconds the spear stays stuck at the impact point before flying back to your hand.", new AcceptableValueRange<float>(0f, 30f), admin));
            GungnirReturnSpeed = Config.Bind("Gungnir", "ReturnSpeedMps", 60f,
                new ConfigDescription("Odin's spear: speed (m/s) of the flight back to your hand.", new AcceptableValueRange<float>(5f, 500f), admin));
            // Per its description, this speed only drives the visible flight. At the defaults, 50
            // m at 500 m/s takes 0.1 s.
            GungnirSpeed = Config.Bind("Gungnir", "FlightSpeedMps", 500f,
                new ConfigDescription("Odin's spear: visual flight speed (m/s). The hit itself is instant along the line.", new AcceptableValueRange<float>(20f, 2000f), admin));
        }

        /// <summary>
        /// Binds the two hold-attack settings under "Wh40kArms" with the same admin attributes.
        /// HoldChargeSeconds is clamped to 0.2–5 and the slam stamina to 0–200.
        /// </summary>
        private void BindHoldConfig(ConfigurationManagerAttributes admin)
        {
            HoldChargeSeconds = Config.Bind("Wh40kArms", "HoldChargeSeconds", 0.6f,
                new ConfigDescription("Chain axe / power fist / chainsword: seconds to hold an attack button for the charged version.", new AcceptableValueRange<float>(0.2f, 5f), admin));
            PowerFistSlamStamina = Config.Bind("Wh40kArms", "PowerFistSlamStamina", 40f,
                new ConfigDescription("Power fist: stamina cost of the ground slam (hold secondary attack).", new AcceptableValueRange<float>(0f, 200f), admin));
        }
    }
}
