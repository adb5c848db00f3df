// Stand-in for Jotunn's entities (Jotunn.Entities): a custom item cloned from a base item with its
// recipe, a custom piece, and a localization that takes translations.
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            itemConfig.Apply(ItemDrop);
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + name;
            recipe.m_item = ItemDrop;
            recipe.m_amount = itemConfig.Amount;
            recipe.m_enabled = itemConfig.Enabled;
            Recipe = new CustomRecipe(recipe, itemConfig.CraftingStation, itemConfig.Requirements);
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public CustomRecipe Recipe { get; }
    }

    public class CustomRecipe
    {
        internal CustomRecipe(Recipe recipe, string craftingStation, RequirementConfig[] requirements)
        {
            Recipe = recipe;
            CraftingStation = craftingStation;
            Requirements = requirements;
        }

        public Recipe Recipe { get; }
        internal string CraftingStation { get; }
        internal RequirementConfig[] Requirements { get; }
    }

    public class CustomPiece
    {
        /// <summary>
        /// fixReference is ignored in this stub. In Jotunn, true makes it swap mock references on
        /// the prefab for the game's real objects.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>() ?? piecePrefab.AddComponent<Piece>();
            pieceConfig.Apply(Piece);
            Config = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        internal PieceConfig Config { get; }
    }

    public class CustomLocalization
    {
        public void AddTranslation(ref string language, Dictionary<string, string> translations) =>
            Localization.instance.AddWords(language, translations);
    }
}
