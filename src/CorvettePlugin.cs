/*
 * Declares a Jotunn-based BepInEx plugin class that holds only fields: its GUID, name and version,
 * the names of prefabs, items and localization tokens it refers to, and many public static
 * ConfigEntry settings. The GUID, name and version are const because the BepInPlugin attribute
 * takes them as arguments. Jotunn's NetworkCompatibility attribute then uses the version to decide
 * which peers may play together. The settings are static, so any code in the process can read them
 * without a plugin object. Each ConfigEntry field, and Log, CanisterPrefab and s_instance, starts
 * as null, so code reading them must run after they are assigned.
 */
using System;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Item names are what saved inventories and placed objects refer to. Renaming any
        /// OBLEFEN_ name leaves existing copies in old worlds without a matching prefab.
        /// </summary>
        public const string AstartesHelmetName = "OBLEFEN_AstartesHelmet";
        /// <summary>
        /// The chest, legs and set names fall under the same rule as the helmet name above.
        /// Renaming any one affects only saved copies of that one item or set.
        /// </summary>
        public const string AstartesChestName = "OBLEFEN_AstartesChest";
        public const string AstartesLegsName = "OBLEFEN_AstartesLegs";
        public const string AstartesSetName = "OBLEFEN_Astartes";

        /// <summary>
        /// BepInEx identifies the plugin by this GUID. Other plugins' BepInDependency checks match
        /// against it, and the default config file name is the GUID plus .cfg. Changing it
        /// therefore leaves an existing settings file unread and makes those dependency checks
        /// fail.
        /// </summary>
        public const string ModGuid = "com.oblefen.corvette";
        /// <summary>
        /// Passed to the BepInPlugin attribute, so it has to stay a constant expression. It is a
        /// display name and plays no part in the dependency check, which uses ModGuid.
        /// </summary>
        public const string ModName = "Corvette";
        /// <summary>
        /// Must stay a dotted numeric version string for BepInEx to parse it. With
        /// EveryoneMustHaveMod and VersionStrictness.Minor, Jotunn compares the major and minor
        /// parts between peers. Under that rule 0.10.105 and 0.10.200 may join each other, while
        /// 0.10.105 and 0.11.0 may not. A client without the mod at all is also refused.
        /// </summary>
        public const string ModVersion = "0.10.105";
        /// <summary>
        /// Ship, airship, cannon and other OBLEFEN_ prefab names are persisted in world data by
        /// name. Keep them stable once released, and keep them unique so they cannot collide with
        /// vanilla or other plugins' prefabs.
        /// </summary>
        public const string ShipPrefabName = "OBLEFEN_Corvette";
        /// <summary>
        /// Both airship names follow the persistence rule stated above ShipPrefabName. They are
        /// three distinct strings, so a rename of one leaves the other two unaffected.
        /// </summary>
        public const string ZeppelinPrefabName = "OBLEFEN_AirshipZeppelin";
        public const string VtolPrefabName = "OBLEFEN_AirshipVtol";
        /// <summary>
        /// Static and internal, so any class in the assembly can write to the plugin's log without
        /// holding the plugin object. It is a reference field with no initializer, so it is null
        /// until assigned, and a call through it before then throws a NullReferenceException.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        /// <summary>
        /// Static, so one GameObject reference is shared by everything in the process. It is null
        /// until assigned, and readers must either run after that point or handle null.
        /// </summary>
        internal static GameObject CanisterPrefab;

        /// <summary>
        /// These three names fall under the same persistence and uniqueness rule as the ship names
        /// above.
        /// </summary>
        public const string CannonPrefabName = "OBLEFEN_Cannon";
        public const string CannonCartPrefabName = "OBLEFEN_CannonCart";
        public const string ShellPrefabName = "OBLEFEN_CannonShell";

        /// <summary>
        /// Unlike the OBLEFEN_ names, the strings from here to BoilerFuelPrefab carry no plugin
        /// prefix, so the plugin does not own them. A lookup by any of them finds something only if
        /// a prefab with exactly this spelling and case already exists.
        /// </summary>
        public const string BaseShipPrefab = "VikingShip_Ashlands";
        public const string TurretPrefab = "piece_turret";
        public const string CartPrefab = "Cart";
        public const string StaffPrefab = "StaffClusterbomb";
        public const string CanisterPrefabName = "OBLEFEN_CanisterShot";
        public const string CanisterStaffPrefab = "StaffLightning";
        public const string LanternPrefab = "piece_dvergr_lantern";
        public const string HoodedLanternPrefab = "piece_hoodedlantern";
        public const string ThronePrefab = "piece_moose_throne";
        public const string SmelterPrefab = "smelter";
        public const string BoilerFuelPrefab = "Coal";
        /// <summary>
        /// Neither CaptainSeatName nor CannonPrefix carries the OBLEFEN_ prefix, so the uniqueness
        /// rule stated for prefab names does not cover them. CannonPrefix ends in an underscore, so
        /// text built from it keeps the prefix separate from whatever follows.
        /// </summary>
        public const string CaptainSeatName = "CaptainSeat";
        public const string CannonPrefix = "CorvetteCannon_";

        /// <summary>
        /// Each ConfigEntry is a live handle. Reading .Value returns the setting as it stands now,
        /// including changes applied to the entry at runtime. Copying .Value into another field
        /// freezes it at the moment of the copy. Every entry declared here has no initializer, so
        /// it is null until bound, and reading one before binding throws a NullReferenceException.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> Cooldown;
        /// <summary>
        /// Unless its binding attaches an acceptable-value range, BepInEx accepts any int here,
        /// including 0 and negatives. Code that loops or divides by this count gets no guarantee
        /// from the entry type that it is positive.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> BurstSize;
        public static BepInEx.Configuration.ConfigEntry<float> BurstCooldown;
        /// <summary>
        /// Range, ShipRange and MinRange are independent entries, and nothing in the entry type
        /// keeps MinRange below the other two. A file with MinRange 80 and Range 60 is loaded
        /// exactly as written.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> Range;
        public static BepInEx.Configuration.ConfigEntry<float> ShipRange;
        public static BepInEx.Configuration.ConfigEntry<float> MinRange;
        public static BepInEx.Configuration.ConfigEntry<float> DamageMultiplier;
        public static BepInEx.Configuration.ConfigEntry<float> DirectHitBlunt;
        public static BepInEx.Configuration.ConfigEntry<float> DirectHitPierce;
        public static BepInEx.Configuration.ConfigEntry<float> DirectHitKnockback;
        public static BepInEx.Configuration.ConfigEntry<bool> DirectHitStagger;
        public static BepInEx.Configuration.ConfigEntry<float> TreeDamage;
        public static BepInEx.Configuration.ConfigEntry<float> FireRange;
        public static BepInEx.Configuration.ConfigEntry<float> ShipFireRange;
        /// <summary>
        /// The canister settings are separate entries from Cooldown, BurstSize and BurstCooldown
        /// above. Editing the general values leaves these stored values unchanged, and the reverse
        /// also holds.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> CanisterRange;
        public static BepInEx.Configuration.ConfigEntry<int> CanisterPellets;
        public static BepInEx.Configuration.ConfigEntry<float> CanisterPierce;
        public static BepInEx.Configuration.ConfigEntry<float> CanisterCooldown;
        public static BepInEx.Configuration.ConfigEntry<int> CanisterBurstSize;
        public static BepInEx.Configuration.ConfigEntry<float> CanisterBurstCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> ShellSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> BroadsideArc;
        public static BepInEx.Configuration.ConfigEntry<float> ChaserArc;
        public static BepInEx.Configuration.ConfigEntry<float> FieldArc;
        public static BepInEx.Configuration.ConfigEntry<bool> RequireCrew;
        /// <summary>
        /// KeyCode entries are stored in the config file by enum name. GunsToggleKey,
        /// StormravenCameraKey and DreadHookKey are the three key settings, and nothing in their
        /// types stops two of them from holding the same key.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<KeyCode> GunsToggleKey;
        public static BepInEx.Configuration.ConfigEntry<KeyCode> StormravenCameraKey;
        public static BepInEx.Configuration.ConfigEntry<float> CartCrewRange;
        public static BepInEx.Configuration.ConfigEntry<bool> TargetPassiveAnimals;
        public static BepInEx.Configuration.ConfigEntry<float> SmallFlyerSize;
        public static BepInEx.Configuration.ConfigEntry<float> WaterlineOffset;
        public static BepInEx.Configuration.ConfigEntry<float> BowTrim;
        public static BepInEx.Configuration.ConfigEntry<float> DownwindSpeed;
        public static BepInEx.Configuration.ConfigEntry<bool> ReverseDredge;
        /// <summary>
        /// The four airship altitude entries (max, warn, wear and emergency) are unrelated as far
        /// as the type goes. Their relative order is not checked when the file is read, so any
        /// ordering the flight code relies on has to come from the values a user enters.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> AirshipMaxAltitude;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipImpactMax;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipWarnAltitude;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipWearAltitude;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipWearPerSecond;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipNoClimbHealth;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipCrippledHealth;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipEmergencyAltitude;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipCrippledSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipClimbRate;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipDownwindSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipWaterPenalty;
        public static BepInEx.Configuration.ConfigEntry<bool> AirshipRequireFuel;
        public static BepInEx.Configuration.ConfigEntry<int> AirshipFuelCapacity;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipSecondsPerCoal;
        public static BepInEx.Configuration.ConfigEntry<bool> FriendlyFireProtection;
        public static BepInEx.Configuration.ConfigEntry<float> EarthStaffEitr;
        public static BepInEx.Configuration.ConfigEntry<bool> AlwaysClearWeather;
        public static BepInEx.Configuration.ConfigEntry<bool> TrapsIgnorePlayers;
        public static BepInEx.Configuration.ConfigEntry<bool> EternalFire;
        public static BepInEx.Configuration.ConfigEntry<float> GroundCleanupMinutes;
        public static BepInEx.Configuration.ConfigEntry<bool> UniversalHammerEnabled;
        public static BepInEx.Configuration.ConfigEntry<float> ZoneLoadBudgetMs;
        /// <summary>
        /// DensePieceStart and DensePieceFull, and DenseNatureStart and DenseNatureFull, are pairs
        /// of ints with no ordering enforced between the two members of a pair.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<bool> DenseAreaEnabled;
        public static BepInEx.Configuration.ConfigEntry<float> DenseAreaRadius;
        public static BepInEx.Configuration.ConfigEntry<float> DenseShadowScale;
        public static BepInEx.Configuration.ConfigEntry<float> DenseLodScale;
        public static BepInEx.Configuration.ConfigEntry<int> DensePieceStart;
        public static BepInEx.Configuration.ConfigEntry<int> DensePieceFull;
        public static BepInEx.Configuration.ConfigEntry<int> DenseNatureStart;
        public static BepInEx.Configuration.ConfigEntry<int> DenseNatureFull;
        public static BepInEx.Configuration.ConfigEntry<int> DensePointLights;
        public static BepInEx.Configuration.ConfigEntry<int> DensePointLightShadows;
        public static BepInEx.Configuration.ConfigEntry<float> DefenseLockFraction;
        public static BepInEx.Configuration.ConfigEntry<bool> CannonsHitShips;
        public static BepInEx.Configuration.ConfigEntry<bool> CannonsNeverHitPlayers;
        public static BepInEx.Configuration.ConfigEntry<float> DreadCameraDistance;
        public static BepInEx.Configuration.ConfigEntry<float> VehicleCameraMax;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerResinSeconds;
        /// <summary>
        /// Entries named Percent and entries named Fraction sit side by side, such as this one and
        /// DreadFlySinkFraction. Both are floats, so the scale each expects comes from its binding
        /// description and the code that reads it, not from the field type.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerResinDamagePercent;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlySinkFraction;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerFireSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerFireRadius;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerFireDamagePercent;
        public static BepInEx.Configuration.ConfigEntry<float> TarRefinerySeconds;
        public static BepInEx.Configuration.ConfigEntry<float> MetalFurnaceSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> MetalFurnaceReturnPercent;
        public static BepInEx.Configuration.ConfigEntry<float> SulfurKilnSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> GelatinFurnaceSeconds;
        public static BepInEx.Configuration.ConfigEntry<bool> FishNetDebugLog;
        public static BepInEx.Configuration.ConfigEntry<int> BoltAmmoPerMetal;
        public static BepInEx.Configuration.ConfigEntry<int> HeavyBoltAmmoPerMetal;
        public static BepInEx.Configuration.ConfigEntry<int> StormravenRocketFragments;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenRocketBlastRadius;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenRocketBlastPercent;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenRocketFireSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenRocketFragmentSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> DreadTrampleDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMeltaVelocity;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMissileVelocity;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenRocketVelocity;
        /// <summary>
        /// The third KeyCode setting alongside GunsToggleKey and StormravenCameraKey, with the same
        /// storage by enum name.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<KeyCode> DreadHookKey;
        public static BepInEx.Configuration.ConfigEntry<float> CannonPlayerSafetyRange;
        public static BepInEx.Configuration.ConfigEntry<float> CannonPlayerSafetyAngle;
        public static BepInEx.Configuration.ConfigEntry<bool> DisableBatsEvent;
        public static BepInEx.Configuration.ConfigEntry<float> ChestCraftRange;
        public static BepInEx.Configuration.ConfigEntry<bool> GfxJobsEnabled;
        public static BepInEx.Configuration.ConfigEntry<float> EarthStaffPickaxe;
        public static BepInEx.Configuration.ConfigEntry<float> SwivelRange;
        public static BepInEx.Configuration.ConfigEntry<int> SwivelPellets;
        public static BepInEx.Configuration.ConfigEntry<int> SwivelHandPellets;
        public static BepInEx.Configuration.ConfigEntry<float> FishNetRadius;
        public static BepInEx.Configuration.ConfigEntry<float> FishNetScanSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> FishNetLureSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> FishNetPullSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> FishNetDrakeChance;
        public static BepInEx.Configuration.ConfigEntry<float> FishNetSerpentChance;
        public static BepInEx.Configuration.ConfigEntry<float> FishNetHandoverRange;
        public static BepInEx.Configuration.ConfigEntry<float> MooringRange;
        public static BepInEx.Configuration.ConfigEntry<float> MooringDistance;
        public static BepInEx.Configuration.ConfigEntry<float> MooringSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> DreadHealth;
        public static BepInEx.Configuration.ConfigEntry<float> DreadSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> DreadTurnRate;
        public static BepInEx.Configuration.ConfigEntry<float> DreadCannonDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadCannonRpm;
        public static BepInEx.Configuration.ConfigEntry<float> DreadCannonSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> DreadCannonCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMeltaDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMeltaCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMeltaBonus;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMeltaBigHealth;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFistDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFistCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> DreadSlamDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadSlamCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMissileDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadMissileCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> DreadRamDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadScale;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlamerTarSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlyMaxAltitude;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlyClimbRate;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlySecondsPerTar;
        public static BepInEx.Configuration.ConfigEntry<float> DreadFlySpeedMult;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesWeaponBoost;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenHealth;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenBoostMult;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenClimbRate;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenTurnRate;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenMaxPitch;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenMaxAltitude;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenSecondsPerTar;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenCameraDistance;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenAutocannonRpm;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenAutocannonDamage;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenRocketCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenRocketDamage;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenHeavyBolterVelocity;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenHeavyBolterCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenHeavyBolterDamage;
        public static BepInEx.Configuration.ConfigEntry<float> DreadGroundClearance;
        public static BepInEx.Configuration.ConfigEntry<float> StormravenGroundClearance;
        public static BepInEx.Configuration.ConfigEntry<float> DreadReflectPercent;
        public static BepInEx.Configuration.ConfigEntry<float> DreadLargeMeleeReduction;
        public static BepInEx.Configuration.ConfigEntry<float> SwivelSpread;
        public static BepInEx.Configuration.ConfigEntry<float> SwivelCooldown;
        public static BepInEx.Configuration.ConfigEntry<int> SwivelBurstSize;
        public static BepInEx.Configuration.ConfigEntry<float> SwivelBurstCooldown;
        public static BepInEx.Configuration.ConfigEntry<int> SwivelShotsPerEitr;
        public static BepInEx.Configuration.ConfigEntry<float> SmallUnitSize;
        public static BepInEx.Configuration.ConfigEntry<float> SwivelCrewRange;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackMaxHeight;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackCarryWeight;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackSlamHeight;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackSlamSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackSlamRadius;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackSlamDamage;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackSlamTerrain;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackSlamCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> JumpPackDropSpeed;
        /// <summary>
        /// Vector3 is a struct, so .Value hands back a copy. Assigning to .Value.x does not
        /// compile, and changing x, y or z on a local copy does not change the setting. Store a
        /// whole new Vector3 in .Value to update it.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<Vector3> JumpPackOffset;
        public static BepInEx.Configuration.ConfigEntry<Vector3> JumpPackRotation;
        public static BepInEx.Configuration.ConfigEntry<float> WorkshopRange;
        public static BepInEx.Configuration.ConfigEntry<float> HatchHours;
        public static BepInEx.Configuration.ConfigEntry<int> PetLevel;
        public static BepInEx.Configuration.ConfigEntry<float> PetWorldBossHealth;
        public static BepInEx.Configuration.ConfigEntry<float> PetWorldBossDamage;
        public static BepInEx.Configuration.ConfigEntry<float> PetDebuffInterval;
        public static BepInEx.Configuration.ConfigEntry<float> PetBuffInterval;
        public static BepInEx.Configuration.ConfigEntry<float> PetAuraRange;
        public static BepInEx.Configuration.ConfigEntry<int> BossPowerChance;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesArmor;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesResist;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesReflect;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesFist;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesFistExtra;
        public static BepInEx.Configuration.ConfigEntry<float> BolterVelocity;
        public static BepInEx.Configuration.ConfigEntry<float> BolterGravity;
        public static BepInEx.Configuration.ConfigEntry<float> BolterBurstPause;
        public static BepInEx.Configuration.ConfigEntry<float> BolterRoll;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesHealth;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesEitr;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesStamina;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesShieldAbsorb;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesShieldCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesArmor;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesLargeMult;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesHealth;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesStamina;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesWardCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesShieldAbsorb;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesShieldRecover;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesAuraRange;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesAuraDamage;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesAuraDefense;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesChargeSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesChargeMult;
        public static BepInEx.Configuration.ConfigEntry<float> CustodesSpearRoll;
        public static BepInEx.Configuration.ConfigEntry<float> SpawnStrongMult;
        public static BepInEx.Configuration.ConfigEntry<int> SpawnGiantGroup;
        /// <summary>
        /// The helmet and chest each have a paired offset and rotation entry, while the arm, leg
        /// and boot parts have only rotation entries. Each one is a separate Vector3 setting,
        /// updated by replacing the whole value.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesHelmetOffset;
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesHelmetRotation;
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesChestOffset;
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesChestRotation;
        public static BepInEx.Configuration.ConfigEntry<float> AstartesPauldronScale;
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesPauldronOffset;
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesArmRotation;
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesLegRotation;
        public static BepInEx.Configuration.ConfigEntry<Vector3> AstartesBootRotation;
        public static BepInEx.Configuration.ConfigEntry<bool> AstartesLimbs;
        public static BepInEx.Configuration.ConfigEntry<bool> AstartesDebugLog;
        public static BepInEx.Configuration.ConfigEntry<bool> WatchdogTrace;
        /// <summary>
        /// EnchantBaseChance is an int while EnchantEffectChance is a float, and BossPowerChance
        /// and BossChance differ the same way. A chance's type alone does not say whether it is a
        /// whole-number percentage or a 0 to 1 fraction.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> EnchantBaseChance;
        public static BepInEx.Configuration.ConfigEntry<float> EnchantEffectChance;
        public static BepInEx.Configuration.ConfigEntry<float> BossChance;
        public static BepInEx.Configuration.ConfigEntry<float> BossPower;
        public static BepInEx.Configuration.ConfigEntry<float> BossSize;
        public static BepInEx.Configuration.ConfigEntry<float> BossBaseDistance;
        public static BepInEx.Configuration.ConfigEntry<float> BossGearBonus;
        public static BepInEx.Configuration.ConfigEntry<bool> QuickStashButtons;
        public static BepInEx.Configuration.ConfigEntry<float> HelmCameraDistance;
        public static BepInEx.Configuration.ConfigEntry<bool> AirshipRam;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipRamDamage;
        public static BepInEx.Configuration.ConfigEntry<float> AirshipRamWear;
        public static BepInEx.Configuration.ConfigEntry<float> StakesHealthMultiplier;
        public static BepInEx.Configuration.ConfigEntry<bool> StakesNeverHurtPlayers;
        public static BepInEx.Configuration.ConfigEntry<bool> ShieldEnabled;
        public static BepInEx.Configuration.ConfigEntry<float> ShieldAbsorb;
        public static BepInEx.Configuration.ConfigEntry<float> ShieldDuration;
        public static BepInEx.Configuration.ConfigEntry<float> BombFuse;
        public static BepInEx.Configuration.ConfigEntry<float> BombSize;
        public static BepInEx.Configuration.ConfigEntry<float> BombDamage;
        public static BepInEx.Configuration.ConfigEntry<float> BombDepth;
        public static BepInEx.Configuration.ConfigEntry<float> BombTerrainSize;
        /// <summary>
        /// BombFragments, BombSplit and BombGenerations are ints and the grenade set mirrors them
        /// with its own entries. The two groups are stored separately, so changing one leaves the
        /// other as it was.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> BombFragments;
        public static BepInEx.Configuration.ConfigEntry<int> BombSplit;
        public static BepInEx.Configuration.ConfigEntry<int> BombGenerations;
        public static BepInEx.Configuration.ConfigEntry<float> GrenadePower;
        public static BepInEx.Configuration.ConfigEntry<float> GrenadeFuse;
        public static BepInEx.Configuration.ConfigEntry<float> GrenadeSize;
        public static BepInEx.Configuration.ConfigEntry<float> GrenadeTerrainSize;
        public static BepInEx.Configuration.ConfigEntry<float> GrenadeDepth;
        public static BepInEx.Configuration.ConfigEntry<int> GrenadeFragments;
        public static BepInEx.Configuration.ConfigEntry<int> GrenadeSplit;
        public static BepInEx.Configuration.ConfigEntry<int> GrenadeGenerations;
        public static BepInEx.Configuration.ConfigEntry<bool> BallistaAutoReload;
        public static BepInEx.Configuration.ConfigEntry<float> BallistaReloadRange;
        /// <summary>
        /// MaxShots and ShipFreeShots are int counts, while ShipWearPerShot and ShipCeaseFireHealth
        /// are floats. Each is its own entry, with no relation between them enforced by type.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> MaxShots;
        public static BepInEx.Configuration.ConfigEntry<int> ShipFreeShots;
        public static BepInEx.Configuration.ConfigEntry<float> ShipWearPerShot;
        public static BepInEx.Configuration.ConfigEntry<float> ShipCeaseFireHealth;
        /// <summary>
        /// Unlike the ConfigEntry fields, these private const values are fixed at build time. They
        /// cannot be changed from the config file, and the compiler copies them into every use, so
        /// changing one means rebuilding the plugin.
        /// </summary>
        private const float ShipCenterOfMassY = 0.9f;
        private const float FieldCannonScale = 1.25f;
        private const float CartCannonScale = 0.9f;
        /// <summary>
        /// An instance field, unlike the statics around it, so it is reachable only through a
        /// plugin object. An int defaults to 0, and layer 0 in Unity is the Default layer. Reading
        /// it before assignment therefore refers to Default instead of failing.
        /// </summary>
        private int m_vehicleLayer;
        /// <summary>
        /// Static, so it starts at 0.0 and lives for the whole process regardless of any one plugin
        /// object.
        /// </summary>
        private static double s_registerTotalMs;
        /// <summary>
        /// Static slot for a plugin object, null until assigned. Static code that reaches the
        /// plugin through it must run after that assignment.
        /// </summary>
        private static CorvettePlugin s_instance;
        /// <summary>
        /// The Custodes armour and spear names follow the same OBLEFEN_ persistence rule as the
        /// Astartes names at the top.
        /// </summary>
        public const string CustodesHelmetName = "OBLEFEN_CustodesHelmet";
        public const string CustodesChestName = "OBLEFEN_CustodesChest";
        public const string CustodesLegsName = "OBLEFEN_CustodesLegs";
        public const string CustodesSetName = "OBLEFEN_Custodes";
        public const string CustodesSpearName = "OBLEFEN_CustodesSpear";
        /// <summary>
        /// Names starting with $ are localization tokens, not prefab names. The spear's prefab is
        /// OBLEFEN_CustodesSpear, while item text and shared-name comparisons see this lowercase
        /// token. Because the two strings differ, comparing an item's shared name against
        /// CustodesSpearName cannot match.
        /// </summary>
        public const string CustodesSpearToken = "$item_oblefen_custodesspear";
        /// <summary>
        /// SpearChargeShots and SpearSweepShots are int counts, while the other spear settings are
        /// floats. Seconds, multipliers and stamina costs are stored as separate entries with no
        /// range enforced by the field type.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> SpearChargeShots;
        public static BepInEx.Configuration.ConfigEntry<float> SpearChargeSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> SpearChargeMult;
        public static BepInEx.Configuration.ConfigEntry<float> SpearBrandSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> SpearBrandBonus;
        public static BepInEx.Configuration.ConfigEntry<float> SpearBrandBurst;
        public static BepInEx.Configuration.ConfigEntry<int> SpearSweepShots;
        public static BepInEx.Configuration.ConfigEntry<float> SpearSweepStamina;
        public static BepInEx.Configuration.ConfigEntry<float> SpearCounterSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> SpearReachMult;
        public static BepInEx.Configuration.ConfigEntry<float> SpearLargeStagger;
        public static BepInEx.Configuration.ConfigEntry<float> SpearComboFraction;
        public static BepInEx.Configuration.ConfigEntry<float> SpearComboInterval;
        public static BepInEx.Configuration.ConfigEntry<float> SpearComboStamina;
        public static BepInEx.Configuration.ConfigEntry<float> SpearGuardAbsorb;
        public static BepInEx.Configuration.ConfigEntry<bool> DiveEnabled;
        public static BepInEx.Configuration.ConfigEntry<float> DiveSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> DiveFloatSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> DiveStaminaPerMeter;
        public const string DreadnoughtPrefabName = "OBLEFEN_Dreadnought";
        public const string DreadFlamePrefabName = "OBLEFEN_DreadFlame";
        /// <summary>
        /// Private, unlike most names here, so only code inside this class can use it. It holds the
        /// same string as FishNetBase, but the two are separate constants, so changing one does not
        /// change the other.
        /// </summary>
        private const string DreadBasePrefab = "piece_chest_wood";
        public const string EnchantPrefabName = "OBLEFEN_EnchantTable";
        public const string FishNetPrefabName = "OBLEFEN_FishNet";
        private const string FishNetBase = "piece_chest_wood";
        public static BepInEx.Configuration.ConfigEntry<float> GungnirRange;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirRadius;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirChargeSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirChargeMult;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirPierceBonus;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirLightningBonus;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirBlastRadius;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirBlastFraction;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirParalyzeSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirReturnSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> GungnirReturnSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> HoldChargeSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> PowerFistSlamStamina;
        public const string JumpPackName = "OBLEFEN_JumpPack";
        /// <summary>
        /// Like CustodesSpearToken, this is the $ localization token, distinct from JumpPackName,
        /// the prefab name. Checks against an item's shared name need the token, not the prefab
        /// name.
        /// </summary>
        public const string JumpPackToken = "$item_oblefen_jumppack";
        public const string JumpPackStoreName = "OBLEFEN_JumpPackStore";
        public const string JumpPackEffectName = "OBLEFEN_JumpPackEffect";
        /// <summary>
        /// Carries no OBLEFEN_ prefix, so it names an existing item rather than one the plugin
        /// owns. It must match that prefab's spelling and case exactly.
        /// </summary>
        private const string JumpPackBase = "CapeFeather";
        /// <summary>
        /// A transform name rather than a prefab name. Any lookup by it depends on the character
        /// model having a bone with exactly this name.
        /// </summary>
        private const string JumpPackJoint = "Spine2";
        public const string MooringPrefabName = "OBLEFEN_MooringPost";
        public const string ChaosEggName = "OBLEFEN_ChaosEgg";
        public const string SoulCoreName = "OBLEFEN_SoulCore";
        public const string SoulCoreProjectileName = "OBLEFEN_SoulCoreProjectile";
        public const string ChaosAltarName = "OBLEFEN_ChaosAltar";
        /// <summary>
        /// SeaThreatsEnabled is a separate bool from the dragon, pirate and invasion entries below.
        /// Those entries keep their stored values whatever it is set to.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<bool> SeaThreatsEnabled;
        public static BepInEx.Configuration.ConfigEntry<float> DragonIntervalMinutes;
        public static BepInEx.Configuration.ConfigEntry<float> DragonChance;
        public static BepInEx.Configuration.ConfigEntry<int> DragonCount;
        public static BepInEx.Configuration.ConfigEntry<int> DragonLevel;
        public static BepInEx.Configuration.ConfigEntry<float> DragonLandDistance;
        public static BepInEx.Configuration.ConfigEntry<float> PirateIntervalMinutes;
        public static BepInEx.Configuration.ConfigEntry<float> PirateChance;
        public static BepInEx.Configuration.ConfigEntry<float> PirateMinLandDistance;
        public static BepInEx.Configuration.ConfigEntry<float> PirateSpawnDistance;
        public static BepInEx.Configuration.ConfigEntry<float> PirateShipSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> PirateDrownSeconds;
        public static BepInEx.Configuration.ConfigEntry<int> PirateCrewLevel;
        public static BepInEx.Configuration.ConfigEntry<float> InvasionIntervalMinutes;
        public static BepInEx.Configuration.ConfigEntry<float> InvasionChance;
        public static BepInEx.Configuration.ConfigEntry<int> InvasionShips;
        public const string BoardPrefabName = "OBLEFEN_BountyBoard";
        public const string ScrollStatName = "OBLEFEN_ScrollStat";
        public const string ScrollEffectName = "OBLEFEN_ScrollEffect";
        public const string StormravenPrefabName = "OBLEFEN_Stormraven";
        public const string SwivelPrefabName = "OBLEFEN_SwivelGun";
        public const string SwivelCartPrefabName = "OBLEFEN_SwivelCart";
        /// <summary>
        /// SwivelHandName is the prefab name and SwivelHandToken below is its $ localization token.
        /// The two are not interchangeable in comparisons.
        /// </summary>
        public const string SwivelHandName = "OBLEFEN_SwivelHand";
        public const string SwivelPelletName = "OBLEFEN_SwivelPellet";
        public const string SwivelHandToken = "$item_oblefen_swivelhand";
        /// <summary>
        /// This is the vanilla eitr item's localization token, not a OBLEFEN_ name. It only
        /// matches if the ammo check compares it against the item's shared name.
        /// </summary>
        public const string SwivelAmmoToken = "$item_eitr";
        /// <summary>
        /// An unprefixed name like StaffPrefab and CanisterStaffPrefab, so it must match an
        /// existing prefab's spelling exactly. It is private, so only this class uses it.
        /// </summary>
        private const string SwivelHandBase = "StaffIceShards";
        private const float SwivelAxis = 0.95f;
        /// <summary>
        /// Stored as UnityEngine.Vector3 like the jump pack and armour placement entries. Update it
        /// by assigning a whole new Vector3 to .Value.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<Vector3> StormShieldRotation;
        public static BepInEx.Configuration.ConfigEntry<Vector3> StormShieldOffset;
        public static BepInEx.Configuration.ConfigEntry<float> StormShieldLayerAbsorb;
        public static BepInEx.Configuration.ConfigEntry<float> StormShieldLayerRecover;
        /// <summary>
        /// The relic shield's absorb and recover entries are independent of the storm shield pair
        /// above. Tuning one shield leaves the other's stored values unchanged.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> RelicShieldLayerAbsorb;
        public static BepInEx.Configuration.ConfigEntry<float> RelicShieldLayerRecover;
        public static BepInEx.Configuration.ConfigEntry<float> RelicFearRange;
        public static BepInEx.Configuration.ConfigEntry<float> RelicFearSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> RelicFearInterval;
        /// <summary>
        /// The chainsaw and power fist settings are plain floats with no range enforced by the
        /// field type. Whether each is a fraction, a multiplier or a flat amount is set by its
        /// binding and the code that reads it.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> ChainsawSawFraction;
        public static BepInEx.Configuration.ConfigEntry<float> PowerFistBlunt;
        public static BepInEx.Configuration.ConfigEntry<float> PowerFistLightning;
    }
}
