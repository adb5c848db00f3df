/*
 * Supplies the wind as a vector, and the water height under a point, for code that needs them.
 */
using UnityEngine;

namespace VikingBalloon
{
    // The shared source of wind for everything that drifts.
    internal static class Wind
    {
        // The wind direction times its intensity, scaled by the configured
        // maximum; no wind without an environment.
        internal static Vector3 Velocity()
        {
            // Before the environment exists, there is no wind.
            var env = EnvMan.instance;
            if (env == null) return Vector3.zero;
            return env.GetWindDir() * (env.GetWindIntensity() * Rules.WindMax);
        }
    }

    // The water level under a point, sampled at the zone system's water level
    // (30 when there is no zone system).
    internal static class Water
    {
        internal static float Level(Vector3 position, ref WaterVolume volume)
        {
            // The height at which the water is sampled; 30 is used when there is no zone system.
            var plane = ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;
            return Floating.GetWaterLevel(new Vector3(position.x, plane, position.z), ref volume);
        }
    }
}
