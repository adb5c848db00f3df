// One test a job for flying: climb, sink and hold (6), parking (7), driving and steering (8),
// fuel (9), the anchor (10), the rope ladder (11), damage (19), the Ashlands (20), weather and
// load (21) and another owner (24).
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace VikingBalloon.Tests;

/// <summary>
/// Each test gets its own airship from the GameTest helpers and drives it only through buttons,
/// keys, settings and game time.
/// </summary>
public class FlightJobTests : GameTest
{
    public FlightJobTests(GameFixture game) : base(game)
    {
    }

    [Fact]
    public void Job06_ClimbsWithJumpSinksWithCrouchAndHoldsWithNothing()
    {
        AirshipPhysics airship = Board();
        ZInput.SetButton("Jump", true);
        Wait(20f);
        Assert.Equal(1f, airship.BurnerPower);
        Assert.True(airship.Temperature > airship.HoverTemperature);
        Assert.True(airship.Velocity.y > 2f && airship.MeasureGroundDistance() > 15f);
        ZInput.SetButton("Jump", false);
        // The height at release is the reference: with no button down it should end within 1 m of
        // it, its vertical speed gone.
        float released = airship.transform.position.y;
        Wait(25f);
        Assert.Equal(released, airship.transform.position.y, 1f);
        Assert.Equal(0f, airship.Velocity.y, 0.1f);
        ZInput.SetButton("Crouch", true);
        Wait(4f);
        Assert.Equal((0f, 1f), (airship.BurnerPower, airship.VentOpening));
        Assert.True(airship.Temperature < airship.HoverTemperature && airship.Velocity.y < -1f);
    }

    [Fact]
    public void Job07_ParksWhenNobodyIsAboard()
    {
        AirshipPhysics airship = Board();
        Hold("Jump", 16f);
        Speed("Forward", 2);
        Assert.True(airship.MeasureGroundDistance() > 10f);
        Me.StopShipControl();
        // Standing 50 m to the west leaves nobody aboard; the airship is then expected to land,
        // come to rest and return to Stop with the burner off and no health lost.
        Me.TeleportTo(Game.GroundAt(airship.transform.position.x - 50f, 0f));
        Wait(30f);
        Assert.Equal(0f, airship.MeasureGroundDistance());
        Assert.True(airship.Velocity.magnitude < 0.05f);
        Assert.Equal(Ship.Speed.Stop, airship.GetComponent<Ship>().GetSpeedSetting());
        Assert.Equal((0f, 1f), (airship.BurnerPower, airship.Health));
    }

    [Fact]
    public void Job08_DrivesAndSteersOnTheWaterAndInTheAir()
    {
        AirshipPhysics airship = Board(sea: true);
        Ship ship = airship.GetComponent<Ship>();
        Assert.Equal(30f, airship.transform.position.y, 0.2f);
        // Each press steps the speed setting once: three Forward presses give Slow, Half, Full,
        // and four Backward presses step down through Stop to Back.
        var steps = new[] { "Forward", "Forward", "Forward", "Backward", "Backward", "Backward", "Backward" }
            .Select(button =>
            {
                Speed(button);
                return ship.GetSpeedSetting();
            }).ToArray();
        Assert.Equal([Ship.Speed.Slow, Ship.Speed.Half, Ship.Speed.Full, Ship.Speed.Half, Ship.Speed.Slow, Ship.Speed.Stop, Ship.Speed.Back], steps);
        // From Back, four Forward presses pass Stop, Slow and Half to reach Full.
        Speed("Forward", 4);
        Vector3 start = airship.transform.position;
        Wait(10f);
        Assert.True(airship.transform.position.z - start.z > 40f);
        Assert.Equal(30f, airship.transform.position.y, 0.2f);
        ZInput.SetButton("Left", true);
        Wait(3f);
        ZInput.SetButton("Left", false);
        // Having moved along +z it heads near 0°; turning left lowers the heading through 360°, so
        // 240°–330° means a turn of 30° to 120°.
        Assert.InRange(airship.transform.eulerAngles.y, 240f, 330f);

        Hold("Jump", 18f);
        Assert.True(airship.MeasureGroundDistance() > 5f);
        Vector3 velocity = airship.Velocity;
        // At Full in the air the horizontal speed should match Rules.MaxThrust within 1 m/s, and a
        // dot product above 9 shows most of it points along the bow, not sideways.
        Assert.Equal(Rules.MaxThrust, new Vector2(velocity.x, velocity.z).magnitude, 1f);
        Assert.True(Vector3.Dot(velocity, airship.transform.forward) > 9f);
    }

    [Fact]
    public void Job09_BurnerAndPropellerTakePitchAndWarnOnceWhenEmpty()
    {
        AirshipPhysics airship = Build();
        GameObject burner = Part<FuelTank>(airship).gameObject;
        Assert.StartsWith("Burner ( Swamp pitch 0/30 )\n", Hover(burner));
        Assert.False(Me.Interact(burner, false, false));
        Assert.Contains("You have no swamp pitch", Messages);
        Give("VB_SwampPitch", 4);
        Assert.True(Use("VB_SwampPitch", burner));
        Assert.StartsWith("Burner ( Swamp pitch 1/30 )", Hover(burner));
        // With its last argument true the interaction loads all the pitch carried: the one piece
        // from Use plus three more makes 4.
        Assert.True(Me.Interact(burner, false, true));
        Assert.StartsWith("Burner ( Swamp pitch 4/30 )", Hover(burner));
        Assert.Equal(0, Count("VB_SwampPitch"));

        Helm(airship);
        Hold("Jump", 15f);
        // Fifteen seconds of full burner burn half a piece: 4 − 15/30 = 3.5.
        Assert.Equal(4f - 15f / 30f, airship.Fuel, 0.05f);
        ZInput.SetButton("Jump", true);
        Speed("Forward", 3);
        Wait(3f);
        // The burner uses 60/30 = 2 pieces a minute, and the propeller at Full adds half again,
        // making 3.
        Assert.Equal(60f / 30f * (1f + 0.5f), airship.FuelPerMinute, 0.01f);
        // If 2 takes the place of the 30 above, the rate is 45 pieces a minute, and the 3.35
        // pieces left run out in about 4.5 s, inside the 10 s wait.
        Set(Settings.PitchSeconds, 2);
        Wait(10f);
        Assert.Equal(0f, airship.Fuel);
        Assert.Equal((0f, 0f), (airship.BurnerPower, airship.Thrust));
        // Single, not Contains: the warning must appear once although the tank stays empty for the
        // rest of the wait.
        Assert.Single(Messages, "The burner is out of swamp pitch!");
    }

    [Fact]
    public void Job10_AnchorHoldsLowAndIsRefusedHigh()
    {
        AirshipPhysics airship = Board();
        Hold("Jump", 14f);
        Wait(10f);
        float height = airship.MeasureGroundDistance();
        Assert.InRange(height, 3f, 14f);
        Press(KeyCode.K);
        Assert.True(airship.AnchorOn);
        Vector3 spot = airship.transform.position;
        EnvMan.instance.SetWind(Vector3.right, 1f);
        Wait(15f);
        Assert.True(Vector3.Distance(spot, airship.transform.position) < 1f);
        RopeLadder ladder = Part<RopeLadder>(airship);
        Assert.True(ladder.m_left.enabled);
        // Taken as an offset from the ladder, the line's second point should reach down to height
        // 32.3, within 0.25 m.
        Assert.Equal(ladder.transform.position.y - 32.3f, -ladder.m_left.GetPosition(1).y, 0.25f);
        Speed("Forward");
        Assert.False(airship.AnchorOn);

        Hold("Jump", 8f);
        // Eight more seconds of Jump take it above Rules.AnchorMax, where the anchor key is
        // refused.
        Assert.True(airship.MeasureGroundDistance() > Rules.AnchorMax);
        Press(KeyCode.K);
        Assert.False(airship.AnchorOn);
        Assert.Contains("Too high to anchor: the rope ladder only reaches 15 m", Messages);
    }

    [Fact]
    public void Job11_RopeLadderIsClimbedFromItsFootOnly()
    {
        AirshipPhysics airship = Board();
        Hold("Jump", 14f);
        Wait(10f);
        Press(KeyCode.K);
        Wait(0.5f);
        Me.StopShipControl();
        RopeLadder ladder = Part<RopeLadder>(airship);
        // The foot is the ladder line's second point turned into world space.
        Vector3 foot = ladder.transform.TransformPoint(ladder.m_left.GetPosition(1));
        Me.TeleportTo(Game.GroundAt(foot.x - 10f, foot.z));
        Assert.Equal("Rope ladder\n<color=#888888>Too far</color>", Hover(ladder.gameObject));
        Vector3 away = Me.transform.position;
        Me.Interact(ladder.gameObject, false, false);
        Assert.Equal(away, Me.transform.position);
        Me.TeleportTo(Game.GroundAt(foot.x, foot.z));
        Assert.Equal("Rope ladder\n[<color=yellow><b>E</b></color>] Climb up", Hover(ladder.gameObject));
        Me.Interact(ladder.gameObject, false, false);
        Assert.Equal(ladder.m_target.position, Me.transform.position);
    }

    [Fact]
    public void Job19_HitsAndHardLandingsTakeHealth()
    {
        AirshipPhysics airship = Board();
        Hit(airship, 100f);
        Assert.Equal(0.9f, airship.Health, 0.001f);
        Hold("Jump", 25f);
        ZInput.SetButton("Crouch", true);
        Wait(30f);
        Assert.Equal(0f, airship.MeasureGroundDistance());
        Assert.True(airship.LastHardLanding > 3f);
        // Each unit of LastHardLanding above 3 costs 100 of 1000 health points: a value of 5 takes
        // (5 − 3) × 100 / 1000 = 0.2, leaving 0.7.
        Assert.Equal(0.9f - (airship.LastHardLanding - 3f) * 100f / 1000f, airship.Health, 0.001f);
    }

    [Fact]
    public void Job20_AshlandsBurnTheEnvelopeUnlessItIsCeramic()
    {
        AirshipPhysics plain = Board(z: 960f);
        FlyNorth(plain);
        Assert.True(plain.transform.position.z > 1000f);
        Assert.True(plain.GetComponent<Ship>().m_ashdamageEffects.activeSelf);
        Assert.Single(Messages, "The envelope is burning! Get out of the Ashlands!");
        float health = plain.Health;
        Wait(5f);
        // Burning costs about 0.01 of health a second.
        Assert.Equal(health - 0.05f, plain.Health, 0.011f);

        // Build leaves it unfuelled and away from the helm, so the kit is fitted first and only
        // then is it refuelled and boarded.
        AirshipPhysics ceramic = Build(z: 960f);
        Give("VB_Kit_Ceramic", 1);
        Use("VB_Kit_Ceramic", Part<ShipControlls>(ceramic).gameObject);
        Refuel(ceramic, 10);
        Helm(ceramic);
        FlyNorth(ceramic);
        Wait(5f);
        Assert.Equal(1f, ceramic.Health);
        Assert.False(ceramic.GetComponent<Ship>().m_ashdamageEffects.activeSelf);
        Assert.EndsWith("_Glazed", ceramic.transform.Find("Envelope").GetComponent<Renderer>().sharedMaterial.name);
    }

    /// <summary>
    /// Climbs for 14 s, then three presses from Stop set Full for 10 s; north here is +z, the way a
    /// fresh airship is expected to head.
    /// </summary>
    private static void FlyNorth(AirshipPhysics airship)
    {
        Hold("Jump", 14f);
        Speed("Forward", 3);
        Wait(10f);
    }

    [Fact]
    public void Job21_WeatherAndLoadChangeTheHoverTemperature()
    {
        AirshipPhysics airship = Build();
        Wait(1.1f);
        Assert.Equal(90f, airship.HoverTemperature, 0.01f);
        EnvMan.instance.SetForceEnvironment("Cold");
        Part<Container>(airship).GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("BlackMetal"), 100);
        Wait(1.1f);
        // 100 BlackMetal at 12 each is 1200 of 11200: Lerp(90, 120, 0.107) ≈ 93.2, times 0.93 for
        // Cold ≈ 86.7.
        Assert.Equal(Mathf.Lerp(90f, 120f, 100 * 12f / 11200f) * 0.93f, airship.HoverTemperature, 0.01f);
        Helm(airship);
        Wait(1.1f);
        // The pilot adds 100 to the load: 1300/11200 ≈ 0.116 gives ≈ 93.5 × 0.93 ≈ 86.9.
        Assert.Equal(Mathf.Lerp(90f, 120f, (100 * 12f + 100f) / 11200f) * 0.93f, airship.HoverTemperature, 0.01f);
        Set(Settings.WeatherEffect, false);
        Set(Settings.LoadEffect, false);
        Wait(1.1f);
        Assert.Equal(90f, airship.HoverTemperature, 0.01f);
    }

    [Fact]
    public void Job24_AnotherOwnersStateIsShownAndCommandsGoToThatOwner()
    {
        AirshipPhysics airship = Board();
        ZDO zdo = airship.GetComponent<ZNetView>().GetZDO();
        // Any other session id makes this client a non-owner, which reads the airship as the owner
        // wrote it into the ZDO.
        zdo.SetOwner(ZDOMan.GetSessionID() + 1);
        PlayerLoop.Frame();
        zdo.Set(AirshipVisuals.BurnerKey, 0.6f);
        zdo.Set("vb_temperature".GetStableHashCode(), 111f);
        zdo.Set(FuelTank.FuelKey, 7f);
        Wait(0.5f);
        Assert.Equal((0.6f, 111f, 7f), (airship.BurnerPowerSynced, airship.TemperatureSynced, airship.FuelSynced));
        Assert.True(airship.GetComponent<AirshipVisuals>().m_flame.activeSelf);

        // Sent RPCs show up on the console, so it is captured here; the finally restores it even
        // if a step throws, so later tests do not write into this writer.
        var sent = new StringWriter();
        TextWriter console = System.Console.Out;
        System.Console.SetOut(sent);
        try
        {
            Press(KeyCode.K);
            Hold("Jump", 0.5f);
        }
        finally
        {
            System.Console.SetOut(console);
        }
        Assert.Contains("(rpc VB_Anchor sent to peer 2)", sent.ToString());
        Assert.Contains("(rpc VB_Altitude sent to peer 2)", sent.ToString());
        Assert.False(airship.AnchorOn);

        zdo.SetOwner(ZDOMan.GetSessionID());
        PlayerLoop.Frame();
        // With ownership back, the local state starts from the synced 111 and 7.
        Assert.Equal(111f, airship.Temperature, 1f);
        Assert.Equal(7f, airship.Fuel, 0.01f);
    }
}
