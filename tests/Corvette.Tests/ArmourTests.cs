/*
 * Tests for the power armour sets, the Custodes spear, the paint cans and the jump pack, all run
 * on the one booted local player. Fresh strips and resets that player, Wear equips pieces through
 * the inventory, and Ready refills health and stamina, so each assertion measures only the effect
 * under test. Spawned creatures have 10000 health, so Lost can read their health differences
 * without any of them dying, and Dispose destroys them. Expected values are built from the
 * plugin's config entries, so the tests follow whatever values are configured.
 */
namespace Corvette.Tests;

// Jobs 23-26: the Astartes set, the Custodes set and spear, the chapter paint cans and the jump
// pack. Everything happens around x = 5000.
public class ArmourTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the game is booted before every test.
    /// </summary>
    public ArmourTests() => Host.Boot();

    /// <summary>
    /// Every spawn offset below is added to this point, which is also where Fresh puts the player,
    /// so offsets are distances from the wearer.
    /// </summary>
    private static readonly Vector3 Spot = new Vector3(5000f, 0f, 0f);
    private static readonly string[] AstartesSet = { CorvettePlugin.AstartesHelmetName, CorvettePlugin.AstartesChestName, CorvettePlugin.AstartesLegsName };
    private static readonly string[] CustodesSet = { CorvettePlugin.CustodesHelmetName, CorvettePlugin.CustodesChestName, CorvettePlugin.CustodesLegsName };
    /// <summary>
    /// Holds each creature made through Spawn so that Dispose can destroy it; DestroyAll skips any
    /// that are already gone.
    /// </summary>
    private readonly List<GameObject> m_made = new List<GameObject>();

    public void Dispose()
    {
        DestroyAll(m_made);
        // Releases the key held by the jump pack test, so the next test does not start in the
        // middle of a jump.
        Input.SetKey(KeyCode.Space, false);
        if (InventoryGui.instance) InventoryGui.instance.Hide();
        Strip(Host.Player).m_customData.Remove(ArmorPaint.DataKey);
        // Puts the water level far below the player again, undoing the swimming case of the jump
        // pack test.
        Host.Player.m_liquidLevel = -10000f;
    }

    // The local player at the spot, bare, unhurt and with nothing pending.
    private static Player Fresh()
    {
        Player p = Strip(Host.Boot());
        // With no food the maximums are the bare 25 health and 50 stamina that the set tests add
        // their bonuses to.
        p.m_foods.Clear();
        p.m_liquidLevel = -10000f;
        p.m_customData.Remove(ArmorPaint.DataKey);
        p.transform.position = Spot;
        p.transform.rotation = Quaternion.identity;
        // Clears leftover motion, so the jump pack test reads only the velocity it sets itself.
        p.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        p.m_staggerDamage = 0f;
        // Shown reads MessageHud.instance, so the message tests need one to exist.
        EnsureHud();
        Frame.Run(30); // the set's components see it off
        return Ready(p);
    }

    private static Player Ready(Player p)
    {
        // Equipping a set raises the maximums without filling them, so health and stamina are
        // topped up here.
        p.SetHealth(p.GetMaxHealth());
        p.m_stamina = p.GetMaxStamina();
        return p;
    }

    /// <summary>
    /// This class's own Give passes quality 1 and variant 0 with no crafter, and it is the one used
    /// over the shared Give(p, prefab, amount) within this class.
    /// </summary>
    private static ItemDrop.ItemData Give(Player p, string prefab, int amount = 1) => p.GetInventory().AddItem(prefab, amount, 1, 0, 0L, "");

    // Equips from the inventory as the player does, then lets the worn set settle.
    private static Player Wear(Player p, params string[] prefabs)
    {
        // Pieces go on in array order, and each is added to the inventory just before it is used.
        foreach (string name in prefabs) p.UseItem(p.GetInventory(), Give(p, name), true);
        Frame.Run(30);
        return Ready(p);
    }

    private Character Spawn(string prefab, Vector3 offset) => SpawnSturdy(m_made, prefab, Spot + offset);

    /// <summary>
    /// SetAttacker ties the hit to the attacker, so the reflect, fist, aura and brand code can find
    /// who struck; for example, Hit(troll, slash: 100f, fire: 100f) carries 200 damage in total.
    /// </summary>
    private static HitData Hit(Character attacker, float slash = 0f, float fire = 0f, float blunt = 0f, Skills.SkillType skill = Skills.SkillType.None)
    {
        HitData hit = new HitData { m_skill = skill, m_dir = Vector3.forward };
        hit.m_damage.m_slash = slash;
        hit.m_damage.m_fire = fire;
        hit.m_damage.m_blunt = blunt;
        hit.SetAttacker(attacker);
        return hit;
    }

    [Fact]
    public void AstartesSetGivesHealthStaminaEitrAndPersonalShield()
    {
        Player p = Wear(Fresh(), AstartesSet);

        Assert.True(Astartes.HasSet(p));
        // Adds 25 base health to the set's bonus; for example, an AstartesHealth of 75 gives 100.
        Assert.Equal(25f + CorvettePlugin.AstartesHealth.Value, p.GetMaxHealth());
        Assert.Equal(50f + CorvettePlugin.AstartesStamina.Value, p.GetMaxStamina());
        // Without food there is no base eitr, so the maximum eitr is exactly the configured value.
        Assert.Equal(CorvettePlugin.AstartesEitr.Value, p.m_maxEitr);
        Assert.True(p.GetSEMan().HaveStatusEffect(AstartesShield.Hash));
    }

    [Theory]
    [InlineData(false, 20f)] // spell damage only
    [InlineData(true, 40f)]  // physical too while blocking
    public void AstartesReflectsAndResistsHits(bool blocking, float reflected)
    {
        Player p = Wear(Fresh(), AstartesSet);
        // Removes the shield the set grants, so that its absorption does not eat the hit before
        // the resistance is measured.
        p.GetSEMan().RemoveStatusEffect(AstartesShield.Hash);
        p.SetBlocking(blocking);
        Character troll = Spawn("Troll", new Vector3(0f, 0f, 3f));

        float hp = p.GetHealth(), trollHp = troll.GetHealth();

        p.Damage(Hit(troll, slash: 100f, fire: 100f));

        // The 200 damage is cut by the resistance percent; for example, a resist of 20 leaves 160.
        Assert.Equal(200f * (1f - CorvettePlugin.AstartesResist.Value / 100f), hp - p.GetHealth(), 2);
        // The expected figures are 20% of the 100 fire alone when not blocking, and 20% of the
        // full 200 while blocking.
        Assert.Equal(reflected, trollHp - troll.GetHealth(), 2);
    }

    [Theory]
    [InlineData(null, 1f)]
    [InlineData("astartes", 0.75f)]
    [InlineData("custodes", 0.5f)]
    public void SetsCutIncomingStagger(string set, float kept)
    {
        Player p = Fresh();
        if (set != null) Wear(p, set == "astartes" ? AstartesSet : CustodesSet);
        // Clears any stagger built up while the set settled, so only the 100 added below is
        // counted.
        p.m_staggerDamage = 0f;

        p.AddStaggerDamage(100f, -Vector3.forward);

        // The kept share is 1 when bare, 0.75 with the Astartes set and 0.5 with the Custodes set;
        // for example, 100 becomes 75.
        Assert.Equal(100f * kept, p.m_staggerDamage, 3);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AstartesFistsHitHarderAndStagger(bool worn)
    {
        Player p = Fresh();
        if (worn) Wear(p, AstartesSet);
        Character grey = Spawn("Greydwarf", new Vector3(0f, 0f, 1.2f));

        float lost = Lost(grey, () => grey.Damage(Hit(p, blunt: 20f, skill: Skills.SkillType.Unarmed)));

        // With the set worn, the blow is raised by the percent and then gets the flat extra; for
        // example, a Fist of 50 and an extra of 10 turn 20 into 40.
        Assert.Equal(worn ? 20f * (1f + CorvettePlugin.AstartesFist.Value / 100f) + CorvettePlugin.AstartesFistExtra.Value : 20f, lost, 2);
        Assert.Equal(worn, grey.IsStaggering());
    }

    [Theory]
    [InlineData(true, "OBLEFEN_ChainSword", true)]
    [InlineData(true, "SwordIron", false)]
    [InlineData(false, "OBLEFEN_ChainSword", false)]
    public void AstartesSetBoostsTheForgeWeapons(bool worn, string weapon, bool boosted)
    {
        Player p = Fresh();
        if (worn) Wear(p, AstartesSet);
        ItemDrop.ItemData w = Give(p, weapon);
        p.UseItem(p.GetInventory(), w, true);
        Character troll = Spawn("Troll", new Vector3(0f, 0f, 1.2f));

        // HoldAttack's loop steps at least once, so a hold of 0 still gives one pressed frame,
        // which is a single swing at the troll 1.2 m ahead.
        float lost = Lost(troll, () => HoldAttack(p, 0f));

        // Only the forge weapon is boosted, and only while the set is worn; the iron sword and the
        // bare-handed chain sword keep their plain damage.
        Assert.Equal(w.GetDamage().GetTotalDamage() * (boosted ? 1f + CorvettePlugin.AstartesWeaponBoost.Value / 100f : 1f), lost, 2);
    }

    [Fact]
    public void CustodesSetCountsAsAstartesWithItsOwnHealthStaminaAndShield()
    {
        Player p = Wear(Fresh(), CustodesSet);

        Assert.True(Custodes.HasSet(p));
        Assert.True(Astartes.HasSet(p));
        Assert.Equal(25f + CorvettePlugin.CustodesHealth.Value, p.GetMaxHealth());
        Assert.Equal(50f + CorvettePlugin.CustodesStamina.Value, p.GetMaxStamina());
        Assert.True(p.GetSEMan().HaveStatusEffect(CustodesShield.Hash));
        // The Custodes set grants its own shield instead of the Astartes one.
        Assert.False(p.GetSEMan().HaveStatusEffect(AstartesShield.Hash));
    }

    // The wearer's hit: x LargeCreatureDamage on large prey, x the charge built by holding the
    // attack (nothing for the first 0.3 s, full after ChargeSeconds more, for 3 s), plus the
    // aura's flat damage for the one wearer in range.
    [Theory]
    [InlineData("Greydwarf", 0f, 0f, 1f)]
    [InlineData("Troll", 0f, 0f, 1.5f)]
    [InlineData("Greydwarf", 0.2f, 0f, 1f)]
    [InlineData("Greydwarf", 1.3f, 0f, 1.5f)]
    [InlineData("Greydwarf", 2.5f, 0f, 2f)]
    [InlineData("Troll", 2.5f, 0f, 3f)]
    [InlineData("Greydwarf", 2.5f, 3.1f, 1f)]
    public void CustodesHitsHarderOnLargePreyAndAfterACharge(string prey, float hold, float wait, float mult)
    {
        Player p = Wear(Fresh(), CustodesSet);
        Character target = Spawn(prey, new Vector3(0f, 0f, 2f));
        // The rows trace the ramp: 0.2 s is still inside the dead 0.3 s, 1.3 s is halfway to the
        // full charge at x1.5, and 2.5 s is at x2. On a troll, the large-prey x1.5 multiplies
        // this, so 1.5 times 2 gives 3.
        if (hold > 0f) HoldAttack(p, hold);
        // Counts frames at 0.02 s each; for example, a wait of 3.1 s runs 155 frames, which
        // outlasts the 3 s a charge lasts, so that row falls back to x1.
        Frame.Run(Mathf.RoundToInt(wait / 0.02f));

        float lost = Lost(target, () => target.Damage(Hit(p, slash: 100f)));

        Assert.Equal(100f * mult + CorvettePlugin.CustodesAuraDamage.Value, lost, 1);
    }

    [Fact]
    public void CustodesAuraAddsDamageAndCutsDamagePerWearerInRange()
    {
        Player p = Wear(Fresh(), CustodesSet);
        // Two more players, known to wear the set by the flag their clients write.
        foreach (Vector3 at in new[] { new Vector3(3f, 0f, 0f), new Vector3(0f, 0f, CorvettePlugin.CustodesAuraRange.Value + 5f) })
            Spawn("Player", at).GetComponent<ZNetView>().GetZDO().Set("oblefen_custodes", 1);
        // The tamed wolf beside the player is the ally that both aura effects act on, and the
        // greydwarf stands 2 m from it.
        Character wolf = Spawn("Wolf", new Vector3(1f, 0f, 0f));
        wolf.SetTamed(true);
        Character grey = Spawn("Greydwarf", new Vector3(1f, 0f, 2f));

        // Two wearers are in range, the player and the flagged one at 3 m, while the one beyond
        // range plus 5 m is not counted. So the wolf's hit gains twice the aura damage, and the
        // damage it takes is cut twice; for example, a defense of 10 leaves 80.
        Assert.Equal(100f + 2f * CorvettePlugin.CustodesAuraDamage.Value, Lost(grey, () => grey.Damage(Hit(wolf, slash: 100f))), 2);
        Assert.Equal(100f * (1f - 2f * CorvettePlugin.CustodesAuraDefense.Value / 100f), Lost(wolf, () => wolf.Damage(Hit(grey, slash: 100f))), 2);
    }

    [Fact]
    public void CustodesWardHealsOnceBelowAThirdPerCooldown()
    {
        Player p = Wear(Fresh(), CustodesSet); // low health on putting it on may have used the ward
        // Waits out the cooldown and 30 more frames, so the ward is ready again even if it fired
        // on equip.
        Frame.Run((int)(CorvettePlugin.CustodesWardCooldown.Value / 0.02f) + 30);
        float max = p.GetMaxHealth();

        p.SetHealth(max * 0.2f);
        Frame.Run(30);
        // Dropping to a fifth of max health, below a third, brings the ward in, which adds another
        // fifth to reach 0.4.
        Assert.Equal(max * 0.4f, p.GetHealth(), 1);
        Assert.Equal(L("$oblefen_custodes_ward"), Shown);

        p.SetHealth(max * 0.2f);
        Frame.Run(30);
        // A second drop within the cooldown is not healed.
        Assert.Equal(max * 0.2f, p.GetHealth(), 1);
    }

    // A throw brands the prey; the next blow bursts the brand for SpearBrandBurst and a stagger.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SpearThrowBrandsAndTheNextBlowBurstsIt(bool thrown)
    {
        Player p = Wear(Fresh(), CorvettePlugin.CustodesSpearName);
        Character grey = Spawn("Greydwarf", new Vector3(0f, 0f, 4f));
        if (thrown)
        {
            HitData shot = Hit(p, slash: 10f);
            // Marks the hit as ranged, which is what brands the prey; the blow that follows is a
            // plain melee hit.
            shot.m_ranged = true;
            grey.Damage(shot);
        }

        float lost = Lost(grey, () => grey.Damage(Hit(p, slash: 10f)));

        Assert.Equal(thrown ? 10f + CorvettePlugin.SpearBrandBurst.Value : 10f, lost, 2);
        Assert.Equal(thrown, grey.IsStaggering());
    }

    [Fact]
    public void SpearSecondaryRaisesABladeGuardThatAbsorbsAndParries()
    {
        Player p = Wear(Fresh(), CorvettePlugin.CustodesSpearName);
        Character grey = Spawn("Greydwarf", new Vector3(0f, 0f, 4f));
        // Presses the secondary attack with hold, then lets go before any of the 10 frames run.
        Controls(p, false, false, true, true);
        NoControls(p);
        Frame.Run(10);

        Assert.True(p.GetSEMan().HaveStatusEffect(SpearControlState.GuardHash));
        // The guard takes the whole 50 slash, the attacker is staggered, and the parry message is
        // shown.
        Assert.Equal(0f, Lost(p, () => p.Damage(Hit(grey, slash: 50f))));
        Assert.True(grey.IsStaggering());
        Assert.Equal(L("$oblefen_spear_parry"), Shown);
    }

    [Fact]
    public void PaintCanRepaintsTheWornAstartesPiecesOnly()
    {
        // Wears one Astartes piece and one Custodes piece, so the can's effect can be checked on
        // each kind at once.
        Player p = Wear(Fresh(), CorvettePlugin.AstartesHelmetName, CorvettePlugin.CustodesChestName);
        ItemDrop.ItemData can = Give(p, ArmorPaint.Prefix + "bloodangels");

        p.UseItem(p.GetInventory(), can, true);

        // The reference colour is the palette entry for the same key that the can carries.
        ArmorPaint.TryGetColor("bloodangels", out Color red);
        // Collects the _Color from the property blocks of renderers named "ultra" under the paint
        // targets with the given key.
        Color[] Ultra(string key) => p.GetComponentsInChildren<ArmorPaintTarget>(true).Where(t => t.Key == key)
            .SelectMany(t => t.GetComponentsInChildren<MeshRenderer>(true)).Where(r => r.gameObject.name == "ultra")
            .Select(r => { MaterialPropertyBlock b = new MaterialPropertyBlock(); r.GetPropertyBlock(b); return b.GetColor("_Color"); }).ToArray();
        Assert.NotEmpty(Ultra("astartes"));
        Assert.All(Ultra("astartes"), c => Assert.Equal(red, c));
        Assert.NotEmpty(Ultra("custodes"));
        // The Custodes renderers exist but none of them took the can's colour.
        Assert.DoesNotContain(red, Ultra("custodes"));
        // Using the can consumes it.
        Assert.False(p.GetInventory().HaveItem(can.m_shared.m_name));
    }

    [Fact]
    public void JumpPackKeepsAStoreOnTheItemThatTopsUpEitr()
    {
        Player p = Wear(Fresh(), CorvettePlugin.JumpPackName);
        ItemDrop.ItemData pack = JumpPackUser.Equipped(p);
        InventoryGui gui = InventoryGui.instance ? InventoryGui.instance : new GameObject("InventoryGui").AddComponent<InventoryGui>();
        // With the pack worn, showing the inventory with no container of its own leaves the pack's
        // store as the current container, and the test takes that store.
        gui.Show(null);
        Container store = gui.m_currentContainer;
        ItemDrop.ItemData eitr = Give(p, "Eitr", 20);
        p.GetInventory().RemoveItem(eitr);
        // Moves the 20 eitr out of the player's inventory and into the store.
        store.GetInventory().AddItem(eitr);
        gui.Hide();

        Assert.Equal(64, store.GetInventory().GetWidth() * store.GetInventory().GetHeight());
        // After hiding the inventory, the store's contents are kept under the pack item's custom
        // data key.
        Assert.True(pack.m_customData.ContainsKey("oblefen_jumppack_items"));
        // 160 frames are 3.2 s at 0.02 s each, long enough for all 20 eitr to be handed back to
        // the player.
        Frame.Run(160);
        Assert.Equal(20, p.GetInventory().CountItems("$item_eitr"));
        Assert.Empty(store.GetInventory().GetAllItems());
    }

    [Theory]
    [InlineData(false, 5f, true)]
    [InlineData(false, 0f, false)] // no jump from the game: no launch
    [InlineData(true, 0f, true)]   // a stroke in the water launches out of it
    public void JumpPackLaunchesAJumpToTheSetHeight(bool swimming, float jumpSpeed, bool launched)
    {
        Player p = Wear(Fresh(), CorvettePlugin.JumpPackName);
        Rigidbody body = p.GetComponent<Rigidbody>();
        // Raising the water a metre above the swim depth at the player's height makes the player
        // swim.
        if (swimming) p.m_liquidLevel = p.transform.position.y + p.m_swimDepth + 1f;

        Input.SetKey(KeyCode.Space, true);
        // The first step only registers the held key, since nothing has jumped yet.
        Frame.Step();
        body.linearVelocity = Vector3.up * jumpSpeed; // the game's own jump
        Frame.Step();

        // A launch sets the vertical speed to the one that reaches JumpPackMaxHeight; without one,
        // the speed written above stays as it is, which is 0 in the no-jump row.
        Assert.Equal(launched ? JumpPackUser.JumpSpeed(CorvettePlugin.JumpPackMaxHeight.Value) : jumpSpeed, body.linearVelocity.y, 2);
    }
}
