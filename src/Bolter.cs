using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    // Bolter - automatic rifle built on the frost staff. It fires fast fireball
    // bullets and uses bolts from the inventory; the ammo's damage is added to each shot.
    public static class Bolter
    {
        public const string ItemName = "OBLEFEN_Bolter";
        public const string Token = "$item_oblefen_bolter";
        public const string ProjectileName = "OBLEFEN_BolterShell";

        private const string BaseStaff = "StaffIceShards"; // pickup / equip model base
        private const string FireStaff = "StaffFireball"; // staff of embers
        public const string AmmoType = "$ammo_bolts"; // ordinary bolts
        public const string HeavyAmmoType = "$ammo_turretbolt"; // turret bolts; fire as cannon shells

        public static bool IsAmmo(ItemDrop.ItemData item)
        {
            // Only equipable ammo of the ordinary bolt type counts; turret bolts are matched
            // separately by IsHeavyAmmo.
            return item != null && item.m_shared != null && item.m_shared.m_ammoType == AmmoType
                && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo;
        }

        public static void Create(ManualLogSource log)
        {
            var baseStaff = PrefabManager.Instance.GetPrefab(BaseStaff);
            var fireStaff = PrefabManager.Instance.GetPrefab(FireStaff);
            var fireItem = fireStaff ? fireStaff.GetComponent<ItemDrop>() : null;
            var fireProj = fireItem ? fireItem.m_itemData.m_shared.m_attack.m_attackProjectile : null;
            // Both staffs and the embers projectile must exist; if any is missing nothing is
            // registered, so the bullet, item and later patches all see an absent Bolter.
            if (baseStaff == null || fireItem == null || fireProj == null)
            {
                log.LogWarning("Bolter not registered (frost staff or Staff of Embers missing).");
                return;
            }

            // Bullet: a clone of the Staff of Embers projectile.
            var bullet = PrefabManager.Instance.CreateClonedPrefab(ProjectileName, fireProj);
            var bProj = bullet.GetComponent<Projectile>();
            if (bProj != null)
            {
                bProj.m_gravity = CorvettePlugin.BolterGravity.Value;
                // Eight seconds of flight; combined with the configured velocity this bounds how
                // far a bullet can travel before it expires.
                bProj.m_ttl = 8f;
            }
            PrefabManager.Instance.AddPrefab(bullet);

            // Icon rendered from the gun mesh.
            var iconRoot = new GameObject("OBLEFEN_BolterIcon");
            MeshLib.Build("bolter", iconRoot.transform, 0, "bolter");
            var iconSprite = CorvettePlugin.RenderIconStatic(iconRoot);
            Object.DestroyImmediate(iconRoot);

            var custom = new CustomItem(ItemName, BaseStaff, new ItemConfig
            {
                Name = Token,
                Description = "$item_oblefen_bolter_desc",
                Amount = 1,
                CraftingStation = CraftingStations.BlackForge,
                Icons = iconSprite != null ? new[] { iconSprite } : null,
                Requirements = new[]
                {
                    new RequirementConfig("FlametalNew", 20, 5, true),
                    new RequirementConfig("BlackMetal", 15, 5, true),
                    new RequirementConfig("Blackwood", 10, 2, true),
                    new RequirementConfig("Eitr", 10, 3, true)
                }
            });

            // Damage from the Staff of Embers; own quality and durability.
            var shared = custom.ItemDrop.m_itemData.m_shared;
            // The damage structs are assigned from the Staff of Embers, so per-shot damage is the
            // staff's base plus whatever the loaded ammo adds in BolterShellDamagePatch.
            shared.m_damages = fireItem.m_itemData.m_shared.m_damages;
            shared.m_damagesPerLevel = fireItem.m_itemData.m_shared.m_damagesPerLevel;
            shared.m_maxQuality = 4;
            shared.m_useDurability = true;
            // Durability grows with quality: 300 at level 1, 600 at level 4 (300 + 3 * 100).
            shared.m_maxDurability = 300f;
            shared.m_durabilityPerLevel = 100f;
            shared.m_useDurabilityDrain = 1f;
            // Levels with the crossbow skill.
            shared.m_skillType = Skills.SkillType.Crossbows;
            shared.m_attackForce = 60f;
            shared.m_attackStatusEffect = null;
            // Empty ammo type keeps the game's own ammo check from blocking or consuming ammo;
            // BolterAmmoPatch does that instead.
            shared.m_ammoType = ""; // ammo is taken by BolterAmmoPatch

            // ...firing fast
            var attack = shared.m_attack;
            attack.m_attackProjectile = bullet;
            attack.m_projectiles = 1;
            attack.m_projectileAccuracy = 1f;
            attack.m_projectileAccuracyMin = 0f;
            attack.m_projectileVel = CorvettePlugin.BolterVelocity.Value;
            attack.m_projectileVelMin = CorvettePlugin.BolterVelocity.Value;
            // ...with no eitr or stamina cost.
            attack.m_attackEitr = 0f;
            attack.m_attackStamina = 0f;
            attack.m_burstInterval = 0.2f; // bullets emerge one by one instead of in a sheet
            // A near-endless burst makes holding the trigger fire continuously; each burst step
            // goes through BolterAmmoPatch, which stops the shot when ammo runs out.
            attack.m_projectileBursts = 999;
            attack.m_staggerMultiplier = 4f;

            // No secondary attack.
            shared.m_secondaryAttack = new Attack();

            // Hide the staff's renderers under the attach point and show the gun mesh
            // instead. The muzzle joint sits at the gun's end so bullets spawn there.
            var visuals = custom.ItemDrop.transform.Find("attach");
            if (visuals != null)
            {
                foreach (var mr in visuals.GetComponentsInChildren<MeshRenderer>(true))
                {
                    mr.enabled = false;
                }
                // The gun mesh takes the item's layer so it renders and is handled like the rest
                // of the held item.
                var gun = MeshLib.Build("bolter", visuals, custom.ItemDrop.gameObject.layer, "bolter");
                gun.transform.localRotation = Quaternion.Euler(0f, 0f, CorvettePlugin.BolterRoll.Value);
                gun.transform.localPosition = new Vector3(0f, 0f, 0.35f);
                var muzzle = new GameObject("OBLEFEN_Muzzle");
                muzzle.transform.SetParent(gun.transform, false);
                muzzle.transform.localPosition = new Vector3(0f, 0.06f, 0.66f); // the gun's end
                // Must match the muzzle object's name exactly or bullets will not spawn at the
                // gun's end.
                attack.m_attackOriginJoint = "OBLEFEN_Muzzle";
                // The bullet flies from the gun along where the camera points.
                attack.m_useCharacterFacing = false;
                attack.m_attackHeight = 0f;
                attack.m_attackRange = 0f;
                attack.m_attackOffset = 0f;
            }

            ItemManager.Instance.AddItem(custom);
            log.LogInfo("Bolter registered.");
        }

        // Turret bolts are heavy ammo: they fire cannon shells.
        public static bool IsHeavyAmmo(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
            {
                return false;
            }
            // Both equipable and non-equipable turret bolts qualify.
            bool ammo = item.m_shared.m_ammoType == HeavyAmmoType
                        && (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo
                            || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable);
            // The drop prefab name is a second test, so turret bolt items match even when their
            // ammo type or item type differ.
            bool turretBolt = item.m_dropPrefab != null && item.m_dropPrefab.name.StartsWith("TurretBolt");
            return ammo || turretBolt;
        }

        public static bool IsAnyAmmo(ItemDrop.ItemData item)
        {
            return IsHeavyAmmo(item) || IsAmmo(item);
        }

        public static ItemDrop.ItemData FindAmmo(Inventory inventory)
        {
            if (inventory == null)
            {
                return null;
            }
            // Heavy ammo is searched first over the whole inventory, so a single turret bolt
            // anywhere is used before any ordinary bolt.
            foreach (var item in inventory.GetAllItems())
            {
                if (IsHeavyAmmo(item) && item.m_stack > 0)
                {
                    return item;
                }
            }
            foreach (var item in inventory.GetAllItems())
            {
                if (IsAmmo(item) && item.m_stack > 0)
                {
                    return item;
                }
            }
            return null;
        }
    }

    // Bolter ammo comes from the player's inventory (heavy ammo first), pulled from
    // storage when none is carried. Each shot uses one round and remembers its damage
    // for the projectile; with no ammo, the shot does not fire.
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    public static class BolterAmmoPatch
    {
        private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> Weapon = AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<Attack, Humanoid> Character = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
        private static readonly AccessTools.FieldRef<Attack, int> Fired = AccessTools.FieldRefAccess<Attack, int>("m_projectileBurstsFired");
        private static readonly AccessTools.FieldRef<Attack, float> FireTimer = AccessTools.FieldRefAccess<Attack, float>("m_projectileFireTimer");
        private static float s_lastMessage;

        public static HitData.DamageTypes PendingAmmoDamage;
        public static bool HasPending;

        // PREFIX: pick the projectile and remember the damage before the shot is made.
        private static bool Prefix(Attack __instance)
        {
            var weapon = Weapon(__instance);
            var owner = Character(__instance);
            // Only the Bolter is handled; every other weapon goes through the original method
            // unchanged.
            if (weapon == null || owner == null || weapon.m_shared.m_name != Bolter.Token)
            {
                return true;
            }
            // Non-player wielders fire without ammo checks or consumption.
            if (!owner.IsPlayer())
            {
                return true;
            }
            var inventory = owner.GetInventory();
            var ammo = Bolter.FindAmmo(inventory);
            if (ammo == null)
            {
                if (owner is Player player)
                {
                    // One round is pulled from storage, then the inventory is searched again.
                    JumpPackUser.PullFromStore(player, Bolter.IsAnyAmmo, 1);
                    ammo = Bolter.FindAmmo(inventory);
                }
            }
            if (ammo == null)
            {
                // Throttles the no-ammo message to once per second, since the burst calls this on
                // every step.
                if (Time.time - s_lastMessage > 1f)
                {
                    s_lastMessage = Time.time;
                    owner.Message(MessageHud.MessageType.Center, "$oblefen_bolter_noammo");
                }
                // Returning false skips the original, so no projectile is fired for this step.
                return false;
            }
            // Damage is taken before the round is removed, since removing the last one may leave
            // the item unusable.
            PendingAmmoDamage = ammo.GetDamage();
            HasPending = true;
            bool heavy = Bolter.IsHeavyAmmo(ammo);
            var bolt = heavy ? PrefabManager.Instance.GetPrefab("OBLEFEN_CannonShell")
                             : PrefabManager.Instance.GetPrefab(Bolter.ProjectileName);
            if (bolt != null)
            {
                __instance.m_attackProjectile = bolt;
            }
            if (heavy)
            {
                // A heavy shell ends the burst after this shot.
                __instance.m_projectileBursts = Fired(__instance) + 1;
            }
            inventory.RemoveOneItem(ammo);
            return true;
        }

        // POSTFIX: clear the pending damage and pause after every third bullet.
        private static void Postfix(Attack __instance)
        {
            // Cleared right after the shot so the pending damage cannot leak into a later Setup
            // from another weapon.
            HasPending = false;
            var weapon = Weapon(__instance);
            if (weapon == null || weapon.m_shared.m_name != Bolter.Token)
            {
                return;
            }
            // Pause after the 3rd, 6th, 9th... shot (counts 2, 5, 8 when read here), giving
            // three-round bursts.
            if (Fired(__instance) % 3 == 2)
            {
                FireTimer(__instance) = CorvettePlugin.BolterBurstPause.Value;
            }
        }
    }

    // Adds the loaded ammo's damage to the Bolter projectile's hit.
    [HarmonyPatch(typeof(Projectile), "Setup")]
    public static class BolterShellDamagePatch
    {
        private static void Prefix(Projectile __instance, HitData hitData, ItemDrop.ItemData item)
        {
            // Only applies between the ammo prefix and its postfix, and only to projectiles set up
            // for the Bolter.
            if (!BolterAmmoPatch.HasPending || hitData == null || item == null || item.m_shared.m_name != Bolter.Token)
            {
                return;
            }
            hitData.m_damage.Add(BolterAmmoPatch.PendingAmmoDamage);
        }
    }
}
