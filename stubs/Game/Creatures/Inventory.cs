// Stand-in for the game's Inventory: a grid of item stacks.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Inventory
{
    public string m_name;
    public int m_width, m_height;
    public Action m_onChanged;
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// The background sprite argument is dropped here, whereas the game's Inventory keeps it for
    /// its screen.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h) { m_name = name; m_width = w; m_height = h; }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(i => i.m_equipped);
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;
    public bool HaveEmptySlot() => GetEmptySlots() > 0;

    public float GetTotalWeight()
    {
        float w = 0f;
        foreach (var i in m_inventory) w += i.GetWeight();
        return w;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsTeleportable() => m_inventory.TrueForAll(i => i.m_shared.m_teleportable);

    static bool Same(ItemDrop.ItemData a, string name, int quality) => a.m_shared.m_name == name && (quality < 0 || a.m_quality == quality);

    /// <summary>
    /// matchWorldLevel is ignored here, as is worldLevelBased in RemoveItem: only the name and the
    /// quality (any quality when it is negative) decide a match, while the game can also compare
    /// the item's world level.
    /// </summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int n = 0;
        foreach (var i in m_inventory) if (Same(i, name, quality)) n += i.m_stack;
        return n;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        var d = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        return d != null && CanAddItem(d.m_itemData, stack);
    }

    // Room left for this item: free space in its stacks plus the empty slots.
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack < 0) stack = item.m_stack;
        int max = Mathf.Max(1, item.m_shared.m_maxStackSize), room = GetEmptySlots() * max;
        foreach (var i in m_inventory) if (Same(i, item.m_shared.m_name, item.m_quality)) room += Mathf.Max(0, max - i.m_stack);
        return room >= stack;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        var d = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (d == null) return false;
        var item = d.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        item.m_equipped = false;
        return AddItem(item);
    }

    // Fills the stacks already held, then takes empty slots (first free cell, row by row).
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || !CanAddItem(item, item.m_stack)) return false;
        int left = item.m_stack, max = Mathf.Max(1, item.m_shared.m_maxStackSize);
        foreach (var i in m_inventory)
        {
            if (left == 0) break;
            if (!Same(i, item.m_shared.m_name, item.m_quality) || i.m_stack >= max) continue;
            int n = Mathf.Min(max - i.m_stack, left);
            i.m_stack += n; left -= n;
        }
        for (bool first = true; left > 0; first = false)
        {
            var n = first ? item : item.Clone();
            n.m_stack = Mathf.Min(left, max);
            left -= n.m_stack;
            n.m_gridPos = FreeSlot();
            m_inventory.Add(n);
        }
        m_onChanged?.Invoke();
        return true;
    }

    Vector2i FreeSlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool cheated = false)
        => AddItem(name, stack, quality, variant, crafterID, crafterName, cheated, false);

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool cheated, bool pickedUp)
    {
        var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        var d = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (d == null) return null;
        var item = d.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = Mathf.Min(stack, Mathf.Max(1, item.m_shared.m_maxStackSize));
        item.m_quality = quality; item.m_variant = variant; item.m_crafterID = crafterID; item.m_crafterName = crafterName; item.m_pickedUp = pickedUp;
        item.m_equipped = false;
        return AddItem(item) ? item : null;
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var i in m_inventory.ToArray())
        {
            if (amount <= 0) break;
            if (!Same(i, name, itemQuality)) continue;
            int n = Mathf.Min(i.m_stack, amount);
            i.m_stack -= n; amount -= n;
            if (i.m_stack <= 0) m_inventory.Remove(i);
        }
        m_onChanged?.Invoke();
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        m_onChanged?.Invoke();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        m_onChanged?.Invoke();
        return true;
    }
}
