// Stand-in for BepInEx's config entries (BepInEx.Configuration.ConfigEntryBase, ConfigEntry<T>,
// SettingChangedEventArgs): one bound setting, its value clamped to its acceptable values, raising
// its ConfigFile's SettingChanged when the value changes.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Logging;

namespace BepInEx.Configuration;

public sealed class SettingChangedEventArgs : EventArgs
{
    public ConfigEntryBase ChangedSetting { get; }

    public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;
}

public abstract class ConfigEntryBase
{
    private static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
    {
        ConfigFile = configFile ?? throw new ArgumentNullException(nameof(configFile));
        Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        SettingType = settingType ?? throw new ArgumentNullException(nameof(settingType));
        Description = configDescription ?? new ConfigDescription("");
        if (Description.AcceptableValues != null && Description.AcceptableValues.ValueType != settingType)
            throw new ArgumentException("The acceptable values are for " + Description.AcceptableValues.ValueType.Name + ", not " + settingType.Name);
        DefaultValue = defaultValue;
    }

    public string GetSerializedValue() => ConfigText.ToText(BoxedValue, SettingType);

    public void SetSerializedValue(string value) => SetSerialized(value, true);

    // an unreadable text keeps the current value and only warns
    internal void SetSerialized(string value, bool raise)
    {
        object parsed;
        try { parsed = ConfigText.FromText(value?.Trim() ?? "", SettingType); }
        catch (Exception error)
        {
            Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and is ignored. Reason: {error.Message}; Value: {value}");
            return;
        }
        SetBoxed(parsed, raise);
    }

    internal abstract void SetBoxed(object value, bool raise);

    protected T ClampValue<T>(T value) =>
        Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;

    protected void OnSettingChanged(object sender) => ConfigFile.OnSettingChanged(sender, this);

    internal void WriteDescription(TextWriter writer)
    {
        if (!string.IsNullOrEmpty(Description.Description))
            writer.WriteLine("## " + Description.Description.Replace("\r", "").Replace("\n", "\n## "));
        writer.WriteLine("# Setting type: " + SettingType.Name);
        writer.WriteLine("# Default value: " + ConfigText.ToText(DefaultValue, SettingType));
        if (Description.AcceptableValues != null)
            writer.WriteLine(Description.AcceptableValues.ToDescriptionString());
        else if (SettingType.IsEnum)
            writer.WriteLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
    }
}

/// <summary>
/// This entry has no SettingChanged event of its own, unlike BepInEx's ConfigEntry&lt;T&gt;; a
/// change is heard only through the ConfigFile's SettingChanged.
/// </summary>
public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
        : base(configFile, definition, typeof(T), defaultValue, configDescription) => _value = ClampValue(defaultValue);

    public T Value
    {
        get => _value;
        set => Set(value, true);
    }

    public override object BoxedValue
    {
        get => _value;
        set => Value = (T)value;
    }

    internal override void SetBoxed(object value, bool raise) => Set((T)value, raise);

    private void Set(T value, bool raise)
    {
        value = ClampValue(value);
        if (EqualityComparer<T>.Default.Equals(_value, value)) return;
        _value = value;
        if (raise) OnSettingChanged(this);
    }
}
