// Stand-in for Jotunn's configs (Jotunn.Configs): what an item, its recipe, a piece and a
// requirement are given, applied to the prefabs and resolved to real items once the game loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig() { }

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        // Null, with a warning, for an item the game doesn't have.
        internal Piece.Requirement Resolve(string owner)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(Item);
            if (prefab == null || !prefab.TryGetComponent(out ItemDrop drop))
            {
                Main.Log.LogWarning(owner + ": requirement " + Item + " is not an item of the game");
                return null;
            }
            return new Piece.Requirement { m_resItem = drop, m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover };
        }

        internal static Piece.Requirement[] ResolveAll(RequirementConfig[] configs, string owner)
        {
            var resolved = new List<Piece.Requirement>();
            foreach (RequirementConfig config in configs ?? Array.Empty<RequirementConfig>())
            {
                Piece.Requirement requirement = config.Resolve(owner);
                if (requirement != null) resolved.Add(requirement);
            }
            return resolved.ToArray();
        }
    }

    /// <summary>
    /// Jotunn's ItemConfig carries more settings than these, such as a repair station and a minimum
    /// station level. Here Apply copies only the name, description, icons and a weight of zero or
    /// more, so the default of -1 leaves the base item's weight.
    /// </summary>
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();
        public Sprite[] Icons { get; set; }
        public float Weight { get; set; } = -1f;
        public int Amount { get; set; } = 1;
        public bool Enabled { get; set; } = true;

        internal void Apply(ItemDrop item)
        {
            ItemDrop.SharedData shared = item.m_itemData.m_shared;
            if (Name != null) shared.m_name = Name;
            if (Description != null) shared.m_description = Description;
            if (Icons != null) shared.m_icons = Icons;
            if (Weight >= 0f) shared.m_weight = Weight;
        }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string CraftingStation { get; set; }
        public Sprite Icon { get; set; }
        public bool Enabled { get; set; } = true;
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();

        internal void Apply(Piece piece)
        {
            if (Name != null) piece.m_name = Name;
            if (Description != null) piece.m_description = Description;
            if (Icon != null) piece.m_icon = Icon;
            piece.m_enabled = Enabled;
        }
    }
}
