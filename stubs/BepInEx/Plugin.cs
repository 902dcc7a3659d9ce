// Stand-in for the BepInEx mod loader: the plugin base class, plugin attributes and the loader's folders.
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx;

public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    private ConfigFile m_config;
    private ManualLogSource m_logger;

    protected BaseUnityPlugin()
    {
        var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Info = new PluginInfo { Metadata = meta, Instance = this };
        if (meta != null) Chainloader.PluginInfos[meta.GUID] = Info;
    }

    public PluginInfo Info { get; }

    // Bound lazily, so the file lands under whatever root the host set before the plugin's Awake.
    public ConfigFile Config => m_config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), false);

    public ManualLogSource Logger => m_logger ??= new ManualLogSource(Info.Metadata?.Name ?? GetType().Name);
}

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
    public string DependencyGUID { get; }
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; set; }
    public BaseUnityPlugin Instance { get; set; }
}

public static class Paths
{
    static Paths() { SetRoot(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx")); }

    public static string BepInExRootPath { get; private set; }
    public static string ConfigPath { get; private set; }
    public static string PluginPath { get; private set; }

    // Stand-in only: the host names the folder that plays the loader's BepInEx folder.
    public static void SetRoot(string root)
    {
        BepInExRootPath = root;
        ConfigPath = Path.Combine(root, "config");
        PluginPath = Path.Combine(root, "plugins");
    }
}
