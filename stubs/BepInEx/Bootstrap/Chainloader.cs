// Stand-in for BepInEx's Chainloader (BepInEx.Bootstrap.Chainloader): finds the plugin classes in
// an assembly and adds each as a component to one "BepInEx_Manager" GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    public static Dictionary<string, BaseUnityPlugin> Plugins { get; } = new();

    private static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");
    private static UnityEngine.GameObject _manager;

    public static List<BaseUnityPlugin> LoadPlugins(string dllPath) => LoadPlugins(Assembly.LoadFrom(Path.GetFullPath(dllPath)));

    public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
    {
        if (_manager == null)
        {
            _manager = new UnityEngine.GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(_manager);
        }
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException error) { types = error.Types.Where(t => t != null).ToArray(); }

        List<BaseUnityPlugin> loaded = new();
        foreach (Type type in types)
        {
            BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>(false);
            // BepInDependency attributes are not read here, so plugins load in type order with no
            // dependency check, unlike BepInEx, which sorts plugins by dependency and skips any
            // whose hard dependency is missing.
            if (type.IsAbstract || metadata == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type))
                continue;
            string name = metadata.Name + " " + metadata.Version;
            if (Plugins.TryGetValue(metadata.GUID, out BaseUnityPlugin existing))
            {
                Log.LogWarning("Skipping [" + name + "], a plugin with GUID " + metadata.GUID + " is already loaded");
                loaded.Add(existing);
                continue;
            }
            Log.LogInfo("Loading [" + name + "]");
            try
            {
                BaseUnityPlugin plugin = (BaseUnityPlugin)_manager.AddComponent(type);
                Plugins[metadata.GUID] = plugin;
                loaded.Add(plugin);
            }
            catch (Exception error)
            {
                if (error is TargetInvocationException { InnerException: not null } wrapped) error = wrapped.InnerException;
                Log.LogError("Error loading [" + name + "]: " + error);
            }
        }
        return loaded;
    }
}
