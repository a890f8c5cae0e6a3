// Stand-in for the game world that the host boots: ZNet, ZNetScene and ObjectDB, and plain
// placeholders of the vanilla prefabs: the ones Content clones, with the children it looks up,
// a few items and foods (Honey among them), one pickable plant, the forge and the Hammer's table.
using System;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

/// <summary>
/// Builds the placeholder world once. Boot adds ZNet, ZNetScene and ObjectDB to one object, then
/// makes item, plant and piece prefabs under the inactive root. Prefab, Item, Child and Mesh build
/// each prefab. Every prefab goes into ZNetScene's list, and items also go into ObjectDB with a
/// word in Localization. Every mesh shares one material of a Custom/Piece shader with two textures.
/// Any food value gives a burn time of 1200.
/// </summary>
public static class Vanilla
{
    private static Transform s_root;
    private static Material s_material;

    public static void Boot()
    {
        var main = new GameObject("_GameMain");
        main.AddComponent<ZNet>();
        main.AddComponent<ZNetScene>();
        main.AddComponent<ObjectDB>();
        // Prefabs sit under an inactive root, so they never wake.
        var root = new GameObject("_vanilla");
        root.SetActive(false);
        s_root = root.transform;
        s_material = new Material(new Shader("Custom/Piece", "_Color", "_MainTex", "_BumpMap")) { name = "piece" };
        s_material.SetTexture("_MainTex", new Texture { name = "piece_d" });
        s_material.SetTexture("_BumpMap", new Texture { name = "piece_n" });

        Mesh(Item("Entrails", "Entrails", ItemType.Material, 50, 0f, 0f, 0f), "attach/entrails");
        Item("Iron", "Iron", ItemType.Material, 30, 0f, 0f, 0f);
        Item("SurtlingCore", "Surtling core", ItemType.Material, 50, 0f, 0f, 0f);
        Item("BarrelRings", "Barrel rings", ItemType.Material, 50, 0f, 0f, 0f);
        Item("CookedMeat", "Cooked meat", ItemType.Consumable, 20, 70f, 50f, 0f);
        Item("YggdrasilPorridge", "Yggdrasil porridge", ItemType.Consumable, 10, 27f, 13f, 80f);
        Item("Honey", "Honey", ItemType.Consumable, 50, 8f, 35f, 0f);
        GameObject berries = Item("Raspberry", "Raspberries", ItemType.Consumable, 50, 7f, 20f, 0f);
        Prefab("RaspberryBush", typeof(Pickable)).GetComponent<Pickable>().m_itemPrefab = berries;

        GameObject barrel = Prefab("piece_chest_barrel", typeof(ZNetView), typeof(Piece), typeof(Container), typeof(WearNTear));
        barrel.layer = LayerMask.NameToLayer("piece");
        barrel.GetComponent<Piece>().m_name = "$piece_chestbarrel";
        var chest = barrel.GetComponent<Container>();
        chest.m_name = "$piece_chestbarrel";
        Child(barrel, "New", typeof(LODGroup));
        chest.m_open = Child(barrel, "New/Open");
        chest.m_closed = Child(barrel, "New/Closed");
        chest.m_open.SetActive(false);
        Mesh(barrel, "New/blackmetalchest");
        Mesh(barrel, "New/blackmetalchestLOD");
        Mesh(barrel, "floor_2x2_snow");
        Child(barrel, "collider", typeof(BoxCollider));

        GameObject windmill = Prefab("windmill", typeof(Piece));
        windmill.GetComponent<Piece>().m_icon = new Sprite { name = "windmill" };
        Mesh(windmill, "grindstone");
        Mesh(windmill, "rotating/propeller");
        Child(windmill, "_enabled/smoke", typeof(ParticleSystem));
        Child(windmill, "_enabled/smoke (1)", typeof(ParticleSystem));
        windmill.transform.Find("_enabled").gameObject.SetActive(false);

        GameObject smoker = Prefab("cauldron_ext7_smoker", typeof(Piece));
        smoker.GetComponent<Piece>().m_icon = new Sprite { name = "cauldron_ext7_smoker" };
        Mesh(smoker, "new/high");
        Child(smoker, "new/SmokerFX", typeof(ParticleSystem));
        Child(Prefab("fire_pit"), "_enabled_high/Point light");

        Prefab("forge", typeof(CraftingStation)).GetComponent<CraftingStation>().m_name = "$piece_forge";
        Prefab("_HammerPieceTable", typeof(PieceTable)).GetComponent<PieceTable>().m_pieces.Add(barrel);
        Localization.instance.AddWord("piece_chestbarrel", "Barrel");
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(s_root, false);
        foreach (Type t in components) go.AddComponent(t);
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static GameObject Item(string name, string word, ItemType type, int stack, float food, float stamina, float eitr)
    {
        GameObject go = Prefab(name, typeof(ItemDrop), typeof(BoxCollider));
        go.layer = LayerMask.NameToLayer("item");
        Mesh(go, "model");
        ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData;
        item.m_dropPrefab = go;
        ItemDrop.ItemData.SharedData s = item.m_shared;
        s.m_name = "$item_" + name.ToLowerInvariant();
        s.m_itemType = type;
        s.m_maxStackSize = stack;
        s.m_food = food;
        s.m_foodStamina = stamina;
        s.m_foodEitr = eitr;
        s.m_foodBurnTime = food > 0f ? 1200f : 0f;
        s.m_icons = new[] { new Sprite { name = name } };
        ObjectDB.instance.m_items.Add(go);
        Localization.instance.AddWord("item_" + name.ToLowerInvariant(), word);
        return go;
    }

    // The child at the path, made with any missing parents, given the components.
    private static GameObject Child(GameObject parent, string path, params Type[] components)
    {
        Transform t = parent.transform;
        foreach (string part in path.Split('/'))
        {
            Transform next = t.Find(part);
            if (next == null)
            {
                next = new GameObject(part).transform;
                next.SetParent(t, false);
            }
            t = next;
        }
        foreach (Type c in components) t.gameObject.AddComponent(c);
        return t.gameObject;
    }

    private static void Mesh(GameObject parent, string path)
    {
        Child(parent, path, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = s_material;
    }
}
