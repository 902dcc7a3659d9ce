/*
 * Tests for the forge melee weapons: each test boots the game host, puts a freshly stripped local
 * player at a fixed spot holding one weapon, and spawns creatures, trees or walls in front of it.
 * Attacks, blocks and charges are driven by feeding button state frame by frame, and the tests
 * assert on the health, stagger, stamina, status effects and effect clones that result. Objects a
 * test creates go into m_made for Dispose to remove. Static counters such as PowerFist.Hits and
 * SpearFx.ChargedPending are reset so one test's state does not carry into the next.
 */
namespace Corvette.Tests;

// Jobs 27-28: hold-to-charge melee and the black forge arms (chainsword, chain axe, power fist,
// storm shields). Everything happens around x = 5000, z = 40.
public class MeleeTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the host is booted before each one.
    /// </summary>
    public MeleeTests() => Host.Boot();

    private static readonly Vector3 Spot = new Vector3(5000f, 0f, 40f);
    private readonly List<GameObject> m_made = new List<GameObject>();

    public void Dispose()
    {
        // Spawned objects go first, then root-level effect clones named fx_…(Clone), so Shown
        // counts in the next test start from a clean scene.
        DestroyAll(m_made);
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
            if (t && t.parent == null && t.name.EndsWith("(Clone)") && t.name.StartsWith("fx_")) Object.DestroyImmediate(t.gameObject);
        Strip(Host.Player);
    }

    // The local player at the spot, bare, rested, holding the given item.
    private static Player Fresh(string item)
    {
        Player p = Strip(Host.Boot());
        p.transform.position = Spot;
        p.transform.rotation = Quaternion.identity;
        // Clearing the stagger and the power fist's hit counter makes every test start at swing
        // one; otherwise an earlier test's hits could make the first swing here a smash.
        p.m_staggerDamage = 0f;
        PowerFist.Hits = 0;
        EnsureHud();
        Frame.Run(30);
        // AddItem returns the new item data, which UseItem then equips.
        p.UseItem(p.GetInventory(), p.GetInventory().AddItem(item, 1, 1, 0, 0L, ""), true);
        // Health and stamina are refilled after equipping so each test starts full.
        p.SetHealth(p.GetMaxHealth());
        p.m_stamina = p.GetMaxStamina();
        return p;
    }

    /// <summary>
    /// The spawned creature is added to m_made so Dispose destroys it.
    /// </summary>
    private Character Spawn(string prefab, Vector3 offset) => SpawnSturdy(m_made, prefab, Spot + offset);

    // Presses an attack button, holds it as the game's input does every frame, then lets go.
    private static void Swing(Player p, bool secondary, float hold = 0f)
    {
        // Only the first frame carries the press flag, while every frame carries the hold flag.
        // With hold 0 the loop runs one frame; with hold 0.8 and 0.02 s frames it runs about 40.
        float t0 = Time.time;
        bool first = true;
        do { Controls(p, !secondary && first, !secondary, secondary && first, secondary); first = false; Frame.Step(); }
        while (Time.time - t0 < hold - 0.001f);
        // Letting go is what releases a held or charged attack.
        NoControls(p);
    }

    /// <summary>
    /// Only the block flag is set, so raising or lowering never starts an attack.
    /// </summary>
    private static void Raise(Player p, bool up) => Controls(p, false, false, block: up);

    /// <summary>
    /// Counts the instantiated copies of an effect prefab, so tests can compare the count before
    /// and after a swing.
    /// </summary>
    private static int Shown(string fx) => Object.FindObjectsOfType<Transform>().Count(t => t.name == fx + "(Clone)");

    [Theory]
    [InlineData("OBLEFEN_ChainSword", "$item_oblefen_chainsword", "FlametalNew")]
    [InlineData("OBLEFEN_ChainAxe", "$item_oblefen_chainaxe", "FlametalNew")]
    [InlineData("OBLEFEN_PowerFist", "$item_oblefen_powerfist", "FlametalNew")]
    [InlineData("OBLEFEN_StormShield", "$item_oblefen_stormshield", "FlametalNew")]
    [InlineData("OBLEFEN_StormShieldRelic", "$item_oblefen_stormshield_relic", "OBLEFEN_StormShield")]
    public void ForgeArmsAreCraftableAtTheBlackForge(string prefab, string token, string firstIngredient)
    {
        Host.Boot();
        ItemDrop item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();
        Recipe recipe = ObjectDB.instance.GetRecipe(item.m_itemData);

        Assert.Equal(token, item.m_itemData.m_shared.m_name);
        // A token that localizes to something other than itself shows that a translation is
        // loaded.
        Assert.NotEqual(token, L(token));
        Assert.Equal("$piece_blackforge", recipe.m_craftingStation.m_name);
        Assert.Equal(firstIngredient, recipe.m_resources[0].m_resItem.name);
    }

    [Fact]
    public void ChainAxeFellsATreeInOneChopAndMakesItsPreyBleed()
    {
        Player p = Fresh("OBLEFEN_ChainAxe");
        GameObject tree = new GameObject("Beech1");
        m_made.Add(tree);
        tree.transform.position = Spot + new Vector3(-0.5f, 0f, 1.2f);
        tree.AddComponent<BoxCollider>();
        tree.AddComponent<TreeBase>().m_health = 1000f;
        Character grey = Spawn("Greydwarf", new Vector3(0.5f, 0f, 1.2f));

        Swing(p, false);
        Frame.Step();

        Assert.True(tree == null);
        // Rend: one stack bleeds 8 a second.
        Assert.Equal(8f, Lost(grey, () => Frame.Run(55)), 2);
    }

    [Fact]
    public void PowerFistSmashesEveryThirdHitAndHitsStructuresThreefold()
    {
        Player p = Fresh("OBLEFEN_PowerFist");
        Character troll = Spawn("Troll", new Vector3(0f, 0f, 1.2f));
        Character near = Spawn("Greydwarf", new Vector3(2.5f, 0f, 1.2f));

        float first = Lost(troll, () => Swing(p, false));
        float second = Lost(troll, () => Swing(p, false));
        // The bystander's health is read just before the third swing, so only the smash's splash
        // is measured. It sits 2.5 m to the side, and half of the 2.5× smash gives the 1.25×
        // asserted below.
        float nearHp = near.GetHealth();
        float third = Lost(troll, () => Swing(p, false));

        Assert.Equal(first, second, 2);
        Assert.Equal(2.5f * first, third, 2);
        Assert.True(Said("$oblefen_powerfist_smash"));
        Assert.Equal(1.25f * first, nearHp - near.GetHealth(), 2); // half the smash splashes

        Object.DestroyImmediate(troll.gameObject);
        Object.DestroyImmediate(near.gameObject);
        GameObject wall = Place("stone_wall_2x1", Spot + new Vector3(0f, 0f, 1.2f));
        m_made.Add(wall);
        WearNTear wear = wall.GetComponent<WearNTear>();
        // The wall's health is set high enough that it survives a hit, so the full threefold
        // damage can be read off.
        wear.m_health = 100000f;
        Swing(p, false);
        Assert.Equal(3f * p.GetCurrentWeapon().GetDamage().GetTotalDamage(), 100000f - wear.GetHealth(), 1);
    }

    [Fact]
    public void RaisedStormShieldTakesNoStaggerAndKeepsItsEnergyLayer()
    {
        Player p = Fresh("OBLEFEN_StormShield");
        Character troll = Spawn("Troll", new Vector3(0f, 0f, 3f));
        Raise(p, true);
        Frame.Run(15);

        p.AddStaggerDamage(100f, Vector3.forward);
        HitData hit = new HitData { m_dir = -Vector3.forward };
        hit.m_damage.m_blunt = 100f;
        hit.SetAttacker(troll);
        // The hit travels along -forward, from the troll at +z toward the raised shield, and is
        // expected to cost no health.
        Assert.Equal(0f, Lost(p, () => p.Damage(hit)));
        Frame.Run(15);

        Assert.Equal(0f, p.m_staggerDamage);
        Assert.True(p.GetSEMan().HaveStatusEffect(Wh40kArms.StormLayerHash));
        Raise(p, false);
        Frame.Run(15);
        Assert.False(p.GetSEMan().HaveStatusEffect(Wh40kArms.StormLayerHash));
        // Once the shield is lowered, the same 100 stagger is kept in full, which shows the zero
        // above came from the raised shield.
        p.AddStaggerDamage(100f, Vector3.forward);
        Assert.Equal(100f, p.m_staggerDamage);
    }

    [Fact]
    public void RaisedRelicShieldPulsesFearAtItsInterval()
    {
        Player p = Fresh("OBLEFEN_StormShieldRelic");
        Character first = Spawn("Greydwarf", new Vector3(0f, 0f, 4f));
        Raise(p, true);
        // After 130 frames, about 2.6 s, the first pulse should have pushed the greydwarf from 4 m
        // to beyond 4.5 m.
        Frame.Run(130); // a pulse comes within 2 s of raising

        Assert.True(p.GetSEMan().HaveStatusEffect(Wh40kArms.RelicLayerHash));
        Assert.True(Said("$oblefen_fear_pulse"));
        Assert.True(Vector3.Distance(first.transform.position, p.transform.position) > 4.5f);
        Character second = Spawn("Greydwarf", new Vector3(0f, 0f, -4f));
        Frame.Run(200);
        // No pulse falls within the next 200 frames, so the second greydwarf stays at 4 m.
        Assert.Equal(4f, Vector3.Distance(second.transform.position, p.transform.position), 2);
        // 330 frames have already run since raising. With an interval of 10 s, (10 + 3.6) / 0.02
        // gives about 680 frames in all, so about 350 more run, past the next pulse.
        Frame.Run((int)((CorvettePlugin.RelicFearInterval.Value + 3.6f) / 0.02f) - 330);
        Assert.True(Vector3.Distance(second.transform.position, p.transform.position) > 4.1f);
    }

    // A held secondary charges after HoldChargeSeconds; the power fist's charged release slams
    // everything within 5 m with its blunt and lightning as blunt, if the stamina is there.
    [Theory]
    [InlineData(0.3f, 50f, false)]
    [InlineData(0.8f, 50f, true)]
    [InlineData(0.8f, 10f, false)]
    public void ChargedPowerFistSecondarySlamsWithAShockwave(float hold, float stamina, bool slams)
    {
        Player p = Fresh("OBLEFEN_PowerFist");
        p.m_stamina = stamina;
        // The greydwarf stands 3 m to the side, inside the 5 m slam radius.
        Character grey = Spawn("Greydwarf", new Vector3(3f, 0f, 0f));
        int shown = Shown("fx_sledge_hit");

        float lost = Lost(grey, () => Swing(p, true, hold));

        Assert.Equal(slams ? CorvettePlugin.PowerFistBlunt.Value + CorvettePlugin.PowerFistLightning.Value : 0f, lost, 2);
        Assert.Equal(slams, grey.IsStaggering());
        Assert.Equal(slams ? shown + 1 : shown, Shown("fx_sledge_hit"));
        Assert.Equal(slams ? stamina - CorvettePlugin.PowerFistSlamStamina.Value : stamina, p.m_stamina, 2);
    }

    // Issue 18 item 3: a charged spear throw that the swivel ammo refuses for want of eitr keeps its charge.
    [Fact]
    public void ChargedSpearThrowRefusedForWantOfEitrKeepsItsCharge()
    {
        Player p = Fresh(CorvettePlugin.CustodesSpearName);
        // The throw is held 0.1 s past the spear's charge time so that it releases charged.
        Swing(p, false, CorvettePlugin.SpearChargeSeconds.Value + 0.1f);
        Frame.Run(10);
        Assert.True(Said("$msg_donthaveany $item_eitr"));
        Assert.True(SpearFx.ChargedPending);
        // The static flag is cleared by hand so it does not leak into later tests.
        SpearFx.ChargedPending = false;
    }

    [Fact]
    public void ChargedChainAxeSecondarySpinsWithTheAtgeirSpin()
    {
        Player p = Fresh("OBLEFEN_ChainAxe");
        // The target stands behind and to the left of the player, and the charged spin is expected
        // to strike it for 1.2× the weapon's damage.
        Character grey = Spawn("Greydwarf", new Vector3(-2f, 0f, -1f));
        Assert.NotNull(Wh40kArms.SpinFx);
        string fx = Wh40kArms.SpinFx.m_effectPrefabs[0].m_prefab.name;
        int shown = Shown(fx);

        float lost = Lost(grey, () => Swing(p, true, 0.8f));

        Assert.Equal(1.2f * p.GetCurrentWeapon().GetDamage().GetTotalDamage(), lost, 2);
        Assert.Equal(shown + 1, Shown(fx));
        Assert.True(Said("$oblefen_chainaxe_spin"));
    }

    // The chainsword's secondary overloads: x2 and three Rend stacks, or charged x3 and five.
    [Theory]
    [InlineData(0f, 2f, 3)]
    [InlineData(0.8f, 3f, 5)]
    public void ChainswordSecondaryOverloads(float hold, float mult, int stacks)
    {
        Player p = Fresh("OBLEFEN_ChainSword");
        Character troll = Spawn("Troll", new Vector3(0f, 0f, 1.2f));

        Assert.Equal(mult * p.GetCurrentWeapon().GetDamage().GetTotalDamage(), Lost(troll, () => Swing(p, true, hold)), 2);
        // Over the next 55 frames, three stacks should lose 24 health and five stacks 40, at 8
        // each.
        Assert.Equal(8f * stacks, Lost(troll, () => Frame.Run(55)), 2);
    }
}
