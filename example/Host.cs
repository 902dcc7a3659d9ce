// The example host: does the mod loader's and the game's part of starting the mod, and no more.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Corvette.Example;

public static class Host
{
    /// <summary>
    /// The local player of the running game, null until Boot.
    /// </summary>
    public static Player Player { get; private set; }

    /// <summary>
    /// Loads the plugin as the mod loader does and starts a game with a local player, once per
    /// process; later calls return the same player. The loader's and the game's folders lie under
    /// folder, by default a new folder under the system's temp folder.
    /// </summary>
    public static Player Boot(string folder = null)
    {
        if (Player != null) return Player;
        folder ??= Path.Combine(Path.GetTempPath(), "corvette-" + Guid.NewGuid().ToString("N"));
        Paths.SetRoot(Path.Combine(folder, "BepInEx"));
        Application.dataPath = Path.Combine(folder, "Game_Data");
        Directory.CreateDirectory(Application.dataPath);
        string bootConfig = Path.Combine(Application.dataPath, "boot.config");
        if (!File.Exists(bootConfig)) File.WriteAllText(bootConfig, "gfx-enable-gfx-jobs=0\n");

        // The mod loader: one manager object carrying the plugins, whose Awake runs as they are added.
        GameObject manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        Chainloader.Load<Jotunn.Main>(manager);
        Chainloader.Load<CorvettePlugin>(manager);

        // The game: its network, scene and item database (the vanilla-prefabs event), the zones
        // (the vanilla-locations event), the messages the player reads, then a local player in the world.
        GameObject game = new GameObject("_GameMain");
        game.AddComponent<MessageHud>();
        game.AddComponent<ZNet>();
        game.AddComponent<ZNetScene>();
        game.AddComponent<ObjectDB>();
        game.AddComponent<ZoneSystem>();
        game.AddComponent<Game>();
        Player = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), Vector3.zero, Quaternion.identity).GetComponent<Player>();
        Player.m_localPlayer = Player;
        Frame.Run(2);
        return Player;
    }
}
