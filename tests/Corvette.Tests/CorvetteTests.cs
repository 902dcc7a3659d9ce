/*
 * Tests for the Corvette warship placed at sea and the booted local player who boards it. The
 * constructor turns off sea threats and sets the player 60 m off the ship's spot. Changes made
 * through Set, Track, Ensure and Wind are pushed onto m_undo, and Dispose runs that list last
 * first once the player is freed and the helm camera has had its frames. Most tests place a ship,
 * take the helm, steer or press keys while stepping frames so the plugin's per-frame code runs,
 * and then read transforms, the rigidbody, status effects, inventories, the message HUD or the
 * respawn point.
 */
using System.IO;
using BepInEx;

namespace Corvette.Tests;

// The Corvette warship, its helm, shield, workshop and respawn mast, in the world region x = 2000.
public class CorvetteTests : IDisposable
{
    /// <summary>
    /// The ship is placed here, 30 m up, with no rotation, so the ship's local axes match the
    /// world's.
    /// </summary>
    private static readonly Vector3 Sea = new Vector3(2000f, 30f, 0f);
    private readonly List<Action> m_undo = new List<Action>();
    private readonly Player m_player;

    public CorvetteTests()
    {
        // Boots the one game of the process; the returned player is reused by every test in this
        // class.
        m_player = Host.Boot();
        Set(CorvettePlugin.SeaThreatsEnabled, false);   // no pirates sailing in on the player aboard
        Free(m_player);
        // Keeps the player 60 m ahead of the ship's spot, so they are not aboard until a test
        // stands them there.
        m_player.transform.position = Sea + new Vector3(0f, 0f, 60f);
    }

    public void Dispose()
    {
        // Gets the player off any seat or helm before the undo list destroys the ship under them.
        Free(m_player);
        Frame.Run(15);   // the helm camera sees the player off the helm before the camera is put back
        // Restores config values, wind, camera and spawn data, and destroys tracked ships and
        // objects, in reverse order of their adding.
        Undo(m_undo);
        foreach (KeyCode key in new[] { KeyCode.Q, KeyCode.E, KeyCode.F }) Input.SetKey(key, false);
        // One frame lets the game see the released keys.
        Frame.Step();
    }

    /// <summary>
    /// These bind the shared helpers to this test's undo list.
    /// </summary>
    private void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);
    private GameObject Track(GameObject go) => Shared.Track(m_undo, go);

    // The game's instance of T, or one made for this test.
    private T Ensure<T>(T instance) where T : MonoBehaviour => instance ? instance : Track(new GameObject(typeof(T).Name)).AddComponent<T>();

    private EnvMan Wind(Vector3 dir)
    {
        EnvMan env = Ensure(EnvMan.instance);
        Vector3 old = env.m_windDir;
        // The old wind direction is put back by the undo list.
        m_undo.Add(() => env.m_windDir = old);
        env.m_windDir = dir;
        return env;
    }

    /// <summary>
    /// The ship is tracked, so it is destroyed when the test ends.
    /// </summary>
    private Ship PlaceShip() =>
        Track(Place(CorvettePlugin.ShipPrefabName, Sea)).GetComponent<Ship>();

    // Walks up to the helm, takes it and waits out the moment after taking it.
    private void TakeHelm(Ship ship) => Shared.TakeHelm(m_player, ship);

    /// <summary>
    /// Turns a point in the ship's own space into a world position; for example, (0, 2, 0) is 2 m
    /// above the ship's origin.
    /// </summary>
    private void Stand(Ship ship, Vector3 local) => m_player.transform.position = ship.transform.TransformPoint(local);

    // The game's input code hands the helmsman's move keys to the ship every frame.
    private void Steer(Vector3 move, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            m_player.SetControls(move, false, false, false, false, false, false, false, false, false, false);
            // One frame per loop, so the number of frames is the number of times the ship receives
            // the input.
            Frame.Step();
        }
    }

    /// <summary>
    /// Passes within 1 cm; the failure message shows both vectors.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);

    [Fact]
    public void CorvetteIsOnTheHammerAndPlacedWithItsLayout()
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(CorvettePlugin.ShipPrefabName);
        // The prefab must be among the Hammer's build pieces for the player to build it.
        Assert.Contains(prefab, ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces);
        Transform ship = PlaceShip().transform;
        // Compares each child's position in the ship's own space, within 1 cm.
        void At(string path, float x, float y, float z) =>
            Assert.True(Vector3.Distance(ship.InverseTransformPoint(ship.Find(path).position), new Vector3(x, y, z)) < 0.01f, path);
        // The side cannons are mirrored across the keel at z 3 and z -3, the chaser sits at the
        // bow at z 12, and the swivel sits aft at z -9.
        At("CorvetteCannon_0_side", 2.4f, 2.3f, 3f);
        At("CorvetteCannon_1_side", -2.4f, 2.3f, 3f);
        At("CorvetteCannon_2_side", 2.4f, 2.3f, -3f);
        At("CorvetteCannon_3_side", -2.4f, 2.3f, -3f);
        At("CorvetteCannon_4_chaser", 0f, 2.4f, 12f);
        At("CorvetteCannon_5_swivel", 0f, 2.55f, -9f);
        At("CaptainSeat", 0f, 2.3f, -11f);
        At("corvette/Workshop", 1.5f, 1.9f, -6f);
        At("corvette/SpawnMast", -1.5f, 1.9f, 6f);
        Assert.NotNull(ship.Find("CaptainSeat").GetComponent<Chair>());
        Assert.NotNull(ship.Find("corvette/Workshop").GetComponent<ShipWorkshopInteract>());
        Assert.NotNull(ship.Find("corvette/SpawnMast").GetComponent<ShipSpawnPoint>());
    }

    [Fact]
    public void NewlyPlacedCorvetteFloatsAtItsWaterlineOffsetAndBowTrim()
    {
        Set(CorvettePlugin.WaterlineOffset, 0.5f);
        Set(CorvettePlugin.BowTrim, 2f);
        // The prefab's own offset is the baseline, and the placed copy adds WaterlineOffset to it.
        float drakkar = ZNetScene.instance.GetPrefab(CorvettePlugin.ShipPrefabName).GetComponent<Ship>().m_waterLevelOffset;
        Ship ship = PlaceShip();
        Assert.Equal(drakkar + 0.5f, ship.m_waterLevelOffset, 4);
        // With a BowTrim of 2 the centre of mass is expected at z -2, 0.9 m up.
        Near(new Vector3(0f, 0.9f, -2f), ship.GetComponent<Rigidbody>().centerOfMass);
        // A later change waits for the next load.
        CorvettePlugin.WaterlineOffset.Value = -1f;
        // This direct change is still undone at the end, because Set above recorded the original
        // value.
        Frame.Step();
        // The ship already placed keeps the 0.5 it was given.
        Assert.Equal(drakkar + 0.5f, ship.m_waterLevelOffset, 4);
    }

    // Forward speed picked up in half a second at full sail with the wind from the given direction.
    private float SailSpeed(Vector3 wind)
    {
        Wind(wind);
        Ship ship = PlaceShip();
        TakeHelm(ship);
        // Three forward frames bring the sail to full, as the sail test below shows.
        for (int i = 0; i < 3; i++) Steer(Vector3.forward);
        Frame.Run(25);
        // Only the speed along the bow counts; any sideways drift is dropped.
        float speed = Vector3.Dot(ship.GetComponent<Rigidbody>().linearVelocity, ship.transform.forward);
        m_player.StopDoodadControl();
        // Each call builds and drops its own ship, so the next measurement starts from rest.
        Object.DestroyImmediate(ship.gameObject);
        return speed;
    }

    [Fact]
    public void DownwindSpeedScalesTheSailForceAsternAndLeavesItUpwind()
    {
        Set(CorvettePlugin.DownwindSpeed, 2f);
        float astern = SailSpeed(Vector3.forward), upwind = SailSpeed(-Vector3.forward);
        // Sets the baseline factor directly; the undo recorded by Set still restores the
        // configured value.
        CorvettePlugin.DownwindSpeed.Value = 1f;
        float drakkar = SailSpeed(Vector3.forward);
        // Makes sure the baseline ship actually moved, so the comparisons below mean something.
        Assert.True(drakkar > 0f);
        // Upwind the factor has no effect, so the result matches the baseline.
        Assert.Equal(drakkar, upwind, 4);
        // Twice the speed astern takes four times the force.
        Assert.Equal(4f * drakkar, astern, 3);
    }

    [Fact]
    public void SailsFollowTheSailStateAndTheYardsBraceToTheWind()
    {
        // A wind from the side, a beam wind, which is what braces the yard all the way round.
        Wind(Vector3.right);
        Ship ship = PlaceShip();
        Transform yard = ship.transform.Find("corvette/YardPivot"), sail = yard.Find("SailFull");
        TakeHelm(ship);
        // At the helm with no speed set, the sail is hidden.
        Assert.False(sail.gameObject.activeSelf);
        // Two forward frames step the sail up to half, and a third brings it to full.
        Steer(Vector3.forward, 2);
        Frame.Run(75);
        Assert.True(sail.gameObject.activeSelf);
        Assert.Equal(3f, sail.localScale.y, 2);   // half of the layout's 6 m drop
        Steer(Vector3.forward);
        Frame.Run(75);
        Assert.Equal(6f, sail.localScale.y, 2);
        Assert.Equal(45f, yard.localEulerAngles.y, 1);   // a beam wind: braced round the full 45°
        // Three frames back take the sail from full down to none.
        Steer(-Vector3.forward, 3);
        Frame.Run(125);
        Assert.False(sail.gameObject.activeSelf);
        // DeltaAngle turns a reading of, say, 360 into 0, so a centred yard passes whichever way
        // its euler angle wraps.
        Assert.Equal(0f, Mathf.DeltaAngle(0f, yard.localEulerAngles.y), 1);
    }

    /// <summary>
    /// Counts the terrain edits near the ship's spot, within 20 m.
    /// </summary>
    private static List<TerrainOp> Digs() =>
        Object.FindObjectsOfType<TerrainOp>().Where(op => Vector3.Distance(op.transform.position, Sea) < 20f).ToList();

    [Theory]
    [InlineData(true, true, true)]
    [InlineData(false, true, false)]
    [InlineData(true, false, false)]
    public void BackingOffAShoalDigsTheGroundUnderTheKeel(bool reverse, bool dredge, bool digs)
    {
        Set(CorvettePlugin.ReverseDredge, dredge);
        float ground = WorldGenerator.instance.m_height;
        // The ground height is put back by the undo list.
        m_undo.Add(() => WorldGenerator.instance.m_height = ground);
        // Removes the digs left by this test, so later counts are not thrown off.
        m_undo.Add(() => Digs().ForEach(op => Object.DestroyImmediate(op.gameObject)));
        // Ground half a metre above the sea level of the ship's spot, so the keel sits on it.
        WorldGenerator.instance.m_height = Sea.y + 0.5f;   // a shoal reaching above the keel
        Ship ship = PlaceShip();
        TakeHelm(ship);
        int before = Digs().Count;
        Steer(reverse ? -Vector3.forward : Vector3.forward);
        Frame.Run(30);
        // Only a reverse with dredging on adds a dig; moving forward or having dredging off adds
        // none.
        Assert.Equal(digs, Digs().Count > before);
    }

    [Fact]
    public void HelmStepsTheRudderByDetentsPullsTheCameraBackAndHoldingUseLeaves()
    {
        MessageHud hud = Ensure(MessageHud.instance);
        GameCamera cam = Ensure(GameCamera.instance);
        (float distance, float boat, float max) = (cam.m_distance, cam.m_maxDistanceBoat, cam.m_maxDistance);
        // Puts the camera's three distances back at the end.
        m_undo.Add(() => (cam.m_distance, cam.m_maxDistanceBoat, cam.m_maxDistance) = (distance, boat, max));
        Frame.Run(15);   // the helm camera sees the player off the helm
        (cam.m_distance, cam.m_maxDistanceBoat, cam.m_maxDistance) = (5f, 6f, 6f);
        Ship ship = PlaceShip();
        TakeHelm(ship);
        // Taking the helm pulls the camera back to the configured helm distance.
        Assert.Equal(CorvettePlugin.HelmCameraDistance.Value, cam.m_distance);
        for (int i = 0; i < 5; i++) Press(KeyCode.E);
        // After five presses of E, the message reads starboard detent 4, marked as full.
        Assert.Equal(L("$oblefen_rudder_starboard") + " 4 (" + L("$oblefen_rudder_full") + ")", hud.m_lastMessage);
        // 60 idle frames let the rudder turn to the detent's value of 1.
        Steer(Vector3.zero, 60);
        // The rudder value is private, so it is read by reflection.
        Assert.Equal(1f, (float)Get(ship, "m_rudderValue"), 3);
        Input.SetKey(KeyCode.F, true);
        // Holding F for 40 frames, 0.8 s, takes the player off the helm.
        Frame.Run(40);
        Input.SetKey(KeyCode.F, false);
        Assert.Null(m_player.GetControlledShip());
        Frame.Run(15);
        // After leaving, the camera returns to the 5 m it had before.
        Assert.Equal(5f, cam.m_distance);
    }

    [Fact]
    public void PressingUseAtTheHelmDoesNotLeaveIt()
    {
        Ship ship = PlaceShip();
        TakeHelm(ship);
        Press(KeyCode.E);
        // A single tap of E keeps the player at the helm.
        Assert.Same(ship, m_player.GetControlledShip());
    }

    [Fact]
    public void SteeringByHandDropsTheDetent()
    {
        Ship ship = PlaceShip();
        TakeHelm(ship);
        Press(KeyCode.Q);
        Press(KeyCode.Q);
        // Two presses of Q set a port detent, and a single frame of steering right by hand cancels
        // it.
        Steer(Vector3.right);
        Steer(Vector3.zero, 30);
        // The hand steering's starboard rudder eases back to centre, not on to the port detent.
        float rudder = (float)Get(ship, "m_rudderValue");
        // The rudder is about centred, not held at a port value.
        Assert.InRange(rudder, 0f, 0.01f);
    }

    [Theory]
    [InlineData(true, true, true)]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    public void ShipShieldCoversThePlayerAboard(bool enabled, bool aboard, bool shielded)
    {
        Set(CorvettePlugin.ShieldEnabled, enabled);
        int hash = ShipShield.EffectName.GetStableHashCode();
        // Removes any shield left from before, so the presence check sees only this test's shield.
        m_player.GetSEMan().RemoveStatusEffect(hash, true);
        m_undo.Add(() => m_player.GetSEMan().RemoveStatusEffect(hash, true));
        Ship ship = PlaceShip();
        // Stands the player either on deck or 30 m past the ship's spot.
        Stand(ship, aboard ? new Vector3(0f, 2f, 0f) : new Vector3(0f, 2f, 30f));
        // 30 frames give the plugin time to apply or withhold the shield.
        Frame.Run(30);
        SE_Shield shield = m_player.GetSEMan().GetStatusEffect(hash) as SE_Shield;
        Assert.Equal(shielded, shield != null);
        // The shield absorbs the configured amount.
        if (shielded) Assert.Equal(CorvettePlugin.ShieldAbsorb.Value, shield.m_absorbDamage);

        // A fall skips the shield: it takes its full damage, shield or not.
        m_player.SetHealth(m_player.GetMaxHealth());
        HitData fall = new HitData { m_hitType = HitData.HitType.Fall };
        // 8 plain damage, so anything short of 8 lost would mean the shield took part of it.
        fall.m_damage.m_damage = 8f;
        Assert.Equal(8f, Lost(m_player, () => m_player.Damage(fall)), 2);
    }

    // A recipe of ten elder bark made at the given station, with mine bark on the player and chest in the
    // ship's chest; the player then uses the workshop, picks the recipe and presses craft.
    private void CraftBark(Ship ship, string station, int mine, int chest)
    {
        GameObject bark = ObjectDB.instance.GetItemPrefab("ElderBark");
        Inventory inventory = m_player.GetInventory();
        foreach (string token in new[] { "$item_elderbark", "$item_swordiron" })
        {
            // Clears any bark and iron swords, here and again at the end, so the counts start at
            // zero.
            inventory.RemoveItem(token, inventory.CountItems(token));
            m_undo.Add(() => inventory.RemoveItem(token, inventory.CountItems(token)));
        }
        if (mine > 0) inventory.AddItem(bark, mine);
        if (chest > 0) ship.transform.Find("piece_chest").GetComponent<Container>().GetInventory().AddItem(bark, chest);
        // A recipe built for the test: one iron sword from ten bark, at a station named by the
        // given token.
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.m_item = ObjectDB.instance.GetItemPrefab("SwordIron").GetComponent<ItemDrop>();
        recipe.m_craftingStation = Track(new GameObject(station)).AddComponent<CraftingStation>();
        // The station's name is set to the token, which is what the workshop is checked against.
        recipe.m_craftingStation.m_name = station;
        recipe.m_resources = new[] { new Piece.Requirement { m_resItem = bark.GetComponent<ItemDrop>(), m_amount = 10 } };
        // Stands just beside the workshop, which sits at z -6 in ship space.
        Stand(ship, new Vector3(1.5f, 1.9f, -5f));
        ship.transform.Find("corvette/Workshop").GetComponent<ShipWorkshopInteract>().Interact(m_player, false, false);
        InventoryGui.instance.m_selectedRecipe = recipe;
        // Crafts the selected recipe as the craft button would.
        InventoryGui.instance.DoCrafting(m_player);
    }

    [Fact]
    public void WorkshopCraftsWithThePlayersMaterialsFirstThenTheShipChests()
    {
        Ensure(InventoryGui.instance);
        Ship ship = PlaceShip();
        // Ten bark are needed: all 4 of the player's go first, then 6 of the chest's 10, leaving 4
        // in the chest.
        CraftBark(ship, "$piece_forge", 4, 10);
        // Using the workshop makes the ship's own crafting station the current one.
        Assert.Same(ship.GetComponent<CraftingStation>(), m_player.GetCurrentCraftingStation());
        Assert.Equal(1, m_player.GetInventory().CountItems("$item_swordiron"));
        Assert.Equal(0, m_player.GetInventory().CountItems("$item_elderbark"));
        Assert.Equal(4, ship.transform.Find("piece_chest").GetComponent<Container>().GetInventory().CountItems("$item_elderbark"));
    }

    [Theory]
    [InlineData("$piece_forge", 4, 5)]      // short even with the chest
    [InlineData("$piece_cauldron", 10, 0)]  // the cauldron is no workshop recipe
    public void WorkshopDoesNotCraftWhatItCannotSupply(string station, int mine, int chest)
    {
        Ensure(InventoryGui.instance);
        Ship ship = PlaceShip();
        CraftBark(ship, station, mine, chest);
        Assert.Equal(0, m_player.GetInventory().CountItems("$item_swordiron"));
        // No craft happens, and the player's bark is left untouched.
        Assert.Equal(mine, m_player.GetInventory().CountItems("$item_elderbark"));
    }

    [Fact]
    public void DestroyedStationGivesWayToTheNearestShipWorkshop()
    {
        Ship ship = PlaceShip();
        Stand(ship, new Vector3(1.5f, 1.9f, -5f));
        GameObject bench = Place("piece_workbench", m_player.transform.position);
        m_player.SetCraftingStation(bench.GetComponent<CraftingStation>());
        // The bench is destroyed while it is still the current station.
        Object.DestroyImmediate(bench);
        Frame.Step();
        // One frame later, the station falls back to the ship's workshop, which the player is
        // standing next to.
        Assert.Same(ship.GetComponent<CraftingStation>(), m_player.GetCurrentCraftingStation());
    }

    [Theory]
    [InlineData(5f, 40f, true)]    // high above the deck but within range across
    [InlineData(25f, 0f, false)]   // beyond the workshop range
    public void WorkshopCountsAsBuildStationWithinItsRangeAcross(float across, float up, bool found)
    {
        Ship ship = PlaceShip();
        // Looks for a forge at a point offset from the ship's spot; only the sideways distance is
        // limited, so 40 m up still finds it while 25 m across does not.
        CraftingStation station = CraftingStation.HaveBuildStationInRange("$piece_forge", Sea + new Vector3(across, up, 0f));
        Assert.Equal(found ? ship.GetComponent<CraftingStation>() : null, station);
    }

    // Where the game puts the player who died and waits to respawn.
    private Vector3 Respawn()
    {
        Game game = Game.instance;
        (bool after, float wait) = (game.m_respawnAfterDeath, game.m_respawnWait);
        (game.m_respawnAfterDeath, game.m_respawnWait) = (true, 0f);
        game.FindSpawnPoint(out Vector3 point, out bool _, 10f);
        (game.m_respawnAfterDeath, game.m_respawnWait) = (after, wait);
        return point;
    }

    // Just above the deck and inside the hull.
    private static bool OnDeck(Ship ship, Vector3 point)
    {
        Vector3 local = ship.transform.InverseTransformPoint(point);
        // 2.2 m up in ship space within 1 cm, and inside the hull's 2.5 m half-beam and 13 m
        // half-length.
        return Mathf.Abs(local.y - 2.2f) < 0.01f && Mathf.Abs(local.x) < 2.5f && Mathf.Abs(local.z) < 13f;
    }

    private Ship SetShipSpawn()
    {
        Ensure(MessageHud.instance);
        long id = Game.instance.GetPlayerProfile().GetPlayerID();
        // Removes this player's ship entry at the end, so a later test does not respawn on a
        // destroyed ship.
        m_undo.Add(() => ShipSpawns.Remove(id));
        Ship ship = PlaceShip();
        ShipSpawnPoint mast = ship.GetComponentInChildren<ShipSpawnPoint>();
        // Stands a metre behind the mast, in world z, before using it.
        m_player.transform.position = mast.transform.position - Vector3.forward;
        // Using the mast reports success.
        Assert.True(mast.Interact(m_player, false, false));
        return ship;
    }

    [Fact]
    public void UseOnTheMastMakesTheShipTheRespawnPointSavedToTheSpawnsFile()
    {
        Ship ship = SetShipSpawn();
        Assert.Equal(L("$oblefen_spawn_done"), Shown);
        ZDOID id = ship.GetComponent<ZNetView>().GetZDO().m_uid;
        // The spawns file lives in the config folder.
        string file = File.ReadAllText(Path.Combine(Paths.ConfigPath, "com.oblefen.corvette.spawns.txt"));
        // The ship's network id is written to the file as "|UserID|ID|".
        Assert.Contains("|" + id.UserID + "|" + id.ID + "|", file);
        ship.transform.position += new Vector3(0f, 0f, 50f);   // the point sails with the ship
        Assert.True(OnDeck(ship, Respawn()));
        // A second use on the mast clears the spawn.
        Assert.True(ship.GetComponentInChildren<ShipSpawnPoint>().Interact(m_player, false, false));
        Assert.Equal(L("$oblefen_spawn_cleared"), Shown);
        // Once cleared, the respawn point is no longer on the deck.
        Assert.False(OnDeck(ship, Respawn()));
    }

    [Theory]
    [InlineData(false)]   // the ship is gone
    [InlineData(true)]    // a bed was set since
    public void ShipRespawnGivesWayToTheGamesOwnSpawn(bool bed)
    {
        PlayerProfile profile = Game.instance.GetPlayerProfile();
        // The profile's own custom spawn is put back at the end.
        Vector3? custom = profile.m_customSpawnPoint;
        m_undo.Add(() => profile.m_customSpawnPoint = custom);
        Ship ship = SetShipSpawn();
        if (bed) profile.SetCustomSpawnPoint(Sea + new Vector3(100f, 0f, 0f));
        else ZNetScene.instance.Destroy(ship.gameObject);
        Frame.Step();
        // The game's own choice is the custom spawn if one is set, and otherwise the logout point.
        Vector3 own = profile.HaveCustomSpawnPoint() ? profile.GetCustomSpawnPoint() : profile.GetLogoutPoint();
        Near(own, Respawn());
        // A second call gives the same result, so the fallback holds when asked again.
        Near(own, Respawn());
    }
}
