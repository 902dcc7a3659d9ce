using TMPro;
using UnityEngine.UI;

namespace Corvette.Tests;

// Jobs 19-22: land cannons, swivel guns and eitr ammo, ballista reload, cannon shots felling trees.
public class LandGunTests : IDisposable
{
    public LandGunTests() => Host.Boot();

    private static readonly Vector3 Origin = new Vector3(4000f, 0f, 0f);
    private const string RangeKey = "oblefen_cannon_range";
    private readonly List<GameObject> m_made = new List<GameObject>();
    private readonly List<Action> m_undo = new List<Action>();

    public void Dispose()
    {
        foreach (Component c in Object.FindObjectsOfType<Projectile>().Cast<Component>().Concat(Object.FindObjectsOfType<Aoe>()))
            if ((c.transform.position - Origin).magnitude < 1000f) Object.DestroyImmediate(c.gameObject);
        DestroyAll(m_made);
        Undo(m_undo);
    }

    private void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);

    // The player at the given offset from this file's region, carrying nothing.
    private static Player Ready(Vector3 offset)
    {
        Player p = Host.Boot();
        foreach (ItemDrop.ItemData item in p.GetInventory().GetAllItems().ToArray()) p.UnequipItem(item);
        p.GetInventory().RemoveAll();
        p.transform.position = Origin + offset;
        return p;
    }

    private GameObject Place(string prefab, Vector3 offset, float yaw = 0f) =>
        Keep(Shared.Place(prefab, Origin + offset, Quaternion.Euler(0f, yaw, 0f)));

    private GameObject Keep(GameObject go)
    {
        m_made.Add(go);
        return go;
    }

    // The cannons' shell spread comes from the Staff of Fracturing: a true aim, so every shell strikes.
    private void TrueAim()
    {
        Attack attack = ObjectDB.instance.GetItemPrefab("StaffClusterbomb").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack;
        float accuracy = attack.m_projectileAccuracy;
        m_undo.Add(() => attack.m_projectileAccuracy = accuracy);
        attack.m_projectileAccuracy = 0f;
    }

    private static CorvetteShell[] Shells(GameObject gun) => Object.FindObjectsOfType<CorvetteShell>().Where(s => s.Ship == gun.transform).ToArray();

    // Every shell and pellet the gun fires over the frames (a shell may strike and vanish before the end).
    private static HashSet<CorvetteShell> Fired(GameObject gun, int frames)
    {
        HashSet<CorvetteShell> seen = new HashSet<CorvetteShell>();
        for (int i = 0; i < frames; i++)
        {
            Frame.Step(0.02f);
            seen.UnionWith(Shells(gun));
        }
        return seen;
    }

    private static string Hover(GameObject cannon) => cannon.GetComponent<CannonDurability>().GetHoverText();

    // Job 19: a placed field cannon engages a hostile in range, and the shot shows in its durability.
    [Fact]
    public void FieldCannonShootsAHostileAndCountsTheShot()
    {
        Ready(new Vector3(-3f, 0f, -3f));
        TrueAim();
        GameObject cannon = Place(CorvettePlugin.CannonPrefabName, Vector3.zero);
        Character foe = Place("Greydwarf", new Vector3(0f, 0f, 40f)).GetComponent<Character>();
        Frame.Run(100, 0.02f);
        Assert.True(foe.IsDead());
        Assert.Contains("Shots left: 9999 / 10000", Hover(cannon));
    }

    // Use steps the range forward, alt+Use back, both wrapping; a stored value off the steps restarts at the first.
    [Theory]
    [InlineData(-1f, false, 119)]
    [InlineData(-1f, true, 70)]
    [InlineData(1f, false, 35)]
    [InlineData(0.25f, true, 140)]
    [InlineData(0.3f, false, 70)]
    public void RangeSelectorStepsThroughTheRanges(float stored, bool alt, int metres)
    {
        Player p = Ready(new Vector3(-3f, 0f, -3f));
        GameObject cannon = Place(CorvettePlugin.CannonPrefabName, Vector3.zero);
        if (stored > 0f) cannon.GetComponent<ZNetView>().GetZDO().Set(RangeKey, stored);
        Assert.True(cannon.GetComponent<CannonDurability>().Interact(p, false, alt));
        Assert.Contains("Bombardment range: " + metres + " m", Hover(cannon));
    }

    // The selected range bounds what the cannon engages.
    [Theory]
    [InlineData(0.5f, 60f, true)]
    [InlineData(0.5f, 80f, false)]
    public void SelectedRangeBoundsWhatTheCannonEngages(float fraction, float distance, bool fires)
    {
        Ready(new Vector3(-3f, 0f, -3f));
        GameObject cannon = Place(CorvettePlugin.CannonPrefabName, Vector3.zero);
        cannon.GetComponent<ZNetView>().GetZDO().Set(RangeKey, fraction);
        Place("Greydwarf", new Vector3(0f, 0f, distance));
        Assert.Equal(fires, Fired(cannon, 60).Count > 0);
    }

    // Wear: health falls linearly to 10% at the shot limit, never restores damage, and a limit of 0 never wears.
    [Theory]
    [InlineData(10, 5, 1f, 0.55f, true)]
    [InlineData(10, 10, 1f, 0.1f, false)]
    [InlineData(10, 5, 0.3f, 0.3f, true)]
    [InlineData(0, 5, 1f, 1f, true)]
    public void ShotsWearTheCannonDown(int maxShots, int shots, float health, float expected, bool canFire)
    {
        Ready(new Vector3(-3f, 0f, -3f));
        Set(CorvettePlugin.MaxShots, maxShots);
        GameObject cannon = Place(CorvettePlugin.CannonPrefabName, Vector3.zero);
        WearNTear wear = cannon.GetComponent<WearNTear>();
        cannon.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_health, wear.m_health * health);
        CannonDurability durability = cannon.GetComponent<CannonDurability>();
        for (int i = 0; i < shots; i++) durability.AddShot();
        Assert.Equal(expected, wear.GetHealthPercentage(), 3);
        Assert.Equal(canFire, durability.CanFire());
    }

    // A worn-out cannon holds fire and says so until the hammer repairs it.
    [Fact]
    public void WornOutCannonHoldsFireUntilRepaired()
    {
        Player p = Ready(new Vector3(-3f, 0f, -3f));
        Set(CorvettePlugin.MaxShots, 1);
        Set(CorvettePlugin.Cooldown, 0.5f);
        GameObject cannon = Place(CorvettePlugin.CannonPrefabName, Vector3.zero);
        SpawnSturdy(m_made, "Greydwarf", Origin + new Vector3(0f, 0f, 40f));   // still there for the repaired cannon when the first shell strikes
        HashSet<CorvetteShell> worn = Fired(cannon, 150);
        Assert.Single(worn);
        Assert.Contains("Worn out - repair with the hammer", Hover(cannon));
        p.SetHover(cannon);
        p.Repair(null, cannon.GetComponent<Piece>());
        Assert.Single(Fired(cannon, 100).Except(worn));
    }

    // The cannon cart fires only parked, with a player within crew range.
    [Theory]
    [InlineData(3f, 0f, true)]
    [InlineData(8f, 0f, false)]
    [InlineData(3f, 2f, false)]
    public void CannonCartFiresOnlyParkedWithCrewNear(float crew, float speed, bool fires)
    {
        Ready(new Vector3(0f, 0f, crew));
        GameObject cart = Place(CorvettePlugin.CannonCartPrefabName, Vector3.zero);
        cart.GetComponent<Rigidbody>().linearVelocity = new Vector3(0f, 0f, speed);
        Place("Greydwarf", new Vector3(0f, 0f, -40f));
        Assert.Equal(fires, Fired(cart, 60).Count > 0);
    }

    // The game's HUD and message line, which the mod's ammo counter and messages land on.
    private void Gui()
    {
        Hud hud = Keep(new GameObject("Hud")).AddComponent<Hud>();
        hud.m_rootObject = Keep(new GameObject("HudRoot", typeof(RectTransform)));
        hud.m_hoverName = Keep(new GameObject("HoverName", typeof(RectTransform))).AddComponent<TextMeshProUGUI>();
        hud.m_crosshair = Keep(new GameObject("Crosshair", typeof(RectTransform))).AddComponent<Image>();
        Keep(new GameObject("MessageHud")).AddComponent<MessageHud>();
    }

    private static ItemDrop.ItemData HandSwivel(Player p, int eitr)
    {
        ItemDrop.ItemData gun = p.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(CorvettePlugin.SwivelHandName), 1);
        p.EquipItem(gun);
        if (eitr > 0) p.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Eitr"), eitr);
        return gun;
    }

    private static void PullTrigger(Player p) => p.SetControls(Vector3.zero, true, false, false, false, false, false, false, false, false, false);

    private static string AmmoLine() => Hud.instance.m_rootObject.transform.Find("OBLEFEN_AmmoHud").GetComponent<TextMeshProUGUI>().text;

    // Job 20: the hand swivel turns one eitr into shots, fires its pellets, and the HUD counts what is left.
    [Fact]
    public void HandSwivelLoadsEitrAndTheHudCountsShots()
    {
        Player p = Ready(Vector3.zero);
        Gui();
        ItemDrop.ItemData gun = HandSwivel(p, 1);
        PullTrigger(p);
        Assert.Equal(CorvettePlugin.SwivelHandPellets.Value, Object.FindObjectsOfType<Projectile>().Count(x => x.m_weapon == gun));
        Frame.Run(15, 0.02f);
        Assert.Equal(0, p.GetInventory().CountItems("$item_eitr"));
        Assert.Contains("Ammo 29 / 30</color>", AmmoLine());
    }

    // Stored shots are spent before eitr; a dry gun without eitr refuses and says why; the HUD colours the count.
    [Theory]
    [InlineData(1, 1, true, 1, "#ffffff>Ammo 0 / 30")]
    [InlineData(0, 2, true, 1, "#ffd27a>Ammo 29 / 30")]
    [InlineData(0, 0, false, 0, "#ff6a6a>Ammo 0 / 30")]
    public void SwivelSpendsStoredShotsThenEitr(int stored, int eitr, bool fires, int eitrLeft, string hud)
    {
        Player p = Ready(Vector3.zero);
        Gui();
        ItemDrop.ItemData gun = HandSwivel(p, eitr);
        gun.m_customData["oblefen_shots"] = stored.ToString();
        Frame.Run(60, 0.02f);   // the no-eitr message repeats at most once a second
        PullTrigger(p);
        Assert.Equal(fires, Object.FindObjectsOfType<Projectile>().Any(x => x.m_weapon == gun));
        Frame.Run(15, 0.02f);
        Assert.Equal(eitrLeft, p.GetInventory().CountItems("$item_eitr"));
        Assert.Contains(hud, AmmoLine());
        if (!fires) Assert.Equal(L("$msg_donthaveany $item_eitr"), Shown);
    }

    // A mounted swivel gun needs no eitr and fires canister pellets even beyond the canister range.
    [Fact]
    public void SwivelGunFiresCanisterBeyondCanisterRange()
    {
        Ready(new Vector3(-3f, 0f, -3f));
        GameObject swivel = Place(CorvettePlugin.SwivelPrefabName, Vector3.zero);
        Place("Greydwarf", new Vector3(0f, 0f, 40f));
        HashSet<CorvetteShell> pellets = Fired(swivel, 60);
        Assert.True(pellets.Count >= CorvettePlugin.SwivelPellets.Value);
        Assert.All(pellets, s => Assert.True(s.Canister));
    }

    private (Turret, Container) Ballista(float chestDistance, string bolt, int count)
    {
        Turret turret = Place("piece_turret", Vector3.zero).GetComponent<Turret>();
        Container chest = Place("piece_chest_wood", new Vector3(chestDistance, 0f, 0f)).GetComponent<Container>();
        chest.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(bolt), count);
        return (turret, chest);
    }

    // Job 21: an empty ballista refills from a chest beside it.
    [Fact]
    public void BallistaRefillsFromANearbyChest()
    {
        Ready(new Vector3(-3f, 0f, -3f));
        (Turret turret, Container chest) = Ballista(5f, "TurretBolt", 30);
        Frame.Run(5, 0.02f);
        Assert.Equal(30, turret.GetAmmo());
        Assert.Equal("TurretBolt", turret.GetAmmoType());
        Assert.Empty(chest.GetInventory().GetAllItems());
    }

    // Range, the loaded type, the allowed list, the magazine size and the switch bound the refill.
    [Theory]
    [InlineData(true, 15f, 0, "TurretBolt", 0)]
    [InlineData(true, 5f, 5, "TurretBolt", 5)]
    [InlineData(true, 5f, 5, "TurretBoltWood", 40)]
    [InlineData(true, 5f, 0, "BoltIron", 0)]
    [InlineData(false, 5f, 0, "TurretBolt", 0)]
    public void BallistaRefillRules(bool on, float chestDistance, int loadedWood, string chestBolt, int ammo)
    {
        Ready(new Vector3(-3f, 0f, -3f));
        Set(CorvettePlugin.BallistaAutoReload, on);
        (Turret turret, _) = Ballista(chestDistance, chestBolt, 50);
        if (loadedWood > 0)
        {
            turret.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_ammo, loadedWood);
            turret.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_ammoType, "TurretBoltWood");
        }
        Frame.Run(5, 0.02f);
        Assert.Equal(ammo, turret.GetAmmo());
    }

    private GameObject Tree(Vector3 offset, float health)
    {
        GameObject tree = Keep(new GameObject("Tree"));
        tree.transform.position = Origin + offset;
        tree.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 1f);
        tree.AddComponent<TreeBase>().m_health = health;
        return tree;
    }

    // Job 22: a cannon shell that meets a tree fells it with the chop its blast adds.
    [Fact]
    public void CannonShellFellsATreeInItsPath()
    {
        Ready(new Vector3(-3f, 0f, -3f));
        TrueAim();
        GameObject cannon = Place(CorvettePlugin.CannonPrefabName, Vector3.zero);
        Place("Greydwarf", new Vector3(0f, 0f, 40f));
        for (int i = 0; i < 100 && Shells(cannon).Length == 0; i++) Frame.Step(0.02f);
        GameObject tree = Tree(new Vector3(0f, 1f, 20f), 75f);
        Frame.Run(30, 0.02f);
        Assert.True(tree == null);
    }

    // Chop goes only on hits from cannon shells and their blasts, on trees, logs and tree-type destructibles,
    // as the configured share of the damage, never on top of chop the hit already has; trees and logs take
    // chop alone.
    [Theory]
    [InlineData("shell", "tree", 100f, 0f, 40f)]
    [InlineData("plain", "tree", 100f, 0f, 0f)]
    [InlineData("shell", "tree", 0f, 0f, 0f)]
    [InlineData("shell", "tree", 100f, 10f, 10f)]
    [InlineData("shell", "log", 50f, 0f, 20f)]
    [InlineData("shell", "bush", 100f, 0f, 80f)]
    [InlineData("shell", "rock", 100f, 0f, 40f)]
    [InlineData("blast", "tree", 100f, 0f, 40f)]
    public void CannonHitsAddChopToTrees(string source, string target, float percent, float chop, float loss)
    {
        Ready(new Vector3(-3f, 0f, -3f));
        Set(CorvettePlugin.TreeDamage, percent);
        GameObject struck = Keep(new GameObject(target));
        struck.transform.position = Origin + new Vector3(0f, 1f, source == "blast" ? 12f : 10f);
        struck.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 1f);
        System.Func<float> health;
        if (target == "tree") { TreeBase t = struck.AddComponent<TreeBase>(); t.m_health = 1000f; health = () => t.m_health; }
        else if (target == "log") { TreeLog t = struck.AddComponent<TreeLog>(); t.m_health = 1000f; health = () => t.m_health; }
        else
        {
            Destructible d = struck.AddComponent<Destructible>();
            d.m_health = 1000f;
            d.m_destructibleType = target == "bush" ? DestructibleType.Tree : DestructibleType.Default;
            health = () => d.m_health;
        }
        // The guns' shell, whose blast goes off where it strikes, or a bare projectile with none.
        GameObject shot = Keep(source == "blast" ? Object.Instantiate(ZNetScene.instance.GetPrefab(CorvettePlugin.ShellPrefabName)) : new GameObject("Shot"));
        shot.transform.position = Origin + new Vector3(0f, 1f, 5f);
        Projectile projectile = source == "blast" ? shot.GetComponent<Projectile>() : shot.AddComponent<Projectile>();
        if (source != "plain") shot.AddComponent<CorvetteShell>();
        if (source == "blast")
        {
            // The shell strikes a wall before the tree; its blast reaches the tree.
            GameObject wall = Keep(new GameObject("Wall"));
            wall.transform.position = Origin + new Vector3(0f, 1f, 10f);
            wall.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 1f);
        }
        HitData hit = new HitData();
        hit.m_damage.m_blunt = 40f;
        hit.m_damage.m_chop = chop;
        projectile.Setup(null, new Vector3(0f, 0f, 20f), 0f, hit, null, null);
        Frame.Run(40, 0.02f);
        Assert.Equal(loss, 1000f - health());
    }
}
