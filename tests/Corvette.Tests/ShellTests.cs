namespace Corvette.Tests;

// Issue 4: the cannon shell (CorvetteShell) and friendly-fire protection (job 7); region x = 1000.
public class ShellTests
{
    public ShellTests() => Host.Boot();

    private static readonly Vector3 Gun = new Vector3(1000f, 0.5f, 200f);
    private static readonly Vector3 Target = new Vector3(1000f, 0f, 210f);

    // A cannon shell's direct hit adds the configured share of its total as blunt and pierce,
    // knocks back and staggers; canister pellets and vehicle shells (total 0) hit plain. The
    // gunner is credited with the shot's skill either way.
    [Theory]
    [InlineData(false, 200f, 50f, 20f)]
    [InlineData(true, 200f, 0f, 0f)]
    [InlineData(false, 0f, 0f, 0f)]
    public void DirectHitAddsTheConfiguredBluntPierceAndKnockback(bool canister, float baseDamage, float blunt, float pierce)
    {
        Player player = Ready();
        Character boar = Place("Boar", Target).GetComponent<Character>();
        boar.SetMaxHealth(10000f);
        boar.SetHealth(10000f);
        float skill = player.GetSkillLevel(Skills.SkillType.ElementalMagic);
        try
        {
            Restoring(() =>
            {
                CorvettePlugin.DirectHitBlunt.Value = 25f;
                CorvettePlugin.DirectHitPierce.Value = 10f;
                CorvettePlugin.DirectHitKnockback.Value = 300f;
                CorvettePlugin.DirectHitStagger.Value = true;
                Fire(new GameObject("t1_gun").transform, player, 200f, baseDamage, canister);
            }, CorvettePlugin.DirectHitBlunt, CorvettePlugin.DirectHitPierce, CorvettePlugin.DirectHitKnockback, CorvettePlugin.DirectHitStagger);
            Assert.Equal(10000f - 200f - blunt - pierce, boar.GetHealth(), 3);
            Assert.Equal(blunt, boar.m_lastHit.m_damage.m_blunt, 3);
            Assert.Equal(200f + pierce, boar.m_lastHit.m_damage.m_pierce, 3);
            Assert.Equal(blunt > 0f ? 300f : 10f, boar.m_lastHit.m_pushForce);
            Assert.Equal(blunt > 0f, boar.IsStaggering());
            Assert.Equal(skill + 1f, player.GetSkillLevel(Skills.SkillType.ElementalMagic));
        }
        finally
        {
            Object.DestroyImmediate(boar.gameObject);
        }
    }

    // NeverHitPlayers spares players; the firing hull is never hit; other ships only with
    // HitShips; pirate ships always.
    [Theory]
    [InlineData("player", true, true, false)]
    [InlineData("player", false, true, true)]
    [InlineData("own ship", true, true, false)]
    [InlineData("other ship", true, false, false)]
    [InlineData("other ship", true, true, true)]
    [InlineData("pirate ship", true, false, true)]
    public void ShellSparesOrHitsWhatTheSettingsSay(string target, bool neverHitPlayers, bool hitShips, bool hit)
    {
        Player player = Ready();
        GameObject ship = target == "player" ? null : Place("VikingShip", Target);
        if (ship == null) player.transform.position = Target;
        if (target == "pirate ship") PirateShip.SetFlag(ship, true);
        Func<float> health = ship != null ? ship.GetComponent<WearNTear>().GetHealth : player.GetHealth;
        float before = health();
        try
        {
            Restoring(() =>
            {
                CorvettePlugin.CannonsNeverHitPlayers.Value = neverHitPlayers;
                CorvettePlugin.CannonsHitShips.Value = hitShips;
                Fire(target == "own ship" ? ship.transform : new GameObject("t1_gun").transform, null, 2f, 2f, false);
            }, CorvettePlugin.CannonsNeverHitPlayers, CorvettePlugin.CannonsHitShips);
            Assert.Equal(hit, health() < before);
        }
        finally
        {
            if (ship != null) Object.DestroyImmediate(ship);
            Ready();
        }
    }

    // Job 7: a player's rocket blast spares player-built pieces, ships and carts with
    // FriendlyFireProtection on, and hits them with it off; a piece no player built is hit anyway.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PlayersBlastSparesBuiltPiecesShipsAndCartsOnlyWithProtectionOn(bool protection)
    {
        Player player = Ready();
        Vector3 center = new Vector3(1000f, 0f, 260f);
        GameObject wall = Place("stone_wall_2x1", center + Vector3.right * 2f);
        wall.GetComponent<Piece>().SetCreator(1L);
        GameObject[] spared = { wall, Place("VikingShip", center - Vector3.right * 2f), Place("Cart", center + Vector3.forward * 2f) };
        GameObject stray = Place("wood_pole2", center - Vector3.forward * 2f);
        GameObject rocket = new GameObject("t1_rocket");
        RocketBlast blast = rocket.AddComponent<RocketBlast>();
        blast.Shooter = player;
        blast.Damage = 20f;
        try
        {
            Restoring(() =>
            {
                CorvettePlugin.FriendlyFireProtection.Value = protection;
                CorvettePlugin.StormravenRocketFireSeconds.Value = 0f;
                CorvettePlugin.StormravenRocketFragments.Value = 0;
                blast.Explode(center);
            }, CorvettePlugin.FriendlyFireProtection, CorvettePlugin.StormravenRocketFireSeconds, CorvettePlugin.StormravenRocketFragments);
            Assert.All(spared, go => Assert.Equal(!protection, go.GetComponent<WearNTear>().GetHealth() < 100f));
            Assert.True(stray.GetComponent<WearNTear>().GetHealth() < 100f);
        }
        finally
        {
            foreach (GameObject go in spared.Append(stray).Append(rocket)) Object.DestroyImmediate(go);
            for (GameObject fx; (fx = GameObject.Find("fx_sledge_hit(Clone)")) != null;) Object.DestroyImmediate(fx);
        }
    }

    // Job 7: a ballista passes over a player and a tamed wolf nearer than a wild boar with
    // FriendlyFireProtection on, and takes the nearest with it off.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BallistaPassesOverPlayersAndTamedCreaturesOnlyWithProtectionOn(bool protection)
    {
        Player player = Ready();
        Vector3 at = new Vector3(1000f, 0f, 300f);
        player.transform.position = at + Vector3.forward * 5f;
        Character wolf = Place("Wolf", at + Vector3.forward * 3f).GetComponent<Character>();
        wolf.SetTamed(true);
        Character boar = Place("Boar", at + Vector3.forward * 8f).GetComponent<Character>();
        Turret ballista = Place("piece_turret", at).GetComponent<Turret>();
        try
        {
            Restoring(() =>
            {
                CorvettePlugin.FriendlyFireProtection.Value = protection;
                Frame.Step();
            }, CorvettePlugin.FriendlyFireProtection);
            Assert.Equal(protection ? boar : wolf, ballista.m_target);
        }
        finally
        {
            foreach (Component c in new Component[] { wolf, boar, ballista }) Object.DestroyImmediate(c.gameObject);
            Ready();
        }
    }

    // Job 7: a player's arrow and blast spare a tamed wolf, a cart and a player-built wall with
    // FriendlyFireProtection on, and hurt each with it off; a monster's arrow hurts the player either way.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PlayersArrowSparesTamedCreaturesCartsAndBuiltPiecesOnlyWithProtectionOn(bool protection)
    {
        Player player = Ready();
        Vector3 at = new Vector3(1000f, 0f, 320f);
        Character wolf = Place("Wolf", at).GetComponent<Character>();
        wolf.SetTamed(true);
        GameObject wall = Place("stone_wall_2x1", at + Vector3.right * 4f);
        wall.GetComponent<Piece>().SetCreator(1L);
        GameObject[] spared = { wolf.gameObject, Place("Cart", at - Vector3.right * 4f), wall };
        Character skeleton = Place("Skeleton", at + Vector3.right * 20f).GetComponent<Character>();
        try
        {
            Restoring(() =>
            {
                CorvettePlugin.FriendlyFireProtection.Value = protection;
                foreach (GameObject go in spared) Shoot(player, go);
                // The Staff of Fracturing's shell bursts on the wolf, and its blast reaches all three.
                Shoot(player, wolf.gameObject, ObjectDB.instance.GetItemPrefab("StaffClusterbomb").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackProjectile);
                player.transform.position = at + Vector3.right * 8f;
                Shoot(skeleton, player.gameObject);
            }, CorvettePlugin.FriendlyFireProtection);
            Assert.Equal(!protection, wolf.GetHealth() < wolf.GetMaxHealth());
            Assert.All(spared.Skip(1), go => Assert.Equal(!protection, go.GetComponent<WearNTear>().GetHealth() < 100f));
            Assert.True(player.GetHealth() < player.GetMaxHealth());
        }
        finally
        {
            foreach (GameObject go in spared.Append(skeleton.gameObject)) Object.DestroyImmediate(go);
            Ready();
        }
    }

    // Shoots an arrow (or a shot of the given projectile) of 10 pierce at the target from 5 m south of it, as
    // the shooter's weapon does, and lets it fly.
    private static void Shoot(Character shooter, GameObject target, GameObject projectile = null)
    {
        Vector3 aim = target.GetComponent<Collider>().bounds.center;
        Projectile shot = projectile ? Object.Instantiate(projectile).GetComponent<Projectile>() : new GameObject("t1_arrow").AddComponent<Projectile>();
        shot.transform.position = aim - Vector3.forward * 5f;
        HitData hit = new HitData();
        hit.m_damage.m_pierce = 10f;
        shot.Setup(shooter, Vector3.forward * 50f, 10f, hit, null, null);
        Frame.Run(10);
        if (shot) Object.DestroyImmediate(shot.gameObject);
    }

    private static Player Ready()
    {
        Player player = Host.Boot();
        foreach (ItemDrop.ItemData item in new[] { player.m_rightItem, player.m_leftItem, player.m_chestItem, player.m_legItem, player.m_helmetItem, player.m_shoulderItem, player.m_utilityItem })
            player.UnequipItem(item);
        foreach (StatusEffect se in player.GetSEMan().m_statusEffects.ToList()) player.GetSEMan().RemoveStatusEffect(se.NameHash(), true);
        player.transform.position = new Vector3(1000f, 0f, 150f);
        player.SetHealth(player.GetMaxHealth());
        return player;
    }

    // Fires one shell or pellet from Gun at Target as CorvetteGuns does, and lets it fly; the shell's blast is
    // taken off, so only its own strike is seen.
    private static void Fire(Transform hull, Player gunner, float damage, float baseDamage, bool canister)
    {
        Vector3 dir = (Target + Vector3.up * 0.5f - Gun).normalized;
        GameObject prefab = ZNetScene.instance.GetPrefab(canister ? CorvettePlugin.CanisterPrefabName : CorvettePlugin.ShellPrefabName);
        GameObject go = Object.Instantiate(prefab, Gun, Quaternion.LookRotation(dir));
        go.GetComponent<Projectile>().m_spawnOnHit = null;
        CorvetteShell shell = go.AddComponent<CorvetteShell>();
        shell.Ship = hull;
        shell.Gunner = gunner;
        shell.BaseDamage = baseDamage;
        shell.Skill = Skills.SkillType.ElementalMagic;
        shell.Canister = canister;
        HitData volley = new HitData { m_pushForce = 10f, m_skill = shell.Skill };
        volley.m_damage.m_pierce = damage;
        go.GetComponent<Projectile>().Setup(gunner, dir * 50f, 40f, volley, null, null);
        Frame.Run(20);
        if (go) Object.DestroyImmediate(go);
        if (hull && hull.name == "t1_gun") Object.DestroyImmediate(hull.gameObject);
    }

    private static void Restoring(Action test, params ConfigEntryBase[] entries)
    {
        object[] values = entries.Select(e => e.BoxedValue).ToArray();
        try
        {
            test();
        }
        finally
        {
            for (int i = 0; i < entries.Length; i++) entries[i].BoxedValue = values[i];
        }
    }
}
