/*
 * Registers two craftable items, the envelope and the pitch, with Jotunn's ItemManager. Each is
 * cloned from a base prefab and given its own model, icon and recipe, and icons are skipped on a
 * headless server. The file also builds the hammer piece config for the airship, whose cost
 * includes one envelope. Every registered airship piece is kept so SetAvailable can hide or show
 * them all at once. The fallback icon is read from a picture embedded in the assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace VikingBalloon;

// The crafting items and the airship piece's cost.
internal static class Content
{
    internal const string EnvelopePrefab = "VB_Envelope";
    internal const string PitchPrefab = "VB_SwampPitch";
    internal const string PitchName = "$vb_pitch";

    private static readonly List<Piece> _pieces = new List<Piece>();
    /// <summary>
    /// Each requirement has no extra amount per level and is marked recoverable.
    /// </summary>
    private static readonly RequirementConfig[] EnvelopeCost =
    {
        new RequirementConfig("TrollHide", 20, 0, true), new RequirementConfig("WolfPelt", 10, 0, true),
        new RequirementConfig("LeatherScraps", 20, 0, true), new RequirementConfig("Resin", 20, 0, true),
    };
    private static readonly RequirementConfig[] PitchCost =
    {
        new RequirementConfig("Guck", 1, 0, true), new RequirementConfig("Coal", 2, 0, true), new RequirementConfig("Resin", 1, 0, true),
    };
    private static readonly RequirementConfig[] AirshipCost =
    {
        new RequirementConfig(EnvelopePrefab, 1, 0, true), new RequirementConfig("FineWood", 40, 0, true),
        new RequirementConfig("IronNails", 80, 0, true), new RequirementConfig("SurtlingCore", 4, 0, true),
        new RequirementConfig("DragonTear", 5, 0, true),
    };

    internal static void RegisterItems()
    {
        CustomItem envelope = new CustomItem(EnvelopePrefab, "FineWood", new ItemConfig
        {
            Icons = GUIManager.IsHeadless() ? null : new[] { HudArt.EnvelopeItem() },
            Name = "$vb_envelope", Description = "$vb_envelope_desc", CraftingStation = "piece_workbench",
            Requirements = EnvelopeCost,
        });
        ItemModels.Roll(envelope.ItemPrefab);
        ItemManager.Instance.AddItem(envelope);
        // The envelope recipe has no condition.
        Recipes.Add(envelope, EnvelopeCost, null);

        CustomItem pitch = new CustomItem(PitchPrefab, "Tar", new ItemConfig
        {
            Icons = GUIManager.IsHeadless() ? null : new[] { HudArt.PitchItem() },
            Name = PitchName, Description = "$vb_pitch_desc", CraftingStation = "piece_workbench",
            Requirements = PitchCost,
        });
        ItemModels.Pot(pitch.ItemPrefab);
        ItemManager.Instance.AddItem(pitch);
        // The rule is passed as a function, so it is read when Recipes checks it and not once at
        // registration.
        Recipes.Add(pitch, PitchCost, () => Rules.NeedsPitch);
    }

    internal static PieceConfig AirshipPiece(string name, Sprite icon) => new PieceConfig
    {
        Name = name, Description = "$vb_airship_desc", PieceTable = "Hammer", CraftingStation = "piece_workbench",
        Icon = icon != null ? icon : Icon(), Requirements = AirshipCost,
    };

    internal static void Remember(Piece piece)
    {
        _pieces.Add(piece);
        // The piece is kept so SetAvailable can reach it later.
        Recipes.Add(piece, AirshipCost);
    }

    // A server without this mod would hand out pieces the airship logic isn't on
    internal static void SetAvailable(bool available)
    {
        // Pieces destroyed since registration are skipped.
        foreach (Piece piece in _pieces)
            if (piece != null) piece.m_enabled = available;
        if (!available) Plugin.Log.LogInfo("Server doesn't run Viking Balloon, the airship is hidden in the hammer");
    }

    private static Sprite Icon()
    {
        Texture2D icon = EmbeddedImage("icon.png");
        // The sprite covers the whole texture, pivoted at its centre.
        return icon == null ? null : Sprite.Create(icon, new Rect(0f, 0f, icon.width, icon.height), new Vector2(0.5f, 0.5f));
    }

    internal static Texture2D EmbeddedImage(string name)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        // Resource names are prefixed with the namespace; a missing resource returns null, which
        // Icon passes on as no icon.
        using (Stream stream = assembly.GetManifestResourceStream("VikingBalloon." + name))
        {
            if (stream == null) return null;
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            return AssetUtils.LoadImage(data);
        }
    }
}
