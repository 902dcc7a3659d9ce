namespace Corvette.Tests;

// Jobs 29-31: the bolter, Gungnir and the earth staff (and issue 12 item 1), in the world region x = 6000.
public class RangedTests : IDisposable
{
    public RangedTests() => Host.Boot();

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

    // The player in this region facing +z, carrying and wearing nothing, with no throw cooldown running.
    private static Player Ready()
    {
        Player p = Unarmed(Region);
        Object.DestroyImmediate(p.GetComponent<Gungnir.State>());
        return p;
    }

    private static ItemDrop.ItemData Hold(Player p, string prefab)
    {
        ItemDrop.ItemData item = Give(p, prefab, 1);
        p.EquipItem(item);
        return item;
    }

    private static GameObject Place(string prefab, Vector3 offset) => Shared.Place(prefab, Region + offset);

    private static Humanoid Creature(Vector3 offset, bool tamed = false)
    {
        Humanoid c = Place("Greydwarf", offset).GetComponent<Humanoid>();
        c.SetMaxHealth(100000f);
        c.SetHealth(100000f);
        c.SetTamed(tamed);
        return c;
    }

    private static float Lost(Character c) => c.GetMaxHealth() - c.GetHealth();

    private static GameObject Wall(Vector3 offset, Vector3 size)
    {
        GameObject go = new GameObject("t6_wall");
        go.transform.position = Region + offset;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    private static int Shots(string prefab) => Object.FindObjectsOfType<Projectile>().Count(x => x.name.StartsWith(prefab));

    // Job 29: held fire shoots shells from the inventory one by one, BurstPause after every third instead of the
    // burst interval (0.2 s); letting go stops it.
    [Theory]
    [InlineData(0.6f, 3)]
    public void BolterFiresInventoryShellsPausingAfterEveryThird(float pause, int shots)
    {
        Player p = Ready();
        Set(CorvettePlugin.BolterBurstPause, pause);
        p.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("OBLEFEN_Bolt_Iron"), 10);
        Hold(p, Bolter.ItemName);
        Controls(p, true, true);
        for (int i = 0; i < 45; i++)
        {
            Frame.Step(0.02f);
            Controls(p, false, true);
        }
        Assert.Equal(shots, Shots(Bolter.ProjectileName));
        Controls(p, false, false);
        Frame.Run(50, 0.02f);
        Assert.Equal(shots, Shots(Bolter.ProjectileName));
        Assert.Equal(10 - shots, p.GetInventory().CountItems("$item_oblefen_bolt_iron"));
    }

    // Without shells the bolter holds fire and says so.
    [Fact]
    public void BolterWithoutShellsHoldsFireAndSaysSo()
    {
        Player p = Ready();
        new GameObject("MessageHud").AddComponent<MessageHud>().transform.position = Region;
        Hold(p, Bolter.ItemName);
        Controls(p, true, true);
        Frame.Run(10, 0.02f);
        Controls(p, false, false);
        Assert.Equal(0, Shots(Bolter.ProjectileName));
        Assert.Equal(L("$oblefen_bolter_noammo"), Shown);
    }

    private static void Throw(Player p, float hold)
    {
        Controls(p, false, false, true, true);
        for (int i = 0; i < Mathf.RoundToInt(hold / 0.02f); i++)
        {
            Frame.Step(0.02f);
            Controls(p, false, false, false, true);
        }
        Controls(p, false, false);
    }

    // Job 30: a charged throw hits and paralyses what stands along the line (not the tamed or what stands aside),
    // the head lands where the line meets the wall and flies back; the cooldown then holds the next throw.
    [Fact]
    public void GungnirThrowHitsTheLineParalysesAndReturns()
    {
        Player p = Ready();
        Hold(p, Gungnir.ItemName);
        Wall(new Vector3(0f, 1.6f, 20f), new Vector3(8f, 8f, 1f));
        Humanoid onLine = Creature(new Vector3(0f, 1f, 10f)), tamed = Creature(new Vector3(0.5f, 1f, 14f), true), aside = Creature(new Vector3(8f, 1f, 10f));
        Throw(p, 2.5f);
        Assert.True(Lost(onLine) > 1f);
        Assert.True(onLine.GetSEMan().HaveStatusEffect(Gungnir.ParalyzeName.GetStableHashCode()));
        Assert.Equal(0f, Lost(tamed));
        Assert.Equal(0f, Lost(aside));
        Gungnir.Flight head = Object.FindObjectOfType<Gungnir.Flight>();
        Frame.Run(50, 0.02f);
        Assert.Equal(Region.z + 19.5f, head.transform.position.z, 1);
        Frame.Run(200, 0.02f);
        Assert.True(head == null);
        float lost = Lost(onLine);
        Throw(p, 0.5f);
        Assert.Equal(lost, Lost(onLine));
        Assert.Null(Object.FindObjectOfType<Gungnir.Flight>());
    }

    // The throw's damage ramps from 1 to ChargeMultiplier over ChargeSeconds of holding, then stays.
    [Fact]
    public void GungnirChargeRampsTheDamage()
    {
        Player p = Ready();
        Set(CorvettePlugin.GungnirCooldown, 0f);
        Hold(p, Gungnir.ItemName);
        Humanoid target = Creature(new Vector3(0f, 1f, 10f));
        float[] dealt = new[] { 0f, 1f, 3f }.Select(hold =>
        {
            float before = Lost(target);
            Throw(p, hold);
            return Lost(target) - before - 1f; // less the shock's 1 lightning
        }).ToArray();
        Assert.Equal(1.5f, dealt[1] / dealt[0], 2);
        Assert.Equal(CorvettePlugin.GungnirChargeMult.Value, dealt[2] / dealt[0], 2);
    }

    // A charge dropped by putting the spear away throws nothing when the spear is drawn again.
    [Fact]
    public void GungnirChargeDroppedBySwitchingWeaponNeverThrows()
    {
        Player p = Ready();
        ItemDrop.ItemData spear = Hold(p, Gungnir.ItemName);
        Humanoid target = Creature(new Vector3(0f, 1f, 10f));
        Controls(p, false, false, true, true);
        Frame.Step(0.02f);
        Hold(p, "SwordIron");
        NoControls(p);   // the button let go with the sword in hand
        Frame.Run(150, 0.02f);
        p.EquipItem(spear);
        NoControls(p);
        Assert.Equal(0f, Lost(target));
        Assert.Null(Object.FindObjectOfType<Gungnir.Flight>());
    }

    // A Custodes charge still running when Gungnir is drawn and thrown goes into that throw, and ends with it.
    [Fact]
    public void GungnirThrowTakesARunningCustodesChargeOnce()
    {
        Player p = Ready();
        m_undo.Add(() => Strip(Host.Player));
        Set(CorvettePlugin.GungnirCooldown, 0f);
        Set(CorvettePlugin.CustodesAuraDamage, 0f);
        foreach (string armour in new[] { CorvettePlugin.CustodesHelmetName, CorvettePlugin.CustodesChestName, CorvettePlugin.CustodesLegsName })
            Hold(p, armour);
        Frame.Run(30);
        ItemDrop.ItemData spear = Hold(p, Gungnir.ItemName);
        Humanoid target = Creature(new Vector3(0f, 1f, 10f));
        float Dealt()
        {
            float before = Lost(target);
            Throw(p, 0f);
            return Lost(target) - before - 1f; // less the shock's 1 lightning
        }
        float plain = Dealt();
        p.UnequipItem(spear);
        HoldAttack(p, 2.5f);   // a fully charged fist slam
        p.EquipItem(spear);
        Assert.Equal(CorvettePlugin.CustodesChargeMult.Value, Dealt() / plain, 2);
        Assert.Equal(plain, Dealt(), 2);
    }

    // Job 31 and issue 12 item 1: the staff shows its translated name and is a click-fire weapon; a click throws
    // the yellow orb, which digs where it lands on the ground, and block throws the red one, which raises it.
    [Fact]
    public void EarthStaffClickDigsAndBlockRaises()
    {
        Player p = Ready();
        ItemDrop.ItemData staff = Hold(p, EarthStaff.ItemName);
        Assert.Equal("Earth Staff", L(staff.m_shared.m_name));
        Assert.Contains(staff.m_shared.m_name, CorvettePlugin.ClickFireWeapons);
        Wall(new Vector3(0f, 0.6f, 4f), new Vector3(6f, 6f, 1f)).AddComponent<Heightmap>();   // a bank of earth
        Controls(p, true, true);
        Controls(p, false, false);
        Frame.Run(30, 0.02f);
        Controls(p, false, false, block: true);
        Controls(p, false, false);
        Frame.Run(30, 0.02f);
        Assert.Equal(new[] { "digg_v3(Clone)", "raise_v2(Clone)" }, Ops().Select(o => o.name).OrderBy(n => n));
    }

    private static IEnumerable<TerrainOp> Ops() => Object.FindObjectsOfType<TerrainOp>().Where(o => (o.transform.position - Region).magnitude < 5f);

    // The yellow orb breaks ore rock with its pickaxe damage; the red one leaves it; neither hurts a creature, and
    // neither changes the ground off the ground.
    [Theory]
    [InlineData(false, "rock4_copper", true)]
    [InlineData(true, "rock4_copper", false)]
    [InlineData(false, "Greydwarf", false)]
    public void EarthOrbsOnlyMineRock(bool block, string target, bool harmed)
    {
        Player p = Ready();
        Hold(p, EarthStaff.ItemName);
        GameObject go = Place(target, new Vector3(0f, 0.6f, 3f));
        Controls(p, !block, !block, block: block);
        Controls(p, false, false);
        Frame.Run(30, 0.02f);
        Character c = go ? go.GetComponent<Character>() : null;
        Assert.Equal(harmed, c != null ? Lost(c) > 0f : go == null);
        Assert.Empty(Ops());
    }

    // A tierless ranged pickaxe hit mines at the staff's tier only while the earth staff is held.
    [Theory]
    [InlineData(EarthStaff.ItemName, true)]
    [InlineData("StaffFireball", false)]
    public void StaffLendsItsMiningTierToTierlessRangedHits(string weapon, bool broken)
    {
        Player p = Ready();
        Hold(p, weapon);
        MineRock5 rock = Place("rock4_copper", new Vector3(0f, 0f, 3f)).GetComponent<MineRock5>();
        rock.m_minToolTier = 5;
        HitData hit = new HitData { m_ranged = true };
        hit.m_damage.m_pickaxe = 60f;
        hit.SetAttacker(p);
        rock.Damage(hit);
        Frame.Step(0.02f);
        Assert.Equal(broken, rock == null);
    }
}
