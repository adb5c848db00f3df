// Stand-in for BepInEx's plugin attributes (BepInEx.BepInPlugin, BepInEx.BepInDependency): the
// metadata a plugin class carries, read by BaseUnityPlugin and the Chainloader.
using System;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = System.Version.TryParse(Version, out Version parsed) ? parsed : null;
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    [Flags]
    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    public string DependencyGUID { get; }
    public DependencyFlags Flags { get; }

    /// <summary>
    /// Unlike BepInEx, this stub has no overload taking a minimum dependency version.
    /// </summary>
    public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
    {
        this.DependencyGUID = DependencyGUID;
        this.Flags = Flags;
    }
}
