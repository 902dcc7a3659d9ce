// Stand-in for the BepInEx mod loader's configuration: entries bound to a "[Section]\nKey = Value" file per plugin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration;

/// <summary>
/// BepInEx throws ArgumentException when its TOML converter cannot handle the type T; this stub
/// binds an entry of any type.
/// </summary>
public class ConfigFile
{
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new();
    // Values read from the file whose entries are not bound (yet); kept so a save never drops them.
    private readonly Dictionary<ConfigDefinition, string> m_orphans = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath)) Reload();
        else if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;
    public int Count => m_entries.Count;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        var definition = new ConfigDefinition(section, key);
        if (m_entries.TryGetValue(definition, out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
        var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
        m_entries[definition] = entry;
        if (m_orphans.Remove(definition, out string stored)) entry.SetSerializedValue(stored);
        if (SaveOnConfigSet) Save();
        return entry;
    }

    public void Reload()
    {
        string section = "";
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
            int eq = line.IndexOf('=');
            if (eq < 0) continue;
            var definition = new ConfigDefinition(section, line[..eq].Trim());
            string value = line[(eq + 1)..].Trim();
            if (m_entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
            else m_orphans[definition] = value;
        }
    }

    /// <summary>
    /// BepInEx also writes each entry's description, type and default value as # comment lines;
    /// this stub writes only the section headers and "Key = Value" lines.
    /// </summary>
    public void Save()
    {
        var values = m_entries.ToDictionary(p => p.Key, p => p.Value.GetSerializedValue());
        foreach (var p in m_orphans) values.TryAdd(p.Key, p.Value);
        var text = new StringBuilder();
        foreach (var section in values.GroupBy(p => p.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            text.Append('[').Append(section.Key).Append("]\n");
            foreach (var p in section.OrderBy(p => p.Key.Key, StringComparer.Ordinal)) text.Append(p.Key.Key).Append(" = ").Append(p.Value).Append('\n');
            text.Append('\n');
        }
        string folder = Path.GetDirectoryName(ConfigFilePath);
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        File.WriteAllText(ConfigFilePath, text.ToString());
    }
}

public record ConfigDefinition(string Section, string Key);

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? "";
        AcceptableValues = acceptableValues;
        Tags = tags ?? [];
    }

    public static ConfigDescription Empty { get; } = new("");
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        ConfigFile = configFile;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description ?? ConfigDescription.Empty;
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => BoxedValue switch
    {
        Vector3 v => string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", v.x, v.y, v.z),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        object o => o.ToString(),
        null => ""
    };

    // A value the file cannot give as this type leaves the entry as it is.
    public void SetSerializedValue(string value)
    {
        // BepInEx logs a warning for a value it cannot parse; this stub drops the value without a
        // message.
        try
        {
            if (SettingType == typeof(Vector3))
            {
                float[] p = value.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                BoxedValue = new Vector3(p[0], p[1], p[2]);
            }
            else if (SettingType.IsEnum) BoxedValue = Enum.Parse(SettingType, value, true);
            else BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or ArgumentException or OverflowException or IndexOutOfRangeException)
        {
        }
    }

    protected object Clamp(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T m_value;

    public ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(configFile, definition, typeof(T), defaultValue, description)
    {
        m_value = (T)Clamp(defaultValue);
    }

    public event EventHandler SettingChanged;

    public T Value
    {
        get => m_value;
        set
        {
            value = (T)Clamp(value);
            if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
            m_value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            if (ConfigFile != null && ConfigFile.SaveOnConfigSet) ConfigFile.Save();
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType) { ValueType = valueType; }

    public Type ValueType { get; }
    public abstract object Clamp(object value);
    public abstract bool IsValid(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// BepInEx throws when MinValue is greater than MaxValue; this stub accepts that pair as given.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }
    public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
}

public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
{
    /// <summary>
    /// BepInEx throws when no acceptable values are given; this stub accepts an empty list, and
    /// Clamp then indexes past it.
    /// </summary>
    public AcceptableValueList(params T[] acceptableValues) : base(typeof(T)) { AcceptableValues = acceptableValues; }

    public T[] AcceptableValues { get; }
    public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];
    public override bool IsValid(object value) => value is T v && AcceptableValues.Contains(v);
}
