namespace Corvette.Tests;

// The Corvette's guns and their shells, in the world region x = 2000. The Staff of Fracturing the
// shells copy (100 blunt) is given a true aim, so every shell that strikes is seen.
public class ShipGunTests : IDisposable
{
    private static readonly Vector3 Sea = new Vector3(2000f, 30f, 0f);
    private const float Hale = 1000000f;
    private const float ShellHit = 180f;   // 100 damage, DirectHitBlunt 50 % and DirectHitPierce 30 %
    private readonly List<Action> m_undo = new List<Action>();
    private readonly Player m_player;

    public ShipGunTests()
    {
        m_player = Host.Boot();
        Set(CorvettePlugin.SeaThreatsEnabled, false);   // no pirates sailing in on the player aboard
        Free(m_player);
        m_player.transform.position = Sea + new Vector3(-40f, 0f, 0f);
        ItemDrop.ItemData.SharedData staff = ZNetScene.instance.GetPrefab("StaffClusterbomb").GetComponent<ItemDrop>().m_itemData.m_shared;
        float accuracy = staff.m_attack.m_projectileAccuracy;
        m_undo.Add(() => staff.m_attack.m_projectileAccuracy = accuracy);
        staff.m_attack.m_projectileAccuracy = 0f;
    }

    public void Dispose()
    {
        Free(m_player);
        Frame.Run(15);   // the helm camera sees the player off the helm
        Undo(m_undo);
        foreach (CorvetteShell shell in Object.FindObjectsOfType<CorvetteShell>()) Object.DestroyImmediate(shell.gameObject);
        Input.SetKey(KeyCode.G, false);
        Frame.Step();
    }

    private void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);
    private GameObject Track(GameObject go) => Shared.Track(m_undo, go);

    private GameObject Spawn(string prefab, Vector3 at) => Track(Place(prefab, at));

    private Ship PlaceShip() => Spawn(CorvettePlugin.ShipPrefabName, Sea).GetComponent<Ship>();

    private void TakeHelm(Ship ship) => Shared.TakeHelm(m_player, ship);

    // Sits the player in the captain's chair; the ship counts those seated aboard.
    private void SitCaptain(Ship ship)
    {
        Chair chair = ship.transform.Find("CaptainSeat").GetComponent<Chair>();
        m_player.transform.position = chair.m_attachPoint.position;
        chair.Interact(m_player, false, false);
        ship.m_players.Add(m_player);
    }

    // A greydwarf at the starboard broadside's muzzle height, the given bearing (degrees from the
    // beam toward the bow) and distance from the forward starboard gun.
    private Character Foe(Ship ship, float bearing, float distance)
    {
        float a = bearing * Mathf.Deg2Rad;
        Vector3 centre = ship.transform.TransformPoint(new Vector3(2.4f + distance * Mathf.Cos(a), 3.5f, 3f + distance * Mathf.Sin(a)));
        Character foe = Spawn("Greydwarf", centre + Vector3.down).GetComponent<Character>();
        foe.SetMaxHealth(Hale);
        foe.SetHealth(Hale);
        return foe;
    }

    private static void RunUntil(Func<bool> done, int frames)
    {
        for (int i = 0; i < frames && !done(); i++) Frame.Step();
    }

    [Fact]
    public void GunsAtTheHelmFireOnACreatureInRangeAndTheShellStrikesIt()
    {
        Ship ship = PlaceShip();
        TakeHelm(ship);
        Character foe = Foe(ship, 0f, 50f);
        RunUntil(() => foe.GetHealth() < Hale, 150);
        Assert.Equal(ShellHit, foe.m_lastHit.GetTotalDamage(), 1);
        Assert.True(foe.IsStaggering());
    }

    // Whether any gun opens fire within three seconds.
    private static bool Fires()
    {
        RunUntil(() => Object.FindObjectsOfType<CorvetteShell>().Length > 0, 150);
        return Object.FindObjectsOfType<CorvetteShell>().Length > 0;
    }

    [Theory]
    [InlineData(30f, 50f, 100f, true)]
    [InlineData(50f, 50f, 100f, false)]   // past the broadside arc and outside the bow chaser's
    [InlineData(0f, 110f, 100f, false)]   // beyond ShipMaxRange
    [InlineData(0f, 60f, 40f, false)]     // tracked, but beyond ShipFireRange
    public void GunsFireOnlyInsideTheirArcAndFireRange(float bearing, float distance, float fireRange, bool fires)
    {
        Set(CorvettePlugin.ShipFireRange, fireRange);
        Ship ship = PlaceShip();
        TakeHelm(ship);
        Foe(ship, bearing, distance);
        Assert.Equal(fires, Fires());
    }

    [Fact]
    public void BigGunsFireCanisterInsideCanisterRange()
    {
        Set(CorvettePlugin.SwivelRange, 5f);   // the swivel fires canister at any range: keep it out
        Ship ship = PlaceShip();
        TakeHelm(ship);
        Foe(ship, 0f, 20f);
        Assert.True(Fires());
        CorvetteShell[] fired = Object.FindObjectsOfType<CorvetteShell>();
        Assert.All(fired, shot => Assert.True(shot.Canister));
        Assert.Equal(0, fired.Length % CorvettePlugin.CanisterPellets.Value);
    }

    [Theory]
    [InlineData(5f, 0, 0f, 4, 4)]     // one shot a gun in every five seconds
    [InlineData(1f, 2, 10f, 4, 4)]    // two quick shots, then the burst pause
    public void EachGunKeepsItsCooldownAndBurstPause(float cooldown, int burst, float burstCooldown, int least, int most)
    {
        Set(CorvettePlugin.Cooldown, cooldown);
        Set(CorvettePlugin.BurstSize, burst);
        Set(CorvettePlugin.BurstCooldown, burstCooldown);
        Ship ship = PlaceShip();
        TakeHelm(ship);
        Foe(ship, 0f, 50f);   // both starboard guns bear
        HashSet<CorvetteShell> shots = new HashSet<CorvetteShell>();
        for (int i = 0; i < 400; i++)
        {
            Frame.Step();
            shots.UnionWith(Object.FindObjectsOfType<CorvetteShell>());
        }
        Assert.InRange(shots.Count, least, most);
    }

    [Theory]
    [InlineData("captain", true, true)]
    [InlineData("deck", true, false)]
    [InlineData("deck", false, true)]
    public void GunsNeedTheCaptainsSeatOrHelmUnlessCrewIsOff(string post, bool requireCrew, bool fires)
    {
        Set(CorvettePlugin.RequireCrew, requireCrew);
        Ship ship = PlaceShip();
        if (post == "captain") SitCaptain(ship);
        else m_player.transform.position = ship.transform.TransformPoint(new Vector3(0f, 2f, 0f));
        Foe(ship, 0f, 50f);
        Assert.Equal(fires, Fires());
    }

    [Fact]
    public void GAtTheHelmSwitchesTheGunsOffAndOn()
    {
        MessageHud hud = MessageHud.instance ? MessageHud.instance : Track(new GameObject("MessageHud")).AddComponent<MessageHud>();
        hud.m_lastMessage = "";
        Ship ship = PlaceShip();
        TakeHelm(ship);
        Press(KeyCode.G);
        Assert.Equal(L("$oblefen_guns_off"), hud.m_lastMessage);
        Foe(ship, 0f, 50f);
        Assert.False(Fires());
        Press(KeyCode.G);
        Assert.Equal(L("$oblefen_guns_on"), hud.m_lastMessage);
        Assert.True(Fires());
    }
}
