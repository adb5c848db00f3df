// Stand-in for BepInEx's ConfigDefinition (BepInEx.Configuration.ConfigDefinition): a setting's
// section and key, equal when both are.
using System;

namespace BepInEx.Configuration;

public class ConfigDefinition : IEquatable<ConfigDefinition>
{
    public string Section { get; }
    public string Key { get; }

    public ConfigDefinition(string section, string key)
    {
        Section = Check(section, nameof(section));
        Key = Check(key, nameof(key));
    }

    private static string Check(string text, string name)
    {
        if (text == null) throw new ArgumentNullException(name);
        // This stub rejects carriage returns but lets tabs, backslashes and quote marks through;
        // BepInEx rejects all of those.
        if (text != text.Trim() || text.IndexOfAny(['=', '\n', '\r', '[', ']']) >= 0)
            throw new ArgumentException("Not allowed in a config " + name + ": \"" + text + "\"", name);
        return text;
    }

    public bool Equals(ConfigDefinition other) => other is not null && Section == other.Section && Key == other.Key;
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a?.Equals(b) ?? b is null;
    public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
    public override string ToString() => Section + "." + Key;
}
