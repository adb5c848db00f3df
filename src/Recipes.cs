/*
 * Keeps a list of recipes and pieces whose cost can be replaced by a config string. Add records
 * each one together with its config entry. Apply runs on spawn and on every config change: it
 * parses each string and writes the result into the recipe or piece, or restores the built-in cost
 * when the text can't be read. Costs does the parsing and rejects the whole string if any pair is
 * bad.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace VikingBalloon;

// Existing recipes take their cost from config, resolved once the game is running.
internal static class Recipes
{
    private sealed class Entry
    {
        public string Name;
        public Recipe Recipe;
        public Piece Piece;
        public Func<bool> Offered;
        public ConfigEntry<string> Setting;
        public Piece.Requirement[] Ours;

        /// <summary>
        /// Reads and writes whichever of Recipe or Piece is set, so one of them must be non-null.
        /// </summary>
        public Piece.Requirement[] Cost
        {
            get => Recipe != null ? Recipe.m_resources : Piece.m_resources;
            set
            {
                if (Recipe != null) Recipe.m_resources = value;
                else Piece.m_resources = value;
            }
        }
    }

    private static readonly List<Entry> Entries = [];
    /// <summary>
    /// The names warned about last time, so the same warning is not logged on every Apply.
    /// </summary>
    private static string _complained = "";

    internal static void Add(CustomItem item, RequirementConfig[] ours, Func<bool> offered = null) =>
        Entries.Add(new Entry { Name = item.ItemPrefab.name, Recipe = item.Recipe.Recipe,
            Offered = offered, Setting = Settings.Cost(item.ItemPrefab.name, ours) });

    internal static void Add(Piece piece, RequirementConfig[] ours) =>
        Entries.Add(new Entry { Name = piece.name, Piece = piece, Setting = Settings.Cost(piece.name, ours) });

    // the config text over the recipe; anything unreadable keeps the built-in cost
    internal static void Apply()
    {
        // Parsing resolves names through GetItemPrefab, so nothing runs until the item database is
        // filled.
        if (ZNetScene.instance == null || ObjectDB.instance == null || ObjectDB.instance.GetItemPrefab("FineWood") == null)
            return; // too early: no world loaded yet
        List<string> complained = [];
        foreach (Entry entry in Entries)
        {
            // The first Apply captures the built-in cost before any override, so later fallbacks
            // go back to it.
            entry.Ours ??= entry.Cost;
            Piece.Requirement[] parsed = Costs(entry.Setting.Value);
            if (parsed == null)
            {
                complained.Add(entry.Name);
                parsed = entry.Ours;
            }
            entry.Cost = parsed;
            // The offer check runs again each time, so a recipe appears once its condition holds.
            if (entry.Recipe != null && entry.Offered != null)
                entry.Recipe.m_enabled = entry.Offered();
        }
        string names = string.Join(", ", complained);
        // Warns only when the set of unreadable names changes; it resets to empty once everything
        // parses, so a later failure warns again.
        if (names.Length > 0 && names != _complained)
            Plugin.Log.LogWarning("Costs: can't read " + names + ", there our own costs stay");
        _complained = names;
    }

    // "Name amount" pairs separated by commas
    private static Piece.Requirement[] Costs(string text)
    {
        List<Piece.Requirement> requirements = [];
        // "Wood 5, Stone 3" gives two requirements; empty parts are skipped, so empty text gives
        // no requirements.
        foreach (string part in (text ?? "").Split(','))
        {
            string[] pair = part.Split([' '], StringSplitOptions.RemoveEmptyEntries);
            if (pair.Length == 0)
                continue;
            // Exactly two words are required, and checking the length first means pair[1] is never
            // read when there is only one word.
            GameObject prefab = pair.Length == 2 ? ObjectDB.instance.GetItemPrefab(pair[0]) : null;
            // An unknown item, a prefab that isn't an item, or an amount outside 1 to 9999 rejects
            // the whole text.
            if (prefab == null || !prefab.TryGetComponent(out ItemDrop drop) ||
                !int.TryParse(pair[1], out int amount) || amount is < 1 or > 9999)
                return null;
            requirements.Add(new Piece.Requirement { m_resItem = drop, m_amount = amount,
                m_amountPerLevel = 0, m_recover = true });
        }
        return requirements.ToArray();
    }
}
