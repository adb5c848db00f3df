// Stand-in for BepInEx's ConfigDescription (BepInEx.Configuration.ConfigDescription): a setting's
// description text and optional acceptable values.
using System;

namespace BepInEx.Configuration;

public class ConfigDescription
{
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }

    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description ?? throw new ArgumentNullException(nameof(description));
        AcceptableValues = acceptableValues;
    }
}
