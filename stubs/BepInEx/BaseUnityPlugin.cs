// Stand-in for BepInEx's BaseUnityPlugin (BepInEx.BaseUnityPlugin): the MonoBehaviour a plugin
// derives from; its constructor reads the class's BepInPlugin and sets up Config and Logger.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx;

public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }

    protected BaseUnityPlugin()
    {
        BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>(false)
            ?? throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute");
        Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
    }
}
