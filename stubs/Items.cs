// Stand-in for the game's items (ItemDrop and its ItemData), the player's inventory and the item
// database (ObjectDB). An inventory has a fixed number of slots, each holding one stack of at most the
// item's max stack; dropping an item records it where a run reads it, with no world to fall into.
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public static readonly List<(ItemData item, Vector3 position)> Dropped = new List<(ItemData, Vector3)>();
    public ItemData m_itemData = new ItemData();

    public static void DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        // This stub only records a copy of the item with the given stack and returns nothing. The
        // game's DropItem instead spawns the item's drop prefab in the world and returns its
        // ItemDrop.
        var dropped = item.Clone();
        dropped.m_stack = amount;
        Dropped.Add((dropped, position));
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability;
        public long m_crafterID;
        public string m_crafterName = "";
        public int m_worldLevel;
        public bool m_cheated;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public float GetMaxDurability() => m_shared.m_maxDurability;

        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
            public float m_maxDurability = 100f;
        }
    }
}

public class Inventory
{
    private readonly int slots;
    private readonly List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();

    public Inventory(int slots) => this.slots = slots;

    public List<ItemDrop.ItemData> GetAllItems() => items;

    public int GetEmptySlots() => slots - items.Count;

    public bool CanAddItem(GameObject prefab, int stack) => stack <= Room(prefab.GetComponent<ItemDrop>().m_itemData.m_shared, 1);

    /// <summary>Adds the stack to the stacks of the same item, quality and world level, then to empty slots;
    /// null, adding nothing, when it doesn't all fit</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName,
        Vector2i position, bool cheated, bool pickedUp, bool dropIfFullInv)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>();
        var shared = prefab.m_itemData.m_shared;
        if (stack > Room(shared, quality)) return null;
        ItemDrop.ItemData added = null;
        foreach (var item in items)
        {
            if (stack == 0 || !Matches(item, shared, quality) || item.m_stack >= shared.m_maxStackSize) continue;
            var put = Mathf.Min(stack, shared.m_maxStackSize - item.m_stack);
            item.m_stack += put;
            stack -= put;
            added = item;
        }
        while (stack > 0)
        {
            added = prefab.m_itemData.Clone();
            added.m_stack = Mathf.Min(stack, shared.m_maxStackSize);
            added.m_quality = quality;
            added.m_variant = variant;
            added.m_durability = added.GetMaxDurability();
            added.m_crafterID = crafterID;
            added.m_crafterName = crafterName;
            added.m_worldLevel = Game.m_worldLevel;
            added.m_cheated = cheated;
            items.Add(added);
            stack -= added.m_stack;
        }
        return added;
    }

    public int CountItems(string name)
    {
        var count = 0;
        foreach (var item in items)
            if (item.m_shared.m_name == name) count += item.m_stack;
        return count;
    }

    public void RemoveItem(string name, int amount)
    {
        for (var index = items.Count - 1; index >= 0 && amount > 0; index--)
        {
            var item = items[index];
            if (item.m_shared.m_name != name) continue;
            var taken = Mathf.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack == 0) items.RemoveAt(index);
        }
    }

    private int Room(ItemDrop.ItemData.SharedData shared, int quality)
    {
        var room = GetEmptySlots() * shared.m_maxStackSize;
        foreach (var item in items)
            if (Matches(item, shared, quality)) room += Mathf.Max(shared.m_maxStackSize - item.m_stack, 0);
        return room;
    }

    private static bool Matches(ItemDrop.ItemData item, ItemDrop.ItemData.SharedData shared, int quality)
        => item.m_shared.m_name == shared.m_name && item.m_quality == quality && item.m_worldLevel == Game.m_worldLevel;
}

public class ObjectDB
{
    public static ObjectDB instance = new ObjectDB();
    public readonly List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}
