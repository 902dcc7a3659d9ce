namespace Corvette.Tests;

// Jobs 32-33: thermite charges, grenade and fragments; the industry stations, gelatin and shells. World region x = 6000.
public class IndustryTests : IDisposable
{
    public IndustryTests() => Host.Boot();

    private static readonly Vector3 Region = new Vector3(6000f, 0f, 0f);
    private readonly List<Action> m_undo = new List<Action>();

    public void Dispose()
    {
        Player p = Host.Player;
        p.m_currentAttack = null;
        ClearRegion(Region.x, p);
        Undo(m_undo);
    }

    private void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);

    // The player at the offset in this region facing +z, carrying and wearing nothing.
    private static Player Ready(Vector3 offset) => Unarmed(Region + offset);

    private static GameObject Place(string prefab, Vector3 offset) => Shared.Place(prefab, Region + offset);

    // What the inventory holds of the token, without the resin/gelatin pairing.
    private static int Count(Player p, string token) => p.GetInventory().GetAllItems().Where(i => i.m_shared.m_name == token).Sum(i => i.m_stack);

    private static Humanoid Creature(Vector3 offset, bool tamed = false, float health = 0f)
    {
        Humanoid c = Place("Greydwarf", offset).GetComponent<Humanoid>();
        if (health > 0f) c.SetMaxHealth(health);
        c.SetHealth(c.GetMaxHealth());
        c.SetTamed(tamed);
        return c;
    }

    // The smelter's hatch, as its switch calls it.
    private static bool Hatch(Smelter s, string method, Player p) => (bool)Call(s, method, null, p, null);

    // The player puts count of the input and of the fuel in through the hatches, and the station's cycle runs them through.
    private static void Smelt(Smelter s, Player p, int count)
    {
        for (int i = 0; i < count; i++) Assert.True(Hatch(s, "OnAddOre", p) && Hatch(s, "OnAddFuel", p));
        Frame.Run(count + 1, s.m_secPerProduct);
    }

    private static int Made(string prefab) =>
        Object.FindObjectsOfType<ItemDrop>().Where(d => d.name.StartsWith(prefab + "(") && (d.transform.position - Region).magnitude < 20f).Sum(d => d.m_itemData.m_stack);

    // Job 32 (demolition, mining, leveling): Use arms the charge; the fuse counts down, then each kind clears its square:
    // demolition everything but the immune and a crater, mining only ore, leveling all but pieces and the ground to its height.
    [Theory]
    [InlineData("OBLEFEN_ThermiteCharge", true, true, -1f)]
    [InlineData("OBLEFEN_ThermiteMineCharge", false, false, float.NaN)]
    [InlineData("OBLEFEN_ThermiteLevelCharge", false, false, 0f)]
    public void ArmedChargeClearsItsSquareAfterTheFuse(string charge, bool wildGoes, bool creatureDies, float ground)
    {
        Player p = Ready(new Vector3(0f, 0f, -6f));
        GameObject bomb = Place(charge, Vector3.zero);
        GameObject ore = Place("rock4_copper", new Vector3(4f, 0f, 4f)), wild = Place("stone_wall_2x1", new Vector3(-4f, 0f, 4f));
        GameObject built = Place("stone_wall_2x1", new Vector3(-4f, 0f, -4f)), outside = Place("stone_wall_2x1", new Vector3(13.5f, 0f, 0f));
        built.GetComponent<Piece>().SetCreator(p.GetPlayerID());
        Humanoid creature = Creature(new Vector3(4f, 0f, -4f)), tamed = Creature(new Vector3(6f, 0f, 0f), true);
        Assert.True(bomb.GetComponent<Interactable>().Interact(p, false, false));
        Assert.EndsWith("Detonation in (s): 10", bomb.GetComponent<Hoverable>().GetHoverText());
        Frame.Run(190, 0.05f);
        Assert.True(ore && wild && !creature.IsDead());
        Frame.Run(20, 0.05f);
        Assert.False(ore || bomb);
        Assert.Equal(wildGoes, !wild);
        Assert.Equal(creatureDies, creature.IsDead());
        Assert.True(built && outside && !tamed.IsDead() && !p.IsDead());
        TerrainOp op = Object.FindObjectsOfType<TerrainOp>().FirstOrDefault(o => (o.transform.position - Region).magnitude < 1f);
        Assert.Equal(float.IsNaN(ground), op == null);
        if (op != null) Assert.Equal((CorvettePlugin.BombSize.Value / 2f, ground, true), (op.m_settings.m_levelRadius, op.m_settings.m_levelOffset, op.m_settings.m_level));
    }

    // Job 32 (grenade): the thrown AP grenade sticks to the creature it hits and, Grenade/Fuse after landing, blows
    // where the creature has gone for Grenade/Power percent of the bomb's damage.
    [Fact]
    public void GrenadeSticksAndBlowsAfterItsFuseAtItsPower()
    {
        Set(CorvettePlugin.GrenadeFuse, 2f);
        Set(CorvettePlugin.GrenadePower, 50f);
        Set(CorvettePlugin.GrenadeFragments, 0);
        Player p = Ready(Vector3.zero);
        Humanoid target = Creature(new Vector3(0f, 0f, 3f), false, 1e6f);
        p.EquipItem(Give(p, "OBLEFEN_ThermiteGrenade", 1));
        Controls(p, true, false);
        Frame.Run(20, 0.02f);
        Assert.NotNull(target.GetComponentInChildren<ThermiteBomb.GrenadeFuse>());
        target.transform.position += new Vector3(0f, 0f, 6f);
        Frame.Run(85, 0.02f);
        Assert.Equal(0f, target.GetMaxHealth() - target.GetHealth());
        Frame.Run(15, 0.02f);
        Assert.Equal(CorvettePlugin.BombDamage.Value * 0.5f, target.m_lastHit.m_damage.m_blunt);
    }

    // Blast fragments split where they land until ChainExplosions generations have gone off: the demolition blast
    // throws Fragments shells up against a roof, and those that strike it split into Split each while the chain lasts.
    [Theory]
    [InlineData(1, 2, 0)]
    [InlineData(2, 3, 6)]
    public void BlastFragmentsSplitUntilTheChainEnds(int chain, int split, int next)
    {
        Set(CorvettePlugin.BombFuse, 3f);
        Set(CorvettePlugin.BombFragments, 2);
        Set(CorvettePlugin.BombSplit, split);
        Set(CorvettePlugin.BombGenerations, chain);
        Player p = Ready(new Vector3(0f, 0f, -6f));
        GameObject roof = new GameObject("t6_roof");
        roof.transform.position = Region + new Vector3(0f, 4f, 0f);
        roof.AddComponent<BoxCollider>().size = new Vector3(60f, 1f, 60f);
        Place("OBLEFEN_ThermiteCharge", Vector3.zero).GetComponent<Interactable>().Interact(p, false, false);
        Frame.Run(62, 0.05f);
        Frame.Run(75, 0.02f);
        BombFragment[] alive = Object.FindObjectsOfType<BombFragment>();
        Assert.Equal(next, alive.Length);
        Assert.All(alive, f => Assert.Equal(2, f.Generation));
    }

    // Job 33: each station, placed from its piece, takes its input at the top hatch and its fuel at the bottom one,
    // one fuel and its setting's seconds per product, and turns the input into its product; the metallurgy furnace
    // returns half (its default) of a nail's share, and iron nails come ten to an ingot.
    [Theory]
    [InlineData("OBLEFEN_TarRefinery", "Tar refinery", "Wood", "Resin", "Tar", "TarRefinerySeconds", 1)]
    [InlineData("OBLEFEN_SulfurKiln", "Sulfur kiln", "Ooze", "Tar", "SulfurStone", "SulfurKilnSeconds", 1)]
    [InlineData("OBLEFEN_GelatinFurnace", "Gelatin furnace", "RawMeat", "Coal", Industry.GelatinName, "GelatinFurnaceSeconds", 1)]
    [InlineData("OBLEFEN_MetalFurnace", "Metallurgy furnace", "IronNails", "Tar", "Iron", "MetalFurnaceSeconds", 20)]
    public void StationTakesItsInputAndFuelAndMakesItsProduct(string piece, string name, string input, string fuel, string product, string seconds, int batch)
    {
        Player p = Ready(Vector3.zero);
        Give(p, input, batch + 1);
        Give(p, fuel, batch + 1);
        Smelter s = Place(piece, new Vector3(0f, 0f, 2f)).GetComponent<Smelter>();
        Assert.Equal(name, L(s.m_name));
        Assert.Equal(((ConfigEntry<float>)typeof(CorvettePlugin).GetField(seconds).GetValue(null)).Value, s.m_secPerProduct);
        Assert.Equal(1, s.m_fuelPerProduct);
        Smelt(s, p, batch);
        Assert.Equal(1, p.GetInventory().CountItems(ObjectDB.instance.GetItemPrefab(input).GetComponent<ItemDrop>().m_itemData.m_shared.m_name));
        Assert.Equal(1, p.GetInventory().CountItems(s.m_fuelItem.m_itemData.m_shared.m_name));
        Assert.Equal(1, Made(product));
    }

    // The metallurgy furnace credits MetalFurnaceReturnPercent of a nail's recipe share per nail and carries the rest
    // over: bronze nails come twenty to an ingot, so at 100 % twenty make one and nineteen none.
    [Theory]
    [InlineData(19, 0)]
    [InlineData(20, 1)]
    public void MetalFurnaceReturnsMetalByItsCredit(int nails, int ingots)
    {
        Set(CorvettePlugin.MetalFurnaceReturnPercent, 100f);
        Player p = Ready(Vector3.zero);
        Give(p, "BronzeNails", nails);
        Give(p, "Tar", nails);
        Smelt(Place("OBLEFEN_MetalFurnace", new Vector3(0f, 0f, 2f)).GetComponent<Smelter>(), p, nails);
        Assert.Equal(ingots, Made("Bronze"));
    }

    // Gelatin counts for resin once resin runs out: in a piece's cost and as the tar refinery's fuel; with neither, no fuel goes in.
    [Fact]
    public void GelatinStandsInForResinWhenResinRunsOut()
    {
        Player p = Ready(Vector3.zero);
        Give(p, "Wood", 10);
        Give(p, "Resin", 1);
        Give(p, Industry.GelatinName, 4);
        Piece post = ZNetScene.instance.GetPrefab(CorvettePlugin.MooringPrefabName).GetComponent<Piece>();
        Assert.True(p.HaveRequirements(post, Player.RequirementMode.CanBuild));
        p.ConsumeResources(post.m_resources, 0);
        Assert.Equal((0, 1), (Count(p, "$item_resin"), Count(p, "$item_oblefen_gelatin")));
        Smelter refinery = Place("OBLEFEN_TarRefinery", new Vector3(0f, 0f, 2f)).GetComponent<Smelter>();
        Assert.True(Hatch(refinery, "OnAddFuel", p));
        Assert.Equal(0, Count(p, "$item_oblefen_gelatin"));
        Assert.False(Hatch(refinery, "OnAddFuel", p));
    }

    // One ingot, tar and sulfur at the forge make BoltAmmoPerMetal bolter shells or HeavyBoltAmmoPerMetal heavy ones;
    // the bolter fires the heavy shell first, alone as a cannon shell, and the plain ones after.
    [Fact]
    public void ForgeShellsFeedTheBolterHeavyFirst()
    {
        Player p = Ready(Vector3.zero);
        p.SetCraftingStation(Place("forge", new Vector3(0f, 0f, -2f)).GetComponent<CraftingStation>());
        InventoryGui gui = InventoryGui.instance ? InventoryGui.instance : new GameObject("InventoryGui").AddComponent<InventoryGui>();
        foreach (string shell in new[] { "OBLEFEN_Bolt_Iron", "OBLEFEN_HeavyBolt_Iron" })
        {
            foreach (string metal in new[] { "Iron", "Tar", "SulfurStone" }) Give(p, metal, 1);
            gui.m_selectedRecipe = ObjectDB.instance.m_recipes.First(x => x.m_item.name == shell);
            gui.DoCrafting(p);
        }
        Assert.Equal((CorvettePlugin.BoltAmmoPerMetal.Value, CorvettePlugin.HeavyBoltAmmoPerMetal.Value, 0),
            (Count(p, "$item_oblefen_bolt_iron"), Count(p, "$item_oblefen_heavybolt_iron"), Count(p, "$item_iron")));
        p.EquipItem(Give(p, Bolter.ItemName, 1));
        Controls(p, true, true);
        Frame.Run(20, 0.02f);
        Controls(p, false, false);
        Assert.Single(Object.FindObjectsOfType<Projectile>(), x => x.name.StartsWith("OBLEFEN_CannonShell"));
        Assert.Equal((0, 20), (Count(p, "$item_oblefen_heavybolt_iron"), Count(p, "$item_oblefen_bolt_iron")));
        Controls(p, true, true);
        Controls(p, false, false);
        Assert.Single(Object.FindObjectsOfType<Projectile>(), x => x.name.StartsWith(Bolter.ProjectileName));
        Assert.Equal(19, Count(p, "$item_oblefen_bolt_iron"));
    }
}
