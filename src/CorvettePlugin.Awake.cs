/*
 * Sets up the plugin when Unity starts it: Awake binds the full set of configuration entries,
 * section by section, into the plugin's fields, passing one shared admin-only attribute object to
 * most of them. A few entries are checked right after binding, and when they still hold a former
 * default value they are moved to the new one. Only after every entry is bound does Awake apply
 * the assembly's Harmony patches, start the watchdog and, if enabled, its tracing, then call
 * AddLocalizations, publish the instance and call GfxJobs.Apply. Prefab creation and a location
 * scan are not done here but subscribed to Jotunn events that fire once vanilla prefabs and
 * locations exist.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Linq;
using UnityEngine;

namespace Corvette
{
    public partial class CorvettePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Unity calls Awake once when the plugin component is created, before that component's
        /// Start or Update, so every entry bound here is in place before the class's later
        /// callbacks run. The order inside matters: all Config.Bind calls come first, each
        /// migration sits after the bind it tests, and patching and event subscriptions come last,
        /// once the entries they may read exist.
        /// </summary>
        private void Awake()
        {
            // Log is assigned before anything else, so any code reached from the rest of Awake
            // that writes through Log finds it set.
            Log = Logger;
            // IsAdminOnly = true marks an entry for Jotunn's config synchronisation: clients use
            // the server's value, and only admins can change it in the configuration manager. This
            // one instance is passed to every server-controlled entry below. Entries meant to stay
            // per player either pass their own IsAdminOnly = false object or no attributes at all.
            var server = new ConfigurationManagerAttributes { IsAdminOnly = true };
            // Config.Bind returns the entry already stored in the plugin's .cfg file when the
            // section and key exist, so the 5f default only applies when the key is absent.
            // AcceptableValueRange makes BepInEx clamp any loaded or assigned value into 0.5..60,
            // so a file holding 0.1 reads back as 0.5.
            Cooldown = Config.Bind("Cannons", "Cooldown", 5f, new ConfigDescription("Seconds between shots for each cannon.",
                new AcceptableValueRange<float>(0.5f, 60f), server));
            // According to the descriptions of these three entries, with the defaults a cannon
            // fires ten shots 5 s apart and then waits 5 + 5 = 10 s before the eleventh. BurstSize
            // 0 switches the extra pause off.
            BurstSize = Config.Bind("Cannons", "BurstSize", 10, new ConfigDescription("Each cannon takes an extra pause after this many shots. 0 = never.",
                new AcceptableValueRange<int>(0, 1000), server));
            BurstCooldown = Config.Bind("Cannons", "BurstCooldown", 5f, new ConfigDescription("Extra seconds a cannon waits after every BurstSize shots, on top of its normal cooldown.",
                new AcceptableValueRange<float>(0f, 120f), server));
            // MaxRange is how far the placed Cannon and the cart track a target, and FireRange
            // (bound further down) is how close the target must be before they fire. Both are
            // clamped to 10..300 on their own.
            Range = Config.Bind("Cannons", "MaxRange", 150f, new ConfigDescription("Maximum targeting range in meters of the placed Cannon and the Cannon cart. Creatures outside the loaded area cannot be targeted.",
                new AcceptableValueRange<float>(10f, 300f), server));
            // The ship counterpart of MaxRange. It pairs with ShipFireRange below in the same
            // track-then-fire way.
            ShipRange = Config.Bind("Cannons", "ShipMaxRange", 100f, new ConfigDescription("Maximum targeting range in meters of the Corvette's guns.",
                new AcceptableValueRange<float>(10f, 300f), server));
            // The safety check uses both this distance and PlayerSafetyAngle. With defaults, a
            // player 10 m ahead of the muzzle and 30° off the line of fire is inside the cone (10
            // < 12, 30 < 40), so the cannon holds. The same player at 45° off the line is outside
            // it. A value of 0 turns the check off.
            CannonPlayerSafetyRange = Config.Bind("Cannons", "PlayerSafetyRange", 12f, new ConfigDescription("A cannon holds fire while any player is within this distance (m) in front of the muzzle, inside the safety angle. 0 disables.",
                new AcceptableValueRange<float>(0f, 60f), server));
            // The angle is a half-angle, so the default 40 covers a cone 80° wide. The 5..90 range
            // lets the cone reach a full hemisphere in front of the muzzle.
            CannonPlayerSafetyAngle = Config.Bind("Cannons", "PlayerSafetyAngle", 40f, new ConfigDescription("Half-angle (degrees) of the safety cone in front of the muzzle, measured from the line of fire.",
                new AcceptableValueRange<float>(5f, 90f), server));
            // Boolean entries pass null for the acceptable-values argument, since a bool needs no
            // range. The shared server attributes still make them admin-controlled.
            CannonsNeverHitPlayers = Config.Bind("Cannons", "NeverHitPlayers", true, new ConfigDescription("Shells, canister, blasts and vehicle weapons never target or damage players (regardless of PvP).", null, server));
            // Per its description, pirate ships are hit whatever this is set to. The setting only
            // decides whether other ships, apart from the firing one, take damage.
            CannonsHitShips = Config.Bind("Cannons", "HitShips", true, new ConfigDescription("Cannon shells and canister damage ships other than the firing ship (pirate ships are always hit).", null, server));
            // Placed in an "Events" section but bound with the same server attributes as the
            // cannon entries.
            DisableBatsEvent = Config.Bind("Events", "DisableBatsEvent", true, new ConfigDescription("Turn off the vanilla bat raid (You stirred the cauldron); the other random events fill its slot.", null, server));
            // Its description defines the lock range of the land guns as this fraction of
            // FireRange. With defaults that is 0.667 × 140 ≈ 93.4 m. The lower bound of 0.1 keeps
            // it at 14 m or more even at the smallest FireRange of 10... that is, at least 1 m,
            // and at least 14 m at the default FireRange.
            DefenseLockFraction = Config.Bind("Cannons", "DefenseLockFraction", 0.667f, new ConfigDescription("Land cannons / cannon cart: target lock range as a fraction of FireRange.",
                new AcceptableValueRange<float>(0.1f, 1f), server));
            // With defaults the land guns track out to 150 m (MaxRange) and open fire inside 140
            // m.
            FireRange = Config.Bind("Cannons", "FireRange", 140f, new ConfigDescription("The placed Cannon and the Cannon cart track a target out to MaxRange but only open fire once it is within this distance (m).",
                new AcceptableValueRange<float>(10f, 300f), server));
            // Its description says it also governs airship guns, while ShipMaxRange above only
            // mentions the Corvette. The two defaults are equal (100 m), so ship guns fire as soon
            // as they can track.
            ShipFireRange = Config.Bind("Cannons", "ShipFireRange", 100f, new ConfigDescription("The Corvette's and airships' guns track a target out to ShipMaxRange but only open fire once it is within this distance (m).",
                new AcceptableValueRange<float>(10f, 300f), server));
            // At 0 no target counts as too close. With the default of 6 m, a creature 4 m from the
            // gun is not fired at by a shell.
            MinRange = Config.Bind("Cannons", "MinRange", 6f, new ConfigDescription("Cannons will not fire at targets closer than this (keeps the blast away from the gun).",
                new AcceptableValueRange<float>(0f, 20f), server));
            // Per its description, this scales a damage value that is already taken at maximum
            // quality and maximum skill. So 2 doubles that figure and 0.1 keeps a tenth of it.
            DamageMultiplier = Config.Bind("Cannons", "DamageMultiplier", 1f, new ConfigDescription("Multiplier applied on top of the Staff of Fracturing damage at maximum quality and maximum skill.",
                new AcceptableValueRange<float>(0.1f, 10f), server));
            // Percent of the shell's total damage, added as blunt. With defaults, a shell whose
            // total is 200 adds 100 blunt on a direct hit.
            DirectHitBlunt = Config.Bind("Cannons", "DirectHitBlunt", 50f, new ConfigDescription("Extra blunt damage on a direct hit, in percent of the shell's total damage.",
                new AcceptableValueRange<float>(0f, 500f), server));
            // With the same 200-damage shell, the default 30 % adds 60 pierce on a direct hit, on
            // top of the blunt bonus above.
            DirectHitPierce = Config.Bind("Cannons", "DirectHitPierce", 30f, new ConfigDescription("Extra pierce damage on a direct hit, in percent of the shell's total damage.",
                new AcceptableValueRange<float>(0f, 500f), server));
            // A plain force value with no unit given in its description. The range tops out at
            // 1000.
            DirectHitKnockback = Config.Bind("Cannons", "DirectHitKnockback", 150f, new ConfigDescription("Knockback force of a direct hit.",
                new AcceptableValueRange<float>(0f, 1000f), server));
            // A bool with no range, like the other on/off switches. It decides whether a direct
            // hit also staggers the creature.
            DirectHitStagger = Config.Bind("Cannons", "DirectHitStagger", true, new ConfigDescription("A direct hit staggers the creature.", null, server));
            // Per its description, a hostile at 20 m draws canister and one at 40 m draws a shell.
            // Setting 0 means no distance qualifies, so canister is never used.
            CanisterRange = Config.Bind("Canister", "CanisterRange", 30f, new ConfigDescription("Hostiles within this distance (m) of a gun are engaged with canister shot (Dundr bolts) instead of a shell. 0 = never.",
                new AcceptableValueRange<float>(0f, 50f), server));
            // The count of bolts in a single canister volley, from 1 to 300.
            CanisterPellets = Config.Bind("Canister", "CanisterPellets", 60, new ConfigDescription("Bolts per canister volley.", new AcceptableValueRange<int>(1, 300), server));
            // Percent of each bolt's own damage, added as pierce. A bolt doing 10 damage gains 20
            // pierce at the default 200.
            CanisterPierce = Config.Bind("Canister", "CanisterPierce", 200f, new ConfigDescription("Pierce damage added to every bolt, in percent of the bolt's damage (a fully upgraded Dundr).",
                new AcceptableValueRange<float>(0f, 1000f), server));
            // A separate cooldown from the shell Cooldown, so a gun switching between canister and
            // shells can run on two different rates.
            CanisterCooldown = Config.Bind("Canister", "CanisterCooldown", 5f, new ConfigDescription("Seconds between canister volleys for each cannon.",
                new AcceptableValueRange<float>(0.5f, 60f), server));
            // Counts canister volleys "in a row", per its description. With defaults, three
            // volleys 5 s apart are followed by a 5 s extra pause.
            CanisterBurstSize = Config.Bind("Canister", "CanisterBurstSize", 3, new ConfigDescription("A cannon takes an extra pause after this many canister volleys in a row. 0 = never.",
                new AcceptableValueRange<int>(0, 100), server));
            // Added on top of CanisterCooldown by its description, so with defaults the gap after
            // the third volley is 10 s.
            CanisterBurstCooldown = Config.Bind("Canister", "CanisterBurstCooldown", 5f, new ConfigDescription("Extra seconds a cannon waits after CanisterBurstSize canister volleys in a row.",
                new AcceptableValueRange<float>(0f, 120f), server));
            // Per its description, a cannon hit of 80 on a tree, log, stump or bush also deals 80
            // chop at 100 %, or 160 at 200 %. At 0 trees keep vanilla damage handling.
            TreeDamage = Config.Bind("Cannons", "TreeDamage", 100f, new ConfigDescription("Cannon fire fells trees: a hit on a tree, log, stump or bush also deals this percentage of its damage as chop damage. 0 = cannons cannot harm trees (vanilla damage types).",
                new AcceptableValueRange<float>(0f, 1000f), server));
            // At the default 70 m/s a shell needs about 2 s to cover the 140 m default FireRange,
            // before any drag or drop the projectile may have.
            ShellSpeed = Config.Bind("Cannons", "ShellSpeed", 70f, new ConfigDescription("Muzzle velocity of cannon shells in m/s.",
                new AcceptableValueRange<float>(20f, 150f), server));
            // Degrees to each side, so the default 35 gives a 70° total arc per broadside gun.
            BroadsideArc = Config.Bind("Cannons", "BroadsideArc", 35f, new ConfigDescription("Horizontal traverse (degrees to each side) of the Corvette's broadside guns.",
                new AcceptableValueRange<float>(10f, 90f), server));
            // Same meaning as BroadsideArc, but for the bow and stern guns. Both share the 10..90
            // range.
            ChaserArc = Config.Bind("Cannons", "ChaserArc", 35f, new ConfigDescription("Horizontal traverse (degrees to each side) of the Corvette's bow and stern chasers.",
                new AcceptableValueRange<float>(10f, 90f), server));
            // The 10..180 range lets a land gun reach 360° of total traverse at 180. The default
            // 60 gives 120°.
            FieldArc = Config.Bind("Cannons", "FieldArc", 60f, new ConfigDescription("Horizontal traverse (degrees to each side) of the placed cannon and the cannon cart.",
                new AcceptableValueRange<float>(10f, 180f), server));
            // Bound without acceptable values or attributes, so it is neither clamped nor marked
            // admin-only. Each player keeps their own key.
            GunsToggleKey = Config.Bind("Cannons", "ShipGunsToggleKey", KeyCode.G, new ConfigDescription("Key the helmsman or captain presses to switch the ship's bombardment mode (all cannons and swivel guns) on or off."));
            // With this off, per its description, ship guns need only a player aboard rather than
            // someone at the helm or in the captain's seat.
            RequireCrew = Config.Bind("Cannons", "RequireCrew", true, new ConfigDescription("Ship guns only operate while someone is at the helm or sitting in the captain's seat. If disabled, they fire whenever any player is aboard.", null, server));
            // Per its description, two conditions must hold at once: the cart is parked and a
            // player stands within this radius. At the default, a player 6 m away does not count.
            CartCrewRange = Config.Bind("Cannons", "CartCrewRange", 5f, new ConfigDescription("The cannon cart only fires while it is parked (nobody pulling it, not moving) and a player is within this many meters.",
                new AcceptableValueRange<float>(1f, 50f), server));
            // Off by default, so passive animals are excluded from targeting unless a server admin
            // turns it on.
            TargetPassiveAnimals = Config.Bind("Cannons", "TargetPassiveAnimals", false, new ConfigDescription("Also fire at passive animals (deer, hares...).", null, server));
            // A body of 1.0 m is ignored at the default 1.2 and attacked at 0.8. Setting 0 ignores
            // no flyer.
            SmallFlyerSize = Config.Bind("Cannons", "IgnoreFlyersSmallerThan", 1.2f, new ConfigDescription("Cannons ignore flying creatures whose body is no larger than this (m), such as Deathsquitos and bats. 0 = attack all flyers.",
                new AcceptableValueRange<float>(0f, 5f), server));

            // Both this and BowTrim say they apply to newly loaded ships. Changing them in a
            // running game does not move ships that are already loaded.
            WaterlineOffset = Config.Bind("Ship", "WaterlineOffset", 0f, new ConfigDescription("Raises (+) or lowers (-) how high the Corvette floats, in meters. Applies to newly loaded ships.",
                new AcceptableValueRange<float>(-2f, 2f), server));
            // Positive lifts the bow, negative lowers it. The default 1.5 already lifts it.
            BowTrim = Config.Bind("Ship", "BowTrim", 1.5f, new ConfigDescription("Fore-and-aft trim of the Corvette. Positive values lift the bow, negative values lower it. Applies to newly loaded ships.",
                new AcceptableValueRange<float>(-5f, 5f), server));
            // A multiplier over the Drakkar with the wind dead astern. Its description says the
            // boost fades out toward a beam wind, and upwind speed stays as it is. At 1 it matches
            // the Drakkar exactly.
            DownwindSpeed = Config.Bind("Ship", "DownwindSpeed", 2f, new ConfigDescription("Sailing speed of the Corvette with the wind dead astern, as a multiple of the Drakkar's. Fades out toward a beam wind; upwind speed is unchanged. 1 = same as the Drakkar.",
                new AcceptableValueRange<float>(1f, 5f), server));
            // Only active while the Corvette is in reverse, per its description.
            ReverseDredge = Config.Bind("Ship", "ReverseDredge", true, new ConfigDescription("While the Corvette is in reverse, terrain touching the keel is dug away so the ship can back off a shoal.", null, server));

            // Per its description, an airship at full health takes at most 70 % of max health from
            // one impact. A hit can never bring it below 1 %.
            AirshipImpactMax = Config.Bind("Airship", "ImpactMaxDamage", 70f, new ConfigDescription("Terrain / crash damage to an airship is capped at this percentage of its max health per hit, and can never destroy it outright (always leaves 1%).",
                new AcceptableValueRange<float>(1f, 100f), server));
            // Measured above sea level, unlike the Stormraven and Dreadnought ceilings, which are
            // measured above the ground.
            AirshipMaxAltitude = Config.Bind("Airship", "MaxAltitude", 800f, new ConfigDescription("Highest altitude (m above sea level) an airship can climb to.", new AcceptableValueRange<float>(50f, 1500f), server));
            // The three altitudes are bound and clamped independently. With defaults the crew is
            // warned at 500 m, wear starts at 600 m and the ceiling is 800 m.
            AirshipWarnAltitude = Config.Bind("Airship", "WarnAltitude", 500f, new ConfigDescription("Above this altitude (m) the crew gets a warning.", new AcceptableValueRange<float>(0f, 1500f), server));
            AirshipWearAltitude = Config.Bind("Airship", "WearAltitude", 600f, new ConfigDescription("Above this altitude (m) the airship slowly loses durability.", new AcceptableValueRange<float>(0f, 1500f), server));
            // At 0.2 % per second the airship loses 1 % every 5 s above WearAltitude. So 100 s up
            // there costs 20 %, and a full hull lasts 500 s.
            AirshipWearPerSecond = Config.Bind("Airship", "WearPerSecond", 0.2f, new ConfigDescription("Durability lost per second above WearAltitude, in percent of maximum.", new AcceptableValueRange<float>(0f, 10f), server));
            // Health tiers, with defaults: at 50 % or more the airship climbs, below 50 % it
            // cannot climb, and below 30 % (CrippledHealth) it is crippled.
            AirshipNoClimbHealth = Config.Bind("Airship", "NoClimbHealth", 50f, new ConfigDescription("Below this durability (percent) an airship cannot climb.", new AcceptableValueRange<float>(0f, 100f), server));
            // A crippled airship, per this and the next two entries, sinks to EmergencyAltitude
            // (100 m) and moves at CrippledSpeed (half speed).
            AirshipCrippledHealth = Config.Bind("Airship", "CrippledHealth", 30f, new ConfigDescription("Below this durability (percent) an airship sinks slowly to EmergencyAltitude and moves at CrippledSpeed.",
                new AcceptableValueRange<float>(0f, 100f), server));
            AirshipEmergencyAltitude = Config.Bind("Airship", "EmergencyAltitude", 100f, new ConfigDescription("Altitude (m) a crippled airship sinks to.", new AcceptableValueRange<float>(0f, 1500f), server));
            AirshipCrippledSpeed = Config.Bind("Airship", "CrippledSpeed", 0.5f, new ConfigDescription("Speed of a crippled airship as a fraction of normal.", new AcceptableValueRange<float>(0.1f, 1f), server));
            // At 4 m/s, climbing from sea level to the 800 m ceiling takes 200 s.
            AirshipClimbRate = Config.Bind("Airship", "ClimbRate", 4f, new ConfigDescription("Climb and descent rate in m/s.", new AcceptableValueRange<float>(0.5f, 20f), server));
            // Percent lost while the skids are submerged. At the default 15, a speed of 10 m/s
            // drops to 8.5 m/s.
            AirshipWaterPenalty = Config.Bind("Airship", "WaterSpeedPenaltyPercent", 15f,
                new ConfigDescription("Speed lost (percent) while the airship sails on the water with its landing skids submerged.", new AcceptableValueRange<float>(0f, 90f), server));
            // The airship's own downwind multiplier, separate from the Corvette's DownwindSpeed in
            // the "Ship" section.
            AirshipDownwindSpeed = Config.Bind("Airship", "DownwindSpeed", 1.5f,
                new ConfigDescription("Airship speed with the wind dead astern, as a multiple of the Drakkar's. Upwind speed is unchanged.", new AcceptableValueRange<float>(1f, 5f), server));
            // With this off, the boiler entries below have no effect, per this entry's
            // description.
            AirshipRequireFuel = Config.Bind("Airship", "RequireFuel", true, new ConfigDescription("Airships need coal in the boiler to climb and to stay up. Without fuel they sink slowly.", null, server));
            AirshipFuelCapacity = Config.Bind("Airship", "FuelCapacity", 50, new ConfigDescription("Coal the boiler holds.", new AcceptableValueRange<int>(1, 500), server));
            // A full boiler of 50 coal at 60 s each gives 3000 s, or 50 minutes, of flight. Per
            // its description, no coal is burned while the airship is on the water.
            AirshipSecondsPerCoal = Config.Bind("Airship", "SecondsPerCoal", 60f, new ConfigDescription("Seconds of flight one coal lasts. Fuel only burns while the airship is off the water.", new AcceptableValueRange<float>(1f, 3600f), server));
            // 0 means unlimited. Otherwise, with the default, a placed Cannon needs a hammer
            // repair after 10000 shots.
            MaxShots = Config.Bind("Durability", "CannonMaxShots", 10000, new ConfigDescription("Shots a placed Cannon can fire before it must be repaired with the hammer. 0 = unlimited.",
                new AcceptableValueRange<int>(0, 100000), server));
            // Counted over the Corvette's whole life, per its description. Only shots after the
            // first 10000 wear the hull.
            ShipFreeShots = Config.Bind("Durability", "ShipFreeShots", 10000, new ConfigDescription("Total shots a Corvette can fire before further shots start wearing down the hull. 0 = never.",
                new AcceptableValueRange<int>(0, 1000000), server));
            // At 0.1 % of max hull per shot, 100 shots past the free allowance cost 10 %.
            ShipWearPerShot = Config.Bind("Durability", "ShipWearPerShot", 0.1f, new ConfigDescription("Hull health lost per shot once ShipFreeShots is exceeded, in percent of maximum hull health.",
                new AcceptableValueRange<float>(0f, 5f), server));
            // Combining the three durability defaults, and ignoring other damage, a full hull
            // reaches 30 % after 700 worn shots (70 % ÷ 0.1 %). From then on the guns stop.
            ShipCeaseFireHealth = Config.Bind("Durability", "ShipCeaseFireHealth", 30f, new ConfigDescription("Ship guns stop firing while hull health is below this percentage.",
                new AcceptableValueRange<float>(0f, 100f), server));
            // An option that changes vanilla ballistas, kept in the "General" section.
            BallistaAutoReload = Config.Bind("General", "BallistaAutoReload", true, new ConfigDescription("Vanilla ballistas refill themselves with ballista ammunition from the nearest chest.", null, server));
            // How far a ballista searches for a chest, from 1 to 50 m.
            BallistaReloadRange = Config.Bind("General", "BallistaReloadRange", 10f, new ConfigDescription("How far (m) a ballista looks for a chest to refill from.",
                new AcceptableValueRange<float>(1f, 50f), server));
            // One range shared by mounted and hand-held swivel guns, per its description.
            SwivelRange = Config.Bind("Swivel", "Range", 50f, new ConfigDescription("Range (m) of the swivel guns (mounted and hand-held).", new AcceptableValueRange<float>(5f, 200f), server));
            // Mounted and hand-held guns have separate pellet counts. MountedPellets also covers
            // guns on ships.
            SwivelPellets = Config.Bind("Swivel", "MountedPellets", 30, new ConfigDescription("Bolts per shot of a mounted swivel gun (defence and ship).", new AcceptableValueRange<int>(1, 300), server));
            // This count is shared by the hand-held swivel gun and the halberd named in its
            // description.
            SwivelHandPellets = Config.Bind("Swivel", "HandPellets", 12, new ConfigDescription("Bolts per shot of the hand-held swivel gun and the Custodes halberd.", new AcceptableValueRange<int>(1, 300), server));
            // 500 m by default. Per its description, the real reach is limited to areas that are
            // loaded, since only fish there exist.
            FishNetRadius = Config.Bind("FishNet", "AttractRadiusM", 500f, new ConfigDescription("Fish within this distance (m) of a baited net are drawn in (only fish in loaded areas exist, so the practical reach is the loaded world around players).",
                new AcceptableValueRange<float>(5f, 2000f), server));
            // The text "(10 minutes)" in its description belongs to this setting, while the
            // default bound here is 60 s. See the migration below.
            FishNetScanSeconds = Config.Bind("FishNet", "AttractIntervalSeconds", 60f,
                new ConfigDescription("How often (seconds) a baited, submerged net attracts the fish within its radius (10 minutes).",
                    new AcceptableValueRange<float>(1f, 3600f), server));
            // Separate from the scan interval. This lure timer applies only when bait is present
            // and no fish is nearby.
            FishNetLureSeconds = Config.Bind("FishNet", "LureSeconds", 90f, new ConfigDescription("With bait and no fish nearby, a fish of the local biome appears next to the net every this many seconds.",
                new AcceptableValueRange<float>(10f, 3600f), server));
            // Mathf.Approximately is used instead of == because a value parsed from the file is a
            // float. The test runs on every start, so anyone whose file still holds 600 is moved
            // to 60. That also includes a player who typed 600 on purpose.
            if (Mathf.Approximately(FishNetScanSeconds.Value, 600f)) FishNetScanSeconds.Value = 60f; // migrate the old 10 minute default
            // Both creature chances are percentages from 0 to 100 and are bound on their own. How
            // they combine with the fish outcome is not set here.
            FishNetDrakeChance = Config.Bind("FishNet", "SeaDrakeChancePercent", 15f, new ConfigDescription("Chance (percent) that a lure brings a hostile sea drake instead of a fish.",
                new AcceptableValueRange<float>(0f, 100f), server));
            FishNetSerpentChance = Config.Bind("FishNet", "SerpentChancePercent", 10f, new ConfigDescription("Chance (percent) that a lure brings a sea serpent from deep water instead of a fish.",
                new AcceptableValueRange<float>(0f, 100f), server));
            // Off by default, per its description, to save disk and CPU. It is still
            // admin-controlled like the other fish-net entries.
            FishNetDebugLog = Config.Bind("FishNet", "DebugLog", false,
                new ConfigDescription("Write fish-net scan / catch / lure lines to the log (off by default to save disk and CPU).", null, server));
            // Per its description, a net that is full or out of bait hands its fish to the nearest
            // other net within this range that has bait and room. The range goes up to 1000 m.
            FishNetHandoverRange = Config.Bind("FishNet", "HandoverRangeM", 150f, new ConfigDescription("A full fish net (or one out of bait) passes trapped fish to the nearest other net within this distance (m) that has bait and room.",
                new AcceptableValueRange<float>(0f, 1000f), server));
            // The mooring entries fit together as follows: a post picks the nearest ship within 40
            // m and hauls it in at 2 m/s until it is within 6 m. A ship starting 40 m away
            // therefore needs about 17 s.
            MooringRange = Config.Bind("Mooring", "Range", 40f, new ConfigDescription("A mooring post pulls the nearest ship within this distance (m).", new AcceptableValueRange<float>(5f, 200f), server));
            // Per its description, a ship also counts as moored when it cannot move any closer,
            // even if it is still outside this distance.
            MooringDistance = Config.Bind("Mooring", "MoorDistance", 6f, new ConfigDescription("The ship counts as moored once within this distance (m) of the post (or when it cannot move any closer).",
                new AcceptableValueRange<float>(2f, 30f), server));
            MooringSpeed = Config.Bind("Mooring", "PullSpeedMps", 2f, new ConfigDescription("Speed (m/s) at which the ship is hauled in.", new AcceptableValueRange<float>(0.5f, 10f), server));
            // Bound among the mooring entries but stored in the "FishNet" section. The section
            // argument, not the order of the calls, decides where the entry goes in the file.
            FishNetPullSpeed = Config.Bind("FishNet", "PullSpeed", 4f, new ConfigDescription("Speed (m/s) at which attracted fish swim to the net.", new AcceptableValueRange<float>(0.5f, 20f), server));
            // Per its description, this applies only while the full Astartes or Custodes set is
            // worn. It does not affect other weapons.
            AstartesWeaponBoost = Config.Bind("Astartes", "WeaponDamageBoostPercent", 30f, new ConfigDescription("Extra damage (percent) dealt with the bolter, chainsword, chain axe and power fist while wearing the full Astartes (or Custodes) set.",
                new AcceptableValueRange<float>(0f, 500f), server));
            // Same migration pattern as above: a stored 50, the former default, becomes 30 on
            // every start. A value within float tolerance of 50 is treated the same way.
            if (Mathf.Approximately(AstartesWeaponBoost.Value, 50f)) AstartesWeaponBoost.Value = 30f;

            // Health and speed of the Stormraven are plain server values. The speed entry is
            // migrated right after it is bound.
            StormravenHealth = Config.Bind("Stormraven", "Health", 4000f, new ConfigDescription("Hull durability of the Stormraven.", new AcceptableValueRange<float>(100f, 100000f), server));
            StormravenSpeed = Config.Bind("Stormraven", "SpeedMps", 40f, new ConfigDescription("Cruise speed (m/s).", new AcceptableValueRange<float>(2f, 120f), server));
            // A stored 28 is raised to the current default of 40. Any other stored value is left
            // as it is.
            if (Mathf.Approximately(StormravenSpeed.Value, 28f)) StormravenSpeed.Value = 40f; // migrate the old 28 default
            // Multiplies the cruise speed while Run is held. At defaults that gives 40 × 1.6 = 64
            // m/s.
            StormravenBoostMult = Config.Bind("Stormraven", "BoostMultiplier", 1.6f, new ConfigDescription("Speed multiplier while holding Run.", new AcceptableValueRange<float>(1f, 5f), server));
            StormravenClimbRate = Config.Bind("Stormraven", "ClimbRate", 9f, new ConfigDescription("Vertical speed (m/s) with Jump / Crouch.", new AcceptableValueRange<float>(1f, 40f), server));
            // Its description gives no unit. The value sets how fast the nose follows the mouse,
            // from 0.3 to 10.
            StormravenTurnRate = Config.Bind("Stormraven", "TurnRate", 2.5f, new ConfigDescription("How fast the nose follows the mouse.", new AcceptableValueRange<float>(0.3f, 10f), server));
            StormravenMaxPitch = Config.Bind("Stormraven", "MaxPitchDegrees", 50f, new ConfigDescription("Nose pitch limit (degrees).", new AcceptableValueRange<float>(10f, 85f), server));
            // Measured above the ground, per its description, unlike the airship MaxAltitude,
            // which is measured above sea level.
            StormravenMaxAltitude = Config.Bind("Stormraven", "MaxAltitude", 150f, new ConfigDescription("Ceiling above the ground (m).", new AcceptableValueRange<float>(10f, 500f), server));
            // Each piece of tar from the cargo hold gives 20 s of engine time at the default, so
            // ten pieces give 200 s.
            StormravenSecondsPerTar = Config.Bind("Stormraven", "SecondsPerTar", 20f, new ConfigDescription("Seconds of engine time per piece of tar from the cargo hold.", new AcceptableValueRange<float>(1f, 600f), server));
            // Bound with the server attributes, unlike the other camera distances. It is also
            // migrated from 18 to 40 further down.
            StormravenCameraDistance = Config.Bind("Stormraven", "ThirdPersonDistance", 40f, new ConfigDescription("Camera distance in third person while piloting.", new AcceptableValueRange<float>(4f, 60f), server));
            // A per-player key, like ShipGunsToggleKey: it has no range and no attributes.
            StormravenCameraKey = Config.Bind("Stormraven", "CameraToggleKey", KeyCode.V, new ConfigDescription("Key that switches first / third person while piloting."));
            // At 200 rounds per minute there are 60 / 200 = 0.3 s between rounds.
            StormravenAutocannonRpm = Config.Bind("Stormraven", "AutocannonRpm", 200f, new ConfigDescription("Twin autocannon rate of fire (rounds per minute).", new AcceptableValueRange<float>(30f, 1200f), server));
            // A percent of a fixed base, per its description. At 50 the autocannon adds 20 blunt
            // and 20 fire on top of the bolt's own damage.
            StormravenAutocannonDamage = Config.Bind("Stormraven", "AutocannonDamagePercent", 100f, new ConfigDescription("Base damage on top of the bolt's damage (percent of 40 blunt + 40 fire).", new AcceptableValueRange<float>(0f, 1000f), server));
            // Per its description, one salvo is 12 rockets (6 per pod) and costs one thermite
            // grenade. The salvo can repeat after this many seconds.
            StormravenRocketCooldown = Config.Bind("Stormraven", "RocketCooldownSeconds", 15f, new ConfigDescription("Seconds between rocket salvos (12 rockets, 6 per pod, one thermite grenade).", new AcceptableValueRange<float>(1f, 300f), server));
            StormravenRocketDamage = Config.Bind("Stormraven", "RocketDamage", 120f, new ConfigDescription("Direct-hit damage of each rocket (plus explosion).", new AcceptableValueRange<float>(0f, 5000f), server));
            // Per its description, a rocket of 120 blast damage deals the full amount at the
            // centre and falls off to 30 % (36) at the 5 m edge.
            StormravenRocketBlastRadius = Config.Bind("Stormraven", "RocketSplashRadius", 5f, new ConfigDescription("Explosion radius (m) of each wing rocket on impact (damage falls off to 30% at the edge).", new AcceptableValueRange<float>(1f, 40f), server));
            // Per its description, the default 6 m/s keeps the shrapnel within about 3 m of the
            // impact. Raising the value spreads it further.
            StormravenRocketFragmentSpeed = Config.Bind("Stormraven", "RocketFragmentSpeed", 6f, new ConfigDescription("Top speed (m/s) of the shrapnel thrown out by a rocket explosion; lower = shrapnel lands closer to the impact point (6 = within about 3 m).", new AcceptableValueRange<float>(0.5f, 60f), server));
            // 0 turns off the burning ground both at the rocket impact and where shrapnel lands.
            StormravenRocketFireSeconds = Config.Bind("Stormraven", "RocketFireSeconds", 10f, new ConfigDescription("Seconds the ground keeps burning at the rocket impact point and where each shrapnel shell lands (0 = no fire).", new AcceptableValueRange<float>(0f, 120f), server));
            // At 100 % the centre blast equals RocketDamage: 60 blunt and 60 fire for the default
            // 120.
            StormravenRocketBlastPercent = Config.Bind("Stormraven", "RocketBlastPercent", 100f, new ConfigDescription("Explosion damage at the centre as a percent of RocketDamage (half blunt, half fire).", new AcceptableValueRange<float>(0f, 1000f), server));
            // Shrapnel shells per 12-rocket salvo, from 0 to 40. Per its description, 0 means
            // none.
            StormravenRocketFragments = Config.Bind("Stormraven", "RocketFragments", 8, new ConfigDescription("Shrapnel shells thrown out per 12-rocket salvo, spread evenly over the rockets (at least one per rocket; 0 = none).", new AcceptableValueRange<int>(0, 40), server));
            // Raised from an older 300 by the migration further down, once
            // StormravenHeavyBolterVelocity has been bound.
            StormravenHeavyBolterVelocity = Config.Bind("Stormraven", "HeavyBolterVelocityMps", 700f, new ConfigDescription("Muzzle velocity of the nose heavy bolters.", new AcceptableValueRange<float>(20f, 2000f), server));
            // Per its description, the two heavy bolters fire as a pair every 1.2 s by default,
            // and each pair costs one thermite grenade.
            StormravenHeavyBolterCooldown = Config.Bind("Stormraven", "HeavyBolterCooldownSeconds", 1.2f, new ConfigDescription("Seconds between twin heavy bolter shots (one thermite grenade per pair).", new AcceptableValueRange<float>(0.1f, 60f), server));
            StormravenHeavyBolterDamage = Config.Bind("Stormraven", "HeavyBolterDamage", 250f, new ConfigDescription("Direct-hit damage of each heavy bolt (plus explosion).", new AcceptableValueRange<float>(0f, 5000f), server));

            // Carries its own IsAdminOnly = false attributes, so each player keeps their own
            // camera distance and the server does not override it.
            DreadCameraDistance = Config.Bind("Dreadnought", "CameraDistance", 40f, new ConfigDescription(
                "Third-person camera distance (m) when you board the Dreadnought; the scroll wheel can zoom further out.",
                new AcceptableValueRange<float>(0f, 60f), new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // Bound in the "Dreadnought" section but, per its description, also limits the
            // Stormraven camera. With defaults a pilot starts at 40 m and can zoom out to 70 m.
            // The two are clamped independently.
            VehicleCameraMax = Config.Bind("Dreadnought", "CameraMaxDistance", 70f, new ConfigDescription(
                "Farthest the scroll wheel can pull the camera while piloting the Dreadnought or Stormraven (m).",
                new AcceptableValueRange<float>(5f, 120f), new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // These three lines move a stored old default (14, 40, 18) to the new one. Each is
            // checked separately, so a player who changed only one keeps their other values.
            if (Mathf.Approximately(DreadCameraDistance.Value, 14f)) DreadCameraDistance.Value = 40f; // one-off migration of the old default
            if (Mathf.Approximately(VehicleCameraMax.Value, 40f)) VehicleCameraMax.Value = 70f;
            if (Mathf.Approximately(StormravenCameraDistance.Value, 18f)) StormravenCameraDistance.Value = 40f;
            // The range includes negative values, so the Dreadnought can also be set to stand
            // lower than the terrain.
            DreadGroundClearance = Config.Bind("Dreadnought", "GroundClearance", 0.1f, new ConfigDescription(
                "How high above the terrain the Dreadnought stands (m). Raise it if the feet sink into the ground.",
                new AcceptableValueRange<float>(-1f, 3f), server));
            // A stored 0.6 is reset to 0.1. The check runs after the bind so it tests the value
            // loaded from file.
            if (Mathf.Approximately(DreadGroundClearance.Value, 0.6f)) DreadGroundClearance.Value = 0.1f; // old bind value
            // Per its description, "ground" here includes rocks and building floors as well as
            // terrain.
            StormravenGroundClearance = Config.Bind("Stormraven", "GroundClearance", 1f, new ConfigDescription(
                "How high above the ground (terrain, rocks or building floors) the landed Stormraven rests (m). Raise it if the skids sink into the ground.",
                new AcceptableValueRange<float>(-1f, 3f), server));
            // At the default 1.3 the Dreadnought stands about 1.3 × 5.65 ≈ 7.3 m tall. Per its
            // description, a change applies only to newly loaded worlds or sessions.
            DreadScale = Config.Bind("Dreadnought", "Scale", 1.3f, new ConfigDescription("Overall size multiplier of the Dreadnought (1.0 = 5.65 m tall). Applies to newly loaded worlds/sessions.", new AcceptableValueRange<float>(0.5f, 3f), server));
            // Heavy flamer fuel, per these descriptions: tar gives 5 s of flame at full damage.
            // Resin is used only when there is no tar and gives 2 s at 50 % damage.
            DreadFlamerTarSeconds = Config.Bind("Dreadnought", "FlamerSecondsPerTar", 5f, new ConfigDescription("Seconds of heavy-flamer fire each piece of tar provides.", new AcceptableValueRange<float>(0.5f, 120f), server));
            DreadFlamerResinSeconds = Config.Bind("Dreadnought", "FlamerSecondsPerResin", 2f, new ConfigDescription("Heavy flamer: seconds of flame per piece of resin (used when there is no tar).", new AcceptableValueRange<float>(0.2f, 60f), server));
            DreadFlamerResinDamagePercent = Config.Bind("Dreadnought", "FlamerResinDamagePercent", 50f, new ConfigDescription("Heavy flamer: fire damage while burning resin, as a percentage of the tar damage.", new AcceptableValueRange<float>(1f, 100f), server));
            // 0 disables the burning patches. When enabled, each patch has FlamerFireRadius (2 m)
            // and deals FlamerFireDamagePercent of the flame tongue damage per second.
            DreadFlamerFireSeconds = Config.Bind("Dreadnought", "FlamerFireSeconds", 10f, new ConfigDescription("Heavy flamer: seconds a patch of ground keeps burning where the flames land (0 = no lingering fire).", new AcceptableValueRange<float>(0f, 120f), server));
            DreadFlamerFireRadius = Config.Bind("Dreadnought", "FlamerFireRadius", 2f, new ConfigDescription("Heavy flamer: radius (m) of each burning patch.", new AcceptableValueRange<float>(0.5f, 8f), server));
            // Per its description, at defaults a 25-damage tongue leaves patches that burn for
            // 12.5 fire per second.
            DreadFlamerFireDamagePercent = Config.Bind("Dreadnought", "FlamerFireDamagePercent", 50f, new ConfigDescription("Heavy flamer: fire damage per second inside a burning patch, as a percentage of the flamer tongue damage.", new AcceptableValueRange<float>(0f, 500f), server));
            // The "Industry" timers are all seconds per unit produced, and each is clamped to
            // 1..600.
            TarRefinerySeconds = Config.Bind("Industry", "TarRefinerySecondsPerTar", 20f, new ConfigDescription("Tar refinery: seconds per tar produced.", new AcceptableValueRange<float>(1f, 600f), server));
            SulfurKilnSeconds = Config.Bind("Industry", "SulfurKilnSeconds", 15f, new ConfigDescription("Seconds per sulfur in the sulfur kiln (ooze / guck / coal + 1 tar each).", new AcceptableValueRange<float>(1f, 600f), server));
            GelatinFurnaceSeconds = Config.Bind("Industry", "GelatinFurnaceSeconds", 10f, new ConfigDescription("Seconds per gelatin in the gelatin furnace (one animal material + 1 coal each). Gelatin substitutes for resin everywhere.", new AcceptableValueRange<float>(1f, 600f), server));
            MetalFurnaceSeconds = Config.Bind("Industry", "MetalFurnaceSecondsPerItem", 15f, new ConfigDescription("Metallurgy furnace: seconds per item processed.", new AcceptableValueRange<float>(1f, 600f), server));
            // Per its description, 20 nails return one ingot at 100 %. At the default 50 % it
            // takes 40 nails, with partial credit carried over.
            MetalFurnaceReturnPercent = Config.Bind("Industry", "MetalFurnaceReturnPercent", 50f, new ConfigDescription("Metallurgy furnace: percentage of the recipe metal returned per item (credit accumulates; 20 nails = 1 ingot at 100%).", new AcceptableValueRange<float>(1f, 100f), server));
            // One ingot, plus one tar and one sulfur, yields 20 bolter shells by default. The same
            // inputs yield a single heavy shell.
            BoltAmmoPerMetal = Config.Bind("Industry", "BoltAmmoPerMetal", 20, new ConfigDescription("Bolter shells crafted per metal ingot (+1 tar, +1 sulfur).", new AcceptableValueRange<int>(1, 200), server));
            HeavyBoltAmmoPerMetal = Config.Bind("Industry", "HeavyBoltAmmoPerMetal", 1, new ConfigDescription("Heavy bolter shells (ballista-type ammo) crafted per metal ingot (+1 tar, +1 sulfur).", new AcceptableValueRange<int>(1, 50), server));
            // Jump-jet figures at defaults: climbing to the 40 m ceiling at 4 m/s takes 10 s.
            // After Jump is released the mech sinks at 0.4 × 4 = 1.6 m/s, so it needs 25 s to come
            // down from the ceiling.
            DreadFlyMaxAltitude = Config.Bind("Dreadnought", "FlyMaxAltitude", 40f, new ConfigDescription("Jump-jet ceiling above the ground (m).", new AcceptableValueRange<float>(5f, 200f), server));
            DreadFlyClimbRate = Config.Bind("Dreadnought", "FlyClimbRate", 4f, new ConfigDescription("Climb / descent rate of the jump jets (m/s).", new AcceptableValueRange<float>(0.5f, 20f), server));
            // 0 makes the mech hover in place instead of sinking, per its description.
            DreadFlySinkFraction = Config.Bind("Dreadnought", "FlySinkFraction", 0.4f, new ConfigDescription("Jump jets: when Jump is released the mech sinks at this fraction of the climb rate (0 = hovers in place).", new AcceptableValueRange<float>(0f, 1f), server));
            // Jump-jet fuel is tar taken from the hold, per its description. One piece gives 20 s
            // of flight by default.
            DreadFlySecondsPerTar = Config.Bind("Dreadnought", "FlySecondsPerTar", 20f, new ConfigDescription("Seconds of flight each piece of tar (from the hold) provides.", new AcceptableValueRange<float>(1f, 600f), server));
            DreadFlySpeedMult = Config.Bind("Dreadnought", "FlySpeedMultiplier", 1.6f, new ConfigDescription("Speed multiplier while airborne.", new AcceptableValueRange<float>(0.5f, 5f), server));
            // Health, speed and turn rate are plain server values. Speed is migrated right after
            // it is bound.
            DreadHealth = Config.Bind("Dreadnought", "Health", 3000f, new ConfigDescription("Hull durability of the Dreadnought.", new AcceptableValueRange<float>(100f, 100000f), server));
            DreadSpeed = Config.Bind("Dreadnought", "SpeedMps", 9f, new ConfigDescription("Top speed (m/s) at full gear.", new AcceptableValueRange<float>(1f, 20f), server));
            // A stored 5.5 becomes 9. Every other stored speed stays untouched.
            if (Mathf.Approximately(DreadSpeed.Value, 5.5f)) DreadSpeed.Value = 9f; // one-off migration of the old default
            DreadTurnRate = Config.Bind("Dreadnought", "TurnRate", 1f, new ConfigDescription("Turning torque factor (rad/s).", new AcceptableValueRange<float>(0.1f, 5f), server));
            // A percent of a fixed 40 blunt + 40 fire base, like the Stormraven autocannon entry.
            DreadCannonDamage = Config.Bind("Dreadnought", "AssaultCannonDamagePercent", 100f, new ConfigDescription("Base damage of the assault cannon on top of the bolt's damage (percent of 40 blunt + 40 fire).", new AcceptableValueRange<float>(0f, 1000f), server));
            // At 300 rounds per minute, with a 10 s burst before overheating, the cannon fires
            // about 50 rounds. It then needs 6 s to cool down fully.
            DreadCannonRpm = Config.Bind("Dreadnought", "AssaultCannonRpm", 300f, new ConfigDescription("Assault cannon rate of fire (rounds per minute).", new AcceptableValueRange<float>(30f, 1200f), server));
            DreadCannonSeconds = Config.Bind("Dreadnought", "AssaultCannonBurstSeconds", 10f, new ConfigDescription("Continuous fire before the assault cannon overheats.", new AcceptableValueRange<float>(1f, 60f), server));
            DreadCannonCooldown = Config.Bind("Dreadnought", "AssaultCannonCooldownSeconds", 6f, new ConfigDescription("Seconds to cool down fully after overheating.", new AcceptableValueRange<float>(1f, 60f), server));
            // Raised from an older 300 by the migration below. Per MeltaBonusMultiplier, a default
            // shot against a building deals 600 × 3 = 1800.
            DreadMeltaDamage = Config.Bind("Dreadnought", "MeltaDamage", 600f, new ConfigDescription("Multi-melta direct-hit damage (plus the shell's explosion).", new AcceptableValueRange<float>(0f, 5000f), server));
            DreadMeltaCooldown = Config.Bind("Dreadnought", "MeltaCooldownSeconds", 3f, new ConfigDescription("Seconds between multi-melta shots.", new AcceptableValueRange<float>(0.2f, 30f), server));
            DreadMeltaBonus = Config.Bind("Dreadnought", "MeltaBonusMultiplier", 3f, new ConfigDescription("Multi-melta damage multiplier against buildings, ore deposits, rocks and large creatures.", new AcceptableValueRange<float>(1f, 10f), server));
            // Per its description, bosses always count as large. Other creatures count when their
            // max health is 400 or more. ReflectPercent and LargeMeleeReductionPercent also use
            // this threshold.
            DreadMeltaBigHealth = Config.Bind("Dreadnought", "MeltaLargeCreatureHealth", 400f, new ConfigDescription("Creatures with at least this much max health count as large (bosses always do).", new AcceptableValueRange<float>(50f, 10000f), server));
            // A melee hit of 100 from a creature that is not large is parried, and 15 of it is
            // reflected back at the default.
            DreadReflectPercent = Config.Bind("Dreadnought", "ReflectPercent", 15f, new ConfigDescription("Hyper armour: melee hits from non-large creatures are parried (attacker staggers) and this percent of the hit is reflected back.", new AcceptableValueRange<float>(0f, 500f), server));
            // A melee hit of 100 from a large creature is reduced to 50 at the default.
            DreadLargeMeleeReduction = Config.Bind("Dreadnought", "LargeMeleeReductionPercent", 50f, new ConfigDescription("Hyper armour: melee damage from large creatures (bosses or max health >= MeltaLargeCreatureHealth) is reduced by this percent.", new AcceptableValueRange<float>(0f, 100f), server));
            DreadFistDamage = Config.Bind("Dreadnought", "PowerFistDamage", 300f, new ConfigDescription("Power fist punch damage (blunt; also chops and mines).", new AcceptableValueRange<float>(0f, 5000f), server));
            DreadFistCooldown = Config.Bind("Dreadnought", "PowerFistCooldownSeconds", 1.2f, new ConfigDescription("Seconds between punches.", new AcceptableValueRange<float>(0.2f, 10f), server));
            // The 7 m radius named in its description is fixed text, not a setting.
            DreadSlamDamage = Config.Bind("Dreadnought", "SlamDamage", 200f, new ConfigDescription("Ground slam damage (7 m radius, staggers everything).", new AcceptableValueRange<float>(0f, 5000f), server));
            DreadSlamCooldown = Config.Bind("Dreadnought", "SlamCooldownSeconds", 5f, new ConfigDescription("Seconds between ground slams.", new AcceptableValueRange<float>(0.5f, 60f), server));
            // Per its description there are 10 tongues per second, so at 25 each the flamer deals
            // 250 fire per second for the 6 s burst before it overheats.
            DreadFlamerDamage = Config.Bind("Dreadnought", "FlamerDamagePerTongue", 25f, new ConfigDescription("Fire damage of each flame tongue (10 per second).", new AcceptableValueRange<float>(0f, 1000f), server));
            DreadFlamerSeconds = Config.Bind("Dreadnought", "FlamerBurstSeconds", 6f, new ConfigDescription("Continuous flaming before the flamer overheats.", new AcceptableValueRange<float>(1f, 60f), server));
            DreadFlamerCooldown = Config.Bind("Dreadnought", "FlamerCooldownSeconds", 5f, new ConfigDescription("Seconds to cool down fully after overheating.", new AcceptableValueRange<float>(1f, 60f), server));
            // Four missiles per salvo at 300 each give 1200 direct-hit damage, plus their
            // explosions, every 20 s.
            DreadMissileDamage = Config.Bind("Dreadnought", "MissileDamage", 300f, new ConfigDescription("Direct-hit damage of each of the 4 rack missiles (plus explosions).", new AcceptableValueRange<float>(0f, 5000f), server));
            DreadMissileCooldown = Config.Bind("Dreadnought", "MissileCooldownSeconds", 20f, new ConfigDescription("Seconds between missile salvos.", new AcceptableValueRange<float>(1f, 300f), server));
            // 0 disables ram damage, per its description. Trample damage is a separate value for
            // creatures.
            DreadRamDamage = Config.Bind("Dreadnought", "RamDamage", 200f, new ConfigDescription("Damage dealt to trees, rocks and hostile structures the walking Dreadnought bumps into (0 = off).", new AcceptableValueRange<float>(0f, 5000f), server));
            // Per its description, trample damage is applied at most once per second for each
            // creature.
            DreadTrampleDamage = Config.Bind("Dreadnought", "TrampleDamage", 120f, new ConfigDescription("Blunt damage dealt to creatures the walking Dreadnought bumps into (once per second per creature).", new AcceptableValueRange<float>(0f, 5000f), server));
            DreadMeltaVelocity = Config.Bind("Dreadnought", "MeltaVelocityMps", 700f, new ConfigDescription("Multi-melta shell speed (m/s).", new AcceptableValueRange<float>(20f, 2000f), server));
            // Two migrations for the Dreadnought's weapons: a stored 300 melta becomes 600 and a
            // stored 120 missile becomes 300. Each is tested alone.
            if (Mathf.Approximately(DreadMeltaDamage.Value, 300f)) DreadMeltaDamage.Value = 600f; // migrate the old conservative defaults
            if (Mathf.Approximately(DreadMissileDamage.Value, 120f)) DreadMissileDamage.Value = 300f;
            // The rocket speeds of the Dreadnought missile rack and the Stormraven wings are
            // separate settings with the same 500 m/s default.
            DreadMissileVelocity = Config.Bind("Dreadnought", "MissileVelocityMps", 500f, new ConfigDescription("Missile rack rocket speed (m/s).", new AcceptableValueRange<float>(20f, 2000f), server));
            StormravenRocketVelocity = Config.Bind("Stormraven", "RocketVelocityMps", 500f, new ConfigDescription("Wing rocket speed (m/s).", new AcceptableValueRange<float>(20f, 2000f), server));
            // A per-player key with no attributes. Per its description it must be held for 1 s to
            // hook or release the mech.
            DreadHookKey = Config.Bind("Dreadnought", "HookKey", KeyCode.F, new ConfigDescription("Hold this key for 1 s while piloting under an airship / Stormraven rack to hook or release the mech."));
            // Sits here, well after StormravenHeavyBolterVelocity was bound, and moves a stored
            // 300 to 700.
            if (Mathf.Approximately(StormravenHeavyBolterVelocity.Value, 300f)) StormravenHeavyBolterVelocity.Value = 700f; // new faster bolter speed default
            // Degrees to each side, so the default 8 gives a 16° cone of bolts.
            SwivelSpread = Config.Bind("Swivel", "Spread", 8f, new ConfigDescription("Spread of the swivel gun bolts in degrees to each side.",
                new AcceptableValueRange<float>(0f, 45f), server));
            SwivelCooldown = Config.Bind("Swivel", "Cooldown", 0.6f, new ConfigDescription("Seconds between swivel gun shots.",
                new AcceptableValueRange<float>(0.1f, 30f), server));
            // Per its description, the burst pause is for mounted swivel guns. With defaults they
            // fire 5 shots 0.6 s apart and then pause for BurstCooldown.
            SwivelBurstSize = Config.Bind("Swivel", "BurstSize", 5, new ConfigDescription("A mounted swivel gun takes an extra pause after this many shots in a row. 0 = never.",
                new AcceptableValueRange<int>(0, 100), server));
            SwivelBurstCooldown = Config.Bind("Swivel", "BurstCooldown", 5f, new ConfigDescription("Length of that extra pause in seconds.",
                new AcceptableValueRange<float>(0f, 120f), server));
            // Per its description, ship-mounted swivel guns need no helmsman, unlike cannons under
            // RequireCrew. A player aboard, or within this distance of the hull, is enough.
            SwivelCrewRange = Config.Bind("Swivel", "ShipCrewRange", 5f, new ConfigDescription("Ship-mounted swivel guns fire whenever a player is aboard or within this distance (m) of the hull - no helmsman needed.",
                new AcceptableValueRange<float>(0f, 50f), server));
            // Per its description this sets a preference, not a filter: flyers and colliders of
            // 1.5 m or less are chosen first, and everything else hostile or wild is still shot,
            // nearest first.
            SmallUnitSize = Config.Bind("Swivel", "SmallUnitSize", 1.5f, new ConfigDescription("Swivel guns prefer flying creatures and creatures whose collider is at most this big (m); they shoot everything hostile or wild otherwise, nearest first.",
                new AcceptableValueRange<float>(0.5f, 5f), server));
            // Jump-pack entries. With defaults a jump reaches 15 m, which is above the 10 m
            // SlamHeight, so a slam can start from a single jump.
            JumpPackMaxHeight = Config.Bind("JumpPack", "JumpHeight", 15f, new ConfigDescription("Jump height (m) with the pack equipped (single jump; no double jump).",
                new AcceptableValueRange<float>(1f, 100f), server));
            JumpPackCarryWeight = Config.Bind("JumpPack", "CarryWeight", 500f, new ConfigDescription("Extra carry weight while the jump pack is worn.",
                new AcceptableValueRange<float>(0f, 5000f), server));
            JumpPackSlamHeight = Config.Bind("JumpPack", "SlamHeight", 10f, new ConfigDescription("Minimum height above ground (m) to start a hammer slam by attacking in the air with a club-type weapon.",
                new AcceptableValueRange<float>(1f, 100f), server));
            JumpPackSlamSpeed = Config.Bind("JumpPack", "SlamSpeed", 45f, new ConfigDescription("Downward speed of the slam dive (m/s).",
                new AcceptableValueRange<float>(10f, 150f), server));
            JumpPackSlamRadius = Config.Bind("JumpPack", "SlamRadius", 10f, new ConfigDescription("Radius (m) of the shockwave that damages and staggers creatures.",
                new AcceptableValueRange<float>(1f, 50f), server));
            // A percent of the held weapon's damage. With a 100-damage club, the default 300 gives
            // a 300-blunt shockwave over the 10 m SlamRadius.
            JumpPackSlamDamage = Config.Bind("JumpPack", "SlamDamage", 300f, new ConfigDescription("Shockwave blunt damage in percent of the held weapon's damage.",
                new AcceptableValueRange<float>(0f, 2000f), server));
            // 0 turns off digging and breaking while keeping the creature shockwave.
            JumpPackSlamTerrain = Config.Bind("JumpPack", "SlamTerrainRadius", 3f, new ConfigDescription("Radius (m) in which the slam digs the ground and breaks trees, rocks, ore and non-player buildings.",
                new AcceptableValueRange<float>(0f, 20f), server));
            // The range reaches down to 0, which allows slams with no cooldown.
            JumpPackSlamCooldown = Config.Bind("JumpPack", "SlamCooldown", 15f, new ConfigDescription("Seconds between slams.",
                new AcceptableValueRange<float>(0f, 300f), server));
            // Per its description, this descent speed is only for holding Crouch in the air with
            // the pack, and it causes neither fall damage nor a slam.
            JumpPackDropSpeed = Config.Bind("JumpPack", "DropSpeed", 25f, new ConfigDescription("Fast descent speed (m/s) while holding Crouch in the air with the jump pack (no fall damage, no slam).",
                new AcceptableValueRange<float>(5f, 80f), server));
            // Vector3 entries are stored through BepInEx's type converters. They take no range and
            // use their own IsAdminOnly = false attributes, so each player can place the model.
            JumpPackOffset = Config.Bind("JumpPack", "VisualOffset", new Vector3(0f, 0f, -0.2f), new ConfigDescription("Position of the jump pack model relative to the back bone (applies to newly equipped packs).", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            JumpPackRotation = Config.Bind("JumpPack", "VisualRotation", new Vector3(0f, 180f, 0f), new ConfigDescription("Rotation (degrees) of the jump pack model relative to the back bone.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // Per its description, ramming only breaks unfriendly objects while the airship is
            // flying.
            AirshipRam = Config.Bind("Airship", "Ram", true, new ConfigDescription("A flying airship destroys the unfriendly objects it runs into (trees, rocks, ore, creatures, enemy structures).", null, server));
            AirshipRamDamage = Config.Bind("Airship", "RamDamage", 10000f, new ConfigDescription("Damage dealt to each object the airship runs into.", new AcceptableValueRange<float>(1f, 100000f), server));
            // Per object broken. At 3 %, breaking ten objects costs the airship 30 % of its
            // durability.
            AirshipRamWear = Config.Bind("Airship", "RamWear", 3f, new ConfigDescription(
                "Durability the airship loses per object it breaks, in percent of its maximum.",
                new AcceptableValueRange<float>(0f, 100f), server));
            // Both UI entries are per player: each carries its own IsAdminOnly = false attributes.
            QuickStashButtons = Config.Bind("UI", "QuickStashButtons", true, new ConfigDescription("Add 'Stash all' and 'Sort' buttons to the inventory and container panels.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // Per its description, the setting is applied while steering this mod's ships and the
            // previous distance is restored when the player leaves the helm.
            HelmCameraDistance = Config.Bind("UI", "HelmCameraDistance", 14f, new ConfigDescription("Camera distance while steering one of this mod's ships (vanilla boat maximum is 6). Restored when you leave the helm.",
                new AcceptableValueRange<float>(4f, 40f), new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // Pet entries. The 0.01 lower bound on HatchHours allows near-instant hatching for
            // testing.
            HatchHours = Config.Bind("Pets", "HatchHours", 3f, new ConfigDescription("Hours a chaos egg takes to hatch on the altar.", new AcceptableValueRange<float>(0.01f, 100f), server));
            // Clamped to 1..3 stars, so a value like 5 in the file reads back as 3.
            PetLevel = Config.Bind("Pets", "PetLevel", 3, new ConfigDescription("Star level of hatched pets.", new AcceptableValueRange<int>(1, 3), server));
            // Both world-boss multipliers are capped at 1 by their ranges, so they can only weaken
            // a boss pet, never strengthen it.
            PetWorldBossHealth = Config.Bind("Pets", "WorldBossHealth", 0.25f, new ConfigDescription("Health multiplier of a world-boss pet (toned down to serve as a pet).",
                new AcceptableValueRange<float>(0.01f, 1f), server));
            PetWorldBossDamage = Config.Bind("Pets", "WorldBossDamage", 0.5f, new ConfigDescription("Damage multiplier of a world-boss pet.",
                new AcceptableValueRange<float>(0.01f, 1f), server));
            // Enemy debuff and ally buff pulses run on separate intervals. Both reach AuraRange
            // (12 m by default).
            PetDebuffInterval = Config.Bind("Pets", "DebuffInterval", 60f, new ConfigDescription("Seconds between the pet's debuff pulses on nearby enemies.",
                new AcceptableValueRange<float>(5f, 600f), server));
            PetBuffInterval = Config.Bind("Pets", "BuffInterval", 10f, new ConfigDescription("Seconds between the pet's heal / buff pulses on nearby allies.",
                new AcceptableValueRange<float>(1f, 600f), server));
            PetAuraRange = Config.Bind("Pets", "AuraRange", 12f, new ConfigDescription("Range (m) of the pet's pulses.", new AcceptableValueRange<float>(2f, 50f), server));
            // An int percent from 1 to 100. Per its description, enchant stones do not raise it.
            BossPowerChance = Config.Bind("Pets", "BossPowerChance", 10,
                new ConfigDescription("Chance (percent, not boosted by stones) to embed a world boss power into gear with its soul core.", new AcceptableValueRange<int>(1, 100), server));
            // Astartes armour is a multiple of the Flametal set, 1.5 × by default. Custodes armour
            // (1.75 ×) is bound separately below.
            AstartesArmor = Config.Bind("Astartes", "ArmorMultiplier", 1.5f, new ConfigDescription("Astartes armor values as a multiple of the Flametal set.",
                new AcceptableValueRange<float>(0.5f, 5f), server));
            AstartesSpeed = Config.Bind("Astartes", "MoveSpeed", 35f, new ConfigDescription("Full-set movement speed bonus (percent).",
                new AcceptableValueRange<float>(0f, 200f), server));
            AstartesHealth = Config.Bind("Astartes", "MaxHealth", 150f, new ConfigDescription("Full-set bonus to maximum health.", new AcceptableValueRange<float>(0f, 2000f), server));
            AstartesEitr = Config.Bind("Astartes", "MaxEitr", 200f, new ConfigDescription("Full-set bonus to maximum eitr.", new AcceptableValueRange<float>(0f, 2000f), server));
            // The Custodes range starts at 1, so Custodes armour never falls below Flametal. The
            // Astartes multiplier can go down to 0.5.
            CustodesArmor = Config.Bind("Custodes", "ArmorMultiplier", 1.75f, new ConfigDescription("Custodes armour = Flametal armour x this.", new AcceptableValueRange<float>(1f, 5f), server));
            // Per its description, the full Custodian set heals 20 % of max health when health
            // drops below 30 %, and then waits this cooldown.
            CustodesWardCooldown = Config.Bind("Custodes", "WardCooldownSeconds", 120f,
                new ConfigDescription("Full Custodian set: emergency ward (heal 20% max health when below 30%) cooldown in seconds.", new AcceptableValueRange<float>(10f, 3600f), server));
            // Per their descriptions, the Custodian health and stamina bonuses replace the
            // Astartes values rather than adding to them.
            CustodesHealth = Config.Bind("Custodes", "MaxHealth", 250f, new ConfigDescription("Full Custodian set bonus to maximum health (replaces the Astartes value).", new AcceptableValueRange<float>(0f, 2000f), server));
            CustodesStamina = Config.Bind("Custodes", "MaxStamina", 250f, new ConfigDescription("Full Custodian set bonus to maximum stamina (replaces the Astartes value).", new AcceptableValueRange<float>(0f, 2000f), server));
            CustodesLargeMult = Config.Bind("Custodes", "LargeCreatureDamage", 1.5f, new ConfigDescription("Full-set damage multiplier against large creatures (bosses, trolls, lox, golems, abominations, gjall, brutes, big serpents...).", new AcceptableValueRange<float>(1f, 5f), server));
            // Per its description, the absorb value applies when the game starts, so a change made
            // during play shows on the next start.
            CustodesShieldAbsorb = Config.Bind("Custodes", "ShieldAbsorb", 1500f, new ConfigDescription("Custodes shield: damage absorbed (applies on game start).", new AcceptableValueRange<float>(0f, 100000f), server));
            CustodesShieldRecover = Config.Bind("Custodes", "ShieldRecoverSeconds", 180f, new ConfigDescription("Custodes shield: seconds after it breaks until a new layer is granted.", new AcceptableValueRange<float>(10f, 3600f), server));
            // Per its description, aura effects stack per set wearer in range. With two wearers,
            // each allied hit gains 20 true damage at the default 10 each.
            CustodesAuraRange = Config.Bind("Custodes", "AuraRange", 20f, new ConfigDescription("Range (m) of the full-set aura: allied attacks +true damage and allied damage taken reduced, per set wearer in range (stacks).", new AcceptableValueRange<float>(5f, 100f), server));
            CustodesAuraDamage = Config.Bind("Custodes", "AuraTrueDamage", 10f, new ConfigDescription("Aura: flat true damage added to every allied hit, per wearer in range.", new AcceptableValueRange<float>(0f, 500f), server));
            // Capped at 90 % by its description. At the default 10 % per wearer, nine wearers
            // reach the cap.
            CustodesAuraDefense = Config.Bind("Custodes", "AuraDefensePercent", 10f, new ConfigDescription("Aura: percent less damage taken by allies, per wearer in range (capped at 90%).", new AcceptableValueRange<float>(0f, 50f), server));
            // Charge entries: holding for the full 2 s gives the full 2 × damage. How partial
            // holds scale is not defined here.
            CustodesChargeSeconds = Config.Bind("Custodes", "ChargeSeconds", 2f, new ConfigDescription("Hold-to-charge attacks: seconds of holding for a full charge.", new AcceptableValueRange<float>(0.5f, 10f), server));
            CustodesChargeMult = Config.Bind("Custodes", "ChargeMaxMultiplier", 2f, new ConfigDescription("Hold-to-charge attacks: damage multiplier at full charge.", new AcceptableValueRange<float>(1f, 10f), server));
            // Has no range and per-player attributes. Per its description it takes effect on
            // re-equip.
            CustodesSpearRoll = Config.Bind("Custodes", "SpearRollDegrees", 90f, new ConfigDescription("Roll of the Custodes spear model around the weapon axis (blade should hang down). Applies on re-equip.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // Per its description, one multiplier scales spawn rate, chance, group size and max
            // count of strong creatures together, each by 1.3 by default.
            SpawnStrongMult = Config.Bind("Spawns", "StrongMultiplier", 1.3f, new ConfigDescription("Strong creatures (can spawn at 2+ stars, or top-tier per biome): spawn rate, chance, group size and max count x this.", new AcceptableValueRange<float>(1f, 5f), server));
            SpawnGiantGroup = Config.Bind("Spawns", "GiantGroupSize", 3, new ConfigDescription("Giant creatures (trolls, lox, golems, abominations, gjall, brutes, big serpents...) spawn in groups of at least this many.", new AcceptableValueRange<int>(1, 10), server));
            // These helpers bind further sections and receive the same shared server attributes.
            // Because they run here, their entries exist before the Harmony patching below.
            BindWh40kConfig(server);
            BindGungnirConfig(server);
            BindSpearConfig(server);
            BindHoldConfig(server);
            BindDiveConfig(server);
            BindSeaConfig(server);
            // The remaining Astartes full-set entries are bound after the helper calls. Their
            // position among the binds does not change their section or key.
            AstartesShieldAbsorb = Config.Bind("Astartes", "ShieldAbsorb", 1000f, new ConfigDescription("Full-set personal shield: damage absorbed per layer (applies on game start).", new AcceptableValueRange<float>(0f, 100000f), server));
            AstartesShieldCooldown = Config.Bind("Astartes", "ShieldRefreshSeconds", 300f, new ConfigDescription("Full-set personal shield: seconds between fresh layers.", new AcceptableValueRange<float>(10f, 3600f), server));
            AstartesStamina = Config.Bind("Astartes", "MaxStamina", 150f, new ConfigDescription("Full-set bonus to maximum stamina.", new AcceptableValueRange<float>(0f, 2000f), server));
            // Per its description, 25 % off every damage type: a hit of 100 becomes 75. The range
            // stops at 90.
            AstartesResist = Config.Bind("Astartes", "Resist", 25f, new ConfigDescription("Full-set damage reduction against all damage types (percent).", new AcceptableValueRange<float>(0f, 90f), server));
            // Per its description, spell damage is always reflected, but melee physical damage is
            // reflected only while blocking.
            AstartesReflect = Config.Bind("Astartes", "Reflect", 20f, new ConfigDescription("Full-set reflection (percent): spell damage always, melee physical damage while blocking.", new AcceptableValueRange<float>(0f, 200f), server));
            AstartesFist = Config.Bind("Astartes", "FistBonus", 30f, new ConfigDescription("Full-set unarmed damage bonus (percent); unarmed hits also stagger.", new AcceptableValueRange<float>(0f, 1000f), server));
            // Flat extra blunt on every unarmed hit, applied alongside the percent FistBonus
            // above.
            AstartesFistExtra = Config.Bind("Astartes", "FistExtraDamage", 200f, new ConfigDescription("Full-set flat extra blunt damage added to every unarmed hit.", new AcceptableValueRange<float>(0f, 5000f), server));
            // Bolter entries. Its description compares the Gravity value with the Embers
            // fireball's 4, so the default 1.5 gives a flatter drop.
            BolterVelocity = Config.Bind("Bolter", "MuzzleVelocityMps", 128f, new ConfigDescription("Bolter shell speed (m/s).", new AcceptableValueRange<float>(10f, 200f), server));
            BolterGravity = Config.Bind("Bolter", "Gravity", 1.5f, new ConfigDescription("Bolter shell drop (the Embers fireball uses 4).", new AcceptableValueRange<float>(0f, 10f), server));
            BolterRoll = Config.Bind("Bolter", "RollDegrees", 90f, new ConfigDescription("Roll (degrees) of the bolter model around the staff axis; magazine and grip should point down. Applies on re-equip.", new AcceptableValueRange<float>(-180f, 180f), server));
            // Per its description, the pause comes after every third shot while fire is held.
            BolterBurstPause = Config.Bind("Bolter", "BurstPause", 0.6f, new ConfigDescription("Pause (s) after every third shot while holding fire.", new AcceptableValueRange<float>(0f, 3f), server));
            // Helmet and plate placement entries are per player (their own IsAdminOnly = false)
            // and have no ranges, except PauldronScale, which is clamped to 0.2..3.
            AstartesHelmetOffset = Config.Bind("Astartes", "HelmetCentre", new Vector3(0f, 0.08f, 0.02f), new ConfigDescription("Helmet centre relative to the head joint, in player space (x right, y up, z forward; metres). Applies on re-equip.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesHelmetRotation = Config.Bind("Astartes", "HelmetRotation", Vector3.zero, new ConfigDescription("Rotation tweak (degrees) of the helmet model.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesChestOffset = Config.Bind("Astartes", "ChestOffset", Vector3.zero, new ConfigDescription("Chest-plate centre relative to the upper spine joint, in player space (x right, y up, z forward; metres).", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesChestRotation = Config.Bind("Astartes", "ChestRotation", Vector3.zero, new ConfigDescription("Rotation tweak (degrees) of the chest plate / power pack model.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesPauldronScale = Config.Bind("Astartes", "PauldronScale", 1f, new ConfigDescription("Scale of the shoulder pauldrons.", new AcceptableValueRange<float>(0.2f, 3f), new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesPauldronOffset = Config.Bind("Astartes", "PauldronOffset", Vector3.zero, new ConfigDescription("Pauldron centre relative to the shoulder joint, in player space (x outward, y up, z forward; metres).", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesArmRotation = Config.Bind("Astartes", "ArmRotation", Vector3.zero, new ConfigDescription("Extra rotation (degrees) of the arm plates on top of the automatic along-the-bone alignment.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesLegRotation = Config.Bind("Astartes", "LegRotation", Vector3.zero, new ConfigDescription("Extra rotation (degrees) of the leg plates on top of the automatic along-the-bone alignment.", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesBootRotation = Config.Bind("Astartes", "BootRotation", Vector3.zero, new ConfigDescription("Extra rotation (degrees) of the boots (placed upright at the ankle by default).", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // With this off, per its description, only the helmet, chest, power pack and pauldrons
            // are attached.
            AstartesLimbs = Config.Bind("Astartes", "LimbPlates", true, new ConfigDescription("Attach the arm / leg / boot plates (off: only helmet, chest, power pack and pauldrons).", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            AstartesDebugLog = Config.Bind("Astartes", "DebugLog", false, new ConfigDescription("Write the position of each worn Astartes plate to the log every 5 s (for alignment tuning).", null, new ConfigurationManagerAttributes { IsAdminOnly = false }));
            // A server-controlled switch that is read once, below, when deciding whether to call
            // Watchdog.Trace.
            WatchdogTrace = Config.Bind("General", "WatchdogTrace", true, new ConfigDescription("Instrument every Corvette Unity callback and Harmony patch with enter/leave marks so a game freeze can be attributed precisely in BepInEx/Corvette-watchdog.log (tiny overhead).", null, server));
            // Runs after the bind: a saved true is set back to false at every start, so this
            // per-plate logging stays on only within the session in which it is switched on.
            if (AstartesDebugLog.Value) AstartesDebugLog.Value = false;
            // Per its description, stones add 5, 10 or 20 each on top of this base, up to 95. Base
            // 30 with one 20-stone gives 50.
            EnchantBaseChance = Config.Bind("Enchant", "BaseChance", 30, new ConfigDescription("Base success chance (percent) of an enchantment. Stones add 5 / 10 / 20 each, capped at 95.",
                new AcceptableValueRange<int>(0, 95), server));
            // A percent chance per hit, from 0 to 100.
            EnchantEffectChance = Config.Bind("Enchant", "EffectChance", 25f, new ConfigDescription("Chance (percent) per hit that an enchanted effect triggers.", new AcceptableValueRange<float>(0f, 100f), server));
            // A percent, not a fraction: 0.03 means about 3 boss hunts in every 10000 generated
            // quests.
            BossChance = Config.Bind("Quests", "BossChance", 0.03f, new ConfigDescription("Chance in percent that a generated quest is a five-star boss hunt.", new AcceptableValueRange<float>(0f, 100f), server));
            BossPower = Config.Bind("Quests", "BossPower", 1.3f, new ConfigDescription("Boss health and damage multiplier.", new AcceptableValueRange<float>(1f, 10f), server));
            BossSize = Config.Bind("Quests", "BossSize", 1.3f, new ConfigDescription("Boss size multiplier.", new AcceptableValueRange<float>(1f, 3f), server));
            // Per its description, the boss location is kept at least 1500 m from workbenches,
            // wards and beds by default.
            BossBaseDistance = Config.Bind("Quests", "BossBaseDistance", 1500f, new ConfigDescription("Minimum distance (m) from player bases (workbenches, wards, beds) for the boss location.",
                new AcceptableValueRange<float>(0f, 5000f), server));
            BossGearBonus = Config.Bind("Quests", "BossGearBonus", 50f, new ConfigDescription("Bonus of boss loot in percent (armor, damage, the set effect).", new AcceptableValueRange<float>(0f, 300f), server));
            // Per its description, this radius is measured around every ship.
            WorkshopRange = Config.Bind("Workshop", "Range", 20f, new ConfigDescription("Radius (m) around every ship in which its workshop counts as every crafting station (for building) and from which the workshop can be used.",
                new AcceptableValueRange<float>(5f, 100f), server));
            // A plain multiplier: 1 keeps vanilla durability, and the default 5 gives five times
            // as much.
            StakesHealthMultiplier = Config.Bind("Stakes", "HealthMultiplier", 5f, new ConfigDescription(
                "Durability multiplier for Dvergr sharp stakes and Ashwood stakewalls. 1 = vanilla.", new AcceptableValueRange<float>(1f, 50f), server));
            StakesNeverHurtPlayers = Config.Bind("Stakes", "NeverHurtPlayers", true, new ConfigDescription(
                "Dvergr sharp stakes and Ashwood stakewalls never damage players.", null, server));
            // One Refined eitr powers 30 hand-held swivel shots by default.
            SwivelShotsPerEitr = Config.Bind("Swivel", "ShotsPerEitr", 30, new ConfigDescription(
                "Shots the hand-held swivel gun fires per Refined eitr.", new AcceptableValueRange<int>(1, 1000), server));
            // Shield entries. Per their descriptions, aboard a ship a broken shield is replaced at
            // once, while after leaving it lasts ShieldDuration (300 s).
            ShieldEnabled = Config.Bind("Shield", "Enabled", true, new ConfigDescription(
                "Everyone aboard the Corvette or an airship gets a free Staff of Protection style shield.", null, server));
            ShieldAbsorb = Config.Bind("Shield", "Absorb", 3000f, new ConfigDescription(
                "Damage one shield absorbs. Aboard, a broken shield is replaced at once.", new AcceptableValueRange<float>(1f, 100000f), server));
            ShieldDuration = Config.Bind("Shield", "Duration", 300f, new ConfigDescription(
                "Seconds the shield lasts after leaving the ship.", new AcceptableValueRange<float>(1f, 3600f), server));
            // Shared between bombs and the AP grenade only as its description states. GrenadeFuse
            // below has its own range of 0.5..60.
            BombFuse = Config.Bind("Bomb", "Fuse", 10f, new ConfigDescription(
                "Fuse (s): placed charges from arming, AP grenade from landing. Nearby players are warned every second.", new AcceptableValueRange<float>(3f, 120f), server));
            // Size and CraterSize are separate, so the damage square and the crater can differ.
            // Both default to 25 m.
            BombSize = Config.Bind("Bomb", "Size", 25f, new ConfigDescription(
                "Demolition bomb: side length (m) of the damage square (the dashed ring shows this radius; the leveling charge levels the same square).", new AcceptableValueRange<float>(2f, 100f), server));
            BombTerrainSize = Config.Bind("Bomb", "CraterSize", 25f, new ConfigDescription(
                "Demolition bomb: side length (m) of the crater.", new AcceptableValueRange<float>(2f, 100f), server));
            // Defaults to 0, so the demolition bomb throws no fragments and Split and
            // ChainExplosions have nothing to act on until it is raised.
            BombFragments = Config.Bind("Bomb", "Fragments", 0, new ConfigDescription(
                "Demolition bomb: Staff of Fracturing shells thrown out by the blast (default none).", new AcceptableValueRange<int>(0, 50), server));
            BombSplit = Config.Bind("Bomb", "Split", 2, new ConfigDescription(
                "Demolition bomb: shells each fragment splits into when it lands.", new AcceptableValueRange<int>(0, 20), server));
            BombGenerations = Config.Bind("Bomb", "ChainExplosions", 1, new ConfigDescription(
                "Demolition bomb: generations of fragment explosions.", new AcceptableValueRange<int>(1, 6), server));
            // Per its description, depth is measured below the ground height at the bomb. The
            // example "two layers = 2 m" is its own description text.
            BombDepth = Config.Bind("Bomb", "BlastDepth", 1f, new ConfigDescription(
                "Demolition bomb: crater depth (m) below the ground height at the bomb (two layers = 2 m).", new AcceptableValueRange<float>(0f, 8f), server));
            // Per its description, players, tamed creatures, ships, carts and player-built pieces
            // are immune inside the square, whatever this damage value is.
            BombDamage = Config.Bind("Bomb", "Damage", 10000f, new ConfigDescription(
                "Damage dealt to everything inside the square (players, tamed creatures, ships, carts and player-built pieces are immune).", new AcceptableValueRange<float>(1f, 100000f), server));
            GrenadeFuse = Config.Bind("Grenade", "Fuse", 3f, new ConfigDescription(
                "AP grenade fuse (s) from landing.", new AcceptableValueRange<float>(0.5f, 60f), server));
            // A percentage of the engineering bomb's damage. With both defaults that is 30 % of
            // 10000, or 3000.
            GrenadePower = Config.Bind("Grenade", "Power", 30f, new ConfigDescription(
                "Thermite AP grenade damage as a percentage of the engineering bomb.", new AcceptableValueRange<float>(1f, 100f), server));
            GrenadeSize = Config.Bind("Grenade", "Size", 8f, new ConfigDescription(
                "Thermite AP grenade: side length (m) of the damage square.", new AcceptableValueRange<float>(1f, 50f), server));
            GrenadeTerrainSize = Config.Bind("Grenade", "TerrainSize", 3f, new ConfigDescription(
                "Thermite AP grenade: side length (m) of the crater.", new AcceptableValueRange<float>(0f, 30f), server));
            GrenadeDepth = Config.Bind("Grenade", "Depth", 1f, new ConfigDescription(
                "Thermite AP grenade: crater depth (m).", new AcceptableValueRange<float>(0f, 8f), server));
            // Unlike the bomb, the grenade throws 2 fragments by default, so its Split and
            // ChainExplosions values take effect.
            GrenadeFragments = Config.Bind("Grenade", "Fragments", 2, new ConfigDescription(
                "Thermite AP grenade: Staff of Fracturing shells thrown out by the blast.", new AcceptableValueRange<int>(0, 20), server));
            GrenadeSplit = Config.Bind("Grenade", "Split", 2, new ConfigDescription(
                "Thermite AP grenade: shells each fragment splits into when it lands.", new AcceptableValueRange<int>(0, 10), server));
            GrenadeGenerations = Config.Bind("Grenade", "ChainExplosions", 3, new ConfigDescription(
                "Thermite AP grenade: generations of fragment explosions.", new AcceptableValueRange<int>(1, 6), server));
            // Bound with the server attributes, so it is part of the synced settings.
            EarthStaffPickaxe = Config.Bind("General", "EarthStaffPickaxe", 60f, new ConfigDescription(
                "Pickaxe damage of the Earth Staff's yellow (dig) orb against rocks and ore deposits. It can mine every rock and ore in the game.",
                new AcceptableValueRange<float>(0f, 1000f), server));
            // Has no attributes and no range, so it is a per-machine choice. Per its description
            // it changes boot.config and takes effect only on the next game start.
            GfxJobsEnabled = Config.Bind("General", "GfxJobs", true, new ConfigDescription(
                "Write gfx-enable-gfx-jobs=1 and gfx-enable-native-gfx-jobs=1 to valheim_Data/boot.config (graphics jobs on worker threads). Takes effect on the next game start; original file is backed up as boot.config.corvette.bak."));
            // 0 disables it. The default lets stations draw materials and fuel from chests up to
            // 20 m away.
            ChestCraftRange = Config.Bind("General", "CraftFromChestsRange", 20f, new ConfigDescription(
                "Crafting stations, cauldron, cooking stations, smelters and fermenters take materials and fuel from chests within this many metres (0 = off).",
                new AcceptableValueRange<float>(0f, 100f), server));
            // This switch and every "Performance" entry below have no attributes, so each client
            // keeps its own values. Per its description nothing in the world changes.
            DenseAreaEnabled = Config.Bind("Performance", "DenseAreaOptimizer", true, new ConfigDescription(
                "Ease the load in object-dense areas: as the number of build pieces around you grows (large bases first, then dense forests and rock fields), shadow distance, LOD bias and the number of point lights / point-light shadows are scaled down smoothly, and restored when you leave. Client-side only; changes nothing in the world."));
            DenseAreaRadius = Config.Bind("Performance", "DenseAreaRadius", 64f, new ConfigDescription(
                "Build pieces within this many metres of you are counted.", new AcceptableValueRange<float>(16f, 160f)));
            // Per these descriptions, reduction starts at 500 build pieces and is at full strength
            // at 2500. Both are clamped independently.
            DensePieceStart = Config.Bind("Performance", "DensePieceStart", 500, new ConfigDescription(
                "Number of build pieces in range at which the load reduction starts.", new AcceptableValueRange<int>(0, 20000)));
            DensePieceFull = Config.Bind("Performance", "DensePieceFull", 2500, new ConfigDescription(
                "Number of build pieces in range at which the load reduction is at full strength.", new AcceptableValueRange<int>(1, 40000)));
            // Natural objects only start counting at 6000 and count fully at 12000. Per its
            // description, nature alone reaches at most half strength.
            DenseNatureStart = Config.Bind("Performance", "DenseNatureStart", 6000, new ConfigDescription(
                "Number of other loaded world objects (trees, rocks, pickables, creatures) at which natural density starts to count. Natural density alone reaches at most half strength; build pieces take priority.", new AcceptableValueRange<int>(0, 60000)));
            DenseNatureFull = Config.Bind("Performance", "DenseNatureFull", 12000, new ConfigDescription(
                "Number of other loaded world objects at which natural density counts fully.", new AcceptableValueRange<int>(1, 120000)));
            // At full strength shadow distance is multiplied by 0.4, so 100 m of shadows becomes
            // 40 m.
            DenseShadowScale = Config.Bind("Performance", "DenseShadowDistanceScale", 0.4f, new ConfigDescription(
                "Shadow distance multiplier at full strength (1 = leave shadows alone). The biggest saving in a large base.", new AcceptableValueRange<float>(0.15f, 1f)));
            DenseLodScale = Config.Bind("Performance", "DenseLodBiasScale", 0.65f, new ConfigDescription(
                "LOD bias multiplier at full strength (1 = leave level of detail alone). Lower = distant trees and rocks switch to their simpler models sooner.", new AcceptableValueRange<float>(0.3f, 1f)));
            // -1 keeps the player's graphics setting. Per its description the cap takes effect
            // from half strength upward and only tightens the existing setting.
            DensePointLights = Config.Bind("Performance", "DensePointLights", 30, new ConfigDescription(
                "Maximum lit torches / fires from half strength upwards (-1 = keep your graphics setting). Only ever tightens your own setting.", new AcceptableValueRange<int>(-1, 200)));
            DensePointLightShadows = Config.Bind("Performance", "DensePointLightShadows", 2, new ConfigDescription(
                "Maximum torches / fires that cast shadows from half strength upwards (-1 = keep your graphics setting). Only ever tightens your own setting.", new AcceptableValueRange<int>(-1, 50)));
            // Per-client and without attributes. 0 restores the vanilla behaviour, per its
            // description.
            ZoneLoadBudgetMs = Config.Bind("General", "ZoneLoadBudgetMs", 8f, new ConfigDescription(
                "Max milliseconds per tick spent spawning world objects while playing (smooths zone loading in dense areas; 0 = vanilla behaviour).",
                new AcceptableValueRange<float>(0f, 50f)));
            // Per its description, this applies on game start, so switching it during play does
            // not add or remove the hammer.
            UniversalHammerEnabled = Config.Bind("General", "UniversalHammerEnabled", true, new ConfigDescription(
                "Register the universal little hammer (merged build menu of every tool). Turn off to test whether build-menu freezes come from it; applies on game start.", null, server));
            // Per its description, N serves both as the sweep interval and as the minimum age. At
            // 10, an item dropped 4 minutes before a sweep survives it and is removed at a later
            // sweep.
            GroundCleanupMinutes = Config.Bind("General", "GroundCleanupMinutes", 10f, new ConfigDescription(
                "Every N minutes, dropped items that have lain on the ground for at least N minutes are removed (0 = off). Items placed as pieces are kept.",
                new AcceptableValueRange<float>(0f, 240f), server));
            EternalFire = Config.Bind("General", "EternalFire", true, new ConfigDescription(
                "All fireplaces, torches, braziers and sconces burn forever without fuel.", null, server));
            TrapsIgnorePlayers = Config.Bind("General", "TrapsIgnorePlayers", true, new ConfigDescription(
                "Players never trigger traps (enemies still do).", null, server));
            AlwaysClearWeather = Config.Bind("General", "AlwaysClearWeather", true, new ConfigDescription(
                "Weather is always clear (indoor / dungeon environments and the intro are kept).", null, server));
            EarthStaffEitr = Config.Bind("General", "EarthStaffEitrCost", 0f, new ConfigDescription(
                "Eitr used by each cast of the Earth Staff (0 = free). Applied when the game starts.",
                new AcceptableValueRange<float>(0f, 100f), server));
            // Per its description, monster attacks are unaffected. Only ballistas, catapults,
            // cannons and player projectiles are restricted.
            FriendlyFireProtection = Config.Bind("General", "FriendlyFireProtection", true, new ConfigDescription(
                "Ballistas never target players or tamed creatures, and projectiles from ballistas, catapults, cannons and players (and their blasts) do not hurt players, tamed creatures, ships, carts or player-built pieces. Monster attacks are unaffected.", null, server));

            // The Harmony instance is created from ModGuid and used both for patching and, below,
            // for Watchdog.Trace.
            var harmony = new Harmony(ModGuid);
            // PatchAll applies every Harmony patch class found in the plugin's assembly. It runs
            // after all entries are bound, so a patch that reads one of them does not find it
            // unassigned.
            harmony.PatchAll(typeof(CorvettePlugin).Assembly);
            // Started with the BepInEx root folder, whether or not tracing is enabled below.
            Watchdog.Start(BepInEx.Paths.BepInExRootPath);
            if (WatchdogTrace.Value)
            {
                // A failure while setting up the trace is caught and logged as a warning only, so
                // Awake still goes on to the localizations, the instance assignment and the event
                // subscriptions.
                try { Watchdog.Trace(harmony, typeof(CorvettePlugin).Assembly, Logger); }
                catch (System.Exception ex) { Logger.LogWarning("Watchdog trace failed: " + ex.Message); }
            }
            AddLocalizations();
            // s_instance is assigned only after patching and watchdog setup have finished.
            s_instance = this;
            GfxJobs.Apply(Logger);

            // Jotunn raises this event once vanilla prefabs can be looked up, so CreatePrefabs
            // runs then rather than during Awake.
            PrefabManager.OnVanillaPrefabsAvailable += CreatePrefabs;
            // Jotunn raises this event once vanilla locations are registered, and
            // OreTargets.LogScan is called at that point.
            ZoneManager.OnVanillaLocationsAvailable += OreTargets.LogScan;
        }
    }
}
