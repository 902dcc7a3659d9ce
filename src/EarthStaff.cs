/*
 * Registers a workbench staff whose two attacks fire cloned orbs that spawn a terrain-operation
 * prefab where they strike ground, and patches the game so those orbs act as tools instead of
 * weapons. Create builds both orbs from the fire staff's projectile and tags each with an EarthOrb
 * component whose Mining flag the Harmony patches read. After Projectile.Setup the orbs lose
 * damage and status effects, IsValidTarget narrows what they may hit, and block input becomes the
 * secondary attack while the staff is held. Ranged pickaxe hits from the staff get its tool tier
 * filled in before rocks and destructibles process them.
 */
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public static class EarthStaff
    {
        /// <summary>
        /// Used as the prefab name only; IsHeldBy and EarthStaffMiningTier identify the staff by
        /// its localized name token instead.
        /// </summary>
        public const string ItemName = "VVLEE_StaffEarth";
        private const string BaseStaff = "StaffFireball"; // the fire staff
        private const string RapidStaff = "StaffIceShards"; // the frost staff
        /// <summary>
        /// Applied both to the item data and to ranged hits in EarthStaffMiningTier.
        /// </summary>
        private const int MiningToolTier = 10;

        /// <summary>
        /// Ordered by preference: FindFirst returns the first name that resolves to a prefab
        /// carrying a TerrainOp, so "digg_v3" wins over "digg" when both exist.
        /// </summary>
        private static readonly string[] DigOps = { "digg_v3", "digg_v2", "digg" };
        private static readonly string[] RaiseOps = { "raise_v2", "raise" };

        public static int MiningToolTierValue => MiningToolTier;

        public static void Create(ManualLogSource log)
        {
            // The fire staff's projectile is the template for both orbs; every lookup tolerates a
            // missing prefab or component and leaves null.
            GameObject baseStaff = PrefabManager.Instance.GetPrefab(BaseStaff);
            ItemDrop baseDrop = baseStaff ? baseStaff.GetComponent<ItemDrop>() : null;
            GameObject baseOrb = baseDrop ? baseDrop.m_itemData.m_shared.m_attack.m_attackProjectile : null;
            GameObject digOp = FindFirst(DigOps);
            GameObject raiseOp = FindFirst(RaiseOps);
            // If any of the three pieces is missing, the item is not registered at all, and the
            // log reports which ones were found.
            if (baseOrb == null || digOp == null || raiseOp == null)
            {
                log.LogError($"Earth staff not registered (staff projectile={baseOrb != null}, dig op={digOp != null}, raise op={raiseOp != null}).");
                return;
            }

            // Only the yellow dig orb is flagged Mining, so it alone keeps pickaxe damage and can
            // hit rock; the red raise orb hits nothing.
            GameObject digOrb = MakeOrb("VVLEE_EarthOrb_Dig", baseOrb, digOp, new Color(1f, 0.85f, 0.1f), true);
            GameObject raiseOrb = MakeOrb("VVLEE_EarthOrb_Raise", baseOrb, raiseOp, new Color(1f, 0.12f, 0.08f), false);

            var item = new CustomItem(ItemName, BaseStaff, new ItemConfig
            {
                Name = "$item_oblefen_staffearth",
                Description = "$item_oblefen_staffearth_desc",
                CraftingStation = CraftingStations.Workbench,
                Requirements = new[]
                {
                    new RequirementConfig("FineWood", 10, 0, true),
                    new RequirementConfig("Stone", 30, 0, true),
                    new RequirementConfig("SurtlingCore", 1, 0, true),
                }
            });

            ItemDrop.ItemData.SharedData data = item.ItemDrop.m_itemData.m_shared;
            // Only pickaxe damage, taken from config, is set; every other damage type is zero, and
            // per-level damage is cleared.
            data.m_damages = new HitData.DamageTypes { m_pickaxe = CorvettePlugin.EarthStaffPickaxe.Value };
            data.m_toolTier = MiningToolTier;
            data.m_damagesPerLevel = default;
            data.m_attackStatusEffect = null;
            data.m_maxQuality = 1;
            data.m_attackForce = 0f;

            // rapid fire taken from the frost staff's attack
            GameObject rapidStaff = PrefabManager.Instance.GetPrefab(RapidStaff);
            ItemDrop rapidDrop = rapidStaff ? rapidStaff.GetComponent<ItemDrop>() : null;
            // The frost staff's attack is cloned so that setting the projectile and eitr below
            // does not alter the frost staff; without it, the attack from the fire-staff clone
            // stays.
            if (rapidDrop != null) data.m_attack = rapidDrop.m_itemData.m_shared.m_attack.Clone();
            else log.LogWarning("Frost staff not found; the Earth Staff fires single shots.");

            data.m_attack.m_attackProjectile = digOrb;
            data.m_attack.m_attackEitr = CorvettePlugin.EarthStaffEitr.Value;
            data.m_attack.m_projectileAccuracy = 1f;
            // Cloned after the primary is finished, so the secondary shares its eitr cost,
            // accuracy and firing pattern and differs only in its projectile.
            data.m_secondaryAttack = data.m_attack.Clone();
            data.m_secondaryAttack.m_attackProjectile = raiseOrb;

            ItemManager.Instance.AddItem(item);
            log.LogInfo($"Earth staff registered (dig={digOp.name}, raise={raiseOp.name}).");
        }

        /// <summary>
        /// Returns null when no name resolves, or when every prefab found lacks a TerrainOp.
        /// </summary>
        private static GameObject FindFirst(string[] names)
        {
            foreach (string name in names)
            {
                GameObject op = PrefabManager.Instance.GetPrefab(name);
                if (op != null && op.GetComponent<TerrainOp>() != null) return op;
            }
            return null;
        }

        private static GameObject MakeOrb(string name, GameObject baseOrb, GameObject terrainOp, Color color, bool mining)
        {
            // A named clone, so the fire staff's own projectile keeps its settings.
            GameObject orb = PrefabManager.Instance.CreateClonedPrefab(name, baseOrb);
            var proj = orb.GetComponent<Projectile>();
            if (proj != null)
            {
                // Removes area damage, hit damage, knockback, hit effects and status effect, so an
                // orb does nothing on impact except spawn its terrain op.
                proj.m_aoe = 0f;
                proj.m_damage = new HitData.DamageTypes();
                proj.m_attackForce = 0f;
                proj.m_hitEffects = new EffectList();
                proj.m_hitWaterEffects = new EffectList();
                proj.m_statusEffect = "";

                // Exactly one terrain op spawns on every ground hit: chance 1, count 1, ground
                // hits only, never on characters or buildings, with no offset or rotation.
                proj.m_spawnOnHit = terrainOp;
                proj.m_spawnOnHitChance = 1f;
                proj.m_spawnCount = 1;
                proj.m_spawnOnTerrain = true;
                proj.m_groundHitOnly = true;
                proj.m_spawnOnCharacters = false;
                proj.m_spawnOnWearNTear = false;
                proj.m_spawnOffset = Vector3.zero;
                proj.m_copyProjectileRotation = false;
                proj.m_spawnRandomRotation = false;
                proj.m_spawnFacingRotation = false;
                proj.m_onlySpawnedProjectilesDealDamage = false;
                // Emptied so the random-spawn list cannot add anything beside terrainOp.
                proj.m_randomSpawnOnHit = new System.Collections.Generic.List<GameObject>();
            }

            // The marker the Harmony patches look for; Mining selects pickaxe-only damage and
            // rock-only targets.
            orb.AddComponent<EarthOrb>().Mining = mining;
            Tint(orb, color);
            PrefabManager.Instance.AddPrefab(orb);
            return orb;
        }

        /// <summary>
        /// False for a null human or an empty hand; matches the Name token given in Create.
        /// </summary>
        public static bool IsHeldBy(Humanoid human)
        {
            ItemDrop.ItemData weapon = human != null ? human.GetCurrentWeapon() : null;
            return weapon != null && weapon.m_shared.m_name == "$item_oblefen_staffearth";
        }

        // every material is swapped for a per-instance copy so the shared originals stay untouched
        private static void Tint(GameObject orb, Color color)
        {
            foreach (ParticleSystem ps in orb.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Unity particle modules write through to their system, so setting the local copy
                // recolours the particles.
                var main = ps.main;
                main.startColor = color;
                var col = ps.colorOverLifetime;
                // Disabled so a colour gradient does not override the new start colour.
                col.enabled = false;
            }
            foreach (TrailRenderer tr in orb.GetComponentsInChildren<TrailRenderer>(true))
            {
                tr.startColor = color;
                // Same hue with alpha 0, so trails fade out toward their tail.
                tr.endColor = new Color(color.r, color.g, color.b, 0f);
            }
            foreach (Light l in orb.GetComponentsInChildren<Light>(true))
            {
                l.color = color;
            }
            foreach (MeshRenderer mr in orb.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Renderers without a material are left as they are.
                if (mr.sharedMaterial == null) continue;
                // DontUnloadUnusedAsset keeps the copied material from being freed by an
                // unused-asset sweep.
                var mat = new Material(mr.sharedMaterial) { hideFlags = HideFlags.DontUnloadUnusedAsset };
                if (mat.HasProperty("_Color")) mat.SetColor("_Color", color);
                // Emission is doubled to glow; the dig yellow (1, 0.85, 0.1) becomes (2, 1.7,
                // 0.2).
                if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", color * 2f);
                if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", color);
                mr.sharedMaterial = mat;
            }
        }
    }

    public class EarthOrb : MonoBehaviour
    {
        public bool Mining;
    }

    // clears the orb's damage and status effect after Setup; the mining orb keeps only its pickaxe damage
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    public static class EarthOrbNoDamagePatch
    {
        /// <summary>
        /// Runs after Setup has copied the attack's damage, so the mining orb reads its pickaxe
        /// value before everything else is replaced.
        /// </summary>
        private static void Postfix(Projectile __instance)
        {
            var orb = __instance.GetComponent<EarthOrb>();
            if (orb == null) return;
            __instance.m_damage = orb.Mining
                ? new HitData.DamageTypes { m_pickaxe = __instance.m_damage.m_pickaxe }
                : new HitData.DamageTypes();
            __instance.m_attackForce = 0f;
            __instance.m_statusEffect = "";
            // The status-effect hash is a private field kept apart from the name, so it is cleared
            // through reflection as well.
            Traverse.Create(__instance).Field("m_statusEffectHash").SetValue(0);
        }
    }

    // the mining orb only hits mineable rock; the raise orb hits nothing
    [HarmonyPatch(typeof(Projectile), "IsValidTarget")]
    public static class EarthOrbIgnoreTargetsPatch
    {
        private static bool IsMineable(IDestructible destr)
        {
            // Characters, buildings, trees and logs are excluded before any rock test.
            if (destr is Character || destr is WearNTear || destr is TreeBase || destr is TreeLog)
                return false;
            // MineRock/MineRock5 are not Destructibles
            if (destr is MineRock || destr is MineRock5)
                return true;
            // Any other Destructible counts as mineable unless its type is Tree.
            return destr is Destructible d && d.GetDestructibleType() != DestructibleType.Tree;
        }

        private static void Postfix(Projectile __instance, IDestructible destr, ref bool __result)
        {
            // Only narrows the result: an invalid target stays invalid, projectiles without
            // EarthOrb are untouched, and the raise orb always gets false.
            if (!__result) return;
            var orb = __instance.GetComponent<EarthOrb>();
            if (orb == null) return;
            __result = orb.Mining && IsMineable(destr);
        }
    }

    // while the staff is held, block input casts the secondary attack
    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    public static class EarthStaffRightClickPatch
    {
        private static void Prefix(Player __instance, ref bool secondaryAttack, ref bool secondaryAttackHold,
            ref bool block, ref bool blockHold)
        {
            // Returns early before the weapon lookup when no block input is present.
            if (!block && !blockHold) return;
            if (!EarthStaff.IsHeldBy(__instance)) return;
            // OR keeps any secondary input already present; clearing block stops the shield from
            // raising at the same time.
            secondaryAttack |= block;
            secondaryAttackHold |= blockHold;
            block = false;
            blockHold = false;
        }
    }

    // ranged pickaxe hits from the staff that carry no tool tier get the staff's mining tier
    public static class EarthStaffMiningTier
    {
        public static void Fix(HitData hit)
        {
            // Only ranged hits with positive pickaxe damage and no tool tier are changed; hits
            // that already carry a tier keep it.
            if (hit == null || hit.m_toolTier != 0 || hit.m_damage.m_pickaxe <= 0f || !hit.m_ranged)
                return;
            var attacker = hit.GetAttacker() as Player;
            if (attacker == null) return;
            ItemDrop.ItemData weapon = attacker.GetCurrentWeapon();
            if (weapon == null || weapon.m_shared.m_name != "$item_oblefen_staffearth")
                return;
            hit.m_toolTier = (short)EarthStaff.MiningToolTierValue;
            // The hit also carries the current world level as its item world level.
            hit.m_itemWorldLevel = (byte)Game.m_worldLevel;
        }
    }

    /// <summary>
    /// Three prefixes run Fix on rocks, split rocks and destructibles, so the tier is set before
    /// each Damage method reads it.
    /// </summary>
    [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
    public static class EarthStaffMineRock5Patch
    {
        private static void Prefix(HitData hit) => EarthStaffMiningTier.Fix(hit);
    }

    [HarmonyPatch(typeof(MineRock), nameof(MineRock.Damage))]
    public static class EarthStaffMineRockPatch
    {
        private static void Prefix(HitData hit) => EarthStaffMiningTier.Fix(hit);
    }

    [HarmonyPatch(typeof(Destructible), nameof(Destructible.Damage))]
    public static class EarthStaffDestructiblePatch
    {
        private static void Prefix(HitData hit) => EarthStaffMiningTier.Fix(hit);
    }
}
