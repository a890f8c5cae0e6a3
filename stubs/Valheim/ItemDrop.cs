// Stand-in for the game's ItemDrop: an item lying in the world, with its ItemData and SharedData.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds item data and keeps live drops in a static list. ItemType keeps only a few of the game's
/// types, with the game's numbers, and SharedData keeps only some of its fields.
/// </summary>
public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    private static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        if (m_itemData.m_dropPrefab == null)
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(name.Replace("(Clone)", ""));
        s_instances.Add(this);
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    [Serializable]
    public class ItemData
    {
        public enum ItemType { Material = 1, Consumable = 2, OneHandedWeapon = 3, Trophy = 13 }

        public int m_stack = 1;
        public int m_quality = 1;
        public Vector2i m_gridPos;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public bool m_teleportable = true;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}
