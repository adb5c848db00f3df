/*
 * Redirects the game's ship code for hulls listed in Airships and hooks player input, placement
 * and spawning. Each ship patch checks the dictionary first, so other ships keep their original
 * behaviour. Input for the local player is turned into a steer value of 1, 0 or -1 for the
 * airship. On spawn, recipe costs are applied and building is enabled only when the server also
 * runs the plugin.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace VikingBalloon;

[HarmonyPatch]
internal static class Patches
{
    /// <summary>
    /// Ships that are airships, with their physics; a ship not listed here runs its original code.
    /// </summary>
    internal static readonly Dictionary<Ship, AirshipPhysics> Airships = [];
    /// <summary>
    /// Accessors to private game members, bound once when the class loads.
    /// </summary>
    internal static readonly AccessTools.FieldRef<Ship, Ship.Speed> SpeedSetting =
        AccessTools.FieldRefAccess<Ship, Ship.Speed>("m_speed");
    private static readonly AccessTools.FieldRef<Player, GameObject> PlacementGhost =
        AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");
    private static readonly System.Action<Ship, float> UpdateControls =
        AccessTools.MethodDelegate<System.Action<Ship, float>>(AccessTools.Method(typeof(Ship), "UpdateControlls"));

    // steering and buoyancy instead of ship controls
    [HarmonyPatch(typeof(Ship), "CustomFixedUpdate"), HarmonyPrefix]
    private static bool CustomFixedUpdate(Ship __instance, float fixedDeltaTime)
    {
        if (!Airships.ContainsKey(__instance))
            return true;
        // UpdateControls keeps the ship's control state current, and returning false then skips
        // the original fixed update.
        UpdateControls(__instance, fixedDeltaTime);
        return false;
    }

    // forward at full speed engages stage 4
    [HarmonyPatch(typeof(Ship), "RPC_Forward"), HarmonyPrefix]
    private static void Forward(Ship __instance)
    {
        // As a prefix this reads the speed before the press changes it, so only a forward press
        // while the ship is already at Full engages stage 4.
        if (Airships.TryGetValue(__instance, out AirshipPhysics airship) && airship.CanStage4
            && SpeedSetting(__instance) == Ship.Speed.Full)
            airship.SetStage4(true);
    }

    [HarmonyPatch(typeof(Ship), "RPC_Backward"), HarmonyPrefix]
    private static bool Backward(Ship __instance)
    {
        // While stage 4 is on, backward only turns stage 4 off and skips the original, so the
        // speed stays at Full; the next press slows the ship as usual.
        if (!Airships.TryGetValue(__instance, out AirshipPhysics airship) || !airship.Stage4)
            return true;
        airship.SetStage4(false);
        return false;
    }

    // remember who built the envelope
    [HarmonyPatch(typeof(Piece), "SetCreator"), HarmonyPostfix]
    private static void SetCreator(Piece __instance, long uid)
    {
        // Acts only on pieces that carry AirshipPhysics, and only when the creator has just been
        // set to this uid.
        if (__instance.TryGetComponent(out AirshipPhysics airship) && __instance.GetCreator() == uid)
            airship.StoreBuilder(uid);
    }

    // the airship's ghost may be placed over water
    [HarmonyPatch(typeof(Player), "PieceRayTest"), HarmonyPrefix]
    private static void PieceRayTest(Player __instance, ref bool water)
    {
        GameObject ghost = PlacementGhost(__instance);
        // Only the airship's ghost gets water set to true; other ghosts keep the value they were
        // called with.
        if (ghost != null && Utils.GetPrefabName(ghost) == "VB_Airship")
            water = true;
    }

    // at the airship's controls, jump and crouch steer it up and down instead of moving the player
    [HarmonyPatch(typeof(Player), "SetControls"), HarmonyPrefix]
    private static void SetControls(Player __instance, ref bool jump, ref bool crouch)
    {
        // Steering reads the local keys, so other players' controls pass through unchanged.
        if (__instance != Player.m_localPlayer)
            return;
        Ship ship = __instance.GetControlledShip();
        if (ship != null && Airships.TryGetValue(ship, out AirshipPhysics airship))
        {
            // Cleared so the player neither jumps nor crouches while holding the controls.
            jump = false;
            crouch = false;
            int steer = 0;
            // only while no text field takes the input
            if (AirshipPhysics.InputFree())
            {
                // Jump wins when both are held; Steer is called every frame, so releasing both
                // sends 0.
                if (ZInput.GetButton("Jump") || ZInput.GetButton("JoyJump")) steer = 1;
                else if (ZInput.GetButton("Crouch") || ZInput.GetButton("JoyCrouch")) steer = -1;
            }
            airship.Steer(steer);
        }
    }

    // recipes can't be touched before the prefabs are real
    [HarmonyPatch(typeof(Player), "OnSpawned"), HarmonyPostfix]
    private static void OnSpawned(Player __instance)
    {
        if (__instance != Player.m_localPlayer)
            return;
        // Costs need ObjectDB and ZNetScene, and both exist by the time the local player spawns.
        Recipes.Apply();
        // a server that lacks it would spawn envelopes no client can build
        Content.SetAvailable(Jotunn.Utils.ModCompatibility.IsModuleOnServer(Plugin.PluginGuid));
    }
}
