// One test a job for what the pilot switches and sees at the helm: searchlight and fog breaker
// (12), logo lights (13), horn (14), the cockpit panel (15) and the sounds (22).
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VikingBalloon.Tests;

public class HelmJobTests : GameTest
{
    public HelmJobTests(GameFixture game) : base(game)
    {
    }

    [Fact]
    public void Job12_SearchlightTurnsOnOffAndWithTheFogBreakerClearsTheMist()
    {
        AirshipPhysics airship = Board();
        GameObject light = airship.GetComponent<AirshipVisuals>().m_searchlight;
        // Without the fog breaker, L toggles between modes 0 and 1; with it, two presses go 0 → 1
        // → 2, and one more from 2 goes back to 0.
        Press(KeyCode.L);
        Assert.Equal((1, true), (airship.LightMode, light.activeSelf));
        Press(KeyCode.L);
        Assert.Equal((0, false), (airship.LightMode, light.activeSelf));
        Give("VB_Kit_FogBreaker", 1);
        Use("VB_Kit_FogBreaker", Part<ShipControlls>(airship).gameObject);
        Press(KeyCode.L);
        Press(KeyCode.L);
        Assert.Equal((2, true), (airship.LightMode, light.activeSelf));
        Vector3 at = airship.transform.position;
        // Mist spawned around the airship: after a second none should be within 30 m yet some
        // within 60 m, so only a zone is cleared.
        ParticleMist.instance.Spawn(at, 40f, 200);
        Wait(1f);
        Assert.Equal(0, ParticleMist.instance.CountNear(at, 30f));
        Assert.True(ParticleMist.instance.CountNear(at, 60f) > 0);
        Press(KeyCode.L);
        Assert.Equal((0, false), (airship.LightMode, light.activeSelf));
        ParticleMist.instance.Spawn(at, 40f, 200);
        Wait(1f);
        // With the light off the same mist is left alone.
        Assert.True(ParticleMist.instance.CountNear(at, 30f) > 0);
    }

    [Fact]
    public void Job13_LogoLightsGoOnAndOff()
    {
        AirshipPhysics airship = Board();
        GameObject logos = airship.GetComponent<AirshipVisuals>().m_logoLights;
        Press(KeyCode.O);
        Assert.True(logos.activeSelf);
        Press(KeyCode.O);
        Assert.False(logos.activeSelf);
    }

    [Fact]
    public void Job14_HornBlowsAtTheHornVolumeOnceIn1_5Seconds()
    {
        AirshipPhysics airship = Board();
        AudioSource horn = airship.GetComponent<AirshipVisuals>().m_hornSound;
        // A volume setting of 40 means 0.4.
        Set(Settings.HornVolume, 40);
        Press(KeyCode.H);
        Assert.True(horn.isPlaying);
        Assert.Equal(0.4f, horn.volume);
        Wait(0.5f);
        // The horn is stopped by hand so the next press shows whether it plays again: 0.5 s after
        // the first it stays silent, and after a further second, 1.5 s in all, it sounds.
        horn.Stop();
        Press(KeyCode.H);
        Assert.False(horn.isPlaying);
        Wait(1f);
        Press(KeyCode.H);
        Assert.True(horn.isPlaying);
    }

    [Fact]
    public void Job15_CockpitPanelShowsTheFlightWhileSteering()
    {
        // Built, settled and fuelled with 5 pieces but not boarded, so the panel is seen hidden
        // before the helm is taken.
        AirshipPhysics airship = Build();
        Wait(4f);
        Refuel(airship, 5);
        GameObject panel = GUIManager.CustomGUIFront.transform.Find("VB_AirshipHud").gameObject;
        Assert.False(panel.activeInHierarchy);
        Helm(airship);
        ZInput.SetButton("Jump", true);
        Wait(15.3f);
        Assert.True(panel.activeInHierarchy);
        string Shown(string name) => panel.GetComponentsInChildren<Text>().First(t => t.name == name).text;
        Assert.Equal(airship.MeasureGroundDistance(), float.Parse(Shown("Height").Replace(" m", "")), 1f);
        Assert.Matches(@"^\+\d\.\d m/s$", Shown("Climb"));
        // 15.3 s of burner leaves 5 − 15.3/30 ≈ 4.49 pieces, yet the text is expected to read 5.
        Assert.Equal("5 / 30", Shown("Fuel"));
        // The fuel bar is 130 wide when full: 4.49 pieces fill about 19.5.
        Assert.Equal(130f * airship.Fuel / 30f, panel.transform.Find("FuelBar/Fill").GetComponent<RectTransform>().sizeDelta.x, 0.5f);
        Assert.Equal("100 %", Shown("Condition"));
        // The heat bar is 57 high when full and puts the hover temperature at 0.64 of it, about
        // 36.5; it fills at 1/0.64 ≈ 1.56 times hover.
        float heat = 57f * Mathf.Clamp01(airship.Temperature / airship.HoverTemperature * 0.64f);
        Assert.Equal(heat, panel.transform.Find("Heat").GetComponent<RectTransform>().sizeDelta.y, 2f);
        Assert.Equal("Burner", panel.GetComponentsInChildren<Text>().First(t => t.name == "Name").text);
        Assert.Equal(["0", "6", "12", "18", "24"], panel.GetComponentsInChildren<Text>().Where(t => t.name == "Mark").Select(t => t.text));
        Assert.Contains("[K] Anchor", Shown("Hints"));
        Set(Settings.Speed, 150);
        Set(Settings.AnchorKey, KeyCode.J);
        Wait(0.3f);
        // The speed marks scale with the Speed setting: 0 to 24 in steps of 6 before, 0 to 36 in
        // steps of 9 at 150 %.
        Assert.Equal(["0", "9", "18", "27", "36"], panel.GetComponentsInChildren<Text>().Where(t => t.name == "Mark").Select(t => t.text));
        Assert.Contains("[J] Anchor", Shown("Hints"));
        Set(Settings.KeyHints, false);
        Wait(0.3f);
        // With key hints off the Hints text is removed, not just emptied.
        Assert.DoesNotContain(panel.GetComponentsInChildren<Text>(), t => t.name == "Hints");

        Speed("Forward", 3);
        Wait(5f);
        // Searched among all loaded objects, inactive ones included, since the line may be
        // switched off.
        LineRenderer line = Resources.FindObjectsOfTypeAll<LineRenderer>().Single(l => l.name == "VB_CourseLine");
        Vector3 ahead = new Vector3(airship.Velocity.x, 0f, airship.Velocity.z).normalized;
        Assert.True(line.enabled);
        Assert.Equal(new Vector2(airship.Velocity.x, airship.Velocity.z).magnitude, float.Parse(Shown("Speed")), 0.2f);
        // The course line starts 1 m up and 7 m ahead of the airship along its horizontal motion
        // and runs 30 m further that way.
        Assert.True(Vector3.Distance(airship.transform.position + Vector3.up + ahead * 7f, line.GetPosition(0)) < 0.5f);
        Assert.True(Vector3.Distance(ahead * 30f, line.GetPosition(1) - line.GetPosition(0)) < 0.5f);
        Me.StopShipControl();
        Wait(0.3f);
        Assert.False(panel.activeInHierarchy);
        Assert.False(line.enabled);
    }

    [Fact]
    public void Job22_SoundsFollowBurnerEngineVentAndWind()
    {
        AirshipPhysics airship = Board();
        AirshipVisuals sounds = airship.GetComponent<AirshipVisuals>();
        ZInput.SetButton("Jump", true);
        Wait(1f);
        Assert.True(sounds.m_burnerSound.isPlaying);
        Assert.Contains(sounds.m_ignitionSound, sounds.m_burnerSound.OneShots);
        Wait(14f);
        ZInput.SetButton("Jump", false);
        Speed("Forward", 3);
        Wait(5f);
        Assert.Equal(("VB_Engine", true), (sounds.m_engineSound.clip.name, sounds.m_engineSound.isPlaying));
        Assert.Equal(0.3f + 0.18f, sounds.m_engineSound.volume, 0.01f);
        Assert.True(sounds.m_windSound.isPlaying);
        Set(Settings.EngineSound, EngineSounds.Hum);
        Set(Settings.EngineVolume, 50);
        Wait(1f);
        // Hum at volume 50 plays at 0.5, the setting taking effect within a second.
        Assert.Equal(("VB_Hum", 0.5f), (sounds.m_engineSound.clip.name, sounds.m_engineSound.volume));
        Set(Settings.EngineSound, EngineSounds.Off);
        Wait(1f);
        Assert.False(sounds.m_engineSound.isPlaying);
        // Crouch opens the vent, which starts its sound.
        ZInput.SetButton("Crouch", true);
        Wait(1f);
        Assert.True(sounds.m_ventSound.isPlaying);

        // Each generated clip is expected to peak at an amplitude of 0.9, within 0.1.
        Assert.All(new[] { EngineSound.Clip, HornSound.Clip, VentSound.Clip }, clip =>
        {
            float[] samples = new float[clip.samples];
            clip.GetData(samples, 0);
            Assert.Equal(0.9f, samples.Max(System.Math.Abs), 0.1f);
        });
    }
}
