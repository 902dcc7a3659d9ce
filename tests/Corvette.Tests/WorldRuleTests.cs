/*
 * Exercises the plugin's world rules near x = 8000: fish nets, the flametal unlock, the universal
 * hammer, stakes, weather and event rules, spawn and zone-loading tweaks, dense-area render limits
 * with diving, and inventory stash, sort and requirement slots. Tests place prefabs through Place
 * with m_made, or build singletons through Make. Make wakes a component only after its setup and
 * queues the restore of any static instance field. Config, terrain and static changes push restore
 * actions onto m_undo. Dispose undoes those first and then destroys the made objects. Ready strips
 * the booted player back to a plain state before each test that needs one.
 */
using System.Reflection;
using UnityEngine.UI;

namespace Corvette.Tests;

// Jobs 39-45 (fish net, flametal unlock, universal hammer, stakes, world rules, dense area and diving,
// quick stash and extra cost slots) and the rules they rest on, worked at x = 8000.
public class WorldRuleTests : IDisposable
{
    /// <summary>
    /// Only boots the host. Tests that touch the player call Ready themselves.
    /// </summary>
    public WorldRuleTests() => Host.Boot();

    private readonly List<GameObject> m_made = new List<GameObject>();
    private readonly List<Action> m_undo = new List<Action>();

    public void Dispose()
    {
        // Restores are undone before objects are destroyed, so static instances and settings point
        // back at their earlier values first.
        Undo(m_undo);
        DestroyAll(m_made);
    }

    /// <summary>
    /// Offsets only x, so y and z are absolute world heights and depths.
    /// </summary>
    private static Vector3 At(float x, float y, float z) => new Vector3(8000f + x, y, z);

    private void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);

    /// <summary>
    /// Terrain height and biome are read before they are overwritten. The undo then puts both back
    /// together.
    /// </summary>
    private void Ground(float height, Heightmap.Biome biome = Heightmap.Biome.Meadows)
    {
        (float h, Heightmap.Biome b) = (WorldGenerator.instance.m_height, WorldGenerator.instance.m_biome);
        m_undo.Add(() => (WorldGenerator.instance.m_height, WorldGenerator.instance.m_biome) = (h, b));
        (WorldGenerator.instance.m_height, WorldGenerator.instance.m_biome) = (height, biome);
    }

    private GameObject Place(string prefab, Vector3 pos) => Shared.Place(m_made, prefab, pos);

    // A game object the world loads with these components, set up before they wake.
    private T Make<T>(Action<T> setup = null, params Type[] before) where T : Component
    {
        // If T has a public static instance field, its current value is kept and restored later.
        // The new component's waking could otherwise leave it pointing at an object Dispose
        // destroys.
        FieldInfo instance = typeof(T).GetField("instance", BindingFlags.Public | BindingFlags.Static);
        object was = instance?.GetValue(null);
        if (instance != null) m_undo.Add(() => instance.SetValue(null, was));
        GameObject go = new GameObject(typeof(T).Name);
        // While the object is inactive, AddComponent does not run Awake. The extra components and
        // the setup are therefore all in place before T wakes on SetActive(true).
        go.SetActive(false);
        // The listed types are added before T, so T finds them on waking. The fireplace test uses
        // this to give Fireplace a ZNetView.
        foreach (Type t in before) go.AddComponent(t);
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        m_made.Add(go);
        return c;
    }

    private static GameObject Item(string name) => ObjectDB.instance.GetItemPrefab(name);

    private static Player Ready(Vector3 pos)
    {
        Player p = Host.Boot();
        // ToList copies the worn and held items first, since unequipping works on the collections
        // being enumerated.
        foreach (ItemDrop.ItemData item in Worn(p).Concat(p.GetInventory().GetAllItems()).ToList()) p.UnequipItem(item);
        // Status effects are also copied before removal, for the same reason.
        foreach (StatusEffect se in p.GetSEMan().m_statusEffects.ToList()) p.GetSEMan().RemoveStatusEffect(se.NameHash(), true);
        p.GetInventory().RemoveAll();
        p.SetPlaceMode(null);
        p.transform.position = pos;
        // The liquid level goes far below the player so no water applies. The diving test raises
        // it again afterwards.
        p.m_liquidLevel = -10000f;
        p.m_body.linearVelocity = Vector3.zero;
        p.SetHealth(p.GetMaxHealth());
        p.m_stamina = p.m_maxStamina;
        return p;
    }

    // ---- 39 Fish net ----

    [Fact]
    public void FishNetPullsABaitedFishIntoItsBox()
    {
        // The player stands 20 m back. The fish starts 8 m in front of the net and 2 m below it.
        Ready(At(0, 30, 20));
        GameObject net = Place(CorvettePlugin.FishNetPrefabName, At(0, 30, 0));
        Inventory box = net.GetComponent<Container>().GetInventory();
        box.AddItem(Item("FishingBait"), 5);
        GameObject fish = Place("Fish1", At(0, 28, 8));   // straight ahead of the mouth
        // Over 200 frames the fish must be pulled in and destroyed. Its item then appears in the
        // box, and one of the five baits is gone.
        Frame.Run(200);
        Assert.True(fish == null);
        Assert.Equal(1, box.CountItems("$item_fish1"));
        Assert.Equal(4, box.CountItems("$item_fishingbait"));
    }

    [Theory]
    [InlineData(35f, 0f, 30f)]     // over deep water: settles at the surface
    [InlineData(10f, 0f, 2.1f)]    // sunk deep: hangs Depth above the ground
    [InlineData(31f, 29.5f, 31.6f)] // shallow water: Depth above the ground
    public void FishNetSettlesOnceWhereItIsPlaced(float placedY, float ground, float settledY)
    {
        Ground(ground);
        GameObject net = Place(CorvettePlugin.FishNetPrefabName, At(0, placedY, 0));
        // Both the transform and the network ZDO must hold the settled height. In both sunken rows
        // the net ends 2.1 m above the ground: 2.1 − 0 and 31.6 − 29.5.
        Assert.Equal(settledY, net.transform.position.y, 3);
        Assert.Equal(settledY, net.GetComponent<ZNetView>().GetZDO().GetPosition().y, 3);
    }

    [Theory]
    [InlineData("FishingBait", true)]
    [InlineData("RawMeat", true)]
    [InlineData("Sausages", true)]
    [InlineData("Fish1", false)]
    [InlineData("Wood", false)]
    public void OnlyMeatAndBaitServeAsBait(string name, bool bait)
    {
        // IsMeat is checked on a cloned item data that has its drop prefab set.
        ItemDrop.ItemData item = Item(name).GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = Item(name);
        Assert.Equal(bait, FishNet.IsMeat(item));
    }

    [Theory]
    [InlineData(20f, 200)]
    [InlineData(4f, 600)]   // slow enough for the full net's next grab to come round before the fish leaves
    public void FullFishNetHandsItsFishToTheNearestNetWithRoom(float speed, int frames)
    {
        Ready(At(0, 30, 40));
        Set(CorvettePlugin.FishNetPullSpeed, speed);
        GameObject full = Place(CorvettePlugin.FishNetPrefabName, At(0, 30, 0));
        GameObject other = Place(CorvettePlugin.FishNetPrefabName, At(20, 30, 0));
        Inventory fullBox = full.GetComponent<Container>().GetInventory();
        fullBox.AddItem(Item("FishingBait"), 5);
        // Seven stacks of 50 wood plus the bait are used to fill the first net's box.
        for (int i = 0; i < 7; i++) fullBox.AddItem(Item("Wood"), 50);
        other.GetComponent<Container>().GetInventory().AddItem(Item("FishingBait"), 5);
        // The fish starts 3 m from the full net and 17 m from the other one.
        Place("Fish2", At(3, 28, 0));
        // The fish must leave the full box alone, and that box keeps all five baits. The net 20 m
        // away ends with the fish.
        Frame.Run(frames);
        Assert.Equal(0, fullBox.CountItems("$item_fish2"));
        Assert.Equal(5, fullBox.CountItems("$item_fishingbait"));
        Assert.Equal(1, other.GetComponent<Container>().GetInventory().CountItems("$item_fish2"));
    }

    [Theory]
    [InlineData(0f, 0f, "Fish3 Fish6 Fish7")]      // an ocean fish
    [InlineData(100f, 0f, "OBLEFEN_SeaDrake Hatchling")]
    [InlineData(0f, 100f, "Serpent")]
    public void FishNetWithoutFishLuresWhatTheRollPicks(float drake, float serpent, string expected)
    {
        Ready(At(0, 30, 200));
        // An ocean floor at 0 makes the net's lure roll draw from ocean catches.
        Ground(0f, Heightmap.Biome.Ocean);
        Set(CorvettePlugin.FishNetDrakeChance, drake);
        Set(CorvettePlugin.FishNetSerpentChance, serpent);
        Set(CorvettePlugin.FishNetPullSpeed, 0.5f);
        GameObject net = Place(CorvettePlugin.FishNetPrefabName, At(0, 30, 0));
        net.GetComponent<Container>().GetInventory().AddItem(Item("FishingBait"), 5);
        // Everything lured within 40 m is gathered from fish and non-player characters and then
        // added to m_made for cleanup. Assert.Single requires exactly one, and its prefab name
        // must be among the row's choices.
        Frame.Run(6, 1f);
        List<GameObject> lured = Fish.Instances.OfType<Fish>().Select(f => f.gameObject)
            .Concat(Character.GetAllCharacters().Where(c => !(c is Player)).Select(c => c.gameObject))
            .Where(g => Vector3.Distance(g.transform.position, net.transform.position) < 40f).ToList();
        m_made.AddRange(lured);
        Assert.Contains(Utils.GetPrefabName(Assert.Single(lured)), expected.Split(' '));
    }

    // ---- 40 Flametal unlock ----

    private static void ForgetUnlocks(Player p)
    {
        // The static s_doneFor is cleared through reflection, along with known materials and the
        // unlockable recipe names. The unlock check can then run again for this player.
        SetStatic(typeof(FlametalUnlock), "s_doneFor", null);
        p.m_knownMaterial.Clear();
        p.m_knownRecipes.ExceptWith(Unlockable());
    }

    /// <summary>
    /// The names are those of recipe items listed in FlametalUnlock.Unlocked, plus the piece names
    /// of the two vehicle prefabs.
    /// </summary>
    private static List<string> Unlockable() =>
        ObjectDB.instance.m_recipes.Where(r => r && r.m_item && FlametalUnlock.Unlocked.Contains(r.m_item.gameObject.name))
            .Select(r => r.m_item.m_itemData.m_shared.m_name)
            .Concat(new[] { "OBLEFEN_Dreadnought", "OBLEFEN_Stormraven" }.Select(n => ZNetScene.instance.GetPrefab(n).GetComponent<Piece>().m_name)).ToList();

    [Fact]
    public void FlametalGearTeachesThePortGearAndVehicles()
    {
        Player p = Ready(At(0, 0, 0));
        ForgetUnlocks(p);
        Frame.Run(1);
        List<string> unlocks = Unlockable();
        // More than two entries means at least one gear recipe besides the two vehicles. Its first
        // name must be unknown before the chest piece is added.
        Assert.True(unlocks.Count > 2);
        Assert.DoesNotContain(unlocks[0], p.m_knownRecipes);
        p.GetInventory().AddItem(Item("ArmorFlametalChest"), 1);
        Frame.Run(1);
        Assert.All(unlocks, n => Assert.Contains(n, p.m_knownRecipes));
    }

    [Theory]
    [InlineData("SwordNiedhogg", true)]  // an Ashlands weapon without flametal in its name
    [InlineData("FlametalNew", false)]   // flametal, but not equipment
    [InlineData("SwordIron", false)]
    public void OnlyFlametalEquipmentAndAshlandsWeaponsUnlock(string item, bool unlocks)
    {
        Player p = Ready(At(0, 0, 0));
        ForgetUnlocks(p);
        p.GetInventory().AddItem(Item(item), 1);
        Frame.Run(1);
        // True only when every unlockable name became known within one frame of adding the item.
        Assert.Equal(unlocks, Unlockable().All(p.m_knownRecipes.Contains));
    }

    // ---- 41 Universal hammer ----

    [Fact]
    public void UniversalHammerBuildsEverythingForFreeAndRemovesAnything()
    {
        Player p = Ready(At(0, 0, 0));
        ItemDrop.ItemData hammer = p.GetInventory().AddItem(Item(UniversalHammer.ItemName), 1);
        // Equipping the universal hammer must make its table the build tool. That table must
        // contain every piece of the ordinary hammer's table.
        p.UseItem(null, hammer, false);
        PieceTable vanilla = Item("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        Assert.Same(UniversalHammer.Table, p.GetBuildTool());
        Assert.All(vanilla.m_pieces, piece => Assert.Contains(piece, UniversalHammer.Table.m_pieces));

        Piece net = ZNetScene.instance.GetPrefab(CorvettePlugin.FishNetPrefabName).GetComponent<Piece>();
        // With an empty inventory the net is still buildable. After its resources are added,
        // consuming them leaves the CountItems(null) figure unchanged.
        Assert.True(p.HaveRequirements(net, Player.RequirementMode.CanBuild));
        foreach (Piece.Requirement req in net.m_resources) p.GetInventory().AddItem(req.m_resItem.gameObject, req.m_amount);
        int held = p.GetInventory().CountItems(null);
        p.ConsumeResources(net.m_resources, 0);
        Assert.Equal(held, p.GetInventory().CountItems(null));

        Piece wall = Place("stone_wall_2x1", At(2, 0, 0)).GetComponent<Piece>();
        // Even with removal forbidden on the piece, the universal hammer may remove it.
        wall.m_canBeRemoved = false;
        Assert.True(p.CheckCanRemovePiece(wall));
    }

    [Fact]
    public void OtherToolsAndMissingDlcKeepTheBuildGates()
    {
        Player p = Ready(At(0, 0, 0));
        Piece wall = Place("stone_wall_2x1", At(2, 0, 0)).GetComponent<Piece>();
        // The wall is given a four-stone cost that the empty inventory cannot pay.
        wall.m_resources = new[] { new Piece.Requirement { m_resItem = Item("Stone").GetComponent<ItemDrop>(), m_amount = 4 } };
        wall.m_canBeRemoved = false;
        // With the ordinary hammer, the gates hold: the cost is unmet and removal is refused.
        p.UseItem(null, p.GetInventory().AddItem(Item("Hammer"), 1), false);
        Assert.False(p.HaveRequirements(wall, Player.RequirementMode.CanBuild));
        Assert.False(p.CheckCanRemovePiece(wall));

        p.UseItem(null, p.GetInventory().AddItem(Item(UniversalHammer.ItemName), 1), false);
        // With the universal hammer but an unowned DLC name on the piece, building is still
        // refused.
        wall.m_dlc = "NotOwnedDLC";
        Assert.False(p.HaveRequirements(wall, Player.RequirementMode.CanBuild));
    }

    [Theory]
    [InlineData(3f, true)]   // within placing reach of the eye
    [InlineData(8f, false)]
    public void UniversalHammerRepairsThePieceInViewWithinReach(float distance, bool repaired)
    {
        Player p = Ready(At(0, 0, 0));
        ItemDrop.ItemData hammer = p.GetInventory().AddItem(Item(UniversalHammer.ItemName), 1);
        p.UseItem(null, hammer, false);
        // The wall stands along +x at the given distance and eye-level height, with 40 blunt
        // damage on it.
        WearNTear wall = Place("stone_wall_2x1", At(distance, 1.6f, 0)).GetComponent<WearNTear>();
        wall.Damage(new HitData { m_damage = new HitData.DamageTypes { m_blunt = 40f } });
        // The camera is placed at the player's eye looking along +x, so the damaged wall is the
        // piece in view.
        Make<GameCamera>().transform.SetPositionAndRotation(p.m_eye.position, Quaternion.LookRotation(Vector3.right));
        float stamina = p.m_stamina;
        p.Repair(hammer, null);
        // At 3 m the wall returns to full health and stamina is spent. At 8 m neither happens.
        Assert.Equal(repaired, wall.GetHealth() == wall.m_health);
        Assert.Equal(repaired, p.m_stamina < stamina);
    }

    // ---- 42 Stakes ----

    [Fact]
    public void DvergrStakesAreToughAndHurtCreaturesButNotPlayers()
    {
        Player p = Ready(At(0, 0, 0));
        // The stake goes right on the player and the boar 1 m off. After two frames the player's
        // health is unchanged and the boar's has dropped.
        GameObject stake = Place("piece_dvergr_sharpstakes", At(0, 0, 0));
        Assert.Equal(500f, stake.GetComponent<WearNTear>().GetHealth());
        Character boar = Place("Boar", At(1, 0, 0)).GetComponent<Character>();
        float health = p.GetHealth(), boarHealth = boar.GetHealth();
        Frame.Run(2);
        Assert.Equal(health, p.GetHealth());
        Assert.True(boar.GetHealth() < boarHealth);
    }

    [Theory]
    [InlineData("piece_sharpstakes", true, 100f)]          // not one of the tweaked stakes
    [InlineData("piece_dvergr_sharpstakes", false, 500f)]  // protection turned off
    public void OtherStakesOrTheSettingOffStillHurtPlayers(string piece, bool neverHurt, float stakeHealth)
    {
        Player p = Ready(At(0, 0, 0));
        // In both rows the player must lose health within two frames, while the stake's health
        // shows whether the tweak applied.
        Set(CorvettePlugin.StakesNeverHurtPlayers, neverHurt);
        GameObject stake = Place(piece, At(0, 0, 0));
        Assert.Equal(stakeHealth, stake.GetComponent<WearNTear>().GetHealth());
        float health = p.GetHealth();
        Frame.Run(2);
        Assert.True(p.GetHealth() < health);
    }

    // ---- 43 World rules ----

    private static string Weather(EnvMan env) => (string)Call(env, "GetEnvironmentOverride");

    /// <summary>
    /// Make restores each singleton it builds. ZNetView is added ahead of Fireplace so the fuel can
    /// be read from its ZDO.
    /// </summary>
    [Fact]
    public void WorldRulesHoldForTrapsWeatherFiresAndEvents()
    {
        Ready(At(0, 0, 0));
        Assert.False(Make<Trap>().m_triggeredByPlayers);
        Assert.Equal("Clear", Weather(Make<EnvMan>()));
        Fireplace fire = Make<Fireplace>(null, typeof(ZNetView));
        Assert.True(fire.m_infiniteFuel);
        Assert.Equal(fire.m_maxFuel, fire.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_fuel, 0f));
        RandEventSystem events = Make<RandEventSystem>(r => r.m_events = new List<RandomEvent> { new RandomEvent { m_name = "bats" }, new RandomEvent { m_name = "army_eikthyr" } });
        // One frame passes before the flags are read. The bat event ends disabled, and the other
        // event stays enabled.
        Frame.Run(1);
        Assert.False(events.m_events[0].m_enabled);
        Assert.True(events.m_events[1].m_enabled);
    }

    [Theory]
    [InlineData(true, "Crypt", "", null)]        // a zone's own environment stays
    [InlineData(false, null, "Misty", "Misty")]
    public void ClearWeatherLeavesZonesAndTheSettingOff(bool clear, string zone, string debugEnv, string expected)
    {
        Set(CorvettePlugin.AlwaysClearWeather, clear);
        // The triggered zone is saved and restored, since the test replaces it with a new EnvZone
        // or null.
        EnvZone was = EnvZone.s_triggered;
        m_undo.Add(() => EnvZone.s_triggered = was);
        EnvZone.s_triggered = zone == null ? null : Make<EnvZone>(z => z.m_environment = zone);
        // The override is read through reflection on a fresh EnvMan carrying the row's debug
        // environment. With clear weather on and a zone triggered it is null. With the setting
        // off, the debug environment comes through.
        Assert.Equal(expected, Weather(Make<EnvMan>(e => e.m_debugEnv = debugEnv)));
    }

    [Theory]
    [InlineData(true, "bats", false)]
    [InlineData(true, "army_eikthyr", true)]
    [InlineData(false, "bats", true)]
    public void BatRaidIsCancelledWhenSetAnyway(bool disable, string name, bool kept)
    {
        Set(CorvettePlugin.DisableBatsEvent, disable);
        RandEventSystem events = Make<RandEventSystem>();
        RandomEvent ev = new RandomEvent { m_name = name };
        events.SetRandomEvent(ev, At(0, 0, 0));
        // The private m_randomEvent is read back. It is null only when the bat event is disabled
        // and named.
        Assert.Equal(kept ? ev : null, Get(events, "m_randomEvent"));
    }

    private SpawnSystem.SpawnData Spawner(string prefab, int maxLevel, out SpawnSystemList list)
    {
        // Every spawner starts at a 40 % chance. The row's expectations are compared against that.
        var data = new SpawnSystem.SpawnData { m_prefab = ZNetScene.instance.GetPrefab(prefab), m_maxLevel = maxLevel, m_spawnChance = 40f };
        // The list gets its spawner before waking, so the tweak sees it.
        list = Make<SpawnSystemList>(l => l.m_spawners.Add(data));
        return data;
    }

    [Theory]
    [InlineData("Troll", 1, 3, 3, 80f, 2f)]  // a giant: x2, then at least the giant group
    [InlineData("Boar", 2, 2, 2, 80f, 2f)]   // can reach two stars
    [InlineData("Bat", 1, 2, 2, 80f, 2f)]    // top tier
    [InlineData("Boar", 1, 1, 1, 40f, 4f)]   // ordinary
    [InlineData("Eikthyr", 3, 1, 1, 40f, 4f)] // bosses are left alone
    public void SpawnTweaksStrengthenStrongCreatures(string prefab, int maxLevel, int group, int maxSpawned, float chance, float interval)
    {
        Set(CorvettePlugin.SpawnStrongMult, 2f);
        Set(CorvettePlugin.SpawnGiantGroup, 3);
        SpawnSystem.SpawnData data = Spawner(prefab, maxLevel, out SpawnSystemList list);
        Make<SpawnSystem>(s => s.m_spawnLists.Add(list));
        // With a multiplier of 2, strong rows double the chance from 40 to 80 and show an interval
        // of 2 instead of 4. A giant row also gets the giant group of 3 for both group sizes and
        // the spawn cap. Ordinary creatures and bosses keep 40 and 4.
        Assert.Equal((group, group, maxSpawned, chance, interval),
            (data.m_groupSizeMin, data.m_groupSizeMax, data.m_maxSpawned, data.m_spawnChance, data.m_spawnInterval));
    }

    [Fact]
    public void SpawnTweaksApplyOncePerListAcrossZones()
    {
        Set(CorvettePlugin.SpawnStrongMult, 2f);
        SpawnSystem.SpawnData data = Spawner("Boar", 2, out SpawnSystemList list);
        Make<SpawnSystem>(s => s.m_spawnLists.Add(list));
        // Two spawn systems share one list. The chance ends at 80 rather than 160, so the second
        // system does not apply the tweak again.
        Make<SpawnSystem>(s => s.m_spawnLists.Add(list));
        Assert.Equal((2, 80f), (data.m_maxSpawned, data.m_spawnChance));
    }

    [Theory]
    [InlineData(0f, 5)]         // no budget: the game's own pass, up to its cap
    [InlineData(0.000001f, 3)]  // budget spent: stops after the three it always makes
    public void ZoneLoadingKeepsItsBudgetAndRestoresStoredMaxHealth(float budget, int created)
    {
        Set(CorvettePlugin.ZoneLoadBudgetMs, budget);
        var zdos = new List<ZDO>();
        for (int i = 0; i < 5; i++)
        {
            // Five troll ZDOs stand 4 m apart, each storing a maximum health of 500.
            ZDO zdo = ZDOMan.instance.CreateNewZDO(At(4 * i, 0, 0), "Troll".GetStableHashCode());
            zdo.Set("oblefen_max_hp", 500f);
            zdos.Add(zdo);
        }
        // Reflection writes the third, by-reference argument back into this array. args[2]
        // therefore holds the count the method made.
        object[] args = { zdos, 10, 0 };
        Call(ZNetScene.instance, "CreateObjectsSorted", args);
        // Only ZDOs that got a view were created. Their trolls are added to m_made and must carry
        // the stored 500 as maximum health.
        List<Character> trolls = zdos.Where(z => z.m_view).Select(z => z.m_view.GetComponent<Character>()).ToList();
        m_made.AddRange(trolls.Select(t => t.gameObject));
        Assert.Equal(created, (int)args[2]);
        Assert.Equal(created, trolls.Count);
        Assert.All(trolls, t => Assert.Equal(500f, t.GetMaxHealth()));
    }

    // ---- 44 Dense area and diving ----

    private void KeepRendering()
    {
        (float shadow, float lod, int lights, int shadows) = (QualitySettings.shadowDistance, QualitySettings.lodBias, LightLod.m_lightLimit, LightLod.m_shadowLimit);
        // The undo restores the dense-area state before putting back the saved shadow, LOD and
        // light values.
        m_undo.Add(() =>
        {
            DenseArea.Restore();
            (QualitySettings.shadowDistance, QualitySettings.lodBias, LightLod.m_lightLimit, LightLod.m_shadowLimit) = (shadow, lod, lights, shadows);
        });
        // Restoring before the test starts gives a fresh baseline for the dense-area checks.
        DenseArea.Restore();
        // Start 0 and full 1 mean the single floor placed next is enough to count as dense.
        Set(CorvettePlugin.DensePieceStart, 0);
        Set(CorvettePlugin.DensePieceFull, 1);
        Place("wood_floor", At(3, 0, 3));
    }

    [Fact]
    public void DenseAreaEasesShadowsAndCrouchDivesUnderWater()
    {
        Player p = Ready(At(0, 0, 0));
        KeepRendering();
        float shadow = QualitySettings.shadowDistance;
        Frame.Run(1, 2f);
        // After one step the shadow distance sits a quarter of the way toward the scale. With a
        // scale of 0.5, that is 0.875 of the original.
        Assert.Equal(shadow * Mathf.Lerp(1f, CorvettePlugin.DenseShadowScale.Value, 0.25f), QualitySettings.shadowDistance, 2);
        Set(CorvettePlugin.DenseAreaEnabled, false);
        Frame.Run(1, 2f);
        Assert.Equal(shadow, QualitySettings.shadowDistance);

        // The player stands 3 m below a liquid level of 30.
        Ready(At(0, 27, 0)).m_liquidLevel = 30f;
        // Both keys are released in the undo as well, in case an assert stops the test while one
        // is held.
        m_undo.Add(() => { Input.SetKey(KeyCode.LeftControl, false); Input.SetKey(KeyCode.Space, false); });
        float stamina = p.m_stamina;
        Input.SetKey(KeyCode.LeftControl, true);
        Frame.Run(10);
        // Crouch must give exactly −DiveSpeed vertically and cost stamina. Jump then gives
        // +DiveSpeed.
        Assert.Equal(-CorvettePlugin.DiveSpeed.Value, p.m_body.linearVelocity.y, 3);
        Assert.True(p.m_stamina < stamina);
        Input.SetKey(KeyCode.LeftControl, false);
        Input.SetKey(KeyCode.Space, true);
        Frame.Run(10);
        Assert.Equal(CorvettePlugin.DiveSpeed.Value, p.m_body.linearVelocity.y, 3);
    }

    [Fact]
    public void DenseAreaCapsLightsFromHalfWayAndRestoresOnlyWhatItSet()
    {
        Ready(At(0, 0, 0));
        KeepRendering();
        (float shadow, int lights) = (QualitySettings.shadowDistance, LightLod.m_lightLimit);
        Frame.Run(2, 2f);
        // A negative limit counts as none, so the cap becomes 30. Otherwise the lower of the old
        // limit and 30 applies.
        Assert.Equal(lights < 0 ? 30 : Math.Min(lights, 30), LightLod.m_lightLimit);
        // This LOD bias is set by the test, not by the dense area. After the feature is turned off
        // it must stay at 2, while the shadow distance and light limit return to what they were.
        QualitySettings.lodBias = 2f;   // the player's own change meanwhile
        Set(CorvettePlugin.DenseAreaEnabled, false);
        Frame.Run(1, 2f);
        Assert.Equal((2f, shadow, lights), (QualitySettings.lodBias, QualitySettings.shadowDistance, LightLod.m_lightLimit));
    }

    // ---- 45 Quick stash, sort and extra cost slots ----

    private InventoryGui Gui()
    {
        // The stack-all button, its label and the player panel are all built before InventoryGui
        // wakes, so the plugin's own buttons find them.
        return Make<InventoryGui>(gui =>
        {
            GameObject button = new GameObject("StackAll", typeof(RectTransform));
            button.transform.SetParent(gui.transform, false);
            button.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 30f);
            new GameObject("Label", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
            gui.m_stackAllButton = button.AddComponent<Button>();
            gui.m_player = new GameObject("PlayerPanel", typeof(RectTransform)).GetComponent<RectTransform>();
            gui.m_player.SetParent(gui.transform, false);
        });
    }

    /// <summary>
    /// Searches inactive children too, and Single requires exactly one button of that name.
    /// </summary>
    private static void Click(InventoryGui gui, string button) =>
        gui.GetComponentsInChildren<Button>(true).Single(b => b.name == button).onClick.Invoke();

    [Fact]
    public void StashAllButtonAndExtraCostSlotsShowInTheUi()
    {
        Player p = Ready(At(0, 0, 0));
        Container chest = Place("piece_chest_wood", At(1, 0, 0)).GetComponent<Container>();
        Inventory inv = p.GetInventory();
        // The sword goes in slot (0, 0), 10 wood in (0, 1) and 3 cooked meat in (1, 1).
        inv.AddItem(Item("SwordIron").GetComponent<ItemDrop>().m_itemData, 1, 0, 0);
        inv.AddItem(Item("Wood").GetComponent<ItemDrop>().m_itemData, 10, 0, 1);
        inv.AddItem(Item("CookedMeat").GetComponent<ItemDrop>().m_itemData, 3, 1, 1);
        InventoryGui gui = Gui();
        gui.Show(chest);
        Click(gui, "OBLEFEN_StashAll");
        gui.Hide();
        // After stashing, the chest has the wood, and the player keeps the meat and the sword.
        Assert.Equal(10, chest.GetInventory().CountItems("$item_wood"));
        Assert.Equal((0, 3, 1), (inv.CountItems("$item_wood"), inv.CountItems("$item_cookedmeat"), inv.CountItems("$item_swordiron")));

        // The HUD starts with four requirement slots spaced 60 apart.
        Hud hud = Make<Hud>(h => h.m_requirementItems = Enumerable.Range(0, 4).Select(i =>
        {
            GameObject slot = new GameObject("req" + i, typeof(RectTransform));
            slot.transform.SetParent(h.transform, false);
            slot.GetComponent<RectTransform>().anchoredPosition = new Vector2(60f * i, 0f);
            return slot;
        }).ToArray());
        Piece zeppelin = ZNetScene.instance.GetPrefab(CorvettePlugin.ZeppelinPrefabName).GetComponent<Piece>();
        // One slot per resource, plus one when the piece has a crafting station.
        int needed = zeppelin.m_resources.Length + (zeppelin.m_craftingStation ? 1 : 0);
        hud.SetupPieceInfo(zeppelin);
        Assert.Equal(needed, hud.m_requirementItems.Length);
        // The slot list grows to the needed count, and the last slot continues the 60 spacing.
        // With six slots it sits at 300.
        Assert.Equal(60f * (needed - 1), hud.m_requirementItems[needed - 1].GetComponent<RectTransform>().anchoredPosition.x, 3);
    }

    [Fact]
    public void SortMergesStacksInOrderAndSparesTheHotbar()
    {
        Player p = Ready(At(0, 0, 0));
        Inventory inv = p.GetInventory();
        ItemDrop.ItemData wood = Item("Wood").GetComponent<ItemDrop>().m_itemData;
        inv.AddItem(wood, 10, 0, 0);
        // Wood sits in stacks of 10 at (0, 0), 30 at (3, 2) and 20 at (5, 3), with stone at (6,
        // 1).
        inv.AddItem(wood, 30, 3, 2);
        inv.AddItem(wood, 20, 5, 3);
        inv.AddItem(Item("Stone").GetComponent<ItemDrop>().m_itemData, 5, 6, 1);
        Click(Gui(), "OBLEFEN_SortPlayer");
        // Sorting leaves the 10 wood at (0, 0) untouched. Stone moves to (0, 1), and the other two
        // wood stacks merge into 50 at (1, 1), which leaves three stacks in all.
        Assert.Equal(10, inv.GetItemAt(0, 0).m_stack);
        Assert.Equal("$item_stone", inv.GetItemAt(0, 1).m_shared.m_name);
        Assert.Equal(("$item_wood", 50), (inv.GetItemAt(1, 1).m_shared.m_name, inv.GetItemAt(1, 1).m_stack));
        Assert.Equal(3, inv.GetAllItems().Count);
    }
}
