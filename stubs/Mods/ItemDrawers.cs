// Stand-in for the ItemDrawers mod: a BepInEx plugin whose drawers store items by prefab name and
// pick matching drops up from the ground.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

namespace ItemDrawers
{
    [BepInPlugin("com.sampleauthor.itemdrawers", "ItemDrawers", "1.0.0")]
    public class ItemDrawersPlugin : BaseUnityPlugin
    {
    }
}

namespace ItemDrawers.Game
{
    public static class ItemFacts
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PrefabNameOf(ItemDrop.ItemData item)
        {
            return item.m_dropPrefab != null ? item.m_dropPrefab.name : null;
        }
    }

    public class DrawerComponent : MonoBehaviour
    {
        public string m_prefab;
        public int m_count;

        // Takes the item when the drawer is empty or holds the same prefab.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            string prefab = ItemFacts.PrefabNameOf(item);
            if (prefab == null || (m_count > 0 && prefab != m_prefab)) return false;
            m_prefab = prefab;
            m_count += item.m_stack;
            return true;
        }
    }

    public static class DrawerManager
    {
        // Every drop whose object is named after a drawer's prefab goes into that drawer.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RunAutoPickup()
        {
            var drops = (List<ItemDrop>)typeof(ItemDrop).GetField("s_instances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            DrawerComponent[] drawers = Object.FindObjectsOfType<DrawerComponent>();
            foreach (ItemDrop drop in drops.ToList())
            {
                if (drop.m_itemData == null) continue;
                string prefab = drop.name.Replace("(Clone)", "");
                DrawerComponent drawer = drawers.FirstOrDefault(d => d.m_count > 0 && d.m_prefab == prefab);
                if (drawer == null) continue;
                drawer.m_count += drop.m_itemData.m_stack;
                Object.Destroy(drop.gameObject);
            }
        }
    }
}
