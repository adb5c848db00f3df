/*
 * Turns the Settings entries into the factors and switches the flight code reads. Every access
 * reads the entry again, so a changed or server-synced value counts at once. Percent options go
 * through Share, so 100 gives a factor of 1.
 */
namespace VikingBalloon;

// the settings turned into the numbers the flight uses
internal static class Rules
{
    // a percent setting as a share of 1
    private static float Share(BepInEx.Configuration.ConfigEntry<int> percent) => percent.Value / 100f;

    // a pitch is needed at all, 0 says it isn't
    internal static bool NeedsPitch => Settings.PitchSeconds.Value > 0;

    // the pitch lasts this many seconds at full burner, clamped at 1 so a config of 0 (which means no pitches) doesn't divide by zero where it is used
    internal static float PitchSeconds => UnityEngine.Mathf.Max(1, Settings.PitchSeconds.Value);

    // how much swamp pitch the tank holds
    internal static int TankSize => Settings.TankSize.Value;

    // how fast the burner heats, scaled by the burner power
    internal static float HeatRate => Tuning.HeatRate * Share(Settings.BurnerPower);

    // the warmest the envelope can get, only the burner power raises this
    internal static float MaxTemperature => 90f + 40f * Share(Settings.BurnerPower);

    /// <summary>
    /// Grows with burner power exactly like HeatRate; at 200% both are twice their base.
    /// </summary>
    internal static float BurnerUse => Share(Settings.BurnerPower);

    // the thrust at full speed, scaled by the speed setting
    internal static float MaxThrust => Tuning.MaxThrust * Share(Settings.Speed);

    /// <summary>
    /// The thrust of the 4th speed stage, always 1.3 times MaxThrust; at Speed 150 that is 19.5
    /// against 15.
    /// </summary>
    internal static float Stage4Thrust => Tuning.Stage4Thrust * Share(Settings.Speed);

    /// <summary>
    /// Speeds under 100% are raised to a share of 1 first, so this is never below 24. Example:
    /// Speed 125 gives ceil(7.5) = 8, so 32; Speed 150 gives 9, so 36.
    /// </summary>
    internal static float SpeedScale => 4f * UnityEngine.Mathf.Ceil(6f * UnityEngine.Mathf.Max(1f, Share(Settings.Speed)));

    // how fast it turns
    internal static float TurnRate => Tuning.TurnRate * Share(Settings.Turn);

    // how much the wind counts
    internal static float WindMax => Tuning.WindMax * Share(Settings.Wind);

    // passengers and cargo make it heavier
    internal static bool LoadEffect => Settings.LoadEffect.Value;

    // cold air carries better, rain and the Ashlands' heat worse
    internal static bool WeatherEffect => Settings.WeatherEffect.Value;

    // how hard hits count, as a share
    internal static float Damage => Share(Settings.Damage);

    internal static bool Searchlight => Settings.Searchlight.Value;
    internal static bool LogoLight => Settings.LogoLight.Value;
    internal static bool Horn => Settings.Horn.Value;

    // the anchor, and how high above ground or water it can anchor; 0 means no anchor, by config
    internal static bool HasAnchor => Settings.AnchorLength.Value > 0;
    /// <summary>
    /// The same AnchorLength value in meters, 0 to 30 by its config range.
    /// </summary>
    internal static float AnchorMax => Settings.AnchorLength.Value;

    // the rope ladder is as long as the anchor line reaches
    internal static float RopeLadderLength => Settings.AnchorLength.Value;
}
