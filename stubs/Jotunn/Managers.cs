// Stand-in for Jotunn's managers (Jotunn.Managers): prefabs cloned and kept inactive, items and
// pieces registered into the game with their requirements resolved, the GUI's front canvas and
// wood panel, localizations, configuration sync from the server, and icon rendering (which hands
// back a blank sprite of the size asked: nothing is rendered).
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private GameObject _container;

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name)
        {
            if (_prefabs.TryGetValue(name, out GameObject prefab)) return prefab;
            GameObject found = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            return found != null ? found : ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        }

        // The clone waits under an inactive holder, so none of its parts wake before it is placed.
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            if (_container == null)
            {
                _container = new GameObject("_JotunnPrefabs");
                _container.SetActive(false);
            }
            GameObject source = GetPrefab(baseName) ?? throw new ArgumentException("No prefab " + baseName);
            GameObject clone = UnityEngine.Object.Instantiate(source, _container.transform);
            clone.name = name;
            _prefabs[name] = clone;
            return clone;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        private readonly List<CustomItem> _items = new List<CustomItem>();
        private bool _registered;

        public void AddItem(CustomItem item)
        {
            _items.Add(item);
            if (_registered) Register(item);
        }

        internal void RegisterAll()
        {
            _registered = true;
            foreach (CustomItem item in _items) Register(item);
        }

        private static void Register(CustomItem item)
        {
            ObjectDB.instance.m_items.Add(item.ItemPrefab);
            ZNetScene.instance.m_prefabs.Add(item.ItemPrefab);
            Recipe recipe = item.Recipe.Recipe;
            recipe.m_resources = RequirementConfig.ResolveAll(item.Recipe.Requirements, item.ItemPrefab.name);
            if (!string.IsNullOrEmpty(item.Recipe.CraftingStation))
                recipe.m_craftingStation = PrefabManager.Instance.GetPrefab(item.Recipe.CraftingStation)?.GetComponent<CraftingStation>();
            ObjectDB.instance.m_recipes.Add(recipe);
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        private readonly List<CustomPiece> _pieces = new List<CustomPiece>();
        private bool _registered;

        public void AddPiece(CustomPiece piece)
        {
            _pieces.Add(piece);
            if (_registered) Register(piece);
        }

        internal void RegisterAll()
        {
            _registered = true;
            foreach (CustomPiece piece in _pieces) Register(piece);
        }

        private static void Register(CustomPiece custom)
        {
            custom.Piece.m_resources = RequirementConfig.ResolveAll(custom.Config.Requirements, custom.PiecePrefab.name);
            if (!string.IsNullOrEmpty(custom.Config.CraftingStation))
                custom.Piece.m_craftingStation = PrefabManager.Instance.GetPrefab(custom.Config.CraftingStation)?.GetComponent<CraftingStation>();
            ZNetScene.instance.m_prefabs.Add(custom.PiecePrefab);
            GameObject tool = ObjectDB.instance.GetItemPrefab(custom.Config.PieceTable);
            PieceTable table = tool != null ? tool.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces : null;
            if (table == null) Main.Log.LogWarning(custom.PiecePrefab.name + ": no piece table " + custom.Config.PieceTable);
            else table.m_pieces.Add(custom.PiecePrefab);
        }
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public static event Action OnCustomGUIAvailable;
        public static GameObject CustomGUIFront { get; private set; }

        public Font AveriaSerifBold { get; } = new Font("AveriaSerifLibre-Bold");

        public static bool IsHeadless() => Application.isBatchMode;

        /// <summary>
        /// Jotunn builds CustomGUIFront as a canvas. Here it is a plain 1920 by 1080 rect with no
        /// Canvas component.
        /// </summary>
        internal static void CreateFront()
        {
            CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform));
            ((RectTransform)CustomGUIFront.transform).sizeDelta = new Vector2(1920f, 1080f);
            OnCustomGUIAvailable?.Invoke();
        }

        /// <summary>
        /// draggable is ignored and the image gets no sprite in this stub. Jotunn's wood panel
        /// shows the game's wood texture and, when draggable, can be moved with the mouse.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f, bool draggable = true)
        {
            var panel = new GameObject("Woodpanel", typeof(RectTransform));
            panel.transform.SetParent(parent, false);
            var rect = (RectTransform)panel.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            panel.AddComponent<Image>().type = Image.Type.Sliced;
            return panel;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        private readonly CustomLocalization _localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => _localization;
    }

    /// <summary>
    /// Empty in this stub. Jotunn's arguments tell, among other things, whether this was the first
    /// synchronization after joining.
    /// </summary>
    public class ConfigurationSynchronizationEventArgs : EventArgs { }

    public class SynchronizationManager
    {
        public static SynchronizationManager Instance { get; } = new SynchronizationManager();
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;
        private readonly List<ConfigEntryBase> _synced = new List<ConfigEntryBase>();

        internal void AddSynced(ConfigEntryBase entry) => _synced.Add(entry);

        // A value that the server sends for a synced entry; false when no such entry is synced.
        public bool ReceiveFromServer(string section, string key, string value)
        {
            ConfigEntryBase entry = _synced.Find(e => e.Definition.Section == section && e.Definition.Key == key);
            if (entry == null) return false;
            entry.SetSerializedValue(value);
            OnConfigurationSynchronized?.Invoke(this, new ConfigurationSynchronizationEventArgs());
            return true;
        }
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

        public class RenderRequest
        {
            public RenderRequest(GameObject target) { Target = target; }
            public GameObject Target { get; }
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public int Width { get; set; } = 128;
            public int Height { get; set; } = 128;
        }

        public Sprite Render(RenderRequest request)
        {
            var texture = new Texture2D(request.Width, request.Height) { name = request.Target.name };
            return Sprite.Create(texture, new Rect(0f, 0f, request.Width, request.Height), new Vector2(0.5f, 0.5f));
        }
    }
}
