// The rules and branches under the flight jobs: the anchor's height check and its switch, the
// equipment switched off, another player's horn, the health thresholds, the thin air, the wind,
// the efficient burner, weather and the Ashlands on the hover temperature, crash and splashdown.
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VikingBalloon.Tests;

public class FlightRuleTests : GameTest
{
    public FlightRuleTests(GameFixture game) : base(game)
    {
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnchorDropsOnlyWithinAnchorLengthAboveGround(bool reaches)
    {
        AirshipPhysics airship = Board();
        Hold("Jump", 14f);
        Wait(10f);
        // With reaches false the length is the height rounded down, just short of it; true adds 1
        // and clears it: at 9.4 m, 9 is refused and 10 accepted.
        int length = Mathf.FloorToInt(airship.MeasureGroundDistance()) + (reaches ? 1 : 0);
        Set(Settings.AnchorLength, length);
        Press(KeyCode.K);
        Assert.Equal(reaches, airship.AnchorOn);
        Assert.Equal(reaches ? 0 : 1, Messages.Count(m => m == $"Too high to anchor: the rope ladder only reaches {length} m"));
    }

    [Fact]
    public void AnchorLengthZeroWeighsADroppedAnchorForGood()
    {
        AirshipPhysics airship = Board();
        RopeLadder ladder = Part<RopeLadder>(airship);
        Press(KeyCode.K);
        Wait(0.2f);
        Assert.True(airship.AnchorOn && ladder.m_left.enabled);
        // Length 0 pulls in the ladder of an anchor already down; putting 15 back does not drop it
        // again.
        Set(Settings.AnchorLength, 0);
        Wait(0.2f);
        Assert.False(ladder.m_left.enabled);
        Set(Settings.AnchorLength, 15);
        Wait(0.2f);
        Assert.False(airship.AnchorOn || ladder.m_left.enabled);
    }

    [Theory]
    [InlineData("Searchlight", KeyCode.L)]
    [InlineData("LogoLight", KeyCode.O)]
    [InlineData("Horn", KeyCode.H)]
    [InlineData("AnchorLength", KeyCode.K)]
    public void SwitchedOffEquipmentGoesOffAndIgnoresItsKeyAndHint(string key, KeyCode press)
    {
        AirshipPhysics airship = Board();
        AirshipVisuals visuals = airship.GetComponent<AirshipVisuals>();
        Press(press);
        // Each item sits under "5 - Equipment"; the anchor is switched off by length 0, the others
        // by false, after the first press switched it on.
        Set(GameFixture.Config["5 - Equipment", key], key == "AnchorLength" ? "0" : "false");
        // 1.6 s outlasts the horn's 1.5 s pause, so the second press could only be ignored because
        // the equipment is off.
        Wait(1.6f);
        Press(press);
        Wait(0.3f);
        Assert.Equal((0, false, false, false, false),
            (airship.LightMode, visuals.m_searchlight.activeSelf, visuals.m_logoLights.activeSelf, visuals.m_hornSound.isPlaying, airship.AnchorOn));
        Text hints = GUIManager.CustomGUIFront.GetComponentsInChildren<Text>().Single(t => t.name == "Hints");
        Assert.DoesNotContain($"[{press}]", hints.text);
    }

    [Theory]
    [InlineData(true, 70, 0.7f)]
    [InlineData(true, 0, 0f)]
    [InlineData(false, 100, 0f)]
    public void HornOfAnotherPlayerIsHeardByOwnHornSettings(bool horn, int volume, float heard)
    {
        Set(Settings.Horn, horn);
        Set(Settings.HornVolume, volume);
        AirshipPhysics airship = Build();
        AudioSource sound = airship.GetComponent<AirshipVisuals>().m_hornSound;
        // The RPC goes to everybody, as another player's horn would; the volume comes from this
        // client's settings, 70 giving 0.7, and Horn off silences it at any volume.
        airship.GetComponent<ZNetView>().InvokeRPC(ZNetView.Everybody, "VB_Horn");
        Assert.Equal((heard > 0f, heard), (sound.isPlaying, sound.isPlaying ? sound.volume : 0f));
    }

    [Theory]
    [InlineData(0f, 12f)]
    [InlineData(750f, 12f)]
    [InlineData(850f, 30f)]
    public void BelowHalfHealthHeatLeaksAndBelowAFifthItStaysUnderHover(float damage, float seconds)
    {
        AirshipPhysics airship = Board();
        // Damage 750 and 850 leave 0.25 and 0.15 health: one below half, one below a fifth.
        Hit(airship, damage);
        Hold("Jump", seconds);
        // leak is 0 at half health or more and 1 at none; at 0.25 it is 0.5, doubling cooling to
        // 0.04.
        float leak = Mathf.Clamp01((0.5f - airship.Health) / 0.5f), cooling = 0.02f * (1f + 2f * leak);
        float top = airship.Health < 0.2f ? airship.HoverTemperature * 0.97f : Rules.MaxTemperature;
        // The closed form of heating at 10 a second against cooling in proportion to temperature,
        // from 0: at 0.02 for 12 s, 500 × (1 − e^−0.24) ≈ 107.
        Assert.Equal(Mathf.Min(top, 10f / cooling * (1f - Mathf.Exp(-cooling * seconds))), airship.Temperature, 1f);
        Assert.True(top == Rules.MaxTemperature || airship.MeasureGroundDistance() == 0f);
    }

    [Fact]
    public void ThinAirStopsTheClimbWhereTheTopTemperatureJustCarriesIt()
    {
        AirshipPhysics airship = Board();
        ZInput.SetButton("Jump", true);
        Wait(200f);
        Assert.Equal(1f, airship.BurnerPower);
        Assert.Equal(0f, airship.Velocity.y, 0.2f);
        // The climb stops where the top temperature just carries it: the 530 m above 30 shrinks by
        // 30 m times the ratio of hover to top temperature.
        Assert.Equal(30f + 530f - 30f * airship.HoverTemperature / Rules.MaxTemperature, airship.HullBottom, 1f);
    }

    [Fact]
    public void WindDriftsItAsFastAsTheWindSettingSays()
    {
        Set(Settings.Wind, 150);
        AirshipPhysics airship = Board();
        Hold("Jump", 20f);
        EnvMan.instance.SetWind(Vector3.right, 1f);
        Wait(20f);
        Assert.Equal(8f * 1.5f, airship.Velocity.x, 0.3f);
    }

    [Theory]
    [InlineData("Craft", 1f, 1f)]
    [InlineData("Included", 0.26f, 0.75f)]
    public void EfficientBurnerUsesAQuarterLessAndThrottlesAtTheTop(string mode, float power, float share)
    {
        Set(Settings.EfficientBurner, mode);
        AirshipPhysics airship = Board();
        ZInput.SetButton("Jump", true);
        Wait(30f);
        Assert.Equal(Rules.MaxTemperature, airship.Temperature, 0.5f);
        Assert.Equal(power, airship.BurnerPower, 0.02f);
        // Included: at the top temperature the burner throttles to 0.26 and uses 0.75 of the fuel,
        // 0.26 × 2 × 0.75 ≈ 0.39 pieces a minute; Craft keeps full power at 2.
        Assert.Equal(power * 60f / 30f * share, airship.FuelPerMinute, 0.05f);
    }

    [Theory]
    [InlineData("Freezing", 0f, 100, 0.85f)]
    [InlineData("Wet", 0f, 100, 1.05f)]
    [InlineData("Cold", 1500f, 100, 0.93f + 0.15f)]
    [InlineData("Wet", 1500f, 50, (110f - 4f) / 90f)]
    public void WeatherAndAshlandsScaleTheHoverTemperatureUpToItsCap(string weather, float z, int burnerPower, float factor)
    {
        Set(Settings.BurnerPower, burnerPower);
        AirshipPhysics airship = Build(z: z);
        EnvMan.instance.SetForceEnvironment(weather);
        Wait(1.1f);
        // Cold at z = 1500 adds 0.15: 90 × 1.08 = 97.2; Wet there would be 90 × 1.2 = 108, but at
        // burner power 50 the cap holds it to 106.
        Assert.Equal(90f * factor, airship.HoverTemperature, 0.01f);
    }

    [Fact]
    public void CrashingSidewaysIntoTheCoastTakesHealth()
    {
        AirshipPhysics airship = Board(sea: true, z: -2500f, x: 150f);
        Speed("Forward", 3);
        Wait(4f);
        Hold("Left", 4f);
        Wait(25f);
        // Build puts sea spots at positive x and land spots at negative x, so ending under x = 10
        // means it ran toward land. Sideways hits count above 5 at 0.4 times: 7.5 takes 2.5 × 100
        // × 0.4 / 1000 = 0.1.
        Assert.True(airship.transform.position.x < 10f && airship.LastHardLanding > 5f);
        Assert.Equal(1f - (airship.LastHardLanding - 5f) * 100f * 0.4f / 1000f, airship.Health, 0.001f);
    }

    [Fact]
    public void SplashdownAfterALongFallTakesHealth()
    {
        AirshipPhysics airship = Board(sea: true);
        Hold("Jump", 20f);
        ZInput.SetButton("Crouch", true);
        Wait(40f);
        Assert.Equal(30f, airship.transform.position.y, 0.2f);
        Assert.True(airship.LastHardLanding > 3f);
        // Splashdowns count above 3 at 0.75 times: 5 takes 2 × 100 × 0.75 / 1000 = 0.15.
        Assert.Equal(1f - (airship.LastHardLanding - 3f) * 100f * 0.75f / 1000f, airship.Health, 0.001f);
    }
}
