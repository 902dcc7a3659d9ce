using Jotunn.Managers;
using UnityEngine.UI;

namespace Corvette.Tests;

// The bounty board, quests, boss quests and boss powers, and the enchanting table (jobs 34-36).
public class QuestTests : IDisposable
{
    public QuestTests() => Host.Boot();

    private static readonly Vector3 Spot = new Vector3(7000f, 0f, 0f);
    private readonly List<GameObject> m_made = new List<GameObject>();
    private readonly List<Action> m_undo = new List<Action>();

    public void Dispose()
    {
        QuestGui.Close();
        EnchantGui.Close();
        DestroyAll(m_made);
        foreach (Action undo in m_undo) undo();
        foreach (Character c in Character.GetAllCharacters().ToArray())
            if (c && !c.IsPlayer() && Vector3.Distance(c.transform.position, Spot) < 600f) Object.DestroyImmediate(c.gameObject);
        foreach (ItemDrop d in Object.FindObjectsOfType<ItemDrop>())
            if (!d.transform.parent && Vector3.Distance(d.transform.position, Spot) < 600f) Object.DestroyImmediate(d.gameObject);
        NoControls(Host.Player);
    }

    // The local player at the spot, bare, with no quests, holding an iron sword.
    private static Player Fresh(params Quest[] quests)
    {
        Player p = Host.Boot();
        Bare(p);
        p.m_customData.Remove(Quests.DataKey);
        p.m_customData.Remove("oblefen_quests_done");
        p.transform.position = Spot;
        p.transform.rotation = Quaternion.identity;
        EnsureHud();
        p.UseItem(p.GetInventory(), p.GetInventory().AddItem("SwordIron", 1, 1, 0, 0L, ""), true);
        p.SetHealth(p.GetMaxHealth());
        Quests.Save(p, quests.ToList());
        return p;
    }

    private void Set<T>(ConfigEntry<T> entry, T value) => Shared.Set(m_undo, entry, value);

    private GameObject Place(string prefab, Vector3 pos) => Shared.Place(m_made, prefab, pos);

    private Character Spawn(string prefab, Vector3 pos, float health = 0f)
    {
        Character c = Place(prefab, pos).GetComponent<Character>();
        if (health > 0f) { c.SetMaxHealth(health); c.SetHealth(health); }
        return c;
    }

    // After a frame, presses the first shown button with this label on an open panel.
    private static void Click(string token)
    {
        Frame.Step();
        string label = L(token);
        Button b = GUIManager.CustomGUIFront.GetComponentsInChildren<Button>().First(x => x.GetComponentInChildren<Text>().text == label);
        b.onClick.Invoke();
    }

    private static int Count(Player p, string prefab) => p.GetInventory().CountItems(Quests.ItemToken(prefab));
    private static Quest Mine(Player p, string id) => Quests.Load(p).First(q => q.Id == id);

    private static Quest Q(string id, QuestKind kind, string target, int amount, bool accepted = true, int progress = 0) =>
        new Quest { Id = id, Kind = kind, Stars = 1, Target = target, Amount = amount, Accepted = accepted, Progress = progress, Reward = "Coins:40;Resin:5" };

    // Job 34: at the board the player accepts a gather quest, brings the wood and turns it in for its reward.
    [Fact]
    public void BoardQuestIsAcceptedTurnedInAndPaid()
    {
        Player p = Fresh(Q("t7gather", QuestKind.Gather, "Wood", 20, accepted: false));
        BountyBoard board = Place(CorvettePlugin.BoardPrefabName, Spot + new Vector3(0f, 0f, 2f)).GetComponent<BountyBoard>();
        Assert.True(board.Interact(p, false, false));
        Assert.True(QuestGui.IsOpen);
        Assert.Equal(Quests.Count, Quests.Load(p).Count);
        Click("$oblefen_quest_accept");
        Assert.True(Mine(p, "t7gather").Accepted);

        p.GetInventory().AddItem("Wood", 20, 1, 0, 0L, "");
        board.Interact(p, false, false);
        Click("$oblefen_quest_complete");
        Assert.Equal(0, Count(p, "Wood"));
        Assert.Equal(40, Count(p, "Coins"));
        Assert.Equal(5, Count(p, "Resin"));
        Assert.True(Quests.IsDone(p, "t7gather"));
        Assert.True(Said("$oblefen_quest_reward"));
    }

    // Job 35 and issue 12 item 6: after leaving and joining again (a new routed-RPC instance), an accepted boss
    // quest spawns its boss at the marked spot, the kill makes it ready, and the turn-in pays tagged boss gear.
    [Fact]
    public void BossQuestAfterRejoiningSpawnsTheBossAndItsKillPaysBossGear()
    {
        ZRoutedRpc old = ZRoutedRpc.instance;
        m_undo.Add(() => ZRoutedRpc.instance = old);
        ZRoutedRpc.instance = new ZRoutedRpc();
        Set(CorvettePlugin.BossBaseDistance, 0f);
        Player p = Fresh(new Quest { Id = "t7boss", Kind = QuestKind.Boss, Stars = 5, Target = "Troll", Amount = 1, BossName = "Skarnvald" });
        Frame.Step();
        BountyBoard board = Place(CorvettePlugin.BoardPrefabName, Spot + new Vector3(0f, 0f, 2f)).GetComponent<BountyBoard>();
        board.Interact(p, false, false);
        Click("$oblefen_quest_accept");
        Quest q = Mine(p, "t7boss");
        Assert.True(q.Accepted);
        Assert.True(Vector3.Distance(q.Point, Spot) < 2000f);

        p.transform.position = q.Point - Vector3.forward;
        Frame.Run(100);
        Character boss = Character.GetAllCharacters().FirstOrDefault(c => c.GetComponent<BossMark>()?.QuestId == "t7boss");
        Assert.NotNull(boss);
        Assert.True(boss.IsBoss());
        Assert.Contains("Skarnvald", boss.m_name);
        m_made.Add(boss.gameObject);
        for (int i = 0; i < 5 && !boss.IsDead(); i++) Swing(p);
        Assert.True(boss.IsDead());
        Assert.Equal(1, Mine(p, "t7boss").Progress);

        board.Interact(p, false, false);
        Click("$oblefen_quest_complete");
        Assert.True(Quests.IsDone(p, "t7boss"));
        Assert.Contains(p.GetInventory().GetAllItems(), i => Pets.Get(i, "oblefen_boss") == "Skarnvald" && i.m_shared.m_name.StartsWith("$oblefen_boss_gear"));
    }

    // Issue 18 item 1: a quest boss's kill makes its boss quest ready and does not count for a hunt of its kind.
    [Fact]
    public void QuestBossKillCountsForItsBossQuestAlone()
    {
        Player p = Fresh(Q("t7fenring", QuestKind.Hunt, "Fenring", 3),
            new Quest { Id = "t7fboss", Kind = QuestKind.Boss, Stars = 1, Target = "Fenring", Amount = 1, BossName = "Ulfr", Accepted = true });
        Character boss = Spawn("Fenring", Spot + Vector3.forward, 10f);
        BossMark.Apply(boss.gameObject, "Ulfr", "t7fboss");
        Swing(p);
        Assert.True(boss.IsDead());
        Assert.Equal((0, 1), (Mine(p, "t7fenring").Progress, Mine(p, "t7fboss").Progress));
    }

    // Kills, builds, reaching a spot and holding it advance only the accepted quests they match.
    [Fact]
    public void AcceptedQuestsAdvanceByKillsBuildsExploringAndHolding()
    {
        Vector3 far = Spot + new Vector3(0f, 0f, 300f), hold = Spot + new Vector3(0f, 0f, -300f);
        Player p = Fresh(Q("t7hunt", QuestKind.Hunt, "Boar", 2), Q("t7idle", QuestKind.Hunt, "Boar", 2, accepted: false),
            Q("t7build", QuestKind.Build, "wood_floor", 1), new Quest { Id = "t7far", Kind = QuestKind.Explore, Stars = 1, Amount = 1, Point = far, Accepted = true },
            new Quest { Id = "t7hold", Kind = QuestKind.Hold, Stars = 1, Amount = 300, Point = hold, Accepted = true });
        Spawn("Boar", Spot + Vector3.forward);
        Swing(p);
        Spawn("Boar", Spot + Vector3.right * 3f).Damage(new HitData { m_damage = { m_blunt = 100f } });
        Assert.Equal(1, Mine(p, "t7hunt").Progress);
        Assert.Equal(0, Mine(p, "t7idle").Progress);

        Place("wood_floor", Spot + Vector3.forward * -3f).GetComponent<Piece>().SetCreator(p.GetPlayerID());
        Assert.True(Quests.CanComplete(Mine(p, "t7build"), p));

        p.transform.position = far + new Vector3(20f, 50f, 0f);
        Frame.Run(110);
        Assert.True(Quests.CanComplete(Mine(p, "t7far"), p));

        p.transform.position = hold;
        Frame.Run(110);
        Assert.InRange(Mine(p, "t7hold").Progress, 1, 3);
        Assert.True(Character.GetAllCharacters().Count(c => !c.IsPlayer() && Vector3.Distance(c.transform.position, hold) < 45f) >= 2);
    }

    // A turn-in needs an accepted quest that reached its amount, takes gathered items only when it pays, pays once;
    // abandoning keeps the quest but clears its progress.
    [Fact]
    public void TurnInNeedsAReadyAcceptedQuestAndPaysOnce()
    {
        Player p = Fresh(Q("t7open", QuestKind.Hunt, "Boar", 5, accepted: false, progress: 5), Q("t7wood", QuestKind.Gather, "Wood", 20),
            Q("t7ready", QuestKind.Hunt, "Boar", 5, progress: 5), Q("t7left", QuestKind.Hunt, "Boar", 5, progress: 3));
        p.GetInventory().AddItem("Wood", 10, 1, 0, 0L, "");
        Assert.False(Quests.Complete(p, Mine(p, "t7open")));
        Assert.False(Quests.Complete(p, Mine(p, "t7wood")));
        Assert.Equal(10, Count(p, "Wood"));
        Assert.True(Quests.Complete(p, Mine(p, "t7ready")));
        Assert.False(Quests.Complete(p, Mine(p, "t7ready")));
        Assert.Equal(40, Count(p, "Coins"));

        Quests.Abandon(p, Mine(p, "t7left"));
        Quest left = Mine(p, "t7left");
        Assert.False(left.Accepted);
        Assert.Equal(0, left.Progress);
    }

    // A shared quest shows on the board once, as an unaccepted copy naming its sharer; claiming it gives the player a
    // fresh copy, and a quest already finished cannot be claimed again.
    [Fact]
    public void SharedQuestIsOnTheBoardOnceAndCanBeClaimedOnce()
    {
        Player p = Fresh(Q("t7share", QuestKind.Hunt, "Boar", 5, progress: 3));
        BountyBoard board = Place(CorvettePlugin.BoardPrefabName, Spot + new Vector3(0f, 0f, 2f)).GetComponent<BountyBoard>();
        board.Interact(p, false, false);
        Click("$oblefen_quest_share");
        Click("$oblefen_quest_share");
        Quest shared = Assert.Single(board.Shared());
        Assert.Equal(p.GetPlayerName(), shared.SharedBy);
        Assert.False(shared.Accepted);
        Assert.Equal(0, shared.Progress);

        Quests.Save(p, new List<Quest>());
        board.Interact(p, false, false);
        Click("$oblefen_quest_accept");
        Quest mine = Mine(p, "t7share");
        Assert.True(mine.Accepted);
        Assert.Equal(0, mine.Progress);
        Assert.Equal(p.GetPlayerName(), mine.SharedBy);

        Quests.Save(p, new List<Quest>());
        p.m_customData["oblefen_quests_done"] = "t7share";
        Quests.Accept(p, shared);
        Assert.DoesNotContain(Quests.Load(p), q => q.Id == "t7share");
        Assert.True(Said("$oblefen_quest_already"));
    }

    // Saved quest lines round-trip, older shorter lines load with defaults and a reward that stays the same across
    // loads, and broken lines are skipped.
    [Fact]
    public void SavedQuestsLoadOldLinesAndSkipBrokenOnes()
    {
        var q = new Quest { Id = "t7save", Kind = QuestKind.Hold, Stars = 3, Target = "", Amount = 540, Progress = 12, Point = new Vector3(1.5f, 2f, -3f),
            Accepted = true, SharedBy = "A|B", BossName = "", Reward = "Coins:80", Notified = true };
        Quest back = Quest.Parse(q.Serialize());
        Assert.Equal((q.Id, q.Kind, q.Stars, q.Amount, q.Progress, q.Point, q.Accepted, q.Reward, q.Notified),
            (back.Id, back.Kind, back.Stars, back.Amount, back.Progress, back.Point, back.Accepted, back.Reward, back.Notified));
        Assert.Equal("A B", back.SharedBy);

        Player p = Fresh();
        string raw = string.Join("\n", q.Serialize(), "t7old|0|2|Boar|8|3|0.0|0.0|0.0|1|0|", "t7short|0|2|Boar|8", "t7bad|x|2|Boar|8|3|0|0|0|1|0|");
        p.m_customData[Quests.DataKey] = raw;
        List<Quest> list = Quests.Load(p);
        Assert.Equal(new[] { "t7save", "t7old" }, list.Select(x => x.Id));
        Quest old = list[1];
        Assert.Equal((8, 3, true, "", false), (old.Amount, old.Progress, old.Accepted, old.BossName, old.Notified));
        Assert.False(string.IsNullOrEmpty(old.Reward));
        p.m_customData[Quests.DataKey] = new string(raw.AsSpan());
        Assert.Equal(old.Reward, Quests.Load(p)[1].Reward);
    }

    // Generated quests take their amount from their tier's table, a loaded target and a reward; at the boss chance
    // they are five-star boss hunts; a refresh keeps accepted quests, drops finished ones and fills the list.
    [Fact]
    public void GeneratedQuestsFollowTheirTierTablesAndTheBossChance()
    {
        Set(CorvettePlugin.BossChance, 0f);
        var amounts = new Dictionary<QuestKind, int[]> { [QuestKind.Hunt] = new[] { 5, 8, 10, 12 }, [QuestKind.Gather] = new[] { 20, 30, 40, 50 },
            [QuestKind.Build] = new[] { 6, 8, 10, 12 }, [QuestKind.Explore] = new[] { 1, 1, 1, 1 }, [QuestKind.Hold] = new[] { 300, 420, 540, 600 } };
        var rng = new System.Random(7);
        for (int n = 0; n < 300; n++)
        {
            Quest q = Quests.Generate(rng, Spot);
            if (q == null) continue;
            Assert.InRange(q.Stars, 1, 4);
            Assert.Equal(amounts[q.Kind][q.Stars - 1], q.Amount);
            if (q.Kind is QuestKind.Explore or QuestKind.Hold) Assert.True(Vector3.Distance(q.Point, Spot) > 150f);
            else Assert.NotNull(PrefabManager.Instance.GetPrefab(q.Target));
            Assert.False(string.IsNullOrEmpty(q.Reward));
        }
        Set(CorvettePlugin.BossChance, 100f);
        Quest boss = Quests.Generate(rng, Spot);
        Assert.Equal((QuestKind.Boss, 5, 1, ""), (boss.Kind, boss.Stars, boss.Amount, boss.Reward));
        Assert.Contains(boss.Target, BossQuests.Pool);
        Assert.False(string.IsNullOrEmpty(boss.BossName));

        Set(CorvettePlugin.BossChance, 0f);
        Quest done = Q("t7done", QuestKind.Hunt, "Boar", 5);
        done.Done = true;
        Player p = Fresh(Q("t7kept", QuestKind.Hunt, "Boar", 5), Q("t7gone", QuestKind.Hunt, "Boar", 5, accepted: false), done);
        List<Quest> list = Quests.Ensure(p, true);
        Assert.Equal(Quests.Count, list.Count);
        Assert.Contains(list, x => x.Id == "t7kept");
        Assert.DoesNotContain(list, x => x.Id is "t7gone" or "t7done");
    }

    // A reward rolls one die at one and two stars, two at three and three from four on, each a loaded item with a count.
    [Theory]
    [InlineData(1, 1)]
    [InlineData(2, 1)]
    [InlineData(3, 2)]
    [InlineData(4, 3)]
    [InlineData(5, 3)]
    public void RewardDiceFollowTheStars(int stars, int dice)
    {
        Host.Boot();
        for (int seed = 0; seed < 40; seed++)
        {
            string[] parts = Quests.RollReward(new System.Random(seed), stars).Split(';');
            Assert.Equal(dice, parts.Length);
            foreach (string[] kv in parts.Select(x => x.Split(':')))
            {
                Assert.NotNull(PrefabManager.Instance.GetPrefab(kv[0]));
                Assert.True(int.Parse(kv[1]) > 0);
            }
        }
    }

    // Job 36: at the enchanting table the player selects a sword and enchants it with both scrolls; the sword then
    // deals its stat bonus and names its effect.
    [Fact]
    public void EnchantingTableEnchantsTheSelectedSword()
    {
        Set(CorvettePlugin.EnchantBaseChance, 95);
        Player p = Fresh();
        ItemDrop.ItemData sword = p.GetCurrentWeapon();
        p.GetInventory().AddItem(CorvettePlugin.ScrollStatName, 10, 1, 0, 0L, "");
        p.GetInventory().AddItem(CorvettePlugin.ScrollEffectName, 10, 1, 0, 0L, "");
        Assert.True(Place(CorvettePlugin.EnchantPrefabName, Spot + Vector3.forward * 2f).GetComponent<EnchantTable>().Interact(p, false, false));
        Assert.True(EnchantGui.IsOpen);
        Click("$oblefen_ench_select");
        int tries = 0;
        while (Enchant.Effect(sword) == null && tries++ < 10) Click("$oblefen_ench_do");
        Assert.Equal(10 - tries, Count(p, CorvettePlugin.ScrollStatName));
        int pct = Enchant.StatPercent(sword);
        Assert.InRange(pct, 10, 25);
        Assert.Equal(50f * (1f + pct / 100f), sword.GetDamage().m_slash, 3);
        Assert.Contains("+" + pct + "%", ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f));
    }

    // The success chance is the base plus 5, 10 and 20 per rough, fine and perfect stone, capped at 95.
    [Theory]
    [InlineData(20, 2, 0, 1, 50)]
    [InlineData(0, 0, 3, 0, 30)]
    [InlineData(90, 1, 1, 0, 95)]
    public void EnchantChanceAddsStonesUpTo95(int chance, int rough, int fine, int perfect, int expected)
    {
        Host.Boot();
        Set(CorvettePlugin.EnchantBaseChance, chance);
        Assert.Equal(expected, Enchant.Chance(rough, fine, perfect));
    }

    // Without both scrolls or the chosen stones nothing is spent and the item stays as it was.
    [Theory]
    [InlineData(0, 1, 2, 1, "$oblefen_ench_need_scrolls")]
    [InlineData(1, 0, 2, 1, "$oblefen_ench_need_scrolls")]
    [InlineData(1, 1, 1, 2, "$oblefen_ench_need_stones")]
    public void EnchantWithoutScrollsOrStonesSpendsNothing(int stat, int effect, int have, int use, string message)
    {
        Player p = Fresh();
        foreach ((string name, int n) in new[] { (CorvettePlugin.ScrollStatName, stat), (CorvettePlugin.ScrollEffectName, effect), (CorvettePlugin.StoneNames[0], have) })
            if (n > 0) p.GetInventory().AddItem(name, n, 1, 0, 0L, "");
        Assert.Equal(message, Enchant.Attempt(p, p.GetCurrentWeapon(), use, 0, 0));
        Assert.Equal((stat, effect, have), (Count(p, CorvettePlugin.ScrollStatName), Count(p, CorvettePlugin.ScrollEffectName), Count(p, CorvettePlugin.StoneNames[0])));
        Assert.Equal(0, Enchant.StatPercent(p.GetCurrentWeapon()));
    }

    // An enchant stat raises a weapon's damage, a shield's block power and other gear's armour, and nothing else.
    [Theory]
    [InlineData("SwordIron")]
    [InlineData("ArmorIronChest")]
    [InlineData("ShieldBanded")]
    public void EnchantStatRaisesOnlyTheStatOfItsSlot(string prefab)
    {
        Player p = Fresh();
        ItemDrop.ItemData it = p.GetInventory().AddItem(prefab, 1, 1, 0, 0L, "");
        ItemDrop.ItemData.SharedData sh = it.m_shared;
        (float armor, float block) = (sh.m_armor, sh.m_blockPower);
        m_undo.Add(() => (sh.m_armor, sh.m_blockPower) = (armor, block));
        (sh.m_armor, sh.m_blockPower) = (10f, 10f);
        float dmg = it.GetDamage().GetTotalDamage();
        it.m_customData[Enchant.StatKey] = "20";
        ItemDrop.ItemData.ItemType type = sh.m_itemType;
        Assert.Equal(Enchant.IsWeapon(it) ? dmg * 1.2f : dmg, it.GetDamage().GetTotalDamage(), 3);
        Assert.Equal(type == ItemDrop.ItemData.ItemType.Chest ? 12f : 10f, it.GetArmor(1, 0f), 3);
        Assert.Equal(type == ItemDrop.ItemData.ItemType.Shield ? 12f : 10f, it.GetBaseBlockPower(1), 3);
    }

    // An enchanted weapon adds its effect to the player's blows; enchanted worn armour strikes back at an attacker.
    [Theory]
    [InlineData("Burning", false, 65f)]
    [InlineData("Frost", false, 50f)]
    [InlineData("Poison", true, 6f)]
    public void EnchantedGearAddsItsEffectToHits(string effect, bool worn, float lost)
    {
        Set(CorvettePlugin.EnchantEffectChance, 100f);
        Player p = Fresh();
        Character boar = Spawn("Boar", Spot + Vector3.forward, 10000f);
        if (worn)
        {
            ItemDrop.ItemData chest = p.GetInventory().AddItem("ArmorIronChest", 1, 1, 0, 0L, "");
            chest.m_customData[Enchant.EffectKey] = effect;
            p.EquipItem(chest);
            var hit = new HitData { m_damage = { m_blunt = 20f } };
            hit.SetAttacker(boar);
            p.Damage(hit);
        }
        else
        {
            p.GetCurrentWeapon().m_customData[Enchant.EffectKey] = effect;
            Swing(p);
        }
        Assert.Equal(lost, 10000f - boar.GetHealth(), 3);
        Assert.Equal(effect == "Frost", boar.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFrost));
    }

    // Only boss gear can be dismantled, into one to three effect scrolls.
    [Fact]
    public void OnlyBossGearDismantlesIntoEffectScrolls()
    {
        Player p = Fresh();
        ItemDrop.ItemData sword = p.GetCurrentWeapon();
        Assert.Equal("$oblefen_ench_not_boss", Enchant.Dismantle(p, sword));
        Assert.Contains(sword, p.GetInventory().GetAllItems());

        ItemDrop.ItemData boss = p.GetInventory().AddItem(CorvettePlugin.SuperWeapons.First(), 1, 1, 0, 0L, "");
        p.EquipItem(boss);
        Enchant.Dismantle(p, boss);
        Assert.DoesNotContain(boss, p.GetInventory().GetAllItems());
        Assert.InRange(Count(p, CorvettePlugin.ScrollEffectName), 1, 3);
    }

    // Job 35's boss power: a live world-boss soul core embeds that boss's power into the selected gear, which keeps
    // it on the player while worn; without a live world-boss core nothing happens.
    [Fact]
    public void WorldBossCoreEmbedsItsPowerIntoWornGear()
    {
        Set(CorvettePlugin.BossPowerChance, 100);
        Player p = Fresh();
        ItemDrop.ItemData sword = p.GetCurrentWeapon();
        var core = new Dictionary<string, string> { ["oblefen_core_prefab"] = "Eikthyr", ["oblefen_core_world"] = "1", ["oblefen_core_dead"] = "1" };
        p.GetInventory().AddItem(Pets.MakeItem(CorvettePlugin.SoulCoreName, core));
        Assert.True(Place(CorvettePlugin.EnchantPrefabName, Spot + Vector3.forward * 2f).GetComponent<EnchantTable>().Interact(p, false, false));
        Click("$oblefen_ench_select");
        Click("$oblefen_power_embed");
        Assert.Null(Pets.Get(sword, BossPowerEmbed.Key));

        core["oblefen_core_dead"] = "0";
        p.GetInventory().AddItem(Pets.MakeItem(CorvettePlugin.SoulCoreName, core));
        Click("$oblefen_power_embed");
        Assert.Equal("Eikthyr", Pets.Get(sword, BossPowerEmbed.Key));
        Assert.Equal(1, p.GetInventory().GetAllItems().Count(Pets.IsCore));
        Frame.Run(110);
        Assert.True(p.GetSEMan().HaveStatusEffect("OBLEFEN_Power_Eikthyr".GetStableHashCode()));
    }
}
