/*
 * Exercises the mod's pets, chaos altar and sea threats around one far-off point in a booted game.
 * Each test starts from Fresh, then places or spawns objects, advances game time through Frame.Run
 * or Frame.Step, and asserts on what the mod did. Objects a test makes go into m_made. Config and
 * world changes register restoring actions in m_undo. Dispose destroys the made objects, runs the
 * undo actions and sweeps up anything else near Spot, so one test's creatures, drops and ships
 * never reach the next.
 */
namespace Corvette.Tests;

// Pets and the chaos altar, and the sea threats (jobs 37-38).
public class CreatureTests : IDisposable
{
    public CreatureTests() => Host.Boot();

    /// <summary>
    /// Every test here works around this point; Near measures distance to it on the horizontal
    /// plane only.
    /// </summary>
    private static readonly Vector3 Spot = new Vector3(7000f, 0f, 1000f);
    private readonly List<GameObject> m_made = new List<GameObject>();
    private readonly List<Action> m_undo = new List<Action>();

    public void Dispose()
    {
        // The player is released from ship controls and any attachment before ships near the spot
        // are destroyed below.
        Player p = Host.Player;
        if (p.GetDoodadController() != null) p.StopDoodadControl();
        p.AttachStop();
        DestroyAll(m_made);
        // Config values and world height go back only after the made objects are gone.
        foreach (Action undo in m_undo) undo();
        // ToArray walks a snapshot, so destroying characters does not change the sequence being
        // enumerated.
        foreach (Character c in Character.GetAllCharacters().ToArray())
            if (c && !c.IsPlayer() && Near(c)) Object.DestroyImmediate(c.gameObject);
        // Only root objects are destroyed; parented ones go along with their root.
        foreach (Component c in Object.FindObjectsOfType<ItemDrop>().Cast<Component>().Concat(Object.FindObjectsOfType<Ship>()))
            if (c && !c.transform.parent && Near(c)) Object.DestroyImmediate(c.gameObject);
        NoControls(p);
    }

    /// <summary>
    /// Height is ignored, so a raised ship or a flying drake still counts: a point at (7300, 80,
    /// 1400) is 500 m away and is swept.
    /// </summary>
    private static bool Near(Component c) => Vector3.Distance(new Vector3(c.transform.position.x, 0f, c.transform.position.z), Spot) < 600f;

    // The local player at the spot, bare, holding an iron sword.
    private static Player Fresh()
    {
        Player p = Host.Boot();
        Bare(p);
        p.transform.position = Spot;
        p.transform.rotation = Quaternion.identity;
        EnsureHud();
        // Cleared so later message checks see only what this test caused.
        MessageHud.instance.m_lastMessage = "";
        // The newly added sword is equipped at once; the boss test's Swing relies on it.
        p.UseItem(p.GetInventory(), p.GetInventory().AddItem("SwordIron", 1, 1, 0, 0L, ""), true);
        p.SetHealth(p.GetMaxHealth());
        return p;
    }

    private void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);

    /// <summary>
    /// Records the old world height and queues its restore; the pirate tests use 0 for deep water
    /// at the spot and 35 for land.
    /// </summary>
    private void Height(float h)
    {
        float old = WorldGenerator.instance.m_height;
        m_undo.Add(() => WorldGenerator.instance.m_height = old);
        WorldGenerator.instance.m_height = h;
    }

    private GameObject Place(string prefab, Vector3 pos) => Shared.Place(m_made, prefab, pos);

    // Holds Use on the pet for the given seconds, as the game calls a held interaction every frame.
    private static bool HoldUse(Player p, Character pet, float seconds)
    {
        var tame = (Interactable)pet.GetComponent<Tameable>();
        bool done = false;
        for (float t = 0f; t < seconds && !done; t += 0.1f)
        {
            done = tame.Interact(p, true, false);
            Frame.Step(0.1f);
        }
        return done;
    }

    /// <summary>
    /// Uses straight-line distance, height included, unlike Near.
    /// </summary>
    private static T[] Around<T>(Vector3 at, float range) where T : Component =>
        Object.FindObjectsOfType<T>().Where(c => Vector3.Distance(c.transform.position, at) < range).ToArray();

    /// <summary>
    /// First throws when no drop matches, so a missing egg or core fails the test right here.
    /// </summary>
    private static ItemDrop.ItemData Pick(Func<ItemDrop.ItemData, bool> what) =>
        Object.FindObjectsOfType<ItemDrop>().Select(d => d.m_itemData).First(what);

    // Job 37: a slain world boss leaves a chaos egg; on the altar it hatches into the player's tamed pet, and holding Use
    // on the pet takes it back into a soul core.
    [Fact]
    public void BossEggHatchesOnTheAltarIntoThePlayersPetWhichHoldingUseRecalls()
    {
        // The key is cleared now and again by the undo list, so neither an earlier run nor this
        // one leaves it set.
        ZoneSystem.instance.m_globalKeys.Remove("oblefen_pet_eikthyr");
        m_undo.Add(() => ZoneSystem.instance.m_globalKeys.Remove("oblefen_pet_eikthyr"));
        // A tiny hatch time lets the egg hatch within the fifty one-second frames below.
        Set(CorvettePlugin.HatchHours, 0.01f);
        Player p = Fresh();
        Character boss = Place("Eikthyr", Spot + Vector3.forward).GetComponent<Character>();
        Swing(p);
        Assert.True(boss.IsDead());
        ItemDrop.ItemData egg = Pick(Pets.IsEgg);
        // The tuple compares the egg's boss prefab and world key in one assertion.
        Assert.Equal(("Eikthyr", "1"), (Pets.Get(egg, Pets.EggPrefabKey), Pets.Get(egg, Pets.EggWorldKey)));

        GameObject altar = Place(CorvettePlugin.ChaosAltarName, Spot + Vector3.right * 4f);
        altar.GetComponent<Container>().GetInventory().AddItem(egg.Clone());
        Frame.Run(50, 1f);
        // An empty altar shows the egg was used up by the hatching.
        Assert.Empty(altar.GetComponent<Container>().GetInventory().GetAllItems());
        PetMark pet = Assert.Single(Around<PetMark>(altar.transform.position, 10f));
        Character c = pet.GetComponent<Character>();
        Assert.Equal(p.GetPlayerName(), pet.Owner);
        Assert.True(c.IsTamed());
        Assert.False(c.IsBoss());
        Assert.Equal(CorvettePlugin.PetLevel.Value, c.GetLevel());

        // The held Use must complete within 3 seconds.
        Assert.True(HoldUse(p, c, 3f));
        // Unity's bool conversion on a destroyed object is false, so this checks that the pet is
        // gone.
        Assert.False(c);
        ItemDrop.ItemData core = p.GetInventory().GetAllItems().Single(Pets.IsCore);
        // A recalled living pet gives a core whose dead flag is "0".
        Assert.Equal((p.GetPlayerName(), "Eikthyr", "0"), (Pets.Get(core, Pets.CoreOwnerKey), Pets.Get(core, Pets.CorePrefabKey), Pets.Get(core, Pets.CoreDeadKey)));
    }

    // A pet with an owner answers only to that owner; a pet without one lets anyone recall it.
    [Theory]
    [InlineData("Someone", false)]
    [InlineData("", true)]
    public void OnlyThePetsOwnerCanRecallIt(string owner, bool recalled)
    {
        Player p = Fresh();
        // An empty owner string marks a pet that anyone may recall.
        Character pet = Pets.SpawnPet("Troll", "Grim", owner, false, null, Spot + Vector3.forward * 2f, Color.white).GetComponent<Character>();
        m_made.Add(pet.gameObject);
        Assert.Equal(recalled, HoldUse(p, pet, 3f));
        Assert.Equal(recalled, !pet);
        Assert.Equal(recalled, p.GetInventory().GetAllItems().Any(Pets.IsCore));
        // A refused recall must also show the not-owner message.
        if (!recalled) Assert.True(Said("$oblefen_pet_not_owner"));
    }

    // A slain pet leaves a dead soul core that cannot be thrown; the altar restores it, and thrown it brings the pet back.
    [Fact]
    public void DeadPetCoreIsRestoredAtTheAltarAndThrownBringsThePetBack()
    {
        Player p = Fresh();
        Character pet = Pets.SpawnPet("Troll", "Grim", p.GetPlayerName(), false, "Rex", Spot + Vector3.forward * 2f, Color.white).GetComponent<Character>();
        m_made.Add(pet.gameObject);
        // One blow large enough to kill the pet outright.
        pet.Damage(new HitData { m_damage = { m_blunt = 100000f } });
        ItemDrop.ItemData core = Pick(Pets.IsCore).Clone();
        Assert.Equal(("1", "Rex"), (Pets.Get(core, Pets.CoreDeadKey), Pets.Get(core, Pets.CorePetNameKey)));
        p.GetInventory().AddItem(core);
        p.EquipItem(core);
        // Throwing a dead core is refused and explained with a message.
        Assert.False(p.StartAttack(null, false));
        Assert.True(Said("$oblefen_core_dead_msg"));

        p.UnequipItem(core);
        p.GetInventory().RemoveItem(core);
        GameObject altar = Place(CorvettePlugin.ChaosAltarName, Spot + Vector3.right * 4f);
        altar.GetComponent<Container>().GetInventory().AddItem(core);
        Frame.Run(6, 1f);
        // Six seconds in the altar clear the dead flag on the same item object.
        Assert.Equal("0", Pets.Get(core, Pets.CoreDeadKey));

        altar.GetComponent<Container>().GetInventory().RemoveItem(core);
        p.GetInventory().AddItem(core);
        p.EquipItem(core);
        // The boar gives the thrown core something to land near.
        Character target = Place("Boar", Spot + Vector3.forward * 3f).GetComponent<Character>();
        Assert.True(p.StartAttack(null, false));
        Frame.Run(30);
        // A dead mark near the boar is ignored; exactly one living pet must be there.
        PetMark back = Assert.Single(Around<PetMark>(target.transform.position, 3f), m => !m.GetComponent<Character>().IsDead());
        Assert.Equal(("Grim", p.GetPlayerName()), (back.BossName, back.Owner));
        // The tamed name given at spawn survives death and return.
        Assert.Equal("Rex", back.GetComponent<ZNetView>().GetZDO().GetString(ZDOVars.s_tamedName));
    }

    // A pet's pulses debuff untamed creatures in range and heal or buff the player.
    [Fact]
    public void PetAurasDebuffNearbyEnemiesAndHealThePlayer()
    {
        // Short pulse intervals let both auras fire within the 25-second loop.
        Set(CorvettePlugin.PetDebuffInterval, 5f);
        Set(CorvettePlugin.PetBuffInterval, 1f);
        Player p = Fresh();
        m_made.Add(Pets.SpawnPet("Troll", "Grim", p.GetPlayerName(), false, null, Spot + Vector3.right * 3f, Color.white));
        Character boar = Place("Boar", Spot + Vector3.right * 6f).GetComponent<Character>();
        boar.SetMaxHealth(10000f);
        boar.SetHealth(10000f);
        p.SetHealth(5f);
        bool debuffed = false;
        // Stops at the first second in which the boar lost health or carries any status effect.
        for (int s = 0; s < 25 && !debuffed; s++)
        {
            Frame.Step(1f);
            debuffed = boar.GetHealth() < 10000f || boar.GetSEMan().m_statusEffects.Count > 0;
        }
        Assert.True(debuffed);
        Assert.True(p.GetHealth() > 5f);
        // The pet's elemental effects must not land on its own player.
        Assert.Empty(p.GetSEMan().m_statusEffects.Where(se => se.name is "Frost" or "Lightning" or "Burning" or "Poison"));
    }

    // Issue 12 item 8: the altar shows an egg's time left in whole hours, beyond a day too.
    [Fact]
    public void AltarShowsTheHatchTimeInHoursBeyondADay()
    {
        Set(CorvettePlugin.HatchHours, 30f);
        Fresh();
        Container altar = Place(CorvettePlugin.ChaosAltarName, Spot + Vector3.forward * -4f).GetComponent<Container>();
        altar.GetInventory().AddItem(Pets.MakeItem(CorvettePlugin.ChaosEggName, new Dictionary<string, string>
            { [Pets.EggPrefabKey] = "Troll", [Pets.EggNameKey] = "Grim", [Pets.EggWorldKey] = "0" }));
        // 30 hours show as 30:00:00 rather than rolling over into days.
        Assert.Contains("Grim: 30:00:00", altar.GetHoverText());
    }

    // The host's player near the start temple gets one chaos altar placed beside it, once per world.
    [Fact]
    public void ChaosAltarIsPlacedOnceAtTheStartTemple()
    {
        Player p = Fresh();
        Assert.True(ZoneSystem.instance.GetLocationIcon("StartTemple", out Vector3 temple));
        p.transform.position = temple;
        Frame.Run(12, 1f);
        Frame.Run(12, 1f);
        p.transform.position = Spot;
        // The global key records the seeding, and exactly one altar stands within 20 m of the
        // temple.
        Assert.True(ZoneSystem.instance.GetGlobalKey("oblefen_altar_seeded"));
        Assert.Single(Around<ChaosAltar>(temple, 20f));
    }

    // Job 38: the console commands send one pirate longship, or an invasion of several, with a full crew, into deep water
    // around the player; on land there is no water for them.
    [Theory]
    [InlineData("corvette_pirates", 0f, 1)]
    [InlineData("corvette_invasion", 0f, 2)]
    [InlineData("corvette_pirates", 35f, 0)]
    public void ConsoleCommandsSendPirateLongshipsIntoDeepWater(string command, float ground, int ships)
    {
        // Two invasion ships match the expected count in the invasion row.
        Set(CorvettePlugin.InvasionShips, 2);
        Height(ground);
        Player p = Fresh();
        Console.instance.TryRunCommand(command);
        Frame.Run(150);
        PirateShip[] pirates = Around<PirateShip>(Spot, 400f);
        Assert.Equal(ships, pirates.Length);
        foreach (PirateShip ship in pirates)
        {
            Assert.True(PirateShip.IsPirate(ship.GetComponent<Ship>()));
            Assert.True(ship.CrewReady);
            // Each ship must carry five living crew.
            Assert.Equal(5, ship.Crew.Count(c => c && !c.IsDead()));
        }
        // No ships means the plain no-water text was shown; otherwise the localized key for the
        // command that ran.
        Assert.True(ships == 0 ? Shown == "No deep water nearby"
            : Said(command == "corvette_invasion" ? "$oblefen_sea_invasion" : "$oblefen_sea_pirates"));
    }

    // Its own crew cannot wreck a pirate longship while players can; once the crew is dead it is a plain longship.
    [Fact]
    public void PirateShipTakesNoHarmFromItsCrewAndTurnsPlainWhenTheCrewFalls()
    {
        Height(0f);
        Player p = Fresh();
        Console.instance.TryRunCommand("corvette_pirates");
        Frame.Run(150);
        PirateShip pirate = Assert.Single(Around<PirateShip>(Spot, 400f));
        WearNTear hull = pirate.GetComponent<WearNTear>();
        // The first hit comes from the ship's own crew and must leave the hull untouched; the
        // second, from the player, must lower it.
        foreach (Character attacker in new Character[] { pirate.Crew[0], p })
        {
            var hit = new HitData { m_damage = { m_blunt = 10f } };
            hit.SetAttacker(attacker);
            float before = hull.GetHealth();
            hull.Damage(hit);
            Assert.Equal(attacker == p, hull.GetHealth() < before);
        }
        // ToArray snapshots the crew, so killing them while iterating does not change the
        // sequence.
        foreach (Character c in pirate.Crew.ToArray()) c.Damage(new HitData { m_damage = { m_blunt = 100000f } });
        Ship ship = pirate.GetComponent<Ship>();
        Frame.Run(2);
        Assert.False(PirateShip.IsPirate(ship));
        // Besides the check returning false, the PirateShip component itself must be removed.
        Assert.False(ship.GetComponent<PirateShip>());
    }

    // Sailing near the coast, the ship's owner is attacked by a pack of sea drakes.
    [Fact]
    public void SeaDrakesAttackAShipSailingNearTheCoast()
    {
        // Chance 1 makes an attack certain, and the count 3 is checked below.
        Set(CorvettePlugin.DragonChance, 1f);
        Set(CorvettePlugin.DragonCount, 3);
        Height(35f);
        Player p = Fresh();
        Ship ship = Place("VikingShip", Spot + Vector3.up * 30f).GetComponent<Ship>();
        // The player is moved to the helm's attach point before taking the controls.
        p.transform.position = ship.m_shipControlls.m_attachPoint.position;
        ((Interactable)ship.m_shipControlls).Interact(p, false, false);
        Assert.Equal(ship, p.GetControlledShip());
        Character[] drakes = new Character[0];
        // Waits up to 400 seconds and stops at the first second any drake appears within 100 m.
        for (int s = 0; s < 400 && drakes.Length == 0; s++)
        {
            Frame.Step(1f);
            drakes = Around<Character>(ship.transform.position, 100f).Where(c => c.name.StartsWith(SeaDrake.PrefabName)).ToArray();
        }
        Assert.Equal(3, drakes.Length);
        Assert.All(drakes, d => Assert.Equal(CorvettePlugin.DragonLevel.Value, d.GetLevel()));
        Assert.True(Said("$oblefen_sea_dragons"));
        // A drake attack must not also bring pirate ships.
        Assert.Empty(Around<PirateShip>(ship.transform.position, 400f));
    }
}
