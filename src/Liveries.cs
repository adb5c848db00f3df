/*
 * Defines the envelope paints and the brush, registers them as craftable items, and maps an
 * applied item to a livery name and a material. RegisterItems adds each paint and then the brush,
 * and passes every recipe to Recipes so its cost can be overridden. TryPaint is called when an
 * item is used on an envelope: a paint is used up and sets its own livery, while the brush is kept
 * and moves through the loaded designs. Cloth turns a stored livery name into a material, builds
 * and caches each paint's material once, and hands any other name to Designs.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace VikingBalloon;

// Envelope liveries: paint ingredients, the paintbrush item, and envelope materials.
internal static class Liveries
{
    /// <summary>
    /// The paint that stands for the default envelope; Stored turns this name into an empty livery.
    /// </summary>
    internal const string Plain = "white";

    /// <summary>
    /// A stable hash, so the same key comes out on every machine and in every run.
    /// </summary>
    internal static readonly int Key = "vb_livery".GetStableHashCode();

    private sealed class Paint
    {
        public string Name, Prefab;
        public RequirementConfig Dye;
        public Color First, Second;
        public Func<Texture2D> Texture;
        /// <summary>
        /// Localization token for the livery's display name, for example $vb_livery_red for the red
        /// paint.
        /// </summary>
        public string Token => "$vb_livery_" + Name;
    }

    // white paint returns an envelope to the default cloth
    private static readonly Paint[] Paints =
    [
        new() { Name = "white", Prefab = "VB_Paint_White",
                Dye = new RequirementConfig("BoneFragments", 10, 0, true),
                First = new Color(.86f, .84f, .78f), Second = new Color(.72f, .69f, .62f) },
        new() { Name = "red", Prefab = "VB_Paint_Red",
                Dye = new RequirementConfig("Raspberry", 10, 0, true),
                Texture = Airship.RedTexture,
                First = new Color(.62f, .17f, .12f), Second = new Color(.87f, .80f, .65f) },
        new() { Name = "blue", Prefab = "VB_Paint_Blue",
                Dye = new RequirementConfig("Blueberries", 10, 0, true),
                Texture = Airship.BlueTexture,
                First = new Color(.18f, .30f, .58f), Second = new Color(.87f, .80f, .65f) },
        new() { Name = "camo", Prefab = "VB_Paint_Camo",
                Dye = new RequirementConfig("Guck", 5, 0, true),
                Texture = Airship.CamoTexture,
                First = new Color(.33f, .37f, .20f), Second = new Color(.37f, .27f, .17f) },
    ];

    /// <summary>
    /// Maps a paint item's config name, such as $vb_paint_red, to its paint name; TryPaint looks
    /// items up by their shared name, so the two have to match.
    /// </summary>
    private static readonly Dictionary<string, string> NameByItem = [];
    /// <summary>
    /// Envelope materials for each paint, built on first request; a paint with no texture caches
    /// null, so its texture is never requested twice.
    /// </summary>
    private static readonly Dictionary<string, Material> Materials = [];

    // paints
    internal static void RegisterItems()
    {
        foreach (Paint paint in Paints)
        {
            // Every paint costs one QueensJam plus its own dye and is brewed at the mead cauldron.
            ItemConfig config = new()
            {
                Name = "$vb_paint_" + paint.Name,
                Description = "$vb_paint_desc",
                CraftingStation = "piece_MeadCauldron",
                Requirements = [new RequirementConfig("QueensJam", 1, 0, true), paint.Dye],
            };
            // Icons are drawn only when there is a GUI; a headless server registers the items
            // without them.
            if (!GUIManager.IsHeadless())
                config.Icons = [HudArt.BowlItem(paint.First, paint.Second)];

            CustomItem item = new(paint.Prefab, "MeadBaseTasty", config);
            ItemManager.Instance.AddItem(item);
            // Hands the built-in cost to Recipes, which may replace it with the configured cost
            // once a world is loaded.
            Recipes.Add(item, config.Requirements);
            NameByItem[config.Name] = paint.Name;
        }
        RegisterBrush();
    }

    // the queen's brush: one use repaints an envelope with the next loose design
    private const string BrushName = "$vb_brush";

    private static void RegisterBrush()
    {
        // The recipe is offered only while at least one design is loaded; the same check goes to
        // Recipes, so it is run again each time costs are applied.
        ItemConfig config = new()
        {
            Name = BrushName,
            Description = "$vb_brush_desc",
            CraftingStation = "piece_workbench",
            Weight = 1f,
            Enabled = Designs.Count > 0,
            Requirements =
            [
                new RequirementConfig("FineWood", 5, 0, true),
                new RequirementConfig("WolfPelt", 2, 0, true),     // ferrule, bristles
                new RequirementConfig("QueensJam", 1, 0, true),    // red for the tip
                new RequirementConfig("TrophyGoblinKing", 1, 0, true),
            ],
        };
        if (!GUIManager.IsHeadless())
            config.Icons = [HudArt.BrushItem()];

        CustomItem item = new("VB_Brush", "FineWood", config);
        // Replaces the cloned FineWood model with the built brush.
        ItemModels.Brush(item.ItemPrefab);
        // One brush per slot; using it never removes it from the inventory.
        item.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;
        ItemManager.Instance.AddItem(item);
        Recipes.Add(item, config.Requirements, () => Designs.Count > 0);
    }

    internal static bool IsPaint(string name) => Find(name) != null;

    private static Paint Find(string name) => Array.Find(Paints, p => p.Name == name);

    internal static string Title(string name) => Find(name)?.Token ?? Designs.Title(name);

    /// <summary>
    /// The default cloth is stored as an empty livery, so white paint and an unpainted envelope
    /// compare as equal.
    /// </summary>
    private static string Stored(string name) => name == Plain ? "" : name; // stored as empty/plain

    // use a paint or the brush on an envelope to repaint it
    internal static bool TryPaint(Humanoid user, ItemDrop.ItemData item, AirshipPhysics airship)
    {
        // The brush is checked first, and its use always counts as handled.
        if (item.m_shared.m_name == BrushName)
        {
            Brush(user, airship);
            return true;
        }

        // When the item is neither the brush nor a paint, false tells the caller that nothing was
        // painted.
        if (!NameByItem.TryGetValue(item.m_shared.m_name, out string name))
            return false;
        // Checked before the item is removed, so repainting with the current colour costs nothing;
        // it still returns true as a handled use.
        if (airship.Livery == Stored(name))
        {
            user.Message(MessageHud.MessageType.Center, "$vb_paint_already");
            return true;
        }
        user.GetInventory().RemoveItem(item, 1);
        airship.Paint(Stored(name));
        // The paint's title is localised and placed in the {0} slot of the done message.
        user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$vb_paint_done")
            .Replace("{0}", Localization.instance.Localize(Title(name))));
        return true;
    }

    // the brush turns to the next design loaded
    private static void Brush(Humanoid user, AirshipPhysics airship)
    {
        // Without this guard Next would run with no designs to choose from.
        if (Designs.Count == 0)
        {
            user.Message(MessageHud.MessageType.Center, "$vb_brush_none");
            return;
        }
        // at is shown after the title together with the count, for example "Title (2/5)".
        string design = Designs.Next(airship.Livery, out int at);
        airship.Paint(design);
        user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$vb_paint_done")
            .Replace("{0}", $"{Designs.Title(design)} ({at}/{Designs.Count})"));
    }

    // the envelope material for a livery, made from the plain cloth
    internal static Material Cloth(string name, Material plain)
    {
        // Empty stands for the plain cloth, and this includes white paint, which is stored as
        // empty.
        if (string.IsNullOrEmpty(name))
            return plain;
        // Names that are not paints are designs, and Designs supplies their material.
        if (!IsPaint(name))
            return Designs.Cloth(name, plain);
        if (!Materials.TryGetValue(name, out Material mat))
        {
            Texture2D tex = Find(name).Texture?.Invoke();
            // A copy of the plain cloth with only the main texture swapped; null is cached when
            // the paint has no texture.
            Materials[name] = mat = tex == null ? null : new Material(plain)
            {
                name = "VB_Envelope_" + name,
                mainTexture = tex,
            };
        }
        // Uses the plain cloth when the cache holds null.
        return mat != null ? mat : plain;
    }
}
