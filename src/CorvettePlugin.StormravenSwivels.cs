/*
 * Builds and registers the Stormraven ship piece, a swivel-gun piece, a swivel cart and a
 * hand-held swivel gun by cloning vanilla prefabs and reshaping them. It also binds a group of
 * shield and melee settings. CreateStormraven strips the cloned ship with StripDrakkar, adds
 * generated meshes, pivots, engine-effect holders, colliders and a boarding trigger, moves the
 * ship controls and chest, retunes the Ship, WearNTear and Piece components and registers the
 * result with PieceManager. The turret-based piece and the cart both get the same post, yoke and
 * barrel hierarchy from AddSwivel; the hand gun uses AddSwivel only to render its icon. Each
 * Create method first checks that its source prefab exists and returns early if it is absent.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

#pragma warning disable VSTHRD200

namespace Corvette;

public partial class CorvettePlugin : BaseUnityPlugin
{
    private float m_axisHeight = 0.62f;

    /// <summary>Build the Stormraven variant: the Ashlands drakkar stripped and rebuilt as an assault
    /// craft with turret, nose guns, engine effects at the nozzles, box colliders, a cockpit seat
    /// and a cargo chest.</summary>
    private void CreateStormraven()
    {
        // The base ship is looked up only to test that it exists; the prefab that is actually
        // changed is the clone made below.
        GameObject ship = PrefabManager.Instance.GetPrefab(BaseShipPrefab);
        if (!ship)
        {
            Logger.LogError("Missing base ship; Stormraven not registered.");
            return;
        }

        GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(StormravenPrefabName, BaseShipPrefab);
        Transform t = prefab.transform;
        Transform existingColliders = t.Find("ship/colliders");
        // Layer choice: use the layer of the clone's existing "ship/colliders" child, otherwise
        // m_vehicleLayer if it is nonzero, otherwise the "vehicle" layer. It is read before
        // StripDrakkar runs, so the value comes from the unmodified clone.
        int layer = existingColliders ? existingColliders.gameObject.layer : (m_vehicleLayer != 0 ? m_vehicleLayer : LayerMask.NameToLayer("vehicle"));

        StripDrakkar(t);

        // All generated geometry hangs under this one "raven" child, and SetParent with false
        // keeps every local position relative to the ship root.
        var raven = new GameObject("raven") { layer = layer };
        raven.transform.SetParent(t, false);
        GameObject hullMesh = MeshLib.Build("sr_body", raven.transform, layer, "body");

        // The base and the turret are sibling pivots at the same position and scale, so the turret
        // can rotate without moving its base.
        GameObject turretBase = Pivot(raven.transform, "TurretBase", Stormraven.TurretPos, layer);
        turretBase.transform.localScale = Vector3.one * 1.45f;
        MeshLib.Build("sr_turret_base", turretBase.transform, layer, "turretbase");
        GameObject turret = Pivot(raven.transform, "Turret", Stormraven.TurretPos, layer);
        turret.transform.localScale = Vector3.one * 1.45f;
        MeshLib.Build("sr_turret", turret.transform, layer, "turret");
        // The muzzles are children of the scaled turret, so they follow its rotation and their
        // offsets are scaled too: 2.95 forward becomes about 4.28 in raven space.
        Pivot(turret.transform, "MuzzleL", new Vector3(-0.28f, 0.15f, 2.95f), layer);
        Pivot(turret.transform, "MuzzleR", new Vector3(0.28f, 0.15f, 2.95f), layer);

        // The nose pivot works the same way: NoseL and NoseR are mirrored in x and move with the
        // nose.
        GameObject nose = Pivot(raven.transform, "Nose", Stormraven.NosePos, layer);
        MeshLib.Build("sr_nose", nose.transform, layer, "nose");
        Pivot(nose.transform, "NoseL", new Vector3(-0.55f, 0f, 2.25f), layer);
        Pivot(nose.transform, "NoseR", new Vector3(0.55f, 0f, 2.25f), layer);

        // Empty pivots mirrored in x; nothing is attached to them here.
        Pivot(raven.transform, "PodL", new Vector3(-6.8f, 2.75f, 0.8f), layer);
        Pivot(raven.transform, "PodR", new Vector3(6.8f, 2.75f, 0.8f), layer);

        GameObject smelter = PrefabManager.Instance.GetPrefab(SmelterPrefab);
        // If the smelter prefab or its "_enabled" child is missing, the nozzle holders are still
        // created but get no flame or smoke.
        Transform flameRef = smelter ? smelter.transform.Find("_enabled") : null;
        foreach (Vector3 pos in Stormraven.Nozzles)
        {
            // One holder per entry in Stormraven.Nozzles, built inactive, so the cloned effects
            // under it stay off until something activates the holder.
            var ent = new GameObject("EngineFx") { layer = layer };
            ent.transform.SetParent(raven.transform, false);
            ent.transform.localPosition = pos;
            ent.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            ent.SetActive(false);
            if (flameRef != null)
            {
                CloneEffect(flameRef, "flames (1)", ent.transform, Vector3.zero);
                CloneEffect(flameRef, "smoke (1)", ent.transform, Vector3.zero);
            }
        }

        // Eleven boxes approximate the hull; each left and right pair differs only in the sign of
        // x. The fuselage footprint of 4.2 by 12 matches the float collider set further down.
        var colliders = new GameObject("colliders") { layer = layer };
        colliders.transform.SetParent(raven.transform, false);
        Box(colliders.transform, "fuselage", new Vector3(0f, 2.8f, 0f), new Vector3(4.2f, 3.2f, 12f), layer);
        Box(colliders.transform, "nosecone", new Vector3(0f, 2.75f, 7f), new Vector3(3.4f, 2.6f, 2.6f), layer);
        Box(colliders.transform, "cockpit", new Vector3(0f, 4.1f, 4.5f), new Vector3(2.4f, 1.5f, 3.2f), layer);
        Box(colliders.transform, "wingL", new Vector3(-5.6f, 3.4f, -0.8f), new Vector3(7.2f, 0.36f, 3.6f), layer);
        Box(colliders.transform, "wingR", new Vector3(5.6f, 3.4f, -0.8f), new Vector3(7.2f, 0.36f, 3.6f), layer);
        Box(colliders.transform, "nacelleL", new Vector3(-4.6f, 3.9f, -0.2f), new Vector3(1.9f, 1.9f, 6f), layer);
        Box(colliders.transform, "nacelleR", new Vector3(4.6f, 3.9f, -0.2f), new Vector3(1.9f, 1.9f, 6f), layer);
        Box(colliders.transform, "tail", new Vector3(0f, 7.1f, -6.6f), new Vector3(0.32f, 2.9f, 3.6f), layer);
        Box(colliders.transform, "htail", new Vector3(0f, 8.4f, -6.8f), new Vector3(5.2f, 0.26f, 2f), layer);
        Box(colliders.transform, "stepL", new Vector3(-2.6f, 0.7f, 0.5f), new Vector3(0.9f, 0.1f, 6f), layer);
        Box(colliders.transform, "stepR", new Vector3(2.6f, 0.7f, 0.5f), new Vector3(0.9f, 0.1f, 6f), layer);

        // The boarding trigger sits on the character_trigger layer, not the vehicle layer. With
        // centre (0, 3.5, -1.5) and size (20, 9, 24) it spans x -10 to 10, y -1 to 8 and z -13.5
        // to 10.5 in raven space.
        var onboard = new GameObject("OnboardTrigger") { layer = LayerMask.NameToLayer("character_trigger") };
        onboard.transform.SetParent(raven.transform, false);
        BoxCollider trigger = onboard.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = new Vector3(0f, 3.5f, -1.5f);
        trigger.size = new Vector3(20f, 9f, 24f);

        Transform interactive = t.Find("interactive");
        if (interactive)
        {
            foreach (Transform child in Children(interactive))
            {
                // Every child of "interactive" except "controls" is destroyed.
                if (child.name != "controls")
                {
                    Object.DestroyImmediate(child.gameObject);
                    continue;
                }

                // Renderers and colliders of the old controls are removed before the ShipControlls
                // transform is moved out, so the moved object keeps none of them and receives a
                // fresh BoxCollider below.
                foreach (MeshRenderer r in child.GetComponentsInChildren<MeshRenderer>(true))
                {
                    Object.DestroyImmediate(r);
                }

                foreach (Collider col in child.GetComponentsInChildren<Collider>(true))
                {
                    Object.DestroyImmediate(col);
                }

                ShipControlls controls = child.GetComponentInChildren<ShipControlls>(true);
                if (controls != null)
                {
                    Transform controlsChild = controls.transform;
                    // The controls move directly under the ship root, outside "interactive", at
                    // the cockpit position, and are forced active on the ship layer.
                    controlsChild.SetParent(t, false);
                    controlsChild.gameObject.name = "OBLEFEN_Board";
                    controlsChild.localPosition = new Vector3(0f, 3.2f, 6.2f);
                    controlsChild.localRotation = Quaternion.identity;
                    controlsChild.gameObject.layer = layer;
                    controlsChild.gameObject.SetActive(true);
                    var boardCol = controlsChild.gameObject.AddComponent<BoxCollider>();
                    boardCol.center = Vector3.zero;
                    boardCol.size = new Vector3(3.7f, 3.7f, 4.6f);
                    // Seated pose, a use range of 12 and a dismount offset 1.9 up and 1.1 back
                    // from the seat.
                    controls.m_attachAnimation = "attach_chair";
                    controls.m_maxUseRange = 12f;
                    controls.m_detachOffset = new Vector3(0f, 1.9f, -1.1f);
                    // The seat and the camera anchor are bare transforms under the ship root,
                    // placed from Stormraven.Cockpit and Stormraven.CockpitCam; the camera object
                    // gets no components here.
                    var attach = new GameObject("attachpoint");
                    attach.transform.SetParent(t, false);
                    attach.transform.localPosition = Stormraven.Cockpit;
                    attach.transform.localRotation = Quaternion.identity;
                    controls.m_attachPoint = attach.transform;
                    var cam = new GameObject("CockpitCam");
                    cam.transform.SetParent(t, false);
                    cam.transform.localPosition = Stormraven.CockpitCam;
                }

                // When ShipControlls sat deeper in the hierarchy it has just moved away, so the
                // leftover "controls" shell is destroyed. If ShipControlls was on "controls"
                // itself, that object moved and still matches here, so it is kept.
                if (child.GetComponentInChildren<ShipControlls>(true) == null)
                {
                    Object.DestroyImmediate(child.gameObject);
                }
            }
        }

        Transform chest = t.Find("piece_chest");
        if (chest)
        {
            // The chest loses only its renderers: its Container and colliders stay, so it works as
            // hidden storage inside the hull.
            foreach (MeshRenderer r in chest.GetComponentsInChildren<MeshRenderer>(true))
            {
                Object.DestroyImmediate(r);
            }

            chest.localPosition = new Vector3(-2.3f, 2f, -3.5f);
            chest.localRotation = Quaternion.Euler(0f, -90f, 0f);
            Container container = chest.GetComponent<Container>();
            if (container != null)
            {
                container.m_name = "$oblefen_sr_cargo";
                // 8 by 4 gives 32 cargo slots.
                container.m_width = 8;
                container.m_height = 4;
            }

            // A box is added only when no collider is left anywhere under the chest, so an
            // existing one is never doubled.
            if (chest.GetComponentInChildren<Collider>(true) == null)
            {
                chest.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.6f, 1.2f, 0.6f);
            }
        }

        // GetComponent is used without a check here, so the base prefab must carry a Ship
        // component.
        var ship_c = prefab.GetComponent<Ship>();
        ship_c.m_hasSail = false;
        ship_c.m_sailForceOffset = 0f;
        ship_c.m_sailCloth = null;
        if (ship_c.m_mastObject)
        {
            ship_c.m_mastObject.transform.rotation = t.rotation;
        }

        // Mathf.Max keeps the divisor at 0.5 or more. Example: m_force 0.5 and m_forceDistance 1
        // give neutral = -(9.81 / 25) * 1 = -0.3924. If m_disableLevel is higher, floatLevel is
        // -0.3924 and baseOffset = 1.8 + 0.3924 = 2.1924.
        float neutral = -(9.81f / (50f * Mathf.Max(0.01f, ship_c.m_force))) * ship_c.m_forceDistance;
        float floatLevel = Mathf.Min(ship_c.m_disableLevel, neutral);
        // The 1.8 here matches the centre-of-mass height given to the Stormraven component below.
        float baseOffset = 1.8f - floatLevel;
        if (ship_c.m_floatCollider)
        {
            // The float collider is recentred, sized to the fuselage footprint and made a trigger.
            ship_c.m_floatCollider.transform.localPosition = Vector3.zero;
            ship_c.m_floatCollider.size = new Vector3(4.2f, 0.5f, 12f);
            ship_c.m_floatCollider.isTrigger = true;
        }

        var wnt = prefab.GetComponent<WearNTear>();
        if (wnt != null)
        {
            // All three wear states point to the same hull mesh, so the look does not change with
            // damage; health comes from the StormravenHealth setting.
            wnt.m_new = hullMesh;
            wnt.m_worn = hullMesh;
            wnt.m_broken = hullMesh;
            wnt.m_fragmentRoots = new[] { hullMesh };
            wnt.m_health = StormravenHealth.Value;
            wnt.m_burnable = false;
            wnt.m_damages.m_fire = HitData.DamageModifier.Resistant;
        }

        var lod = prefab.GetComponent<LODGroup>();
        if (lod)
        {
            Object.DestroyImmediate(lod);
        }

        var piece = prefab.GetComponent<Piece>();
        if (piece != null)
        {
            // These flags drop the water-only placement rules, so the craft can be placed on land.
            piece.m_canBeRemoved = true;
            piece.m_waterPiece = false;
            piece.m_noInWater = false;
            piece.m_groundPiece = false;
            piece.m_groundOnly = false;
            piece.m_clipGround = true;
            piece.m_noClipping = false;
        }

        // The Stormraven component receives the centre of mass and the water offset computed
        // above.
        var stormraven = prefab.AddComponent<Stormraven>();
        stormraven.CenterOfMass = new Vector3(0f, 1.8f, 0f);
        stormraven.BaseWaterLevelOffset = baseOffset;
        prefab.AddComponent<StormravenWeapons>();
        prefab.AddComponent<ShipShield>();
        prefab.AddComponent<VehiclePaint>().Keys = new[] { "ultra" };

        // Hammer piece built at the black forge. Names and amounts are given in matching order:
        // 200 FlametalNew, 100 Gold, 60 MechanicalSpring and 80 CeramicPlate.
        PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
        {
            Name = "$piece_oblefen_stormraven",
            Description = "$piece_oblefen_stormraven_desc",
            PieceTable = PieceTables.Hammer,
            Icon = RenderIcon(prefab),
            CraftingStation = CraftingStations.BlackForge,
            Requirements = BuildRequirements(
                ["FlametalNew", "Gold", "MechanicalSpring", "CeramicPlate"],
                [200, 100, 60, 80])
        }));

        Logger.LogInfo("Stormraven registered.");
    }

    /// <summary>A swivel gun: a post, a yoke on the neck pivot and a barrel on the body pivot at
    /// axle height, with an eye point in front of the barrel.</summary>
    private GameObject AddSwivel(Transform parent, Vector3 position, float yaw, float scale, string name, int layer)
    {
        // Yaw only, then uniform scale. The neck pivot stays at the root origin while the body
        // pivot is raised to SwivelAxis, so the barrel pitches about that height.
        var root = new GameObject(name) { layer = layer };
        root.transform.SetParent(parent, false);
        root.transform.localPosition = position;
        root.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        root.transform.localScale = Vector3.one * scale;
        MeshLib.Build("swivel_post", root.transform, layer, "post");
        var neck = new GameObject("NeckRotation") { layer = layer };
        neck.transform.SetParent(root.transform, false);
        MeshLib.Build("swivel_yoke", neck.transform, layer, "yoke");
        var body = new GameObject("BodyRotation") { layer = layer };
        body.transform.SetParent(root.transform, false);
        body.transform.localPosition = new Vector3(0f, SwivelAxis, 0f);
        MeshLib.Build("swivel_barrel", body.transform, layer, "barrel");
        // The eye is a child of the body pivot, 0.7 ahead along its forward axis, so it follows
        // both yaw and pitch; the returned object is the root, not the barrel.
        var eye = new GameObject("Eye") { layer = layer };
        eye.transform.SetParent(body.transform, false);
        eye.transform.localPosition = new Vector3(0f, 0f, 0.7f);
        return root;
    }

    /// <summary>Swivel-gun piece: the vanilla turret without its Turret component and its modelled
    /// children (effect areas kept), with a resized collider and a swivel gun on top.</summary>
    private void CreateSwivelGun()
    {
        // Unlike CreateStormraven, this returns without logging if the vanilla turret is missing.
        if (PrefabManager.Instance.GetPrefab(TurretPrefab) == null)
        {
            return;
        }

        GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(SwivelPrefabName, TurretPrefab);
        Transform t = prefab.transform;
        var turretOld = prefab.GetComponent<Turret>();
        if (turretOld != null)
        {
            Object.DestroyImmediate(turretOld);
        }

        // Only direct children are checked: any child holding an EffectArea is kept with all its
        // descendants, and every other child is destroyed.
        foreach (Transform child in Children(t))
        {
            if (child.GetComponent<EffectArea>() == null)
            {
                Object.DestroyImmediate(child.gameObject);
            }
        }

        var col_box = prefab.GetComponent<BoxCollider>();
        if (col_box != null)
        {
            // The collider spans y from -0.1 to 1.2 around the post.
            col_box.size = new Vector3(0.5f, 1.3f, 0.5f);
            col_box.center = new Vector3(0f, 0.55f, 0f);
        }

        // The variable holds the swivel root returned by AddSwivel. The child name is the same one
        // CreateSwivelCart uses.
        GameObject body = AddSwivel(t, new Vector3(0f, 0.35f, 0f), 0f, 1f, "CorvetteCannon_0_swivel", prefab.layer);

        var wnt = prefab.GetComponent<WearNTear>();
        if (wnt != null)
        {
            // Wear states all show the swivel, and fragment creation is disabled with an empty
            // root list.
            wnt.m_new = body;
            wnt.m_worn = body;
            wnt.m_broken = body;
            wnt.m_fragmentRoots = new GameObject[0];
            wnt.m_autoCreateFragments = false;
        }

        prefab.AddComponent<CannonDurability>();
        prefab.AddComponent<CorvetteGuns>();

        var piece = prefab.GetComponent<Piece>();
        if (piece != null)
        {
            piece.m_canBeRemoved = true;
        }

        PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
        {
            Name = "$piece_oblefen_swivel",
            Description = "$piece_oblefen_swivel_desc",
            PieceTable = PieceTables.Hammer,
            CraftingStation = CraftingStations.Workbench,
            Icon = RenderIcon(prefab),
            Requirements = BuildRequirements(["Iron", "BlackMetal", "FineWood"], [10, 5, 5])
        }));

        Logger.LogInfo("Swivel gun registered.");
    }

    /// <summary>Swivel Cart: the vanilla cart carrying a swivel gun mounted facing backwards
    /// over its cargo bed.</summary>
    private void CreateSwivelCart()
    {
        // Returns silently when the vanilla cart is missing.
        if (PrefabManager.Instance.GetPrefab(CartPrefab) == null)
        {
            return;
        }

        GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(SwivelCartPrefabName, CartPrefab);
        Transform t = prefab.transform;
        // Yaw 180 turns the gun backwards, 0.75 up and 0.25 behind the cart origin.
        AddSwivel(t, new Vector3(0f, 0.75f, -0.25f), 180f, 1f, "CorvetteCannon_0_swivel", prefab.layer);
        prefab.AddComponent<CorvetteGuns>();
        prefab.AddComponent<VehiclePaint>().Keys = new[] { "carriage" };

        PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
        {
            Name = "$piece_oblefen_swivelcart",
            Description = "$piece_oblefen_swivelcart_desc",
            PieceTable = PieceTables.Hammer,
            Icon = RenderIcon(prefab),
            Requirements = BuildRequirements(
                ["Iron", "BlackMetal", "FineWood", "BronzeNails"],
                [10, 5, 25, 10]),
            CraftingStation = CraftingStations.Workbench
        }));

        Logger.LogInfo("Swivel cart registered.");
    }

    /// <summary>Swivel Hand: the frost staff (StaffIceShards) recast as a hand gun that fires a
    /// spread of canister pellets with the lightning staff's damage plus extra pierce, carried
    /// as a swivel barrel.</summary>
    private void CreateSwivelHand()
    {
        GameObject baseItem = PrefabManager.Instance.GetPrefab(SwivelHandBase);
        GameObject boltItem = PrefabManager.Instance.GetPrefab(CanisterStaffPrefab);
        ItemDrop staff = boltItem ? boltItem.GetComponent<ItemDrop>() : null;
        // All three inputs are needed: the base item to clone, the staff whose damage is copied
        // and the canister projectile.
        if (baseItem == null || staff == null || CanisterPrefab == null)
        {
            Logger.LogWarning("Hand swivel gun not registered (frost staff, Dundr or canister bolt missing).");
            return;
        }

        GameObject pelletPrefab = PrefabManager.Instance.CreateClonedPrefab(SwivelPelletName, CanisterPrefab);
        var proj = pelletPrefab.GetComponent<Projectile>();
        float projectileVel = 200f;
        if (proj != null)
        {
            // Lifetime is range divided by the fixed speed, so pellets vanish at SwivelRange: a
            // range of 100 gives 0.5 seconds. The same 200 is used as m_projectileVel below, so
            // the two must change together.
            proj.m_ttl = SwivelRange.Value / projectileVel;
        }

        // The cloned pellet is registered so the attack can spawn it.
        PrefabManager.Instance.AddPrefab(pelletPrefab);

        var icon_holder = new GameObject("OBLEFEN_SwivelIcon");
        // The holder exists only to render the icon on layer 0 and is destroyed at once. If
        // rendering returns null, no icon list is passed.
        AddSwivel(icon_holder.transform, Vector3.zero, 0f, 1f, "swivel", 0);
        Sprite icon = RenderIcon(icon_holder);
        Object.DestroyImmediate(icon_holder);

        var item = new CustomItem(SwivelHandName, SwivelHandBase, new ItemConfig
        {
            Name = SwivelHandToken,
            Description = "$item_oblefen_swivelhand_desc",
            Amount = 1,
            CraftingStation = CraftingStations.Workbench,
            Icons = icon != null ? new[] { icon } : null,
            Requirements = new[]
            {
                new RequirementConfig("Iron", 10, 0, true),
                new RequirementConfig("BlackMetal", 10, 0, true),
                new RequirementConfig("FineWood", 5, 0, true),
                new RequirementConfig("Eitr", 5, 0, true)
            }
        });

        ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
        ItemDrop.ItemData ds = staff.m_itemData;
        // Damage is the staff's at its maximum quality. Pierce adds a percentage of that total:
        // 100 total damage with CanisterPierce 50 adds 50 pierce.
        HitData.DamageTypes dmg = ds.GetDamage(ds.m_shared.m_maxQuality, 0f);
        float total = dmg.GetTotalDamage();
        dmg.m_pierce += total * CanisterPierce.Value / 100f;
        shared.m_damages = dmg;
        // Per-level damage is cleared and max quality is set to 1, so the item has no upgrade
        // levels.
        shared.m_damagesPerLevel = default;
        shared.m_maxQuality = 1;
        shared.m_useDurability = false;
        shared.m_attackForce = ds.m_shared.m_attackForce;
        shared.m_attackStatusEffect = null;
        Attack atk = shared.m_attack;
        atk.m_attackProjectile = pelletPrefab;
        // Each use fires SwivelHandPellets pellets spread by SwivelSpread, at the fixed speed of
        // 200 with no lower bound, costing neither eitr nor stamina.
        atk.m_projectiles = SwivelHandPellets.Value;
        atk.m_projectileAccuracy = SwivelSpread.Value;
        atk.m_projectileAccuracyMin = 0f;
        atk.m_projectileVel = projectileVel;
        atk.m_projectileVelMin = 0f;
        atk.m_attackEitr = 0f;
        atk.m_attackStamina = 0f;
        atk.m_burstInterval = SwivelCooldown.Value;

        // The secondary attack is replaced with a blank Attack.
        shared.m_secondaryAttack = new Attack();

        Transform attach = item.ItemDrop.transform.Find("attach");
        if (attach != null)
        {
            // The base item's renderers under "attach" are disabled rather than destroyed, and the
            // swivel barrel is built in their place.
            foreach (MeshRenderer r in attach.GetComponentsInChildren<MeshRenderer>(true))
            {
                r.enabled = false;
            }

            GameObject barrel = MeshLib.Build("swivel_barrel", attach, item.ItemDrop.gameObject.layer, "barrel");
            barrel.transform.localRotation = Quaternion.identity;
            barrel.transform.localPosition = new Vector3(0f, 0f, 0.4f);
            // The muzzle sits 0.62 along the barrel, which is itself 0.4 ahead of "attach", so
            // about 1.02 ahead of the hand joint.
            var muzzle = new GameObject("OBLEFEN_Muzzle");
            muzzle.transform.SetParent(barrel.transform, false);
            muzzle.transform.localPosition = new Vector3(0f, 0f, 0.62f);
            // Projectiles start from the muzzle joint with no extra height, range or offset. These
            // settings are applied only when "attach" exists.
            atk.m_attackOriginJoint = "OBLEFEN_Muzzle";
            atk.m_useCharacterFacing = false;
            atk.m_attackHeight = 0f;
            atk.m_attackRange = 0f;
            atk.m_attackOffset = 0f;
        }

        ItemManager.Instance.AddItem(item);
        Logger.LogInfo("Hand swivel gun registered.");
    }

    /// <summary>Binds the storm shield, relic storm shield, chainsword and power fist settings;
    /// the shield model placement is open to everyone, the rest is admin-only.</summary>
    private void BindWh40kConfig(ConfigurationManagerAttributes admin)
    {
        // Model placement uses this non-admin attribute so each player can adjust it; every
        // balance value below uses the admin attribute passed in.
        var any = new ConfigurationManagerAttributes { IsAdminOnly = false };
        // Rotation and offset have no range limit and, per their descriptions, take effect on
        // re-equip.
        StormShieldRotation = Config.Bind("Wh40kArms", "StormShieldRotation", new Vector3(0f, 0f, 0f), new ConfigDescription("Extra rotation (degrees) of the storm shield models in the hand, applied after automatic alignment to the vanilla tower shield. Applies on re-equip.", null, any));
        StormShieldOffset = Config.Bind("Wh40kArms", "StormShieldOffset", new Vector3(0f, 0f, 0f), new ConfigDescription("Extra position offset (metres) of the storm shield models in the hand. Applies on re-equip.", null, any));
        StormShieldLayerAbsorb = Config.Bind("Wh40kArms", "StormShieldLayerAbsorb", 500f, new ConfigDescription("Storm shield: damage absorbed by the energy layer while the shield is raised.", new AcceptableValueRange<float>(0f, 100000f), admin));
        StormShieldLayerRecover = Config.Bind("Wh40kArms", "StormShieldLayerRecover", 60f, new ConfigDescription("Storm shield: seconds until the energy layer is back after it breaks.", new AcceptableValueRange<float>(1f, 3600f), admin));
        RelicShieldLayerAbsorb = Config.Bind("Wh40kArms", "RelicShieldLayerAbsorb", 1000f, new ConfigDescription("Relic storm shield: damage absorbed by the energy layer while raised.", new AcceptableValueRange<float>(0f, 100000f), admin));
        RelicShieldLayerRecover = Config.Bind("Wh40kArms", "RelicShieldLayerRecover", 45f, new ConfigDescription("Relic storm shield: seconds until the energy layer is back after it breaks.", new AcceptableValueRange<float>(1f, 3600f), admin));
        RelicFearRange = Config.Bind("Wh40kArms", "RelicFearRange", 8f, new ConfigDescription("Relic storm shield: radius of the fear pulse while raised.", new AcceptableValueRange<float>(0f, 50f), admin));
        RelicFearSeconds = Config.Bind("Wh40kArms", "RelicFearSeconds", 3f, new ConfigDescription("Relic storm shield: seconds non-boss enemies flee per pulse.", new AcceptableValueRange<float>(0f, 60f), admin));
        RelicFearInterval = Config.Bind("Wh40kArms", "RelicFearInterval", 12f, new ConfigDescription("Relic storm shield: seconds between fear pulses.", new AcceptableValueRange<float>(1f, 600f), admin));
        // The key string ChainswordSawDamageMult differs from the field name. Config values are
        // stored under the key, so changing it would leave existing saved values behind.
        ChainsawSawFraction = Config.Bind("Wh40kArms", "ChainswordSawDamageMult", 0.7f, new ConfigDescription("Chainsword: damage multiplier per hit while sawing (hold primary attack: continuous swings at 1.5x animation speed).", new AcceptableValueRange<float>(0f, 5f), admin));
        PowerFistBlunt = Config.Bind("Wh40kArms", "PowerFistBlunt", 180f, new ConfigDescription("Power fist: blunt damage.", new AcceptableValueRange<float>(0f, 5000f), admin));
        PowerFistLightning = Config.Bind("Wh40kArms", "PowerFistLightning", 40f, new ConfigDescription("Power fist: lightning damage.", new AcceptableValueRange<float>(0f, 5000f), admin));
    }
}
