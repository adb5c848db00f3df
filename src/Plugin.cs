/*
 * Binds settings and texts, applies the Harmony patches, and leaves content registration to the
 * game's events. Items, upgrades, liveries and the airship are registered once, when the vanilla
 * prefabs appear. Recipe costs are applied again whenever the synchronized or the local
 * configuration changes.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace VikingBalloon;

/// <summary>
/// Clients must run the plugin and match its minor version to join.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, ModInfo.Version)]
[BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Minor)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "torterex.vikingballoon";
    public const string PluginName = "Viking Balloon";

    internal static ManualLogSource Log;

    private void Awake()
    {
        Log = Logger;
        // Bound first, because registration later asks Settings for each recipe's cost entry.
        Settings.Bind(Config);
        Texts.Register();
        // read the design names early, before any envelope is spawned
        if (!GUIManager.IsHeadless())
            Designs.Find(Liveries.IsPaint);
        new Harmony(PluginGuid).PatchAll(typeof(Plugin).Assembly);

        // prefabs and sprites wait until the game is ready for them
        PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabs;
        GUIManager.OnCustomGUIAvailable += AirshipHud.Create;
        // Apply returns early until a world is loaded, so these handlers do nothing before that.
        SynchronizationManager.OnConfigurationSynchronized += (_, _) => Recipes.Apply();
        Config.SettingChanged += (_, _) => Recipes.Apply();
        new ConfigFileWatcher(Config, 1000L);

        Logger.LogInfo(PluginName + " " + ModInfo.Version + " loaded");
    }

    // items, upgrades, liveries and the airship, once the vanilla prefabs exist
    private void OnVanillaPrefabs()
    {
        // Unsubscribes itself, so registration runs only once.
        PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabs;
        Content.RegisterItems();
        Upgrades.RegisterItems();
        Liveries.RegisterItems();
        Airship.Register();
    }

    private void Update()
    {
        if (GUIManager.IsHeadless())
            return;
        AirshipHud.Update();
    }
}
