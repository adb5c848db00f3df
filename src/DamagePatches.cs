/*
 * Two Harmony prefixes on WearNTear apply the Damage setting only to pieces that carry an
 * AirshipPhysics component. Hits arriving through the damage RPC have their damage modified.
 * Damage applied without HitData is multiplied. At exactly 100% both leave the original call
 * alone.
 */
using HarmonyLib;

namespace VikingBalloon;

// the airship is its hull; the Damage setting scales the hits it takes. At 0% it takes none.
[HarmonyPatch]
internal static class DamagePatches
{
    private static bool IsAirship(WearNTear piece) => piece.TryGetComponent<AirshipPhysics>(out _);

    // a hit scaled on its way in; at 0% the hit is dropped
    [HarmonyPatch(typeof(WearNTear), "RPC_Damage")]
    [HarmonyPrefix]
    private static bool Hit(WearNTear __instance, HitData hit)
    {
        float scale = Rules.Damage;
        if (scale == 1f || !IsAirship(__instance))
        {
            return true;
        }
        hit.m_damage.Modify(scale);
        // Returning false skips the original RPC, so at 0% the hit never lands.
        return scale > 0f;
    }

    // damage applied without a hit: scaled, and at 0% it takes nothing at all
    [HarmonyPatch(typeof(WearNTear), "ApplyDamage")]
    [HarmonyPrefix]
    private static bool Apply(WearNTear __instance, ref float damage, HitData hitData, ref bool __result)
    {
        float scale = Rules.Damage;
        if (scale == 1f || hitData != null || !IsAirship(__instance))
        {
            return true;
        }
        damage *= scale;
        if (scale > 0f)
        {
            return true;
        }
        // With the original skipped, __result false reports that no damage was taken.
        __result = false;
        return false;
    }
}
