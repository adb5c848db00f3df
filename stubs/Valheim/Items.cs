// Stand-in for the game's items, pieces and storage (Valheim): item prefabs with their shared
// data, the object database, recipes, pieces with requirements and creator, piece tables,
// crafting stations, inventories with a grid and stacks, and containers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared = new SharedData();
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;
        public float GetWeight() => m_shared.m_weight * m_stack;
    }

    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public string m_description = "";
        public int m_maxStackSize = 1;
        public float m_weight = 1f;
        public Sprite[] m_icons = new Sprite[0];
        public PieceTable m_buildPieces;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i != null && i.name == name);

    public Recipe GetRecipe(string itemName) => m_recipes.Find(r => r != null && r.m_item != null && r.m_item.name == itemName);
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true;
    public bool m_waterPiece;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    private ZNetView m_nview;

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    private void Awake() => m_nview = GetComponent<ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public long GetCreator() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_creator) : 0L;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private int m_width;
    private int m_height;

    /// <summary>
    /// The background sprite is dropped in this stub. The game's Inventory keeps it for its grid.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public string m_name { get; }
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public float GetTotalWeight()
    {
        float total = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) total += item.GetWeight();
        return total;
    }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name) count += item.m_stack;
        return count;
    }

    // Fills the stacks there are, then free slots row by row; false when some didn't fit.
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (amount <= 0) break;
            if (item.m_shared != shared) continue;
            int room = Math.Min(amount, shared.m_maxStackSize - item.m_stack);
            if (room <= 0) continue;
            item.m_stack += room;
            amount -= room;
        }
        while (amount > 0)
        {
            Vector2i? slot = FreeSlot();
            if (slot == null) return false;
            int stack = Math.Min(amount, Math.Max(1, shared.m_maxStackSize));
            m_inventory.Add(new ItemDrop.ItemData { m_shared = shared, m_stack = stack, m_gridPos = slot.Value, m_dropPrefab = prefab });
            amount -= stack;
        }
        return true;
    }

    private Vector2i? FreeSlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return null;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0) return;
            if (item.m_shared.m_name != name) continue;
            int take = Math.Min(amount, item.m_stack);
            RemoveItem(item, take);
            amount -= take;
        }
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    // Moves up to amount of a stack from another inventory into this one, as the container screen
    // does; what doesn't fit stays there. Gives how many moved.
    public int MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount)
    {
        int before = CountItems(item.m_shared.m_name);
        AddItem(item.m_dropPrefab, Math.Min(amount, item.m_stack));
        int moved = CountItems(item.m_shared.m_name) - before;
        fromInventory.RemoveItem(item, moved);
        return moved;
    }

    // Puts an item at a slot, swapping with what was there.
    public void MoveItem(ItemDrop.ItemData item, int x, int y)
    {
        ItemDrop.ItemData there = GetItemAt(x, y);
        if (there != null) there.m_gridPos = item.m_gridPos;
        item.m_gridPos = new Vector2i(x, y);
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public int m_width = 3;
    public int m_height = 2;
    private Inventory m_inventory;

    /// <summary>
    /// The inventory starts empty on every Awake and is never written to or read from the ZDO. In
    /// the game a container's contents are saved in its ZDO and loaded from it.
    /// </summary>
    private void Awake() => m_inventory = new Inventory(m_name, null, m_width, m_height);

    public Inventory GetInventory() => m_inventory;
}
