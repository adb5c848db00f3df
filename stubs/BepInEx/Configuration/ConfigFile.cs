// Stand-in for BepInEx's ConfigFile (BepInEx.Configuration.ConfigFile): the settings of one .cfg
// file. Bind creates entries (taking a value already in the file), Save writes the file with a
// description block per setting, Reload reads it back and sets the bound entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
    private readonly Dictionary<ConfigDefinition, string> _orphans = new();
    private readonly BepInPlugin _owner;
    private bool _reloading;

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;
    public ICollection<ConfigDefinition> Keys => _entries.Keys;

    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
        _owner = ownerMetadata;
        if (File.Exists(ConfigFilePath)) Reload();
        else if (saveOnInit) Save();
    }

    public ConfigEntryBase this[string section, string key] => _entries[new ConfigDefinition(section, key)];

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
        Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

    public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
    {
        if (!ConfigText.Supports(typeof(T)))
            throw new ArgumentException("Settings of type " + typeof(T).Name + " can't be written to a config file");
        // Binding a definition again with the same type hands back the entry already made. With
        // another type this stub throws InvalidOperationException, where BepInEx casts the stored
        // entry and fails with InvalidCastException.
        if (_entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
            return existing as ConfigEntry<T> ?? throw new InvalidOperationException(
                configDefinition + " is already bound as " + existing.SettingType.Name + ", not " + typeof(T).Name);
        ConfigEntry<T> entry = new(this, configDefinition, defaultValue, configDescription);
        _entries[configDefinition] = entry;
        if (_orphans.Remove(configDefinition, out string text)) entry.SetSerialized(text, false);
        if (SaveOnConfigSet) Save();
        return entry;
    }

    /// <summary>
    /// Unlike BepInEx, whose Reload first clears its orphaned values and raises ConfigReloaded when
    /// done, this stub keeps orphans from earlier reads and raises no event.
    /// </summary>
    public void Reload()
    {
        _reloading = true;
        try
        {
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith('#')) continue;
                    if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
                    int equals = line.IndexOf('=');
                    if (equals <= 0) continue;
                    ConfigDefinition definition;
                    try { definition = new ConfigDefinition(section, line[..equals].Trim()); }
                    catch (ArgumentException) { continue; }
                    string value = line[(equals + 1)..].Trim();
                    if (_entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                    else _orphans[definition] = value;
                }
            }
        }
        finally { _reloading = false; }
    }

    public void Save()
    {
        string folder = Path.GetDirectoryName(ConfigFilePath);
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        using StringWriter writer = new() { NewLine = "\n" };
        if (_owner != null)
        {
            writer.WriteLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version);
            writer.WriteLine("## Plugin GUID: " + _owner.GUID);
            writer.WriteLine();
        }
        IEnumerable<ConfigDefinition> all = _entries.Keys.Concat(_orphans.Keys);
        foreach (IGrouping<string, ConfigDefinition> section in all.GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            writer.WriteLine("[" + section.Key + "]");
            foreach (ConfigDefinition definition in section.OrderBy(d => d.Key, StringComparer.Ordinal))
            {
                writer.WriteLine();
                if (_entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    entry.WriteDescription(writer);
                    writer.WriteLine(definition.Key + " = " + entry.GetSerializedValue());
                }
                else writer.WriteLine(definition.Key + " = " + _orphans[definition]);
            }
            writer.WriteLine();
        }
        File.WriteAllText(ConfigFilePath, writer.ToString());
    }

    internal void OnSettingChanged(object sender, ConfigEntryBase changedSetting)
    {
        if (SaveOnConfigSet && !_reloading) Save();
        SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedSetting));
    }
}
