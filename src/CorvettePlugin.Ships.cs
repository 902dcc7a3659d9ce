/*
 * Builds and registers the mod's prefabs once vanilla prefabs are available, running one labelled
 * setup step after another through Safe. CreateShip is shared by the corvette and both airships.
 * It clones a vanilla ship prefab, strips its visuals and colliders, and rebuilds hull, colliders,
 * rigging, guns, lanterns, workshop and interactives from positions in a text layout file. The
 * helpers it calls all edit that same clone. Each ship build overwrites plugin fields such as the
 * vehicle layer, and may overwrite the axis height and the static spawn-mast position, so values
 * from the most recently built ship remain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Handler for the prefab manager's vanilla-prefabs event. Each feature is wrapped in a
        /// Safe call with a label, and the register total is logged after every step.
        /// </summary>
        void CreatePrefabs()
        {
            // Unsubscribes itself first, so a later raise of the event does not clone and register
            // every prefab a second time under the same names.
            PrefabManager.OnVanillaPrefabsAvailable -= CreatePrefabs;
            Safe("shell", CreateShell);
            Safe("canister", CreateCanister);
            Safe("corvette", CreateCorvette);
            // Both airships reuse the corvette builder with airship set to true. Item names and
            // amounts are paired by position, so "Blackwood" needs 80 for the zeppelin and 120 for
            // the VTOL.
            Safe("airship zeppelin", () => CreateShip(ZeppelinPrefabName, "airship_zeppelin", "airship_zeppelin_layout.txt", true, "zeppelin",
                new[] { "Blackwood", "IronNails", "FlametalNew", "LinenThread", "Tar", "CeramicPlate", "SurtlingCore" }, new[] { 80, 200, 20, 100, 20, 20, 10 }));
            Safe("airship vtol", () => CreateShip(VtolPrefabName, "airship_vtol", "airship_vtol_layout.txt", true, "vtol",
                new[] { "Blackwood", "IronNails", "FlametalNew", "LinenThread", "Tar", "CeramicPlate", "SurtlingCore" }, new[] { 120, 200, 30, 40, 20, 20, 10 }));
            Safe("dreadnought", CreateDreadnought);
            Safe("stormraven", CreateStormraven);
            Safe("fish net", CreateFishNet);
            Safe("mooring post", CreateMooringPost);
            Safe("cannon", CreateCannon);
            Safe("cannon cart", CreateCannonCart);
            Safe("swivel gun", CreateSwivelGun);
            Safe("swivel cart", CreateSwivelCart);
            Safe("hand swivel", CreateSwivelHand);
            Safe("jump pack", CreateJumpPack);
            Safe("quests", CreateQuestSystem);
            Safe("boss loot", CreateBossLoot);
            Safe("enchanting table", CreateEnchantTable);
            Safe("pets", CreatePetSystem);
            Safe("astartes", CreateAstartes);
            Safe("custodes", CreateCustodes);
            Safe("custodes shield", () => CustodesShield.Create(Logger));
            Safe("armor paint", () => ArmorPaint.Create(Logger));
            Safe("earth staff", () => EarthStaff.Create(Logger));
            Safe("bolter", () => Bolter.Create(Logger));
            Safe("gungnir", () => Gungnir.Create(Logger));
            Safe("industry", () => Industry.Create(Logger));
            // Config switch. When it is off, the hammer is never created and only an info line is
            // logged.
            if (UniversalHammerEnabled.Value) Safe("universal hammer", () => UniversalHammer.Create(Logger));
            else Logger.LogInfo("Universal hammer disabled by config.");
            Safe("thermite", () => ThermiteBomb.Create(Logger));
            Safe("ship shield", () => ShipShield.Create(Logger));
            Safe("astartes shield", () => AstartesShield.Create(Logger));
            Safe("shockwave", () => ShockFx.Create(Logger));
            Safe("wh40k arms", () => Wh40kArms.Create(Logger));
            Safe("sea drake", () => SeaDrake.Create(Logger));
            Safe("sea commands", PiratesCommand.Register);
            Safe("stakes", () => Stakes.Apply(Logger));
            LogRegisterTotal();
        }

        void CreateShell()
        {
            // Walks staff prefab, then ItemDrop, then attack projectile, using Unity's implicit
            // bool so that a missing prefab or component yields null instead of throwing.
            GameObject staff = PrefabManager.Instance.GetPrefab(StaffPrefab);
            ItemDrop staffDrop = staff ? staff.GetComponent<ItemDrop>() : null;
            GameObject projectile = staffDrop ? staffDrop.m_itemData.m_shared.m_attack.m_attackProjectile : null;
            if (projectile == null)
            {
                Logger.LogWarning("Staff of Fracturing projectile not found; cannons will use the staff's own projectile.");
                return;
            }

            // The shell is a renamed clone, so changes below do not touch the staff's own
            // projectile.
            GameObject shell = PrefabManager.Instance.CreateClonedPrefab(ShellPrefabName, projectile);
            Projectile p = shell.GetComponent<Projectile>();
            if (p != null)
            {
                // Lifetime is raised to at least 12 seconds and never shortened: a ttl of 5
                // becomes 12, while 20 stays 20.
                p.m_ttl = Mathf.Max(p.m_ttl, 12f);
                p.m_doOwnerRaytest = false;
            }
            PrefabManager.Instance.AddPrefab(shell);
        }

        void CreateCanister()
        {
            GameObject staff = PrefabManager.Instance.GetPrefab(CanisterStaffPrefab);
            ItemDrop staffDrop = staff ? staff.GetComponent<ItemDrop>() : null;
            GameObject projectile = staffDrop ? staffDrop.m_itemData.m_shared.m_attack.m_attackProjectile : null;
            if (projectile == null)
            {
                Logger.LogWarning("Dundr projectile not found; cannons will not use canister shot.");
                return;
            }
            // Same lookup as the shell, but CanisterPrefab is assigned only after a successful
            // clone. When the projectile is missing, the field is left unchanged.
            GameObject shell = PrefabManager.Instance.CreateClonedPrefab(CanisterPrefabName, projectile);
            Projectile p = shell.GetComponent<Projectile>();
            if (p != null) p.m_doOwnerRaytest = false;
            PrefabManager.Instance.AddPrefab(shell);
            CanisterPrefab = shell;
            Logger.LogInfo("Canister shot registered.");
        }

        void CreateCorvette()
        {
            // The corvette is the only non-airship built here, with a five-item recipe paired by
            // position with its amounts.
            CreateShip(ShipPrefabName, "corvette_hull", "corvette_layout.txt", false, "corvette",
                new[] { "FineWood", "IronNails", "BlackMetal", "LinenThread", "Tar" }, new[] { 80, 200, 40, 40, 20 });
        }

        void CreateShip(string prefabName, string hullMesh, string layoutFile, bool airship, string key, string[] reqItems, int[] reqAmounts)
        {
            // Without the vanilla base ship there is nothing to clone, so the build stops before
            // any state is touched.
            if (PrefabManager.Instance.GetPrefab(BaseShipPrefab) == null)
            {
                Logger.LogError("Missing vanilla prefab " + BaseShipPrefab + "; Corvette not registered.");
                return;
            }
            GameObject ship = PrefabManager.Instance.CreateClonedPrefab(prefabName, BaseShipPrefab);
            Transform root = ship.transform;

            Transform cols = root.Find("ship/colliders");
            // Reads the layer from the vanilla collider node before StripDrakkar empties it. The
            // named "vehicle" layer is the fallback. Every object created below uses this layer.
            m_vehicleLayer = cols ? cols.gameObject.layer : LayerMask.NameToLayer("vehicle");

            // materials from the vanilla drakkar: merged wood (floor/wall) and iron (grate/wall) atlases
            MeshRenderer hullR = null;
            Transform hullNew = root.Find("ship/visual/hull_new");
            if (hullNew) hullR = hullNew.GetComponentInChildren<MeshRenderer>(true);
            // The hull material must be read here, because StripDrakkar destroys hull_new's
            // children on the next line.
            MeshLib.Init(FindVanillaMaterial("wood_floor", "woodwall"), FindVanillaMaterial("iron_grate", "metalwall"),
                hullR ? hullR.sharedMaterial : null);

            // Removes the vanilla ship's meshes, colliders and seats so the layout can rebuild
            // them. This comes after the layer and material lookups above, which depend on those
            // objects.
            StripDrakkar(root);

            // layout parsing
            List<float[]> boxes = new List<float[]>();
            List<float[]> yards = new List<float[]>();
            List<float[]> mounts = new List<float[]>();
            List<float[]> masts = new List<float[]>();
            List<float[]> lamps = new List<float[]>();
            List<float[]> swivels = new List<float[]>();
            Vector3 workshopPos = Vector3.zero;
            Vector3 spawnPos = Vector3.zero;
            List<float[]> props = new List<float[]>();
            float[] boiler = null;
            Vector3 firebox = Vector3.zero;
            List<Vector3> funnels = new List<Vector3>();
            Vector3 captainSeat = Vector3.zero;
            float water = 0.4f;
            float deck = 1.9f;
            float helmSeatZ = -11.5f;
            Vector3 chest = Vector3.zero, helm = Vector3.zero, ladder = Vector3.zero;
            // Layout format: one keyword per line, followed by space-separated floats parsed with
            // invariant culture. Blank lines and '#' lines are skipped. Unknown keywords are
            // ignored, and single-value keys such as water or helm keep the last occurrence. An
            // extra space yields an empty token, which float.Parse rejects with a FormatException.
            string[] lines = MeshLib.LoadText(layoutFile).Split('\n');
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                string[] tok = line.Split(' ');
                // Holds the numbers after the keyword, so "water 0.5" gives v = {0.5}. A keyword
                // with too few numbers throws when the case indexes past the end.
                float[] v = new float[tok.Length - 1];
                for (int i = 1; i < tok.Length; i++) v[i - 1] = float.Parse(tok[i], CultureInfo.InvariantCulture);
                switch (tok[0])
                {
                    case "box": boxes.Add(v); break;
                    case "yard": yards.Add(v); break;
                    case "mount": mounts.Add(v); break;
                    case "mast": masts.Add(v); break;
                    case "lamp": lamps.Add(v); break;
                    case "swivel": swivels.Add(v); break;
                    case "workshop": workshopPos = new Vector3(v[0], v[1], v[2]); break;
                    case "spawn": spawnPos = new Vector3(v[0], v[1], v[2]); break;
                    case "prop": props.Add(v); break;
                    case "boiler": boiler = v; break;
                    case "firebox": firebox = new Vector3(v[0], v[1], v[2]); break;
                    case "funnel": funnels.Add(new Vector3(v[0], v[1], v[2])); break;
                    case "captain": captainSeat = new Vector3(v[0], v[1], v[2]); break;
                    case "water": water = v[0]; break;
                    case "deck": deck = v[0]; break;
                    case "axis": m_axisHeight = v[0]; break;
                    case "chest": chest = new Vector3(v[0], v[1], v[2]); break;
                    case "helm":
                        // The helm line takes a fourth value, the seat's z, used later to place
                        // the attach point behind the wheel.
                        helm = new Vector3(v[0], v[1], v[2]); helmSeatZ = v[3]; break;
                    case "ladder": ladder = new Vector3(v[0], v[1], v[2]); break;
                }
            }

            // hull visual
            GameObject corvette = new GameObject("corvette") { layer = m_vehicleLayer };
            corvette.transform.SetParent(root, false);
            GameObject visual = MeshLib.Build(hullMesh, corvette.transform, m_vehicleLayer, "hull");

            // merged collider from the mesh-matching slabs plus config boxes
            GameObject colRoot = new GameObject("colliders") { layer = m_vehicleLayer };
            colRoot.transform.SetParent(corvette.transform, false);
            // The slab set is always "corvette_slabs", whatever hullMesh is passed, so airships
            // get the same mesh colliders. Each slab becomes its own convex MeshCollider under
            // colRoot.
            foreach (KeyValuePair<string, Mesh> slab in MeshLib.LoadMeshes("corvette_slabs"))
            {
                GameObject go = new GameObject(slab.Key) { layer = m_vehicleLayer };
                go.transform.SetParent(colRoot.transform, false);
                MeshCollider mc = go.AddComponent<MeshCollider>();
                mc.sharedMesh = slab.Value;
                mc.convex = true;
            }
            foreach (float[] b in boxes)
            {
                GameObject box = new GameObject("box") { layer = m_vehicleLayer };
                box.transform.SetParent(colRoot.transform, false);
                box.transform.localPosition = new Vector3(b[0], b[1], b[2]);
                // Box values are x y z, size x y z, then yaw (b[6]) and pitch (b[7]). Euler takes
                // pitch first, so the two are swapped here.
                box.transform.localRotation = Quaternion.Euler(b[7], b[6], 0f);
                box.AddComponent<BoxCollider>().size = new Vector3(b[3], b[4], b[5]);
            }

            // sailing yards: pivot transform with the yard and sail visuals offset along z
            foreach (float[] y in yards)
            {
                // Yard values: y[0] is the pivot's z, y[1] its height, y[2] the width, y[3] the
                // sail height, and y[4] the visual's z offset from the pivot, plus 0.15.
                float visualZ = y[4] + 0.15f;
                GameObject pivot = new GameObject("YardPivot") { layer = m_vehicleLayer };
                pivot.transform.SetParent(corvette.transform, false);
                // The pivot stays on the centreline at x = 0. The yard and sail hang off it along
                // z, so rotating the pivot swings both together.
                pivot.transform.localPosition = new Vector3(0f, y[1], y[0]);
                pivot.transform.localRotation = Quaternion.identity;
                GameObject yard = MeshLib.Build("yard", pivot.transform, m_vehicleLayer, null);
                yard.transform.localPosition = new Vector3(0f, 0f, visualZ);
                yard.transform.localScale = new Vector3(y[2], 0.28f, 0.28f);
                GameObject sail = new GameObject("SailFull") { layer = m_vehicleLayer };
                sail.transform.SetParent(pivot.transform, false);
                sail.transform.localPosition = new Vector3(0f, -0.15f, visualZ);
                // The sail is 92% of the yard width, so a yard of 10 gives a 9.2-wide sail. The
                // negative z scale mirrors the sail mesh front-to-back.
                sail.transform.localScale = new Vector3(y[2] * 0.92f, y[3], -0.9f);
                GameObject bulge = MeshLib.Build("sail", sail.transform, m_vehicleLayer, null);
                // The sail mesh is scaled relative to SailFull, so the final width and height
                // follow the yard values above.
                bulge.transform.localScale = new Vector3(1f, 0.07f, 0.07f);
            }

            // boiler: collider plus cloned smelter fire/smoke at the configured firebox/funnel positions
            if (boiler != null) AddBoiler(corvette.transform, colRoot.transform, boiler, firebox, funnels);

            // propellers and rotors, oriented along their axis
            foreach (float[] p in props)
            {
                Vector3 axis = new Vector3(p[4], p[5], p[6]);
                // p[0] chooses the mesh ("airprop_2" for 2). A mostly upward axis such as (0,1,0)
                // passes "AirRotor" as the last Build argument, and any other axis, such as
                // (0,0,1), passes "AirProp".
                GameObject prop = MeshLib.Build("airprop_" + (int)p[0], corvette.transform, m_vehicleLayer, axis.y > 0.5f ? "AirRotor" : "AirProp");
                prop.transform.localPosition = new Vector3(p[1], p[2], p[3]);
                // FromToRotation turns the mesh's forward (z) onto the configured axis, so the
                // layout gives a direction, not angles.
                prop.transform.localRotation = Quaternion.FromToRotation(Vector3.forward, axis);
            }

            // cannon mounts
            for (int i = 0; i < mounts.Count; i++)
            {
                float[] m = mounts[i];
                // A mount's fifth value above 0.5 marks a chaser. Mount 2 flagged 1 is named
                // CannonPrefix + "2_chaser", and unflagged it is CannonPrefix + "2_side".
                AddCannon(root, new Vector3(m[0], m[1], m[2]), m[3], 1f, CannonPrefix + i + (m[4] > 0.5f ? "_chaser" : "_side"), m_vehicleLayer);
            }

            // swivel guns, numbered after the cannon mounts
            for (int i = 0; i < swivels.Count; i++)
            {
                float[] sw = swivels[i];
                // Numbering continues after the mounts so names stay unique: with 4 mounts, the
                // first swivel is CannonPrefix + "4_swivel". The swivel also sits 0.05 lower than
                // its layout height.
                AddSwivel(root, new Vector3(sw[0], sw[1] - 0.05f, sw[2]), sw[3], 1f, CannonPrefix + (mounts.Count + i) + "_swivel", m_vehicleLayer);
            }

            foreach (float[] mast in masts)
                AddLantern(corvette.transform, LanternPrefab, "New", new Vector3(0f, mast[1] + 2.6f, mast[0] + mast[2] * 0.9f), 90f);

            foreach (float[] l in lamps)
                AddLantern(corvette.transform, HoodedLanternPrefab, "default", new Vector3(l[0], l[1], l[2]), l[3]);

            // crafting station
            AddWorkshop(ship, corvette.transform, workshopPos);

            // spawn mast: collider and spawn point on the deck
            if (spawnPos != Vector3.zero)
            {
                // Static, so each ship whose layout has a spawn line overwrites this value for all
                // ships.
                ShipSpawnPoint.MastLocal = spawnPos;
                GameObject mast = new GameObject("SpawnMast") { layer = m_vehicleLayer };
                mast.transform.SetParent(corvette.transform, false);
                mast.transform.localPosition = spawnPos;
                BoxCollider bc = mast.AddComponent<BoxCollider>();
                // The collider's centre is 1.1 above the spawn point and its height is 2.2, so its
                // base sits at the spawn point's height.
                bc.center = new Vector3(0f, 1.1f, 0f);
                bc.size = new Vector3(0.7f, 2.2f, 0.7f);
                mast.AddComponent<ShipSpawnPoint>();
            }

            // captain's seat
            AddCaptainSeat(root, captainSeat);

            // relocated helm, chest and ladders
            RepositionInteractives(root, chest, helm, ladder, new Vector3(helm.x, helm.y + 0.4f, helmSeatZ), deck);

            // ship component: sails off, hull float profile
            Ship drakkar = ship.GetComponent<Ship>();
            drakkar.m_hasSail = false;
            Logger.LogInfo($"Drakkar sail force offset={drakkar.m_sailForceOffset} -> 0");
            drakkar.m_sailForceOffset = 0f;
            drakkar.m_sailCloth = null;
            // Aligns the mast object with the hull so its rotation stays fixed at the hull's.
            if (drakkar.m_mastObject) drakkar.m_mastObject.transform.rotation = root.rotation; // no sail to trim
            // Estimates how far the vanilla hull settles below its float point from the vanilla
            // buoyancy settings. Force is clamped to at least 0.01 so it cannot divide by zero.
            // With force 0.5 and distance 2, this is -(9.81/25) × 2 = -0.7848.
            float vanillaDisplacement = -(9.81f / (50f * Mathf.Max(0.01f, drakkar.m_force))) * drakkar.m_forceDistance;
            // Uses the disable level instead when it is the lower of the two values.
            float displacement = Mathf.Min(drakkar.m_disableLevel, vanillaDisplacement);
            // Shifts the waterline so that, seen from the centre of mass, the new hull floats at
            // the layout's water height. For example, a centre height of 1, water 0.4 and
            // displacement -0.7848 give 1 - 0.4 + 0.7848 = 1.3848.
            float corvetteOffset = ShipCenterOfMassY - water - displacement;
            Logger.LogInfo($"Drakkar float params: force={drakkar.m_force} dist={drakkar.m_forceDistance} disable={drakkar.m_disableLevel} offset={drakkar.m_waterLevelOffset} -> corvette offset={corvetteOffset}");
            drakkar.m_waterLevelOffset = corvetteOffset;
            if (drakkar.m_floatCollider)
            {
                Vector3 fp = drakkar.m_floatCollider.transform.localPosition;
                // Moves the float collider to the layout water height and keeps its x and z.
                drakkar.m_floatCollider.transform.localPosition = new Vector3(fp.x, water, fp.z);
            }

            WearNTear wnt = ship.GetComponent<WearNTear>();
            if (wnt != null)
            {
                // All three damage states show the same rebuilt hull, so the hull looks the same
                // at any health. The fragment root is set to the hull as well.
                wnt.m_new = visual;
                wnt.m_worn = visual;
                wnt.m_broken = visual;
                wnt.m_fragmentRoots = new GameObject[] { visual };
                if (airship)
                {
                    wnt.m_damages.m_fire = HitData.DamageModifier.Immune; // no burning the balloon
                    wnt.m_burnable = false;
                }
            }

            LODGroup lod = ship.GetComponent<LODGroup>();
            // DestroyImmediate is used so the group is gone at once, before the icon is rendered
            // further down.
            if (lod) { DestroyImmediate(lod); }

            Piece piece = ship.GetComponent<Piece>();
            if (piece != null) piece.m_canBeRemoved = true;

            // The hull component receives the same centre of mass and waterline offset used in the
            // float calculation above.
            CorvetteHull corvetteHull = ship.AddComponent<CorvetteHull>();
            corvetteHull.CenterOfMass = new Vector3(0f, ShipCenterOfMassY, 0f);
            corvetteHull.BaseWaterLevelOffset = corvetteOffset;
            ship.AddComponent<CorvetteRig>();
            ship.AddComponent<CorvetteDredge>();
            ship.AddComponent<ShipGunWear>();
            ship.AddComponent<CorvetteGuns>();
            if (airship)
            {
                // Only airships get the flight and ram components. Every ship gets the rest.
                ship.AddComponent<Airship>();
                ship.AddComponent<AirshipRam>();
            }
            ship.AddComponent<ShipShield>();
            ship.AddComponent<VehiclePaint>();
            ship.AddComponent<RudderHelm>();

            PieceConfig pieceConfig = new PieceConfig
            {
                Name = "$piece_oblefen_" + key,
                Description = "$piece_oblefen_" + key + "_desc",
                PieceTable = PieceTables.Hammer,
                Icon = RenderIcon(ship),
                Requirements = BuildRequirements(reqItems, reqAmounts),
                CraftingStation = CraftingStations.Workbench
            };
            PieceManager.Instance.AddPiece(new CustomPiece(ship, false, pieceConfig));
            Logger.LogInfo((airship ? "Airship " + key : ModName) + " registered with " + mounts.Count + " cannons, " + swivels.Count + " swivel guns" +
                (airship ? " and " + props.Count + " propellers" : "") + ".");
        }

        /// <summary>
        /// Box values are centre x y z and size x y z, with no rotation. The boiler's collider and
        /// component are made before any vanilla lookup, so they exist even when the effects are
        /// missing.
        /// </summary>
        void AddBoiler(Transform visual, Transform colliders, float[] box, Vector3 firebox, List<Vector3> funnels)
        {
            GameObject go = new GameObject("Boiler") { layer = m_vehicleLayer };
            go.transform.SetParent(colliders, false);
            go.transform.localPosition = new Vector3(box[0], box[1], box[2]);
            go.AddComponent<BoxCollider>().size = new Vector3(box[3], box[4], box[5]);
            AirshipBoiler airBoiler = go.AddComponent<AirshipBoiler>();

            GameObject lit = new GameObject("BoilerLit") { layer = m_vehicleLayer };
            lit.transform.SetParent(visual, false);
            // All fire, light, sound and smoke clones go under this object, so they are hidden
            // until something activates it.
            lit.SetActive(false); // inactive by default

            GameObject smelter = PrefabManager.Instance.GetPrefab(SmelterPrefab);
            Smelter smelterDef = smelter ? smelter.GetComponent<Smelter>() : null;
            // Uses the smelter's fuel-added effect list for the boiler, when the smelter component
            // is found.
            if (smelterDef != null) airBoiler.m_fuelAddedEffects = smelterDef.m_fuelAddedEffects; // vanilla fuel-added effects

            Transform enabled = smelter ? smelter.transform.Find("_enabled") : null;
            if (enabled == null)
            {
                Logger.LogWarning("Vanilla smelter effects not found; the airship boiler has no fire or smoke.");
                return;
            }
            CloneEffect(enabled, "flames (1)", lit.transform, firebox);
            // The light sits 0.2 above the firebox and 0.4 toward -z. Each funnel gets its own
            // smoke clone.
            CloneEffect(enabled, "Point light", lit.transform, firebox + new Vector3(0f, 0.2f, -0.4f));
            CloneEffect(enabled, "sfx_fire_loop", lit.transform, firebox);
            foreach (Vector3 f in funnels) CloneEffect(enabled, "smoke (1)", lit.transform, f);
        }

        static void CloneEffect(Transform source, string child, Transform parent, Vector3 position)
        {
            Transform fx = source.Find(child);
            // A missing effect child is skipped silently, so the other effects are still cloned.
            if (fx == null) return;
            GameObject inst = UnityEngine.Object.Instantiate(fx.gameObject, parent);
            // Instantiate appends "(Clone)" to names, so the source name is restored. The clone
            // keeps the source's local rotation but takes the given position.
            inst.name = fx.name;
            inst.transform.localPosition = position;
            inst.transform.localRotation = fx.localRotation;
        }

        void AddWorkshop(GameObject ship, Transform visual, Vector3 position)
        {
            // The crafting station sits on the ship root. Build, discover and use ranges all take
            // the same config value.
            CraftingStation cs = ship.AddComponent<CraftingStation>();
            cs.m_name = "$oblefen_shipworkshop";
            cs.m_canRepair = true;
            cs.m_craftRequireRoof = false;
            cs.m_craftRequireFire = false;
            cs.m_showBasicRecipies = true;
            cs.m_rangeBuild = WorkshopRange.Value;
            cs.m_discoverRange = WorkshopRange.Value;
            cs.m_useDistance = WorkshopRange.Value;
            cs.m_useAnimation = 1;
            cs.m_icon = null;
            ship.AddComponent<ShipWorkshop>();

            GameObject ws = new GameObject("Workshop") { layer = m_vehicleLayer };
            ws.transform.SetParent(visual, false);
            ws.transform.localPosition = position;
            // The bench mesh and its 1.5 × 1 × 0.7 collider, lifted 0.5 so it rests on the
            // workshop position, are the object players interact with.
            MeshLib.Build("bench", ws.transform, m_vehicleLayer, "bench");
            BoxCollider col = ws.AddComponent<BoxCollider>();
            col.center = new Vector3(0f, 0.5f, 0f);
            col.size = new Vector3(1.5f, 1f, 0.7f);
            ws.AddComponent<ShipWorkshopInteract>();
        }

        /// <summary>
        /// Runs on the freshly cloned prefab. DestroyImmediate removes objects at once, so later
        /// Find calls in CreateShip no longer see them.
        /// </summary>
        static void StripDrakkar(Transform root)
        {
            Transform visual = root.Find("ship/visual");
            if (visual)
                foreach (Transform t in Children(visual))
                {
                    string n = t.name;
                    // These nodes are kept as empty containers, with only their children removed.
                    // "Customize" and "unused" are left untouched, and every other visual child is
                    // destroyed.
                    if (n == "Mast" || n == "hull_new" || n == "hull_worn" || n == "hull_broken") { foreach (Transform c in Children(t)) DestroyImmediate(c.gameObject); continue; }
                    if (n == "Customize" || n == "unused") continue;
                    DestroyImmediate(t.gameObject);
                }
            Transform cols = root.Find("ship/colliders");
            // Every vanilla collider is removed. The rebuilt colliders live under the new
            // "colliders" object instead.
            if (cols) foreach (Transform t in Children(cols)) DestroyImmediate(t.gameObject);
            Transform hidesPlane = root.Find("Hides_Plane.004");
            if (hidesPlane) DestroyImmediate(hidesPlane.gameObject);
        }

        /// <summary>
        /// Layout positions are local to the ship root and are turned into world positions with
        /// TransformPoint, so this works wherever the clone sits.
        /// </summary>
        static void RepositionInteractives(Transform root, Vector3 chest, Vector3 helm, Vector3 ladder, Vector3 seat, float deckY)
        {
            Transform interactive = root.Find("interactive");
            if (interactive) foreach (Transform t in Children(interactive))
            {
                // Vanilla seats and the mast and front interactives are removed outright.
                if (t.name.StartsWith("sit_") || t.name == "mast" || t.name == "front") { DestroyImmediate(t.gameObject); continue; }
                if (t.name == "controls")
                {
                    t.position = root.TransformPoint(new Vector3(helm.x, helm.y + 0.85f, helm.z));
                    // The helm renderers are removed but the object and its controls remain, so
                    // steering works from the new spot with no vanilla wheel showing.
                    foreach (MeshRenderer r in t.GetComponentsInChildren<MeshRenderer>(true)) DestroyImmediate(r);
                    ShipControlls sc = t.GetComponentInChildren<ShipControlls>(true);
                    if (sc != null)
                    {
                        sc.m_attachAnimation = "attach_chair";
                        if (sc.m_attachPoint != null)
                        {
                            // The player attaches at the seat point, facing the hull's forward,
                            // using the chair pose set above.
                            sc.m_attachPoint.position = root.TransformPoint(seat);
                            sc.m_attachPoint.rotation = root.rotation;
                        }
                    }
                    continue;
                }
                if (t.name == "ladder_left" || t.name == "ladder_right")
                {
                    // The side is read from where the ladder was before moving, so left and right
                    // keep their sides. A positive x stays positive.
                    float side = root.InverseTransformPoint(t.position).x >= 0f ? 1f : -1f;
                    foreach (MeshRenderer r in t.GetComponentsInChildren<MeshRenderer>(true)) DestroyImmediate(r);
                    // With ladder.x = 3, the right ladder sits at x = 3.3 and climbs to x = 2, at
                    // 0.15 above the deck.
                    t.position = root.TransformPoint(new Vector3(side * (ladder.x + 0.3f), ladder.y, ladder.z));
                    t.rotation = root.rotation;
                    Ladder l = t.GetComponent<Ladder>();
                    if (l != null && l.m_targetPos != null)
                        l.m_targetPos.position = root.TransformPoint(new Vector3(side * (ladder.x - 1f), deckY + 0.15f, ladder.z));
                }
            }
            Transform chestT = root.Find("piece_chest");
            // The chest keeps its function but loses its meshes. With no chest line, it moves to
            // the root's origin.
            if (chestT) { foreach (MeshRenderer r in chestT.GetComponentsInChildren<MeshRenderer>(true)) DestroyImmediate(r); chestT.localPosition = chest; }
        }

        void AddLantern(Transform parent, string prefabName, string visualChild, Vector3 position, float yaw)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(prefabName);
            // Only the named visual child is cloned, not the whole vanilla prefab.
            Transform visual = prefab ? prefab.transform.Find(visualChild) : null;
            if (visual == null)
            {
                Logger.LogWarning("Vanilla prefab " + prefabName + " (or its '" + visualChild + "' visual) not found; lantern skipped.");
                return;
            }
            GameObject lantern = UnityEngine.Object.Instantiate(visual.gameObject, parent);
            lantern.name = "Lantern";
            lantern.transform.localPosition = position;
            lantern.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            // The scale is reset to one, so the lantern's size does not depend on the child's
            // scale in its source prefab.
            lantern.transform.localScale = Vector3.one;
            // visual only: colliders removed
            foreach (Collider c in lantern.GetComponentsInChildren<Collider>(true)) DestroyImmediate(c);
        }
    }
}
