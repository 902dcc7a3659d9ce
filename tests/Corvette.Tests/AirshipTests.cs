namespace Corvette.Tests;

// Airships, the mooring post and vehicle paint, played in the region x = 3000. The stand-in
// engine does not move bodies, so a ship placed aloft stays there and forces show as velocity.
public class AirshipTests : IDisposable
{
    const float X = 3000f, Sea = 30f;
    const string Zeppelin = CorvettePlugin.ZeppelinPrefabName;
    readonly Player m_player = Host.Boot();
    /// <summary>
    /// Objects made by Place; Dispose destroys them all.
    /// </summary>
    readonly List<GameObject> m_made = new List<GameObject>();
    /// <summary>
    /// Undo actions registered through Set; Dispose runs them in the order they were added.
    /// </summary>
    readonly List<Action> m_undo = new List<Action>();
    /// <summary>
    /// Holds the HUD object only when this test created it, so Dispose never destroys a HUD that
    /// already existed.
    /// </summary>
    readonly GameObject m_hud;

    public AirshipTests()
    {
        Leave();
        m_player.GetInventory().GetAllItems().Clear();
        m_player.transform.position = new Vector3(X, Sea, -40f);
        if (MessageHud.instance == null) m_hud = new GameObject("MessageHud", typeof(MessageHud));
        // Cleared so a message left over from an earlier test cannot match this test's expected
        // text.
        MessageHud.instance.m_lastMessage = "";
        Set(CorvettePlugin.SeaThreatsEnabled, false);   // no pirates coming for a player afloat
        CloseWindows();
    }

    public void Dispose()
    {
        // Input keeps its key state in static sets, so a Space still held from TakeHelmAndClimb
        // would otherwise carry into the next test.
        Input.SetKey(KeyCode.Space, false);
        Leave();
        DestroyAll(m_made);
        if (m_hud) Object.DestroyImmediate(m_hud);
        m_undo.ForEach(a => a());
    }

    void Leave() => Shared.Leave(m_player);

    void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);

    GameObject Place(string prefab, float y, float z = 0f) => Shared.Place(m_made, prefab, new Vector3(X, y, z));

    void AddItem(string name, int amount) => Give(m_player, name, amount);

    void TakeHelm(GameObject go)
    {
        ShipControlls helm = go.GetComponentInChildren<ShipControlls>();
        // Moves the player onto the helm's attach point before interacting; the assert then
        // confirms the player now controls this ship.
        m_player.transform.position = helm.m_attachPoint.position;
        helm.Interact(m_player, false, false);
        Assert.Equal(go.GetComponent<Ship>(), m_player.GetControlledShip());
    }

    // Takes the helm, then holds Jump for half a second; returns Level's first value.
    float TakeHelmAndClimb(GameObject go)
    {
        TakeHelm(go);
        // One frame runs before the baseline is read, so the level is measured after the first
        // frame at the helm and not at the moment of placement.
        Frame.Run(1);
        float start = go.GetComponent<Airship>().Level;
        Input.SetKey(KeyCode.Space, true);
        // At Frame's default step of 0.02 s, 25 frames are the half second of held Jump.
        Frame.Run(25);
        return start;
    }

    [Theory]
    [InlineData(CorvettePlugin.ZeppelinPrefabName)]
    [InlineData(CorvettePlugin.VtolPrefabName)]
    public void AirshipClimbsOnBoilerCoalWhileJumpIsHeldAtTheHelm(string prefab)
    {
        GameObject go = Place(prefab, Sea + 30f);
        AddItem("Coal", 2);
        // Interact loads one of the two coal into the boiler, which is why one coal is left in the
        // inventory at the end.
        Assert.True(go.GetComponentInChildren<AirshipBoiler>().Interact(m_player, false, false));
        Airship air = go.GetComponent<Airship>();
        float start = TakeHelmAndClimb(go);
        Assert.True(air.Level > start + 1.5f, $"level {start} -> {air.Level}");
        // The raised level is the ship's water level: buoyancy pushes the hull up.
        Assert.True(go.GetComponent<Rigidbody>().linearVelocity.y > 0f);
        // After half a second of climbing, the fuel has dropped below full but is still above 0.9.
        Assert.InRange(air.GetFuel(), 0.9f, 0.999f);
        Assert.Equal(1, m_player.GetInventory().CountItems("$item_coal"));
    }

    [Fact]
    public void WithoutCoalAnAirborneAirshipCannotClimbAndSinks()
    {
        GameObject go = Place(Zeppelin, Sea + 30f);
        Airship air = go.GetComponent<Airship>();
        float start = TakeHelmAndClimb(go);
        Assert.True(air.Level < start - 0.5f, $"level {start} -> {air.Level}");
        Assert.Equal(L("$oblefen_air_nofuel"), Shown);
    }

    [Fact]
    public void ClimbStopsAtTheMaxAltitude()
    {
        Set(CorvettePlugin.AirshipRequireFuel, false);
        Set(CorvettePlugin.AirshipMaxAltitude, 50f);
        // Placed one unit above the 50 m cap, so a climb that does not clamp would leave the level
        // above Sea + 50 = 80.
        GameObject go = Place(Zeppelin, Sea + 51f);
        TakeHelmAndClimb(go);
        Assert.Equal(Sea + 50f, go.GetComponent<Airship>().Level, 3);
    }

    [Theory]
    [InlineData(650f, "$oblefen_air_wear", 99.8f)]   // above WearAltitude 600: 0.2 % of max health a second
    [InlineData(550f, "$oblefen_air_warn", 100f)]    // above WarnAltitude 500: a warning only
    public void HighAltitudeWarnsTheCrewAndWearsTheHull(float altitude, string warning, float healthAfter)
    {
        Set(CorvettePlugin.AirshipRequireFuel, false);
        GameObject go = Place(Zeppelin, Sea + altitude);
        // Puts the player aboard, just above the ship, while 60 frames (1.2 s at 0.02 s each) run
        // with no one at the helm.
        m_player.transform.position = go.transform.position + Vector3.up;
        Frame.Run(60);
        Assert.Equal(L(warning), Shown);
        Assert.Equal(healthAfter, go.GetComponent<WearNTear>().GetHealthPercentage() * 100f, 2);
    }

    [Theory]
    [InlineData(40f, false)]   // below NoClimbHealth 50: holds its level, cannot climb
    [InlineData(20f, true)]    // below CrippledHealth 30: sinks, with a quarter of the force
    public void DamagedAirshipCannotClimb(float health, bool crippled)
    {
        Set(CorvettePlugin.AirshipRequireFuel, false);
        GameObject go = Place(Zeppelin, Sea + 130f);
        SetHealth(go, health);
        // The backward force is read before the helm is taken, because a crippled ship's force is
        // then quartered: for example, 10 becomes 2.5.
        float force = go.GetComponent<Ship>().m_backwardForce;
        float start = TakeHelmAndClimb(go);
        float level = go.GetComponent<Airship>().Level;
        if (crippled) Assert.True(level < start - 0.5f, $"level {start} -> {level}");
        else Assert.Equal(start, level, 3);
        Assert.Equal(force * (crippled ? 0.25f : 1f), go.GetComponent<Ship>().m_backwardForce, 3);
        if (!crippled) Assert.Equal(L("$oblefen_air_noclimb"), Shown);
    }

    [Theory]
    [InlineData(0f, 100f, 0.7225f)]   // on the water: WaterSpeedPenaltyPercent 15, squared
    [InlineData(30f, 20f, 0.25f)]     // crippled: CrippledSpeed 0.5, squared
    public void SteamThrustIsCutOnTheWaterAndWhenCrippled(float altitude, float health, float share)
    {
        Set(CorvettePlugin.AirshipRequireFuel, false);
        // The slow ship sits 100 units further along z, so the two ships are placed apart.
        GameObject full = Place(Zeppelin, Sea + 30f), slow = Place(Zeppelin, Sea + altitude, 100f);
        SetHealth(slow, health);
        foreach (GameObject go in new[] { full, slow })
        {
            TakeHelm(go);
            for (int i = 0; i < 3; i++)   // ahead full: three presses forward
                m_player.SetControls(Vector3.forward, false, false, false, false, false, false, false, false, false, false);
            // Leaves the helm so the next ship's helm can be taken; the assert below relies on the
            // speed setting staying in place after the player leaves.
            m_player.StopDoodadControl();
        }
        Frame.Run(5);
        // The ratio of z velocities gives the thrust share: on the water 0.85 × 0.85 = 0.7225, and
        // when crippled 0.5 × 0.5 = 0.25.
        Assert.Equal(share, slow.GetComponent<Rigidbody>().linearVelocity.z / full.GetComponent<Rigidbody>().linearVelocity.z, 2);
    }

    [Theory]
    [InlineData(0, "$msg_donthaveany $item_coal")]
    [InlineData(2, "$msg_itsfull")]   // FuelCapacity 1: the first coal fills the boiler
    public void BoilerRefusesCoalItCannotTake(int coal, string message)
    {
        Set(CorvettePlugin.AirshipFuelCapacity, 1);
        AirshipBoiler boiler = Place(Zeppelin, Sea).GetComponentInChildren<AirshipBoiler>();
        if (coal > 0) { AddItem("Coal", coal); Assert.True(boiler.Interact(m_player, false, false)); }
        Assert.False(boiler.Interact(m_player, false, false));
        Assert.Equal(L(message), Shown);
        // With no coal the count stays 0, since Math.Max(0, -1) is 0; with 2 coal only the first
        // goes in, so 1 is left.
        Assert.Equal(Math.Max(0, coal - 1), m_player.GetInventory().CountItems("$item_coal"));
    }

    [Theory]
    [InlineData(false, 100f, 30f)]   // a crash takes at most ImpactMaxDamage, 70 % of max health
    [InlineData(false, 30f, 1f)]     // and never below 1 %
    [InlineData(true, 100f, 10f)]    // a hit with an attacker keeps its full damage
    public void CrashDamageIsCapped(bool attacker, float before, float after)
    {
        GameObject go = Place(Zeppelin, Sea);
        SetHealth(go, before);
        WearNTear wear = go.GetComponent<WearNTear>();
        HitData hit = new HitData();
        // A blunt hit of 90 % of m_health. Without an attacker it is capped at 70 %: from 100 it
        // leaves 30, and from 30 it would go to -40, so health stops at 1. With an attacker the
        // full 90 applies, leaving 10.
        hit.m_damage.m_blunt = wear.m_health * 0.9f;
        if (attacker) hit.SetAttacker(m_player);
        wear.Damage(hit);
        Assert.Equal(after, wear.GetHealthPercentage() * 100f, 3);
    }

    [Theory]
    [InlineData(20f, true)]   // airborne: the rock is smashed and the hull loses RamWear, 3 %
    [InlineData(0f, false)]   // on the water: no ram
    public void AirborneAirshipRamsWhatItStrikes(float altitude, bool rams)
    {
        GameObject go = Place(Zeppelin, Sea + altitude);
        GameObject rock = Place("rock4_copper", Sea + altitude, 12f);
        Collider collider = rock.AddComponent<BoxCollider>();
        // The physics engine's call on contact, which the stand-in does not simulate.
        Collide(go.GetComponent<AirshipRam>(), collider);
        // A rock health below zero means the ram smashed it; on a hit the hull then loses 3 % and
        // drops from 100 to 97.
        Assert.Equal(rams, rock.GetComponent<MineRock5>().m_health < 0f);
        Assert.Equal(rams ? 97f : 100f, go.GetComponent<WearNTear>().GetHealthPercentage() * 100f, 3);
    }

    [Fact]
    public void MooringPostHaulsTheNearestShipInAndHoldsIt()
    {
        MooringPost post = Place(CorvettePlugin.MooringPrefabName, Sea + 1f).GetComponent<MooringPost>();
        // The ship sits 20 units along z from the post, inside its range, so a pull toward the
        // post shows as negative z velocity.
        GameObject ship = Place(CorvettePlugin.ShipPrefabName, Sea, 20f);
        m_player.transform.position = post.transform.position + Vector3.right;
        Assert.True(post.Interact(m_player, false, false));
        Frame.Run(1);
        Assert.True(ship.GetComponent<Rigidbody>().linearVelocity.z < 0f);
        Assert.Contains(L("$oblefen_mooring_pulling"), post.GetHoverText());
        // Moving the ship to z = 5, near the post, lets the next frame report it as moored.
        ship.transform.position = new Vector3(X, Sea, 5f);
        Frame.Run(1);
        Assert.Contains(L("$oblefen_mooring_moored"), post.GetHoverText());
        // A second interaction on a moored ship releases it, and the hover text returns to the
        // pull prompt.
        Assert.True(post.Interact(m_player, false, false));
        Assert.Equal(L("$oblefen_mooring_released"), Shown);
        Assert.Contains(L("$oblefen_mooring_pull"), post.GetHoverText());
    }

    [Fact]
    public void SecondPullOfTheSameShipRaisesItsImpactGuardAgain()
    {
        MooringPost post = Place(CorvettePlugin.MooringPrefabName, Sea + 1f).GetComponent<MooringPost>();
        ImpactEffect impact = Place(CorvettePlugin.ShipPrefabName, Sea, 20f).GetComponent<ImpactEffect>();
        float min = impact.m_minVelocity;
        m_player.transform.position = post.transform.position + Vector3.right;
        // Two rounds check that the impact guard of 999 is raised again on the second pull and
        // restored to the saved minimum each time the ship is released.
        for (int pull = 0; pull < 2; pull++)
        {
            post.Interact(m_player, false, false);
            Frame.Run(1);
            Assert.Equal(999f, impact.m_minVelocity);
            post.Interact(m_player, false, false);
            Assert.Equal(min, impact.m_minVelocity);
        }
    }

    [Theory]
    [InlineData(45f, 45f, "$oblefen_mooring_pull")]     // beyond Range 40: no ship to pull
    [InlineData(20f, 70f, "$oblefen_mooring_pull")]     // drifted past 1.5 x Range: the rope parts
    [InlineData(20f, 20f, "$oblefen_mooring_moored")]   // stuck for 3 s short of the post: moored
    public void PullEndsOutOfRangeOrWhenStuck(float start, float then, string state)
    {
        MooringPost post = Place(CorvettePlugin.MooringPrefabName, Sea + 1f).GetComponent<MooringPost>();
        GameObject ship = Place(CorvettePlugin.ShipPrefabName, Sea, start);
        m_player.transform.position = post.transform.position + Vector3.right;
        post.Interact(m_player, false, false);
        ship.transform.position = new Vector3(X, Sea, then);
        // 160 frames are 3.2 s, just over the 3 s a stuck ship needs to count as moored. The
        // cases: 45 is beyond the range of 40; 70 is past 1.5 × 40 = 60; a ship left at 20 stays
        // stuck.
        Frame.Run(160);
        Assert.Contains(L(state), post.GetHoverText());
    }

    [Fact]
    public void PaintCanRepaintsTheVehicleInSight()
    {
        GameObject go = Place(Zeppelin, Sea);
        // The armour paint key is removed first, so the final assert shows that painting the
        // vehicle did not write one.
        m_player.m_customData.Remove(ArmorPaint.DataKey);
        AddItem("OBLEFEN_Paint_bloodangels", 1);
        m_player.SetHover(go.GetComponentInChildren<AirshipBoiler>().gameObject);
        m_player.UseItem(null, m_player.GetInventory().GetAllItems()[0], false);
        Color paint = new Color(0.70f, 0.08f, 0.08f);
        // Plain parts take the paint; wooden ones a tint relative to the average plank colour.
        AssertTint(paint, go, "env_a");
        // Each channel is the paint divided by the average plank colour (0.36, 0.27, 0.165), then
        // times 0.55; red, for example, is 0.70 / 0.36 × 0.55 ≈ 1.069.
        AssertTint(new Color(0.70f / 0.36f * 0.55f, 0.08f / 0.27f * 0.55f, 0.08f / 0.165f * 0.55f), go, "carriage");
        Assert.Empty(m_player.GetInventory().GetAllItems());
        Assert.False(m_player.m_customData.ContainsKey(ArmorPaint.DataKey));   // the armour stays as it was
        Assert.StartsWith(L("$oblefen_paint_vehicle"), Shown);
    }

    static void AssertTint(Color want, GameObject go, string part)
    {
        // Passing true includes inactive children, and every renderer whose object has the part's
        // name must carry the tint.
        MeshRenderer[] parts = Array.FindAll(go.GetComponentsInChildren<MeshRenderer>(true), r => r.gameObject.name == part);
        Assert.NotEmpty(parts);
        foreach (MeshRenderer r in parts)
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            r.GetPropertyBlock(block);
            Color got = block.GetColor("_Color");
            // The sum of the absolute differences over the three channels must stay under 0.001;
            // alpha is not compared.
            Assert.True(Mathf.Abs(got.r - want.r) + Mathf.Abs(got.g - want.g) + Mathf.Abs(got.b - want.b) < 1e-3f, $"{part}: {got} for {want}");
        }
    }
}
