using System.IO;
using BepInEx;
using Corvette.Example;
using UnityEngine;
using Xunit;

namespace Corvette.Tests;

public class StartTests
{
    [Fact]
    public void PluginStartsAndRegistersItsContent()
    {
        Player player = Host.Boot();
        Assert.NotNull(player);
        Assert.NotNull(ZNetScene.instance.GetPrefab(CorvettePlugin.ShipPrefabName));
        Assert.True(File.Exists(Path.Combine(Paths.ConfigPath, CorvettePlugin.ModGuid + ".cfg")));
    }
}
