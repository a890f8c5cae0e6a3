// Stand-in for the game's build pieces and what sits on them: Piece, PieceTable, CraftingStation,
// WearNTear, Container, ItemStand and Pickable.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Keeps build pieces as plain data. Container.Awake makes an inventory of m_width by m_height that
/// is never loaded from or saved to a ZDO, unlike the game's container.
/// </summary>
public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, Max, All = 100 }

    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public Sprite m_icon;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class WearNTear : MonoBehaviour
{
    public Action m_onDestroyed;

    public void Destroy()
    {
        m_onDestroyed?.Invoke();
        UnityEngine.Object.Destroy(gameObject);
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public GameObject m_open;
    public GameObject m_closed;
    private Inventory m_inventory;

    private void Awake()
    {
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() { return m_inventory; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] Open");
    }

    // Opening the chest's window is the game's UI, which is not rebuilt: the lid just opens.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        if (m_closed) m_closed.SetActive(false);
        if (m_open) m_open.SetActive(true);
        return true;
    }
}

public class ItemStand : MonoBehaviour
{
    public List<ItemDrop.ItemData.ItemType> m_supportedTypes = new List<ItemDrop.ItemData.ItemType>
        { ItemDrop.ItemData.ItemType.OneHandedWeapon, ItemDrop.ItemData.ItemType.Trophy };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanAttach(ItemDrop.ItemData item)
    {
        return item.m_dropPrefab != null && GetAttachPrefab(item.m_dropPrefab) != null
            && m_supportedTypes.Contains(item.m_shared.m_itemType);
    }

    public static GameObject GetAttachPrefab(GameObject item)
    {
        Transform attach = item.transform.Find("attach");
        return attach ? attach.gameObject : null;
    }
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
}
