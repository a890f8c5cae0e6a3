// Stand-in for the game's Inventory, a grid of item stacks saved through ZPackage, and ZPackage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps items in a list with grid positions. Save and Load pass each item through ZPackage as
/// prefab name, stack, quality and grid x and y only, unlike the game, which also writes a version
/// and further item fields.
/// </summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width;
    private readonly int m_height;

    /// <summary>
    /// Name and background are ignored here; the game's Inventory keeps both.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    // Tops up stacks of the same item and quality, then fills empty slots; false when some is left.
    public bool AddItem(ItemDrop.ItemData item)
    {
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        foreach (ItemDrop.ItemData s in m_inventory)
        {
            if (s.m_shared.m_name != item.m_shared.m_name || s.m_quality != item.m_quality) continue;
            int n = Math.Min(item.m_stack, max - s.m_stack);
            if (n <= 0) continue;
            s.m_stack += n;
            item.m_stack -= n;
        }
        while (item.m_stack > 0)
        {
            Vector2i? slot = FreeSlot();
            if (slot == null) return false;
            ItemDrop.ItemData part = item.m_stack > max ? item.Clone() : item;
            part.m_gridPos = slot.Value;
            if (part != item)
            {
                part.m_stack = max;
                item.m_stack -= max;
            }
            m_inventory.Add(part);
            if (part == item) break;
        }
        return true;
    }

    private Vector2i? FreeSlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (!m_inventory.Any(i => i.m_gridPos.x == x && i.m_gridPos.y == y))
                    return new Vector2i(x, y);
        return null;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        return m_inventory.Remove(item);
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData i in m_inventory)
        {
            pkg.Write(i.m_dropPrefab.name);
            pkg.Write(i.m_stack);
            pkg.Write(i.m_quality);
            pkg.Write(i.m_gridPos.x);
            pkg.Write(i.m_gridPos.y);
        }
    }

    // Each stack is rebuilt from its prefab in ObjectDB; unknown prefabs are left out.
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(pkg.ReadString());
            int stack = pkg.ReadInt(), quality = pkg.ReadInt(), x = pkg.ReadInt(), y = pkg.ReadInt();
            if (prefab == null) continue;
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack;
            item.m_quality = quality;
            item.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(item);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public void Write(int v) { m_writer.Write(v); }
    public void Write(string v) { m_writer.Write(v); }
    public int ReadInt() { return m_reader.ReadInt32(); }
    public string ReadString() { return m_reader.ReadString(); }
    public byte[] GetArray() { return m_stream.ToArray(); }
}
