// Stand-in for the game's prefab registries (ZNetScene, ObjectDB) and the vanilla prefabs src/ looks up by name, as blank prefabs built from one table.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// The vanilla prefabs, built once per boot under one inactive root so their Awake does not run.
public static class VanillaPrefabs
{
    // "kind[/arg]: names". Item kinds get an ItemDrop named $item_<lower>, piece kinds a Piece named $piece_<lower>;
    // arg is a child to add, the material of a skin, or the item a rock drops.
    private static readonly string[] s_table =
    {
        "mat: Wood Stone Resin Coal Iron BlackMetal Blackwood CeramicPlate Eitr FineWood FlametalNew Gold SurtlingCore IronNails BronzeNails LinenThread Tar Crystal LeatherScraps MechanicalSpring BlackMarble BlackMetalScrap CopperOre CopperScrap ElderBark FlametalOre FlametalOreNew IronOre IronScrap LoxPelt SilverOre SilverScrap TinOre TrollHide WolfPelt YggdrasilWood RoundLog TrophyFader ChickenEgg RawMeat NeckTail BugMeat Bronze Copper Silver Tin Guck Ooze SulfurStone Barley Bloodbag Blueberries Carrot Chitin Cloudberry Feathers Flax Flint Grausten Honey Mushroom Needle Obsidian Raspberry Sap Turnip Entrails Amber Ruby Coins DeerHide Chain",
        "food: MeadTasty MeadFrostResist MeadHealthMedium MeadPoisonResist MeadStaminaMedium CookedMeat FishWraps LoxPie SerpentStew SerpentMeatCooked NeckTailGrilled Sausages Potion_health_medium Potion_stamina_medium",
        "ammo: FishingBait",
        "bolt: BoltBlackmetal BoltBone BoltCarapace BoltIron TurretBolt TurretBoltWood",
        "helmet: HelmetBronze HelmetIron HelmetDrake HelmetPadded HelmetCarapace HelmetFlametal",
        "chest: ArmorBronzeChest ArmorIronChest ArmorWolfChest ArmorPaddedCuirass ArmorCarapaceChest ArmorFlametalChest",
        "legs: ArmorBronzeLegs ArmorIronLegs ArmorWolfLegs ArmorPaddedGreaves ArmorCarapaceLegs ArmorFlametalLegs",
        "cape: CapeFeather",
        "weapon: AxeBerzerkr AxeBlackMetal AxeBronze AxeIron AxeJotunBane MaceBronze MaceEldner MaceIron MaceSilver SpearCarapace SpearChitin SpearElderbark SpearSplitner SpearWolfFang SwordBlackmetal SwordBronze SwordIron SwordMistwalker SwordNiedhogg SwordSilver FistFenrirClaw",
        "twohand: AtgeirBlackmetal AtgeirAshlands SledgeIron SledgeStagbreaker",
        "bow: Bow BowAshlands BowDraugrFang BowHuntsman BowSpineSnap CrossbowArbalest CrossbowRipper",
        "shield: ShieldBanded ShieldBlackmetal ShieldBronzeBuckler ShieldFlametalTower ShieldSilver",
        "staff: StaffClusterbomb StaffFireball StaffIceShards StaffLightning StaffShield BombLava",
        "tool: Hammer",
        "fish: Fish1 Fish2 Fish3 Fish4 Fish5 Fish6 Fish7 Fish8 Fish9 Fish10 Fish11 Fish12",
        "creature: Serpent Hatchling Blob Greyling Leech Surtling Troll Lox Bat Deer Boar Wolf Ulv Neck Greydwarf Greydwarf_Elite Greydwarf_Shaman Draugr Draugr_Elite Skeleton Skeleton_Poison Wraith Fenring Fenring_Cultist StoneGolem Goblin GoblinBrute GoblinShaman GoblinArcher Deathsquito BlobElite Seeker SeekerBrute Gjall Tick Dverger DvergerMage DvergerMageIce DvergerMageSupport Charred_Melee Charred_Mage Charred_Archer Charred_Twitcher Morgen Volture Asksvin FallenValkyrie BonemawSerpent Abomination",
        "boss: Eikthyr gd_king Bonemass Dragon GoblinKing SeekerQueen Fader",
        "player: Player",
        "stakes: piece_sharpstakes piece_dvergr_sharpstakes piece_stakewall_blackwood",
        "piece: bed piece_bed02 piece_banner01 wood_door stone_wall_2x1 stone_floor_2x2 stone_pillar sign piece_table blackmarble_floor Piece_grausten_wall_2x2 wood_pole2",
        "skin/woodwall: wood_floor",
        "skin/metalwall: iron_grate",
        "rock/CopperOre: rock4_copper",
        "rock/TinOre: MineRock_Tin",
        "rock/SilverOre: silvervein",
        "rock/IronScrap: mudpile2",
        "station: piece_workbench forge blackforge piece_stonecutter piece_artisanstation",
        "container: piece_chest_wood",
        "smelter: smelter blastfurnace eitrrefinery charcoal_kiln",
        "turret: piece_turret",
        "lantern/New: piece_dvergr_lantern",
        "lantern/default: piece_hoodedlantern",
        "chair: piece_moose_throne",
        "ward: guard_stone",
        "incinerator: incinerator",
        "cart: Cart",
        "ship: VikingShip VikingShip_Ashlands",
        "terrain: digg_v3 digg_v2 digg raise_v2 raise",
        "fx: sfx_arbalest_fire sfx_catapult_shoot sfx_firestaff_launch sfx_sledge_iron_hit vfx_sledge_iron_hit vfx_sledge_hit fx_sledge_hit",
        "se: Burning Frost Lightning Poison Wet Rested Shelter GP_Eikthyr GP_TheElder GP_Bonemass GP_Moder GP_Yagluth GP_Queen GP_Fader",
        "recipe: IronNails/Iron/10 BronzeNails/Bronze/20"
    };

    private static readonly Dictionary<string, ItemDrop.ItemData.ItemType> s_itemTypes = new Dictionary<string, ItemDrop.ItemData.ItemType>
    {
        { "mat", ItemDrop.ItemData.ItemType.Material }, { "food", ItemDrop.ItemData.ItemType.Consumable }, { "ammo", ItemDrop.ItemData.ItemType.AmmoNonEquipable }, { "bolt", ItemDrop.ItemData.ItemType.Ammo },
        { "helmet", ItemDrop.ItemData.ItemType.Helmet }, { "chest", ItemDrop.ItemData.ItemType.Chest }, { "legs", ItemDrop.ItemData.ItemType.Legs },
        { "cape", ItemDrop.ItemData.ItemType.Shoulder }, { "weapon", ItemDrop.ItemData.ItemType.OneHandedWeapon }, { "twohand", ItemDrop.ItemData.ItemType.TwoHandedWeapon },
        { "bow", ItemDrop.ItemData.ItemType.Bow }, { "shield", ItemDrop.ItemData.ItemType.Shield }, { "staff", ItemDrop.ItemData.ItemType.TwoHandedWeapon },
        { "tool", ItemDrop.ItemData.ItemType.Tool }, { "fish", ItemDrop.ItemData.ItemType.Fish }
    };

    private static GameObject s_root;
    private static readonly List<GameObject> s_prefabs = new List<GameObject>();
    private static readonly List<StatusEffect> s_effects = new List<StatusEffect>();
    private static readonly List<Recipe> s_recipes = new List<Recipe>();

    public static List<GameObject> All()
    {
        if (s_root) return s_prefabs;
        s_prefabs.Clear();
        s_effects.Clear();
        s_recipes.Clear();
        s_root = new GameObject("_VanillaPrefabs");
        s_root.SetActive(false);
        PieceTable hammerTable = Child(s_root, "_HammerPieceTable").AddComponent<PieceTable>();
        foreach (string line in s_table)
        {
            string[] parts = line.Split(':');
            string[] kind = parts[0].Split('/');
            foreach (string name in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (kind[0] == "se") { s_effects.Add(Effect<StatusEffect>(name)); continue; }
                if (kind[0] == "recipe") { s_recipes.Add(Recipe(name.Split('/'))); continue; }
                GameObject go = Build(kind[0], kind.Length > 1 ? kind[1] : null, name);
                s_prefabs.Add(go);
                if (go.GetComponent<Piece>() && kind[0] != "ship" && kind[0] != "cart") hammerTable.m_pieces.Add(go);
                if (kind[0] == "tool") go.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammerTable;
            }
        }
        return s_prefabs;
    }

    // The vanilla recipes src reads, "item/resource/amount": amount items from one resource.
    public static List<Recipe> Recipes()
    {
        All();
        return s_recipes;
    }

    private static Recipe Recipe(string[] spec)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + spec[0];
        recipe.m_item = s_prefabs.Find(p => p.name == spec[0]).GetComponent<ItemDrop>();
        recipe.m_amount = int.Parse(spec[2]);
        recipe.m_resources = new[] { new Piece.Requirement { m_resItem = s_prefabs.Find(p => p.name == spec[1]).GetComponent<ItemDrop>(), m_amount = 1 } };
        return recipe;
    }

    public static List<StatusEffect> StatusEffects()
    {
        All();
        return s_effects;
    }

    // Finds or makes the child at a slash-separated path.
    public static GameObject Child(GameObject parent, string path)
    {
        Transform t = parent.transform;
        foreach (string part in path.Split('/'))
        {
            Transform next = t.Find(part);
            if (!next)
            {
                next = new GameObject(part).transform;
                next.SetParent(t, false);
            }
            t = next;
        }
        return t.gameObject;
    }

    private static T Effect<T>(string name) where T : StatusEffect
    {
        T se = ScriptableObject.CreateInstance<T>();
        se.name = name;
        se.m_name = "$se_" + name.ToLowerInvariant();
        return se;
    }

    private static GameObject Build(string kind, string arg, string name)
    {
        GameObject go = Child(s_root, name);
        string lower = name.ToLowerInvariant();
        if (s_itemTypes.TryGetValue(kind, out ItemDrop.ItemData.ItemType type))
        {
            go.AddComponent<ZNetView>();
            ItemDrop.ItemData.SharedData shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + lower;
            shared.m_description = "$item_" + lower + "_description";
            shared.m_itemType = type;
            shared.m_maxStackSize = kind is "mat" or "food" or "ammo" or "bolt" or "fish" ? 50 : 1;
            if (kind == "staff")
            {
                GameObject projectile = Child(s_root, name + "_projectile");
                projectile.AddComponent<ZNetView>();
                projectile.AddComponent<Projectile>();
                shared.m_attack.m_attackProjectile = projectile;
                s_prefabs.Add(projectile);
                if (name == "StaffClusterbomb")
                {
                    // The Staff of Fracturing: blunt damage, and a blast where its projectile strikes.
                    shared.m_damages.m_blunt = 100f;
                    GameObject blast = Child(s_root, name + "_aoe");
                    Aoe aoe = blast.AddComponent<Aoe>();
                    aoe.m_hitInterval = 0f;
                    aoe.m_ttl = 0.5f;
                    projectile.GetComponent<Projectile>().m_spawnOnHit = blast;
                    s_prefabs.Add(blast);
                }
            }
            if (kind is "weapon" or "twohand") Weapon(shared, name);
            // The model the hand shows, under the child the game names "attach".
            if (kind is "weapon" or "twohand") Child(go, "attach");
            if (kind == "bolt") shared.m_ammoType = name.StartsWith("Turret") ? "$ammo_turretbolt" : "$ammo_bolts";
            if (name == "StaffShield") shared.m_attackStatusEffect = Effect<SE_Shield>("Staff_shield");
            if (kind == "cape") shared.m_equipStatusEffect = Effect<SE_Stats>("SetEffect_FeatherCape");
            if (kind == "fish") { go.AddComponent<Fish>(); go.AddComponent<Rigidbody>(); }
            return go;
        }
        switch (kind)
        {
            case "creature":
            case "boss":
            case "player":
                go.layer = LayerMask.NameToLayer("character");
                go.AddComponent<ZNetView>();
                go.AddComponent<Rigidbody>();
                go.AddComponent<CapsuleCollider>();
                Character character = kind == "player" ? go.AddComponent<Player>() : go.AddComponent<Humanoid>();
                character.m_name = kind == "player" ? "Human" : "$enemy_" + lower;
                character.m_boss = kind == "boss";
                if (kind != "player")
                {
                    go.AddComponent<MonsterAI>();
                    go.AddComponent<CharacterDrop>();
                }
                else
                {
                    Skeleton(go);
                    go.AddComponent<VisEquipment>();
                    Bone(go, "EyePos", 0f, 1.6f);
                    ((Player)character).m_eye = Child(go, "EyePos").transform;
                }
                break;
            case "ship":
                Ship(go, lower);
                break;
            case "cart":
                Piece(go, lower);
                go.AddComponent<Rigidbody>();
                go.AddComponent<Vagon>().m_attachPoint = Child(go, "attach").transform;
                Child(go, "Container").AddComponent<Container>();
                break;
            case "rock":
                go.AddComponent<ZNetView>();
                go.AddComponent<BoxCollider>();
                go.AddComponent<MineRock5>().m_dropItems.m_drops.Add(new DropTable.DropData { m_item = s_prefabs.Find(p => p.name == arg), m_stackMin = 1, m_stackMax = 1, m_weight = 1f });
                break;
            case "terrain":
                go.AddComponent<TerrainOp>();
                break;
            case "fx":
                break;
            default:
                Piece(go, lower);
                if (kind == "skin") Child(go, "New").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = arg };
                else if (arg != null) Child(go, arg);
                if (kind == "station") go.AddComponent<CraftingStation>().m_name = "$piece_" + lower.Replace("piece_", "");
                if (kind == "container") go.AddComponent<Container>().m_name = "$piece_chestwood";
                if (kind == "ward")
                {
                    go.AddComponent<PrivateArea>();
                    Child(go, "AreaMarker").AddComponent<CircleProjector>();
                }
                if (kind == "incinerator") go.AddComponent<Incinerator>();
                if (kind == "stakes")
                {
                    // The spikes: an area that pierces the characters within it every second.
                    Aoe spikes = Child(go, "spikes").AddComponent<Aoe>();
                    spikes.m_radius = 2f;
                    spikes.m_ttl = 0f;
                    spikes.m_hitProps = false;
                    spikes.m_damage.m_pierce = 10f;
                }
                if (kind == "turret")
                {
                    // A ballista: a bolt magazine and the bolts it takes.
                    Turret turret = go.AddComponent<Turret>();
                    turret.m_maxAmmo = 40;
                    foreach (string bolt in new[] { "TurretBolt", "TurretBoltWood" })
                        turret.m_allowedAmmo.Add(new Turret.AmmoType { m_ammo = s_prefabs.Find(p => p.name == bolt).GetComponent<ItemDrop>() });
                    Child(go, "New");
                    Child(go, "PlayerBase").AddComponent<EffectArea>();
                }
                if (kind == "smelter")
                {
                    go.AddComponent<Smelter>().m_outputPoint = Child(go, "output").transform;
                    foreach (string fx in new[] { "flames (1)", "Point light", "sfx_fire_loop", "smoke (1)" }) Child(go, "_enabled/" + fx);
                }
                if (kind == "chair")
                {
                    Chair chair = go.AddComponent<Chair>();
                    chair.m_attachPoint = Child(go, "attachpoint").transform;
                    Child(go, "Base").AddComponent<BoxCollider>();
                    foreach (string part in new[] { "Worn", "Broken", "floor_1" }) Child(go, part);
                }
                break;
        }
        return go;
    }

    // A melee weapon's skill and damage by its family (the name's start); two-handers get an effect on their secondary swing.
    private static void Weapon(ItemDrop.ItemData.SharedData shared, string name)
    {
        shared.m_skillType = name.StartsWith("Axe") ? Skills.SkillType.Axes : name.StartsWith("Mace") || name.StartsWith("Sledge") ? Skills.SkillType.Clubs
            : name.StartsWith("Spear") ? Skills.SkillType.Spears : name.StartsWith("Atgeir") ? Skills.SkillType.Polearms : name.StartsWith("Fist") ? Skills.SkillType.Unarmed : Skills.SkillType.Swords;
        if (shared.m_skillType == Skills.SkillType.Clubs) shared.m_damages.m_blunt = 50f;
        else if (shared.m_skillType == Skills.SkillType.Spears) shared.m_damages.m_pierce = 50f;
        else shared.m_damages.m_slash = 50f;
        if (shared.m_skillType == Skills.SkillType.Axes) shared.m_damages.m_chop = 50f;
        if (shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
            shared.m_secondaryAttack.m_triggerEffect.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = Child(s_root, "fx_" + name + "_secondary") } };
    }

    private static void Piece(GameObject go, string lower)
    {
        go.AddComponent<ZNetView>().m_persistent = true;
        go.AddComponent<Piece>().m_name = "$piece_" + lower;
        go.AddComponent<WearNTear>();
        go.AddComponent<BoxCollider>();
    }

    // A longship: hull visuals, colliders, float collider, helm, ladders and a chest where the game keeps them.
    private static void Ship(GameObject go, string lower)
    {
        Piece(go, lower);
        go.AddComponent<Rigidbody>();
        go.AddComponent<ZSyncTransform>();
        go.AddComponent<ImpactEffect>();
        Ship ship = go.AddComponent<Ship>();
        Child(go, "ship/visual/hull_new/hull").AddComponent<MeshRenderer>();
        Child(go, "ship/visual/hull_worn");
        Child(go, "ship/visual/hull_broken");
        ship.m_mastObject = Child(go, "ship/visual/Mast");
        ship.m_sailObject = Child(go, "ship/visual/Mast/Sail");
        Child(go, "ship/colliders/hull").AddComponent<BoxCollider>();
        ship.m_floatCollider = Child(go, "FloatCollider").AddComponent<BoxCollider>();
        ship.m_floatCollider.size = new Vector3(3f, 0.5f, 12f);
        GameObject controls = Child(go, "interactive/controls/rudder");
        ShipControlls helm = controls.AddComponent<ShipControlls>();
        helm.m_ship = ship;
        helm.m_attachPoint = Child(controls, "attachpoint").transform;
        ship.m_shipControlls = helm;
        foreach (string part in new[] { "sit_1", "mast", "front" }) Child(go, "interactive/" + part);
        foreach (string side in new[] { "ladder_left", "ladder_right" })
        {
            GameObject ladder = Child(go, "interactive/" + side);
            ladder.transform.localPosition = new Vector3(side == "ladder_left" ? -1.5f : 1.5f, 0f, 0f);
            ladder.AddComponent<Ladder>().m_targetPos = Child(ladder, "target").transform;
        }
        Child(go, "piece_chest").AddComponent<Container>().m_name = "$msg_stored";
    }

    // The player's bones the armour is placed on, with rough rest offsets.
    private static void Skeleton(GameObject go)
    {
        string spine = "Visual/Armature/Hips";
        Bone(go, spine, 0f, 1f);
        foreach (string bone in new[] { "Spine", "Spine1", "Spine2", "Neck", "Head" }) Bone(go, spine += "/" + bone, 0f, 0.15f);
        foreach (string side in new[] { "Left", "Right" })
        {
            float x = side == "Left" ? -1f : 1f;
            string arm = "Visual/Armature/Hips/Spine/Spine1/Spine2/" + side + "Shoulder";
            Bone(go, arm, 0.1f * x, 0.1f);
            foreach (string bone in new[] { "Arm", "ForeArm", "Hand" }) Bone(go, arm += "/" + side + bone, 0.2f * x, 0f);
            string leg = "Visual/Armature/Hips";
            foreach (string bone in new[] { "UpLeg", "Leg", "Foot" }) Bone(go, leg += "/" + side + bone, bone == "UpLeg" ? 0.1f * x : 0f, -0.45f);
        }
    }

    private static void Bone(GameObject go, string path, float x, float y) => Child(go, path).transform.localPosition = new Vector3(x, y, 0f);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    public readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();
    private readonly List<ZDO> m_tempCurrentObjects2 = new List<ZDO>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in VanillaPrefabs.All()) if (!m_prefabs.Contains(prefab)) m_prefabs.Add(prefab);
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) =>
        m_namedPrefabs.TryGetValue(hash, out GameObject prefab) && prefab ? prefab : m_prefabs.Find(p => p && p.name.GetStableHashCode() == hash);
    public int NrOfInstances() => m_instances.Count;
    /// <summary>
    /// Unlike the game's ZNetScene, which checks whether the zones around the point have loaded,
    /// this stub always answers true, so anything that waits on area readiness goes ahead at once.
    /// </summary>
    public bool IsAreaReady(Vector3 point) => true;
    public GameObject FindInstance(ZDO zdo) => zdo != null && m_instances.TryGetValue(zdo, out ZNetView view) && view ? view.gameObject : null;
    public GameObject FindInstance(ZDOID id)
    {
        foreach (KeyValuePair<ZDO, ZNetView> pair in m_instances) if (pair.Key.m_uid == id && pair.Value) return pair.Value.gameObject;
        return null;
    }

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view && view.GetZDO() != null)
        {
            m_instances.Remove(view.GetZDO());
            ZDOMan.instance?.DestroyZDO(view.GetZDO());
        }
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>
    /// This stub always answers false, so code that asks whether a loading screen is up never sees
    /// one; the game's ZNetScene derives this from the local player's state.
    /// </summary>
    private bool InLoadingScreen() => false;

    private GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (!prefab) return null;
        ZNetView.m_initZDO = zdo;
        GameObject go = Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
        ZNetView.m_initZDO = null;
        return go;
    }

    private static int ZDOCompare(ZDO x, ZDO y) => x.Type == y.Type ? x.m_tempSortValue.CompareTo(y.m_tempSortValue) : ((int)y.Type).CompareTo((int)x.Type);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateObjectsSorted(List<ZDO> currentNearObjects, int maxCreatedPerFrame, ref int created)
    {
        m_tempCurrentObjects2.Clear();
        foreach (ZDO zdo in currentNearObjects) if (!zdo.Created) m_tempCurrentObjects2.Add(zdo);
        m_tempCurrentObjects2.Sort(ZDOCompare);
        foreach (ZDO zdo in m_tempCurrentObjects2)
        {
            if (created >= maxCreatedPerFrame) break;
            if (CreateObject(zdo) != null) created++;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in VanillaPrefabs.All()) if (prefab.GetComponent<ItemDrop>() && !m_items.Contains(prefab)) m_items.Add(prefab);
        foreach (StatusEffect se in VanillaPrefabs.StatusEffects()) if (!m_StatusEffects.Contains(se)) m_StatusEffects.Add(se);
        foreach (Recipe recipe in VanillaPrefabs.Recipes()) if (!m_recipes.Contains(recipe)) m_recipes.Add(recipe);
        UpdateRegisters();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items) if (item) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) =>
        m_itemByHash.TryGetValue(hash, out GameObject item) && item ? item : m_items.Find(i => i && i.name.GetStableHashCode() == hash);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(s => s && s.NameHash() == nameHash);
    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(r => r && r.m_item && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}
