using System.Collections;
using System.Collections.Generic;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Thermite charges and the AP grenade. The three charges are workbench items placed with the
    /// hammer; Use arms one, and after the fuse the demolition charge destroys what stands in its
    /// square and blasts a crater, the mining charge shatters only the ore in it and the leveling
    /// charge clears its natural objects and levels the ground. The grenade sticks where it lands
    /// and blows up after its own fuse. Fragments are Staff of Fracturing shells that split on
    /// landing (BombFragment).
    /// </summary>
    public static class ThermiteBomb
    {
        private enum Kind { Demolition, Mining, Leveling }

        private const string BaseItem = "BombLava";
        private const string TerrainOpBase = "digg_v3";
        private const string FuseKey = "oblefen_bomb_fuse";

        private static GameObject s_fragment;
        private static HitData.DamageTypes s_fragmentDamage;
        private static GameObject s_terrainOp;

        public static void Create(ManualLogSource log)
        {
            GameObject lava = PrefabManager.Instance.GetPrefab(BaseItem);
            ItemDrop lavaDrop = lava ? lava.GetComponent<ItemDrop>() : null;
            GameObject lavaProjectile = lavaDrop ? lavaDrop.m_itemData.m_shared.m_attack.m_attackProjectile : null;
            GameObject op = PrefabManager.Instance.GetPrefab(TerrainOpBase);
            if (lavaProjectile == null || op == null || op.GetComponent<TerrainOp>() == null)
            {
                log.LogWarning("Thermite bombs not registered (lava bomb or " + TerrainOpBase + " missing).");
                return;
            }
            // One terrain operation, set to each crater or leveled square just before it is placed.
            s_terrainOp = PrefabManager.Instance.CreateClonedPrefab("OBLEFEN_ThermiteTerrain", op);

            // Fragments: the Staff of Fracturing's shell, at the staff's damage.
            GameObject staff = PrefabManager.Instance.GetPrefab(CorvettePlugin.StaffPrefab);
            ItemDrop staffDrop = staff ? staff.GetComponent<ItemDrop>() : null;
            GameObject shell = staffDrop ? staffDrop.m_itemData.m_shared.m_attack.m_attackProjectile : null;
            if (shell != null)
            {
                s_fragment = PrefabManager.Instance.CreateClonedPrefab("OBLEFEN_ThermiteFragment", shell);
                Projectile p = s_fragment.GetComponent<Projectile>();
                // Fragments start inside whatever just blew up.
                if (p != null) p.m_doOwnerRaytest = false;
                PrefabManager.Instance.AddPrefab(s_fragment);
                s_fragmentDamage = staffDrop.m_itemData.m_shared.m_damages;
            }
            else log.LogWarning("Staff of Fracturing projectile not found; thermite blasts throw no fragments.");

            GameObject iconRoot = new GameObject("OBLEFEN_ThermiteIcon");
            MeshLib.Build("thermite", iconRoot.transform, 0, "thermite");
            Sprite icon = CorvettePlugin.RenderIconStatic(iconRoot);
            Object.DestroyImmediate(iconRoot);

            AddCharge(Kind.Demolition, "OBLEFEN_Thermite", "OBLEFEN_ThermiteCharge", "thermite", icon, new[]
            {
                new RequirementConfig("Tar", 10, 0, true),
                new RequirementConfig("Coal", 20, 0, true),
                new RequirementConfig("SurtlingCore", 3, 0, true),
            });
            AddCharge(Kind.Mining, "OBLEFEN_ThermiteMine", "OBLEFEN_ThermiteMineCharge", "thermite_mine", icon, new[]
            {
                new RequirementConfig("Tar", 5, 0, true),
                new RequirementConfig("Coal", 10, 0, true),
                new RequirementConfig("SurtlingCore", 1, 0, true),
            });
            AddCharge(Kind.Leveling, "OBLEFEN_ThermiteLevel", "OBLEFEN_ThermiteLevelCharge", "thermite_level", icon, new[]
            {
                new RequirementConfig("Tar", 5, 0, true),
                new RequirementConfig("Coal", 10, 0, true),
                new RequirementConfig("Stone", 10, 0, true),
            });

            // The grenade: a lava bomb whose shell leaves a burning fuse where it lands, on a
            // creature or ship too, in place of its own blast.
            GameObject fuse = PrefabManager.Instance.CreateEmptyPrefab("OBLEFEN_ThermiteGrenadeFuse", false);
            foreach (Renderer r in fuse.GetComponents<Renderer>()) Object.DestroyImmediate(r);
            foreach (MeshFilter mf in fuse.GetComponents<MeshFilter>()) Object.DestroyImmediate(mf);
            foreach (Collider c in fuse.GetComponents<Collider>()) Object.DestroyImmediate(c);
            fuse.AddComponent<GrenadeFuse>();
            GameObject projectile = PrefabManager.Instance.CreateClonedPrefab("OBLEFEN_ThermiteGrenadeProjectile", lavaProjectile);
            Projectile gp = projectile.GetComponent<Projectile>();
            if (gp != null)
            {
                gp.m_aoe = 0f;
                gp.m_damage = new HitData.DamageTypes();
                gp.m_attackForce = 0f;
                gp.m_spawnOnHit = fuse;
                gp.m_spawnOnHitChance = 1f;
                gp.m_spawnCount = 1;
                gp.m_groundHitOnly = false;
                gp.m_spawnOnCharacters = true;
                gp.m_randomSpawnOnHit = new List<GameObject>();
            }
            PrefabManager.Instance.AddPrefab(projectile);
            CustomItem grenade = new CustomItem("OBLEFEN_ThermiteGrenade", BaseItem, new ItemConfig
            {
                Name = "$item_oblefen_thermite_grenade",
                Description = "$item_oblefen_thermite_grenade_desc",
                Amount = 1,
                CraftingStation = CraftingStations.Workbench,
                Requirements = new[]
                {
                    new RequirementConfig("Tar", 2, 0, true),
                    new RequirementConfig("Coal", 3, 0, true),
                    new RequirementConfig("Iron", 1, 0, true),
                }
            });
            grenade.ItemDrop.m_itemData.m_shared.m_attack.m_attackProjectile = projectile;
            grenade.ItemDrop.m_itemData.m_shared.m_damages = new HitData.DamageTypes();
            ItemManager.Instance.AddItem(grenade);
            log.LogInfo("Thermite bombs registered (demolition, mining, leveling, AP grenade).");
        }

        /// <summary>The charge's item (made at the workbench) and its piece, which costs one of it.</summary>
        private static void AddCharge(Kind kind, string itemName, string pieceName, string key, Sprite icon, RequirementConfig[] requirements)
        {
            CustomItem item = new CustomItem(itemName, BaseItem, new ItemConfig
            {
                Name = "$item_oblefen_" + key,
                Description = "$item_oblefen_" + key + "_desc",
                Amount = 1,
                CraftingStation = CraftingStations.Workbench,
                Icons = icon != null ? new[] { icon } : null,
                Requirements = requirements
            });
            // Not thrown: only placed.
            item.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
            ItemManager.Instance.AddItem(item);

            GameObject prefab = PrefabManager.Instance.CreateEmptyPrefab(pieceName);
            foreach (Renderer r in prefab.GetComponents<Renderer>()) Object.DestroyImmediate(r);
            foreach (MeshFilter mf in prefab.GetComponents<MeshFilter>()) Object.DestroyImmediate(mf);
            foreach (Collider c in prefab.GetComponents<Collider>()) Object.DestroyImmediate(c);
            int layer = LayerMask.NameToLayer("piece");
            prefab.layer = layer;
            MeshLib.Build("thermite", prefab.transform, layer, "visual");
            BoxCollider bc = prefab.AddComponent<BoxCollider>();
            bc.center = new Vector3(0f, 0.25f, 0f);
            bc.size = new Vector3(0.6f, 0.5f, 0.6f);
            prefab.AddComponent<Piece>().m_canBeRemoved = true;
            prefab.AddComponent<Charge>().Type = (int)kind;

            // The ward's dashed ring, drawn around the square.
            GameObject ward = PrefabManager.Instance.GetPrefab("guard_stone");
            CircleProjector ring = ward ? ward.GetComponentInChildren<CircleProjector>(true) : null;
            if (ring != null)
            {
                GameObject copy = Object.Instantiate(ring.gameObject, prefab.transform);
                copy.transform.localPosition = Vector3.zero;
                copy.GetComponent<CircleProjector>().m_radius = CorvettePlugin.BombSize.Value * 0.5f;
            }

            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
            {
                Name = "$piece_oblefen_" + key,
                Description = "$piece_oblefen_" + key + "_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                Icon = icon,
                Requirements = new[] { new RequirementConfig(itemName, 1, 0, true) }
            }));
        }

        /// <summary>
        /// Throws count fragments from pos, up and outwards at random speeds; each splits into
        /// split more where it lands until generation maxGeneration, and leaves fire if fireSeconds
        /// is above zero.
        /// </summary>
        public static void SpawnFragments(Vector3 pos, int generation, int count, float minSpeed, float maxSpeed, int split, int maxGeneration, float fireSeconds)
        {
            if (s_fragment == null) return;
            for (int i = 0; i < count; i++)
            {
                Vector3 dir = Quaternion.Euler(-Random.Range(30f, 70f), Random.Range(0f, 360f), 0f) * Vector3.forward;
                GameObject go = Object.Instantiate(s_fragment, pos, Quaternion.LookRotation(dir));
                BombFragment frag = go.AddComponent<BombFragment>();
                frag.Generation = generation;
                frag.SplitCount = split;
                frag.MaxGeneration = maxGeneration;
                frag.FireSeconds = fireSeconds;
                HitData hit = new HitData { m_toolTier = 10, m_hitType = HitData.HitType.Turret };
                hit.m_damage = s_fragmentDamage.Clone();
                go.GetComponent<IProjectile>()?.Setup(null, dir * Random.Range(minSpeed, maxSpeed), 0f, hit, null, null);
            }
        }

        /// <summary>
        /// A blast that hurts: creatures (not players or tamed ones) and whatever FriendlyFire does
        /// not protect inside the square take the damage, then a crater and the fragments follow.
        /// </summary>
        private static void Explode(Vector3 center, float side, float damage, float craterSide, float depth, int fragments, int split, int generations)
        {
            float half = side * 0.5f;
            ShockFx.Play(center, half);
            List<Character> chars = new List<Character>();
            Character.GetCharactersInRange(center, half * 1.42f, chars);
            foreach (Character c in chars)
            {
                if (c == null || c.IsDead() || c.IsPlayer() || c.IsTamed() || !InSquare(c.transform.position, center, half)) continue;
                c.Damage(MakeHit(c.GetCenterPoint(), center, damage, null));
            }
            TerrainJobs.Run(Passes(center, half, damage, (go, d) => !FriendlyFire.IsProtected(go, null, false),
                () => Terrain(center, craterSide * 0.5f, depth)));
            SpawnFragments(center + Vector3.up * 0.5f, 1, fragments, 10f, 20f, split, generations, 0f);
        }

        private static void Detonate(Kind kind, Vector3 center)
        {
            float half = CorvettePlugin.BombSize.Value * 0.5f;
            if (kind == Kind.Demolition)
            {
                Explode(center, CorvettePlugin.BombSize.Value, CorvettePlugin.BombDamage.Value, CorvettePlugin.BombTerrainSize.Value,
                    CorvettePlugin.BombDepth.Value, CorvettePlugin.BombFragments.Value, CorvettePlugin.BombSplit.Value, CorvettePlugin.BombGenerations.Value);
                return;
            }
            ShockFx.Play(center, half);
            if (kind == Kind.Mining)
            {
                HashSet<GameObject> logged = new HashSet<GameObject>();
                TerrainJobs.Run(Passes(center, half, 99999f, (go, d) =>
                {
                    if (!OreTargets.IsOre(d)) return false;
                    if (d is MineRock5 m5 && logged.Add(go)) CorvettePlugin.Log.LogInfo("Mining charge breaks " + OreTargets.Describe(m5));
                    return true;
                }, null));
                return;
            }
            // Leveling: the natural objects go and every piece stands, built or not (ships and carts
            // are pieces too), then the ground is leveled to the charge's height.
            TerrainJobs.Run(Passes(center, half, 99999f, (go, d) => go.GetComponent<Piece>() == null, () => Terrain(center, half, 0f)));
        }

        /// <summary>
        /// Hits what take accepts in the square, again on the next frames while anything was hit,
        /// since a broken rock turns into pieces that need their own hit; then runs after.
        /// </summary>
        private static IEnumerator Passes(Vector3 center, float half, float damage, System.Func<GameObject, IDestructible, bool> take, System.Action after)
        {
            for (int pass = 0; pass < 3 && Break(center, half, damage, take) > 0; pass++)
                yield return null;
            after?.Invoke();
        }

        /// <summary>One hit per collider, so every part of a multi-part rock is struck.</summary>
        private static int Break(Vector3 center, float half, float damage, System.Func<GameObject, IDestructible, bool> take)
        {
            int n = 0;
            foreach (Collider col in Physics.OverlapSphere(center, half * 1.42f, ~0, QueryTriggerInteraction.Ignore))
            {
                GameObject go = col ? Projectile.FindHitObject(col) : null;
                IDestructible d = go ? go.GetComponent<IDestructible>() : null;
                if (d == null || go.GetComponent<Character>() != null) continue;
                Vector3 point = col.ClosestPoint(center);
                if (!InSquare(point, center, half) || !take(go, d)) continue;
                d.Damage(MakeHit(point, center, damage, col));
                n++;
            }
            return n;
        }

        private static HitData MakeHit(Vector3 point, Vector3 center, float damage, Collider col)
        {
            HitData hit = new HitData();
            hit.m_damage.m_blunt = damage;
            hit.m_damage.m_chop = damage;
            hit.m_damage.m_pickaxe = damage;
            hit.m_toolTier = 10;
            hit.m_point = point;
            hit.m_dir = (point - center).normalized;
            hit.m_hitCollider = col;
            hit.m_hitType = HitData.HitType.Turret;
            return hit;
        }

        private static bool InSquare(Vector3 p, Vector3 center, float half)
        {
            return Mathf.Abs(p.x - center.x) <= half && Mathf.Abs(p.z - center.z) <= half;
        }

        /// <summary>Levels a square of the given half side to depth below the center's height.</summary>
        private static void Terrain(Vector3 center, float half, float depth)
        {
            if (half <= 0f) return;
            TerrainOp op = s_terrainOp.GetComponent<TerrainOp>();
            op.m_settings.m_level = true;
            op.m_settings.m_square = true;
            op.m_settings.m_levelRadius = half;
            op.m_settings.m_levelOffset = -depth;
            op.m_settings.m_raise = false;
            op.m_settings.m_smooth = false;
            Object.Instantiate(s_terrainOp, center, Quaternion.identity);
        }

        /// <summary>Tells the local player, when near, how long is left.</summary>
        private static void Warn(Vector3 pos, float range, float left)
        {
            Player p = Player.m_localPlayer;
            if (p != null && Vector3.Distance(p.transform.position, pos) < range)
                p.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_bomb_warning") + " " + Mathf.CeilToInt(left));
        }

        /// <summary>
        /// A placed charge. The fuse left is kept on the ZDO (-1 while unarmed), counted down by
        /// the owner, who sets the charge off; every client warns its own player.
        /// </summary>
        public class Charge : MonoBehaviour, Hoverable, Interactable
        {
            public int Type;
            private ZNetView m_nview;
            private float m_warn;

            private void Awake() => m_nview = GetComponent<ZNetView>();

            private float Left => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(FuseKey, -1f) : -1f;

            public string GetHoverName() => Localization.instance.Localize(GetComponent<Piece>().m_name);

            public string GetHoverText()
            {
                float left = Left;
                return Localization.instance.Localize(GetComponent<Piece>().m_name + (left < 0f
                    ? "\n[<color=yellow><b>$KEY_Use</b></color>] $oblefen_bomb_arm"
                    : "\n$oblefen_bomb_countdown " + Mathf.CeilToInt(left)));
            }

            public bool Interact(Humanoid user, bool hold, bool alt)
            {
                if (hold || Left >= 0f || m_nview == null || !m_nview.IsValid()) return false;
                m_nview.ClaimOwnership();
                m_nview.GetZDO().Set(FuseKey, CorvettePlugin.BombFuse.Value);
                user.Message(MessageHud.MessageType.Center, "$oblefen_bomb_armed");
                return true;
            }

            public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

            private void Update()
            {
                float left = Left;
                if (left < 0f) return;
                m_warn -= Time.deltaTime;
                if (m_warn <= 0f)
                {
                    m_warn = 1f;
                    Warn(transform.position, CorvettePlugin.BombSize.Value, left);
                }
                if (!m_nview.IsOwner()) return;
                left -= Time.deltaTime;
                m_nview.GetZDO().Set(FuseKey, Mathf.Max(0f, left));
                if (left > 0f) return;
                Detonate((Kind)Type, transform.position);
                m_nview.Destroy();
            }
        }

        /// <summary>Left where a grenade lands, stuck to the creature or ship it hit; blows up after Grenade/Fuse.</summary>
        public class GrenadeFuse : MonoBehaviour
        {
            private float m_left;
            private float m_warn;

            private void Awake()
            {
                m_left = CorvettePlugin.GrenadeFuse.Value;
                foreach (Collider col in Physics.OverlapSphere(transform.position, 0.6f, ~0, QueryTriggerInteraction.Ignore))
                {
                    GameObject go = col ? Projectile.FindHitObject(col) : null;
                    if (go != null && (go.GetComponent<Character>() != null || go.GetComponent<Ship>() != null))
                    {
                        transform.SetParent(go.transform, true);
                        break;
                    }
                }
            }

            private void Update()
            {
                m_left -= Time.deltaTime;
                m_warn -= Time.deltaTime;
                if (m_warn <= 0f && m_left > 0f)
                {
                    m_warn = 1f;
                    Warn(transform.position, CorvettePlugin.GrenadeSize.Value, m_left);
                }
                if (m_left > 0f) return;
                // Its damage is Grenade/Power percent of the bomb's.
                Explode(transform.position, CorvettePlugin.GrenadeSize.Value, CorvettePlugin.BombDamage.Value * CorvettePlugin.GrenadePower.Value / 100f,
                    CorvettePlugin.GrenadeTerrainSize.Value, CorvettePlugin.GrenadeDepth.Value, CorvettePlugin.GrenadeFragments.Value,
                    CorvettePlugin.GrenadeSplit.Value, CorvettePlugin.GrenadeGenerations.Value);
                Destroy(gameObject);
            }
        }
    }
}
