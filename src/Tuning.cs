/*
 * Holds the flight, fuel, engine, water and damage values as compile-time constants. These are
 * inlined wherever they are used, so code in another assembly keeps the old values until it is
 * rebuilt. The pairs keep a fixed order: HoverEmpty (90) and HoverFull (120) stay under
 * MaxTemperature (130), and Stage4Thrust (13) exceeds MaxThrust (10). WaterDragSlow (0.06) is
 * above WaterDrag (0.02), and WaterFallFrom (5) is below WaterFallFull (15).
 */
namespace VikingBalloon
{
    // Every number the flight is built on.
    internal static class Tuning
    {
        internal const float HeatRate = 10f;
        internal const float Cooling = 0.02f;
        internal const float Vent = 0.08f;
        internal const float MaxTemperature = 130f;
        internal const float HoverEmpty = 90f;
        internal const float HoverFull = 120f;
        internal const float FullLoad = 11200f;
        internal const float PassengerWeight = 100f;
        internal const float MaxSinkRate = 5f;
        internal const float MaxHeight = 500f;

        internal const int TankSize = 30;
        internal const float ThrustFuelShare = 0.5f;
        internal const float MaxThrust = 10f;
        internal const float Stage4Thrust = 13f;
        internal const float TurnRate = 18f;
        internal const float TurnLag = 0.25f;
        internal const float WindMax = 8f;
        internal const float WindCoupling = 0.3f;
        internal const float SpinUp = 2f;
        internal const float StartPush = 2.3f;
        internal const float WaterDrag = 0.02f;
        internal const float WaterDragSlow = 0.06f;
        internal const float PlaningFrom = 8f;
        internal const float PlaningDrag = 0.1f;
        internal const float PropellerLimit = 20f;
        internal const float SlowExtra = 3f;
        internal const float LoadDepth = 0.3f;
        internal const float HardLandingFrom = 3f;
        internal const float DamagePerMs = 100f;
        internal const float WaveShare = 0.02f;
        internal const float WaterFallFrom = 5f;
        internal const float WaterFallFull = 15f;
        internal const float WaterFallShare = 0.75f;
        internal const float CrashFrom = 5f;
        internal const float CrashShare = 0.4f;
        internal const float LightRange = 40f;
        internal const float SpeedScale = 24f;
    }
}
