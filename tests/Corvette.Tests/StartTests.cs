using System.IO;
using System.Text;
using System.Threading;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;

namespace Corvette.Tests;

// Jobs 1-6 of jobs.md (start and infrastructure); world region x = 1000.
public class StartTests
{
    private static readonly ManualLogSource Log = new ManualLogSource("t1");
    private static string WatchdogLog => Path.Combine(Paths.BepInExRootPath, "Corvette-watchdog.log");

    // Job 1: the loader's Awake binds the config, applies the patches, starts the watchdog and
    // subscribes CreatePrefabs (which only runs if nothing before it threw).
    [Fact]
    public void PluginStartsAndRegistersItsContent()
    {
        Player player = Host.Boot();
        Assert.NotNull(player);
        Assert.NotNull(ZNetScene.instance.GetPrefab(CorvettePlugin.ShipPrefabName));
        string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, CorvettePlugin.ModGuid + ".cfg"));
        Assert.Contains("[General]", cfg);
        Assert.Contains("FriendlyFireProtection = ", cfg);
        Assert.True(Harmony.HasAnyPatches(CorvettePlugin.ModGuid));
        Assert.Contains("watchdog started", ReadShared(WatchdogLog));
    }

    // Job 2: every Safe step of CreatePrefabs leaves its content in the game.
    [Fact]
    public void EveryRegistrationStepLeavesItsContentInTheGame()
    {
        Host.Boot();
        string[] prefabs =
        {
            CorvettePlugin.ShellPrefabName, CorvettePlugin.CanisterPrefabName, CorvettePlugin.ShipPrefabName,
            CorvettePlugin.ZeppelinPrefabName, CorvettePlugin.VtolPrefabName, CorvettePlugin.DreadnoughtPrefabName,
            CorvettePlugin.StormravenPrefabName, CorvettePlugin.FishNetPrefabName, CorvettePlugin.MooringPrefabName,
            CorvettePlugin.CannonPrefabName, CorvettePlugin.CannonCartPrefabName, CorvettePlugin.SwivelPrefabName,
            CorvettePlugin.SwivelCartPrefabName, CorvettePlugin.SwivelHandName, CorvettePlugin.JumpPackName,
            CorvettePlugin.BoardPrefabName, "OBLEFEN_Boss_SwordIron_Burning", CorvettePlugin.EnchantPrefabName,
            CorvettePlugin.ChaosAltarName, CorvettePlugin.AstartesHelmetName, CorvettePlugin.CustodesSpearName,
            "OBLEFEN_Paint_ultramarines", EarthStaff.ItemName, "OBLEFEN_Bolter", "OBLEFEN_Gungnir", "OBLEFEN_TarRefinery",
            "OBLEFEN_UniversalHammer", "OBLEFEN_Thermite", "OBLEFEN_ChainSword", "OBLEFEN_SeaDrake"
        };
        Assert.DoesNotContain(prefabs, n => ZNetScene.instance.GetPrefab(n) == null);
        string[] effects = { "OBLEFEN_CustodesShield", "OBLEFEN_ShipShield", "OBLEFEN_AstartesShield" };
        Assert.DoesNotContain(effects, n => ObjectDB.instance.GetStatusEffect(n.GetStableHashCode()) == null);
        Assert.True(global::Console.Commands.ContainsKey("corvette_pirates"));
        Assert.Equal(100f * CorvettePlugin.StakesHealthMultiplier.Value,
            ZNetScene.instance.GetPrefab("piece_dvergr_sharpstakes").GetComponent<WearNTear>().m_health);
    }

    // Job 3 / issue 3: a main thread held inside a traced mod callback (the fish net's Update,
    // stuck writing its idle log line) is reported with its last crumb and the open callback.
    [Fact]
    public void FrozenMainThreadIsReportedWithItsLastCrumbAndOpenCallback()
    {
        Host.Boot();
        const string report = "last crumb: fishnet; inside: Corvette.FishNet.Update";
        GameObject net = Place(CorvettePlugin.FishNetPrefabName, new Vector3(1000f, 0f, 160f));
        TextWriter console = System.Console.Out;
        bool debugLog = CorvettePlugin.FishNetDebugLog.Value;
        try
        {
            CorvettePlugin.FishNetDebugLog.Value = true;
            System.Console.SetOut(new StallingWriter("Fish net idle", report));
            Frame.Run(12, 0.5f);
        }
        finally
        {
            System.Console.SetOut(console);
            CorvettePlugin.FishNetDebugLog.Value = debugLog;
            Object.DestroyImmediate(net);
        }
        Assert.Contains("main thread frozen for", ReadShared(WatchdogLog));
        Assert.Contains(report, ReadShared(WatchdogLog));
    }

    // Job 4: at start GfxJobs turned on both keys in the host's boot.config and kept the original.
    [Fact]
    public void StartTurnsOnGraphicsJobsInBootConfig()
    {
        Host.Boot();
        string path = Path.Combine(Application.dataPath, "boot.config");
        Assert.Equal(new[] { "gfx-enable-gfx-jobs=1", "gfx-enable-native-gfx-jobs=1" }, File.ReadAllLines(path));
        Assert.Equal("gfx-enable-gfx-jobs=0\n", File.ReadAllText(path + ".corvette.bak"));
    }

    // Issue 3: keys are set in place (never listed twice) and the backup is made once only.
    [Fact]
    public void GfxJobsSetsEachKeyOnceAndKeepsTheFirstBackup()
    {
        Host.Boot();
        InDataFolder(path =>
        {
            const string original = "wait-for-native-debugger=0\ngfx-enable-gfx-jobs=0\n";
            File.WriteAllText(path, original);
            GfxJobs.Apply(Log);
            File.WriteAllText(path, File.ReadAllText(path).Replace("gfx-enable-native-gfx-jobs=1", "gfx-enable-native-gfx-jobs=0"));
            GfxJobs.Apply(Log);
            GfxJobs.Apply(Log);
            Assert.Equal(new[] { "wait-for-native-debugger=0", "gfx-enable-gfx-jobs=1", "gfx-enable-native-gfx-jobs=1" }, File.ReadAllLines(path));
            Assert.Equal(original, File.ReadAllText(path + ".corvette.bak"));
        });
    }

    // Issue 3: with the setting off the file is left alone; a missing file is logged, not thrown.
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void GfxJobsLeavesBootConfigAloneWhenOffOrMissing(bool enabled, bool fileExists)
    {
        Host.Boot();
        bool was = CorvettePlugin.GfxJobsEnabled.Value;
        try
        {
            CorvettePlugin.GfxJobsEnabled.Value = enabled;
            InDataFolder(path =>
            {
                if (fileExists) File.WriteAllText(path, "gfx-enable-gfx-jobs=0\n");
                GfxJobs.Apply(Log);
                Assert.Equal(fileExists, File.Exists(path));
                if (fileExists) Assert.Equal("gfx-enable-gfx-jobs=0\n", File.ReadAllText(path));
                Assert.False(File.Exists(path + ".corvette.bak"));
            });
        }
        finally
        {
            CorvettePlugin.GfxJobsEnabled.Value = was;
        }
    }

    // Job 5: the player reads the mod's names in English, or in Chinese once the settings choose it;
    // the two Chinese tables carry every English key, and keep the "$1" a template's caller fills in.
    [Fact]
    public void ModTextsShowInTheChosenLanguageAndEveryTableHasEveryKey()
    {
        Host.Boot();
        Piece corvette = ZNetScene.instance.GetPrefab(CorvettePlugin.ShipPrefabName).GetComponent<Piece>();
        Assert.Equal(CorvettePlugin.ModName, L(corvette.m_name));
        try
        {
            Localization.instance.SetLanguage("Chinese");
            Assert.Equal("轻型护卫舰", L(corvette.m_name));
        }
        finally
        {
            Localization.instance.SetLanguage("English");
        }
        CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
        var english = localization.GetTranslations("English");
        foreach (string language in new[] { "Chinese_Trad", "Chinese" })
        {
            var table = localization.GetTranslations(language);
            Assert.Equal(english.Keys.OrderBy(k => k), table.Keys.OrderBy(k => k));
            Assert.All(english.Where(p => p.Value.Contains("$1")), p => Assert.Contains("$1", table[p.Key]));
        }
    }

    // Job 6: when the world's zones come up (vanilla-locations event) the ore targets are logged.
    [Fact]
    public void ZonesComingUpLogTheOreTargets()
    {
        Host.Boot();
        ZoneSystem zones = ZoneSystem.instance;
        TextWriter console = System.Console.Out;
        StringWriter log = new StringWriter();
        GameObject world = new GameObject("t1_zones");
        try
        {
            System.Console.SetOut(log);
            world.AddComponent<ZoneSystem>();
        }
        finally
        {
            System.Console.SetOut(console);
            Object.DestroyImmediate(world);
            ZoneSystem.instance = zones;
        }
        string line = log.ToString().Split('\n').Single(l => l.Contains("Mining charge ore targets ("));
        Assert.Contains("MineRock_Tin, mudpile2, rock4_copper, silvervein", line);
        Assert.DoesNotContain("Boar", line);
    }

    private static void InDataFolder(Action<string> test)
    {
        string dataPath = Application.dataPath;
        string folder = Path.Combine(Path.GetTempPath(), "t1-gfx-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            Application.dataPath = folder;
            test(Path.Combine(folder, "boot.config"));
        }
        finally
        {
            Application.dataPath = dataPath;
            Directory.Delete(folder, true);
        }
    }

    // The watchdog appends from its own thread, so the log is read without locking it.
    private static string ReadShared(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    // A console that hangs on the first line containing trigger until the watchdog log shows
    // expected (at most 10 s), as a slow write inside a callback would.
    private sealed class StallingWriter(string trigger, string expected) : TextWriter
    {
        private bool m_stalled;

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value) { }

        public override void WriteLine(string value)
        {
            if (m_stalled || value == null || !value.Contains(trigger)) return;
            m_stalled = true;
            for (int waited = 0; waited < 10000 && !ReadShared(WatchdogLog).Contains(expected); waited += 100) Thread.Sleep(100);
        }
    }
}
