/*
 * Bind registers every option through Jotunn's BindConfig, and it must run before anything reads a
 * field, since each entry is null until then. Shared options are bound with synced left at its
 * default of true or passed as true, with ranges where given. Personal options pass false and stay
 * local. Bind also keeps the ConfigFile, so Cost can add one crafting entry per part later.
 */
using BepInEx.Configuration;
using Jotunn.Extensions;
using UnityEngine;

namespace VikingBalloon;

// the mod's options; all but the personal ones are synced from the server

internal static class Settings
{
    // 2 - Upgrades: each upgrade is craftable, included in every airship, or switched off
    internal static ConfigEntry<UpgradeMode> CargoHold;
    internal static ConfigEntry<UpgradeMode> Engine;
    internal static ConfigEntry<UpgradeMode> FogBreaker;
    internal static ConfigEntry<UpgradeMode> CeramicEnvelope;
    internal static ConfigEntry<UpgradeMode> EfficientBurner;

    // 3 - Flight
    internal static ConfigEntry<int> PitchSeconds;
    internal static ConfigEntry<int> TankSize;
    internal static ConfigEntry<int> Speed;
    internal static ConfigEntry<int> BurnerPower;
    internal static ConfigEntry<int> Turn;
    internal static ConfigEntry<int> Wind;
    internal static ConfigEntry<bool> LoadEffect;
    internal static ConfigEntry<bool> WeatherEffect;

    // 4 - Damage
    internal static ConfigEntry<int> Damage;

    // 5 - Equipment: what an airship has
    internal static ConfigEntry<bool> Searchlight;
    internal static ConfigEntry<bool> LogoLight;
    internal static ConfigEntry<bool> Horn;
    internal static ConfigEntry<int> AnchorLength;

    // 6 - Personal: client-only switches and keys, never synced
    internal static ConfigEntry<bool> CourseLine;
    internal static ConfigEntry<bool> KeyHints;
    internal static ConfigEntry<EngineSounds> EngineSound;
    internal static ConfigEntry<bool> VentSound;
    internal static ConfigEntry<int> EngineVolume;
    internal static ConfigEntry<int> BurnerVolume;
    internal static ConfigEntry<KeyCode> HornKey;
    internal static ConfigEntry<int> HornVolume;
    internal static ConfigEntry<KeyCode> AnchorKey;
    internal static ConfigEntry<KeyCode> LightKey;
    internal static ConfigEntry<KeyCode> LogoLightKey;

    // 1 - Crafting: the costs are bound later, when each part is made
    private static ConfigFile _cfg;

    internal static void Bind(ConfigFile cfg)
    {
        // Kept for Cost, which binds its entries after Bind has returned and would fail without
        // it.
        _cfg = cfg;

        // All upgrades default to Craft and are synced by BindConfig's default.
        CargoHold = cfg.BindConfig("2 - Upgrades", "CargoHold", UpgradeMode.Craft,
            "A bigger chest. Craft: players make it. Included: every airship has it. Off: there is none. An airship that has it keeps it, so nothing gets lost");
        Engine = cfg.BindConfig("2 - Upgrades", "Engine", UpgradeMode.Craft,
            "A 4th speed. Craft: players make it. Included: every airship has it. Off: there is none.");
        FogBreaker = cfg.BindConfig("2 - Upgrades", "FogBreaker", UpgradeMode.Craft,
            "The searchlight clears the mist. Craft: players make it. Included: every airship has it. Off: there is none.");
        CeramicEnvelope = cfg.BindConfig("2 - Upgrades", "CeramicEnvelope", UpgradeMode.Craft,
            "The Ashlands can't burn it. Craft: players make it. Included: every airship has it. Off: there is none.");
        EfficientBurner = cfg.BindConfig("2 - Upgrades", "EfficientBurner", UpgradeMode.Craft,
            "A quarter less swamp pitch, and the flame holds back once the envelope is as hot as it gets. " +
            "Craft: players make it. Included: every airship has it. Off: there is none.");

        // 0 is allowed and means no pitch through Rules.NeedsPitch; Rules.PitchSeconds raises it
        // to 1 for the math.
        PitchSeconds = cfg.BindConfig("3 - Flight", "PitchSeconds", 30,
            "How many seconds one swamp pitch lasts at full burner. 0: it needs none", true, null, new AcceptableValueRange<int>(0, 600));
        // Limited to 5 through 100 pitch.
        TankSize = cfg.BindConfig("3 - Flight", "TankSize", Tuning.TankSize,
            "How much swamp pitch the tank holds", true, null, new AcceptableValueRange<int>(5, 100));
        // Percent gives each option a default of 100; the ranges are Speed 50-150, BurnerPower and
        // Turn 50-200, Wind 0-150.
        Speed = Percent(cfg, "3 - Flight", "Speed", "Higher: faster. 100: as we fly it, after hours of test flights", 50, 150);
        BurnerPower = Percent(cfg, "3 - Flight", "BurnerPower", "Higher: climbs better. 100: as we fly it, after hours of test flights", 50, 200);
        Turn = Percent(cfg, "3 - Flight", "Turn", "Higher: turns faster. 100: as we fly it, after hours of test flights", 50, 200);
        Wind = Percent(cfg, "3 - Flight", "Wind", "How much the wind takes you along, 0: not at all. 100: as we fly it, after hours of test flights", 0, 150);
        // Bound without a sync flag, so synced like the upgrades.
        LoadEffect = cfg.BindConfig("3 - Flight", "LoadEffect", true, "Passengers and cargo make it heavier");
        WeatherEffect = cfg.BindConfig("3 - Flight", "WeatherEffect", true,
            "Cold air carries better, rain and the Ashlands' heat worse");

        // 0-300; at 0 DamagePatches drops hits on airships entirely, and at 100 it leaves them
        // alone.
        Damage = Percent(cfg, "4 - Damage", "Damage", "Higher: breaks sooner. 0: takes no damage at all. 100: as we fly it, after hours of test flights", 0, 300);

        Searchlight = cfg.BindConfig("5 - Equipment", "Searchlight", true, "Airships have a searchlight");
        LogoLight = cfg.BindConfig("5 - Equipment", "LogoLight", true, "Airships have lights for the sides of the envelope");
        Horn = cfg.BindConfig("5 - Equipment", "Horn", true, "Airships have a horn that everyone near hears");
        // Feeds Rules.HasAnchor, AnchorMax and RopeLadderLength, so 0 removes the rope ladder
        // along with the anchor.
        AnchorLength = cfg.BindConfig("5 - Equipment", "AnchorLength", 15,
            "Up to how many meters above ground or water it can anchor, the rope ladder is as long. 0: no anchor", true, null, new AcceptableValueRange<int>(0, 30));

        // 6: personal, not synced
        CourseLine = cfg.BindConfig("6 - Personal", "CourseLine", true,
            "At the helm: a line ahead in the direction you really move. With side wind the bow points elsewhere", false);
        KeyHints = cfg.BindConfig("6 - Personal", "KeyHints", true, "Show which keys do what at the helm", false);
        EngineSound = cfg.BindConfig("6 - Personal", "EngineSound", EngineSounds.Motor, "Motor chugs, Hum is quiet, Off", false);
        // The personal volumes are percentages limited to 0 through 100.
        EngineVolume = cfg.BindConfig("6 - Personal", "EngineVolume", 100, "How loud the engine is for you", false, null, new AcceptableValueRange<int>(0, 100));
        BurnerVolume = cfg.BindConfig("6 - Personal", "BurnerVolume", 100, "How loud burner and vent are for you", false, null, new AcceptableValueRange<int>(0, 100));
        VentSound = cfg.BindConfig("6 - Personal", "VentSound", true, "Hear the puff when the vent opens", false);
        // Keys are Unity KeyCode values; the defaults are H, K, L and O for horn, anchor, light
        // and logo light.
        HornKey = cfg.BindConfig("6 - Personal", "HornKey", KeyCode.H, "At the helm: one blast of 1.5 seconds, everyone near hears it", false);
        HornVolume = cfg.BindConfig("6 - Personal", "HornVolume", 100, "How loud horns are for you, your own and the others'. 0: you hear none", false, null, new AcceptableValueRange<int>(0, 100));
        AnchorKey = cfg.BindConfig("6 - Personal", "AnchorKey", KeyCode.K, "At the helm: drop or weigh anchor", false);
        LightKey = cfg.BindConfig("6 - Personal", "LightKey", KeyCode.L, "At the helm: searchlight off, on, and with the fog breaker on too (where the airship has one)", false);
        LogoLightKey = cfg.BindConfig("6 - Personal", "LogoLightKey", KeyCode.O, "At the helm: logo lights on or off, they light up the sides of the envelope", false);
    }

    /// <summary>
    /// Binds under "1 - Crafting" through _cfg, so Bind must have run first. The prefab name is the
    /// key, so each prefab gets one entry. The default text lists our requirements as item and
    /// amount, comma separated: A×10 and B×5 give "A 10, B 5". Synced by BindConfig's default.
    /// </summary>
    internal static ConfigEntry<string> Cost(string prefab, params Jotunn.Configs.RequirementConfig[] ours) =>
        _cfg.BindConfig("1 - Crafting", prefab, string.Join(", ", System.Linq.Enumerable.Select(ours, r => $"{r.Item} {r.Amount}")),
            "What it costs: item and amount, separated by commas. Empty: free. " +
            "A name the game doesn't know (or an amount outside 1-9999) brings back our costs, the log says which");

    /// <summary>
    /// Every percent option defaults to 100, which Share turns into 1, and is synced with its given
    /// range.
    /// </summary>
    private static ConfigEntry<int> Percent(ConfigFile cfg, string section, string key, string description, int min, int max) =>
        cfg.BindConfig(section, key, 100, description, true, null, new AcceptableValueRange<int>(min, max));
}
