/*
 * Drives the Corvette vehicles with scripted input and frame steps. Each test places a vehicle
 * prefab in the hold-and-seat region, boards the shared player, holds keys through Input.SetKey,
 * runs frames, and then reads velocities, hold contents, spawned shells, HUD text and health. The
 * constructor resets the player, ground height and message HUD before every test. Dispose releases
 * keys, leaves the vehicle and destroys what the test made, including any projectiles and fire
 * fields within 500 m of X. It then restores the ground height and runs the undo actions last.
 */
namespace Corvette.Tests;

// The Stormraven gunship and the Dreadnought mech, on dry land (ground 40 m, above the 30 m sea)
// in the region x = 3000. The stand-in engine does not move bodies: forces show as velocity.
public class VehicleTests : IDisposable
{
    /// <summary>
    /// X fixes the region that every placement defaults to and that Dispose sweeps. Ground puts the
    /// vehicles on land rather than afloat.
    /// </summary>
    const float X = 3000f, Ground = 40f;
    /// <summary>
    /// This item name is the ammo for the rocket pods, the multi-melta and the missile rack in the
    /// data rows below.
    /// </summary>
    const string Grenade = "OBLEFEN_ThermiteGrenade";
    /// <summary>
    /// One player serves each test. The constructor empties its items, moves it and refills its
    /// health rather than making a new one.
    /// </summary>
    readonly Player m_player = Host.Boot();
    /// <summary>
    /// Dispose destroys everything collected here.
    /// </summary>
    readonly List<GameObject> m_made = new List<GameObject>();
    /// <summary>
    /// Dispose runs these after the objects are gone, so config values are put back once nothing
    /// can read them.
    /// </summary>
    readonly List<Action> m_undo = new List<Action>();
    /// <summary>
    /// Set only when the constructor had to create the MessageHud, so Dispose destroys only a HUD
    /// this class made.
    /// </summary>
    readonly GameObject m_hud;
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the height from before the
    /// constructor overwrites it with Ground. Dispose writes it back.
    /// </summary>
    readonly float m_ground = WorldGenerator.instance.m_height;

    public VehicleTests()
    {
        // Leaves first, so the player is not still seated in something when it is moved and its
        // items are cleared.
        Leave();
        m_player.GetInventory().GetAllItems().Clear();
        m_player.transform.position = new Vector3(X, Ground, -30f);
        m_player.SetHealth(m_player.GetMaxHealth());
        // Every test starts with the terrain at Ground, which decides where placed vehicles stand.
        WorldGenerator.instance.m_height = Ground;
        // A message HUD must exist because tests compare the shown message. One is only created
        // when none is present.
        if (MessageHud.instance == null) m_hud = new GameObject("MessageHud", typeof(MessageHud));
        MessageHud.instance.m_lastMessage = "";
        Set(CorvettePlugin.SeaThreatsEnabled, false);   // no pirates coming for a player afloat
        CloseWindows();
    }

    public void Dispose()
    {
        // Key states set through Input.SetKey persist, so every key a test might hold is released,
        // including the configured hook key.
        foreach (KeyCode k in new[] { KeyCode.Space, KeyCode.LeftControl, KeyCode.E, CorvettePlugin.DreadHookKey.Value }) Input.SetKey(k, false);
        // Leaving before the objects are destroyed keeps the player from being left on a destroyed
        // vehicle.
        Leave();
        DestroyAll(m_made);
        // Shots, shrapnel and fires still about in the region.
        foreach (Component c in Object.FindObjectsOfType<Projectile>().Concat<Component>(Object.FindObjectsOfType<DreadFireField>()))
            if (Mathf.Abs(c.transform.position.x - X) < 500f) Object.DestroyImmediate(c.gameObject);
        if (m_hud) Object.DestroyImmediate(m_hud);
        WorldGenerator.instance.m_height = m_ground;
        // Runs after the ground is restored and all objects are destroyed.
        m_undo.ForEach(a => a());
    }

    void Leave() => Shared.Leave(m_player);

    /// <summary>
    /// m_undo is handed to Shared.Set, and its actions are the ones Dispose runs.
    /// </summary>
    void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);

    /// <summary>
    /// The default x is X and the default z is 0. Target passes the muzzle's x only for the
    /// creature.
    /// </summary>
    GameObject Place(string prefab, float y, float z = 0f, float x = X) => Shared.Place(m_made, prefab, new Vector3(x, y, z));

    // A wall of rock across the line of fire, ahead of the point, and a creature just behind it.
    (MineRock5, Character) Target(Vector3 muzzle, float ahead)
    {
        // The rock gets the muzzle's height and sits ahead along z. For example, muzzle (3001, 41,
        // 2) with ahead 15 puts the rock at (3000, 41, 17) and the creature at (3001, 41, 18).
        GameObject rock = Place("rock4_copper", muzzle.y, muzzle.z + ahead);
        // A 40 × 40 × 1 box collider turns the rock into a thin wall across the line of fire.
        rock.AddComponent<BoxCollider>().size = new Vector3(40f, 40f, 1f);
        // The high health keeps the rock standing, and any loss from 100000 is the damage dealt.
        rock.GetComponent<MineRock5>().m_health = 100000f;
        return (rock.GetComponent<MineRock5>(), Place("Greyling", muzzle.y, muzzle.z + ahead + 1f, muzzle.x).GetComponent<Character>());
    }

    /// <summary>
    /// Zero amounts are skipped, so Stormraven(0) and Mech() leave the hold empty.
    /// </summary>
    static void Add(Inventory inventory, string item, int amount) { if (amount > 0) inventory.AddItem(ObjectDB.instance.GetItemPrefab(item), amount); }
    /// <summary>
    /// CountItems matches on the shared display name, so the prefab's m_name is looked up first.
    /// </summary>
    static int Count(Inventory inventory, string item) => inventory.CountItems(ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
    /// <summary>
    /// The true argument also finds a Container on an inactive child.
    /// </summary>
    static Inventory Hold(GameObject go) => go.GetComponentInChildren<Container>(true).GetInventory();
    /// <summary>
    /// Counts only shells whose Ship is this vehicle's transform, so shells from other vehicles are
    /// not counted.
    /// </summary>
    static int Shots(GameObject from) => Object.FindObjectsOfType<CorvetteShell>().Count(s => s.Ship == from.transform);

    // Picks the weapon with its key and clicks attack once, as the pilot's input does.
    void Fire(KeyCode weapon, int frames)
    {
        // The weapon key is down for exactly the first frame. The remaining frames - 1 let shots,
        // salvos or flames play out, so Fire(w, 1) runs a single frame in all.
        Input.SetKey(weapon, true);
        Controls(m_player, true, false);
        Frame.Run(1);
        Input.SetKey(weapon, false);
        Frame.Run(frames - 1);
    }

    // ---------------- Stormraven ----------------

    GameObject Stormraven(int tar)
    {
        GameObject go = Place(CorvettePlugin.StormravenPrefabName, Ground);
        Add(Hold(go), "Tar", tar);
        // Puts the player beside the craft so the control interaction is in reach.
        m_player.transform.position = go.transform.position + new Vector3(3f, -2f, 4f);
        go.GetComponentInChildren<ShipControlls>().Interact(m_player, false, false);
        // The test only goes on if boarding made this craft the player's controlled ship.
        Assert.Equal(go.GetComponent<Ship>(), m_player.GetControlledShip());
        return go;
    }

    [Theory]
    [InlineData(Ground)]
    [InlineData(0f)]   // over deep water it lands on the surface
    public void StormravenStartsOnTarFromItsHoldClimbsAndLands(float floor)
    {
        // Two tars go in. Ten frames of held Space start the engine and burn one, which leaves 1.
        GameObject go = Stormraven(2);
        Stormraven craft = go.GetComponent<Stormraven>();
        Input.SetKey(KeyCode.Space, true);
        Frame.Run(10);
        Assert.True(craft.Engine);
        Assert.True(go.transform.Find("raven/EngineFx").gameObject.activeSelf);
        Assert.True(go.GetComponent<Rigidbody>().linearVelocity.y > 1f);
        Assert.Equal(1, Count(Hold(go), "Tar"));
        Input.SetKey(KeyCode.Space, false);
        Input.SetKey(KeyCode.LeftControl, true);
        // For landing, the terrain is moved to the row's floor. The craft is placed 1 m above the
        // higher of the floor and the water level. With floor 40 and the sea at 30 that is y = 41.
        // With floor 0 the water level decides.
        WorldGenerator.instance.m_height = floor;
        go.transform.position = new Vector3(X, Mathf.Max(floor, ZoneSystem.instance.m_waterLevel) + 1f, 0f);
        // One frame of held LeftControl is enough to cut the engine and show the landed message.
        Frame.Run(1);
        Assert.False(craft.Engine);
        Assert.Equal(L("$oblefen_sr_landed"), Shown);
    }

    [Theory]
    [InlineData(0, 100f, "$oblefen_sr_nofuel")]
    [InlineData(1, 20f, "$oblefen_sr_crippled")]   // under a quarter of its health
    public void StormravenEngineWillNotStart(int tar, float health, string message)
    {
        // Row 1 has no tar, so no fuel. Row 2 has tar but only 20 health. Either way the engine
        // stays off and the hold still holds exactly the tar put in.
        GameObject go = Stormraven(tar);
        SetHealth(go, health);
        Input.SetKey(KeyCode.Space, true);
        Frame.Run(5);
        Assert.False(go.GetComponent<Stormraven>().Engine);
        Assert.Equal(L(message), Shown);
        Assert.Equal(tar, Count(Hold(go), "Tar"));
    }

    [Fact]
    public void EngineFlamesShrinkBackWhenTheCraftSlowsDown()
    {
        GameObject go = Stormraven(1);
        Input.SetKey(KeyCode.Space, true);
        Frame.Run(1);
        Input.SetKey(KeyCode.Space, false);
        Transform flame = go.transform.Find("raven/EngineFx");
        // At full configured speed, one frame is enough for the flame to stretch past 2.5 on y.
        // Once the velocity is zero, one more frame brings it back to between 1 and 1.05.
        go.GetComponent<Rigidbody>().linearVelocity = go.transform.forward * CorvettePlugin.StormravenSpeed.Value;
        Frame.Run(1);
        Assert.True(flame.localScale.y > 2.5f, "flame " + flame.localScale);
        go.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        Frame.Run(1);
        Assert.InRange(flame.localScale.y, 1f, 1.05f);
    }

    [Theory]
    [InlineData(KeyCode.Alpha1, "BoltIron", 1, 1)]     // twin autocannon: one bolt a shot
    [InlineData(KeyCode.Alpha2, Grenade, 100, 12)]     // rocket pods: one grenade, 12 rockets
    [InlineData(KeyCode.Alpha3, "TurretBolt", 1, 2)]   // heavy bolters: one ballista bolt, both barrels
    public void StormravenGunsFireOnTheirAmmoFromTheHold(KeyCode weapon, string ammo, int frames, int shots)
    {
        Set(CorvettePlugin.StormravenRocketVelocity, 50f);   // the salvo stays within the region
        GameObject go = Stormraven(0);
        Add(Hold(go), ammo, 3);
        // Three rounds go in and 2 remain in every row, so one trigger uses one item whatever the
        // number of shells. A grenade gives 12 rockets over 100 frames.
        Fire(weapon, frames);
        Assert.Equal(shots, Shots(go));
        Assert.Equal(2, Count(Hold(go), ammo));
    }

    [Fact]
    public void RocketsBurstOnImpactAndBurnTheCreaturesAround()
    {
        Set(CorvettePlugin.StormravenRocketVelocity, 50f);   // a step a frame short of the blast radius
        GameObject go = Stormraven(0);
        Add(Hold(go), Grenade, 1);
        (MineRock5 rock, Character greyling) = Target(go.transform.Find("raven/PodL").position, 15f);
        // 75 frames give the rocket time to reach the wall 15 m ahead of the left pod, burst, and
        // leave a fire field.
        Fire(KeyCode.Alpha2, 75);
        Assert.True(rock.m_health < 100000f);
        Assert.True(greyling.m_lastHit != null && greyling.m_lastHit.m_damage.m_fire > 0f);
        Assert.NotEmpty(Object.FindObjectsOfType<DreadFireField>());
    }

    [Theory]
    [InlineData(true)]    // Stormraven
    [InlineData(false)]   // Dreadnought
    public void PilotGetsTheVehicleHudAndAPulledBackCamera(bool gunship)
    {
        // Only a minimal camera and HUD are built: a root object and a hover-name text parented
        // under it. The vehicle's HUD line can then be found among the HUD's children.
        GameCamera camera = new GameObject("GameCamera", typeof(GameCamera)).GetComponent<GameCamera>();
        GameObject hud = new GameObject("Hud", typeof(Hud));
        m_made.AddRange(new[] { camera.gameObject, hud });
        Hud.instance.m_rootObject = hud;
        Hud.instance.m_hoverName = new GameObject("HoverName", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
        Hud.instance.m_hoverName.transform.SetParent(hud.transform, false);
        // The base distance is kept, to check both the pull-back of more than 10 m and the exact
        // return on leaving.
        float distance = camera.m_distance;
        GameObject go = gunship ? Stormraven(0) : Mech().gameObject;
        Add(Hold(go), "BoltIron", 3);
        Frame.Run(15);
        // Single requires exactly one text whose name starts with the plugin prefix.
        TMPro.TextMeshProUGUI line = hud.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Single(t => t.name.StartsWith("OBLEFEN_"));
        Assert.True(line.gameObject.activeSelf);
        Assert.Contains("x3", line.text);   // the cannon's bolts in the hold
        Assert.True(camera.m_distance > distance + 10f, "camera at " + camera.m_distance);
        // After leaving and 15 more frames, the line must be hidden and the camera back at exactly
        // the old distance.
        Leave();
        Frame.Run(15);
        Assert.False(line.gameObject.activeSelf);
        Assert.Equal(distance, camera.m_distance);
    }

    // ---------------- Dreadnought ----------------

    Dreadnought Mech(int tar = 0)
    {
        GameObject go = Place(CorvettePlugin.DreadnoughtPrefabName, Ground);
        Add(Hold(go), "Tar", tar);
        m_player.transform.position = go.transform.position + Vector3.forward * 3f;
        // Boarding is through the DreadnoughtControls interaction. One frame passes before the
        // pilot check, which also requires local piloting.
        go.GetComponentInChildren<DreadnoughtControls>().Interact(m_player, false, false);
        Frame.Run(1);
        Assert.True(Dreadnought.IsPiloting(m_player, out Dreadnought mech) && mech.LocalPiloting);
        return mech;
    }

    [Fact]
    public void DreadnoughtBoardedWalksWhereThePilotSteers()
    {
        Dreadnought mech = Mech();
        // Only forward input is given. The check wants more than 1 m/s along z and almost none
        // along x.
        m_player.SetControls(Vector3.forward, false, false, false, false, false, false, false, false, false, false);
        Frame.Run(10);
        Vector3 v = mech.GetComponent<Rigidbody>().linearVelocity;
        Assert.True(v.z > 1f && Mathf.Abs(v.x) < 0.01f, "velocity " + v);
    }

    [Theory]
    [InlineData(1.2f, true)]    // held past a second: hooks under the airship overhead, still seated
    [InlineData(0.3f, false)]   // let go sooner: a plain leave
    public void HeldUseHooksTheDreadnoughtAndAShortOneLeaves(float seconds, bool hooks)
    {
        Dreadnought mech = Mech();
        GameObject carrier = Place(CorvettePlugin.ZeppelinPrefabName, mech.transform.position.y + 10f);
        Input.SetKey(KeyCode.E, true);
        // At 0.02 s a frame, 1.2 s is 60 frames of held E and 0.3 s is 15.
        Frame.Run(Mathf.RoundToInt(seconds / 0.02f));
        Input.SetKey(KeyCode.E, false);
        Frame.Run(2);
        Assert.Equal(hooks, mech.Hooked);
        Assert.Equal(hooks, Dreadnought.IsPiloting(m_player, out _));
        // A hooked mech must sit within 0.01 m of a point straight below the carrier's origin,
        // whose depth grows with mech.Scale.
        if (hooks)
            Assert.True(Vector3.Distance(carrier.transform.TransformPoint(new Vector3(0f, -2.2f - 5.7f * mech.Scale, 0f)), mech.transform.position) < 0.01f);
    }

    [Theory]
    [InlineData(0f, 10f, true)]
    [InlineData(8f, 10f, false)]   // beyond the airship's HookRadius, 7 m
    [InlineData(0f, 2f, false)]    // under its HookMinHeight, 3 m
    [InlineData(0f, 33f, false)]   // over HookHeight, 32 m
    public void HookKeyHooksOnlyACarrierInReach(float dx, float dy, bool hooks)
    {
        Dreadnought mech = Mech();
        // The carrier goes dy metres above the mech and dx metres to its side along x. 60 frames
        // with the hook key held then decide it.
        Place(CorvettePlugin.ZeppelinPrefabName, mech.transform.position.y + dy, 0f, X + dx);
        Input.SetKey(CorvettePlugin.DreadHookKey.Value, true);
        Frame.Run(60);
        Assert.Equal(hooks, mech.Hooked);
        if (hooks) Assert.Equal(L("$oblefen_hook_attached"), Shown);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public void JumpJetsLiftTheDreadnoughtOnTarFromItsHold(int tar, bool flies)
    {
        // Either way the hold ends with no tar: the one tar is burned for the jump, or there was
        // none. Only the empty case shows the no-fuel message.
        Dreadnought mech = Mech(tar);
        Input.SetKey(KeyCode.Space, true);
        Frame.Run(10);
        Assert.Equal(flies, mech.Flying);
        Assert.Equal(flies, mech.GetComponent<Rigidbody>().linearVelocity.y > 0.5f);
        Assert.Equal(flies, mech.transform.Find("dread/Upper/jet/JetFx").gameObject.activeSelf);
        Assert.Equal(0, Count(Hold(mech.gameObject), "Tar"));
        if (!flies) Assert.Equal(L("$oblefen_dread_nofuel"), Shown);
    }

    [Theory]
    [InlineData(KeyCode.Alpha1, "BoltIron", 1, 1, 2)]   // assault cannon
    [InlineData(KeyCode.Alpha2, Grenade, 1, 1, 2)]      // multi-melta
    [InlineData(KeyCode.Alpha4, "Tar", 1, 1, 2)]        // heavy flamer: a tar fills the tank
    [InlineData(KeyCode.Alpha5, Grenade, 40, 4, 2)]     // missile rack: four shells for a grenade
    public void DreadnoughtWeaponsFireOnTheirAmmoFromTheHold(KeyCode weapon, string ammo, int frames, int shots, int left)
    {
        Dreadnought mech = Mech();
        // As with the gunship, three go in and two stay. The missile rack's four shells from one
        // grenade need 40 frames to leave.
        Add(Hold(mech.gameObject), ammo, 3);
        Fire(weapon, frames);
        Assert.Equal(shots, Shots(mech.gameObject));
        Assert.Equal(left, Count(Hold(mech.gameObject), ammo));
    }

    [Fact]
    public void PowerFistPunchesCreaturesButNeverThePilot()
    {
        Dreadnought mech = Mech();
        Character greyling = Place("Greyling", Ground, 0f).GetComponent<Character>();
        // The creature is moved onto the fist's muzzle point. Two frames later its blunt damage
        // must equal the configured fist damage, and the pilot must still be at full health.
        greyling.transform.position = mech.Muzzle("Fist", out _);
        Fire(KeyCode.Alpha3, 2);
        Assert.Equal(CorvettePlugin.DreadFistDamage.Value, greyling.m_lastHit.m_damage.m_blunt);
        Assert.Equal(m_player.GetMaxHealth(), m_player.GetHealth());
    }

    // With the pilot's camera pulled back to DreadCameraDistance, the flamer's range still counts from its muzzle.
    [Fact]
    public void FlamerSetsTheGroundItHitsOnFire()
    {
        // A camera is made so GameCamera.instance exists for the distance check.
        m_made.Add(new GameObject("GameCamera", typeof(GameCamera)));
        Dreadnought mech = Mech();
        Add(Hold(mech.gameObject), "Tar", 1);
        (_, Character greyling) = Target(mech.transform.position, 8f);   // where the pilot aims
        // 40 frames let the flame reach the creature behind the wall 8 m ahead and start a fire
        // field. The last assert checks that the mech's own hull took no wear.
        Fire(KeyCode.Alpha4, 40);
        Assert.True(GameCamera.instance.m_distance > CorvettePlugin.DreadCameraDistance.Value - 1f);
        Assert.NotEmpty(Object.FindObjectsOfType<DreadFireField>());
        Assert.True(greyling.m_lastHit != null && greyling.m_lastHit.m_damage.m_fire > 0f);
        Assert.Equal(mech.Wear.m_health, mech.Wear.GetHealth());
    }

    [Fact]
    public void MeltaShellsHitStructuresWithTheMeltaBonus()
    {
        Dreadnought mech = Mech();
        Add(Hold(mech.gameObject), Grenade, 1);
        (MineRock5 rock, _) = Target(mech.Muzzle("MuzzleMelta", out _), 10f);
        // After 20 frames, the rock's loss must be 3.5 × damage × bonus. With a melta damage of
        // 100 and a bonus of 2, that is 700.
        Fire(KeyCode.Alpha2, 20);
        // Half the melta damage each as blunt, fire and pierce, all of it as chop and pickaxe; x bonus.
        Assert.Equal(100000f - 3.5f * CorvettePlugin.DreadMeltaDamage.Value * CorvettePlugin.DreadMeltaBonus.Value, rock.m_health, 1);
    }

    [Theory]
    [InlineData(false, 100f, 15f)]   // a small creature's melee is parried: it staggers and takes 15 % back
    [InlineData(true, 50f, 0f)]      // a large one's is cut by half, and nothing comes back
    public void HyperArmourParriesMeleeOnTheHull(bool large, float hullLoss, float reflected)
    {
        Dreadnought mech = Mech();
        Character greyling = Place("Greyling", Ground, 5f).GetComponent<Character>();
        // A large attacker is made by giving it DreadMeltaBigHealth as its maximum. A small one
        // gets 100.
        greyling.SetMaxHealth(large ? CorvettePlugin.DreadMeltaBigHealth.Value : 100f);
        greyling.SetHealth(greyling.GetMaxHealth());
        // The 100-slash hit is dealt straight to the hull's WearNTear, with the creature set as
        // attacker. The hull loss and the creature's lost health are then compared to two
        // decimals.
        HitData hit = new HitData();
        hit.m_damage.m_slash = 100f;
        hit.SetAttacker(greyling);
        float before = mech.Wear.GetHealth();
        mech.Wear.Damage(hit);
        Assert.Equal(hullLoss, before - mech.Wear.GetHealth(), 2);
        Assert.Equal(reflected, greyling.GetMaxHealth() - greyling.GetHealth(), 2);
        Assert.Equal(!large, greyling.IsStaggering());
    }

    [Theory]
    [InlineData("Greyling", 3f, true)]       // trampled at 2 m/s or more
    [InlineData("Greyling", 1.5f, false)]
    [InlineData("rock4_copper", 1.5f, true)] // anything else is rammed from 1 m/s
    public void MovingDreadnoughtTramplesAndRams(string target, float speed, bool hit)
    {
        Dreadnought mech = Mech();
        GameObject other = Place(target, Ground, 3f);
        Collider collider = other.GetComponent<Collider>() ?? other.AddComponent<BoxCollider>();
        // A rock target gets high health, so any ram damage shows as loss from 100000.
        if (other.GetComponent<MineRock5>()) other.GetComponent<MineRock5>().m_health = 100000f;
        // The velocity is set and the collision handler is called directly, since the test reads
        // speed from the body rather than letting the mech move.
        mech.GetComponent<Rigidbody>().linearVelocity = Vector3.forward * speed;
        Collide(mech.GetComponent<DreadRam>(), collider);
        // For a creature, the damage is its lost health. For anything else, it is the rock's loss
        // from 100000.
        float damage = other.GetComponent<Character>() is Character c ? c.GetMaxHealth() - c.GetHealth() : 100000f - other.GetComponent<MineRock5>().m_health;
        Assert.Equal(hit, damage > 0f);
    }
}
