using HarmonyLib;
using UnityEngine;

namespace LynxLeftovers
{
    [HarmonyPatch(typeof(ItemStand), "CanAttach")]
    internal static class ItemStandPatch
    {
        private static void Postfix(ItemDrop.ItemData item, ref bool __result)
        {
            // Only ever turns a refusal into acceptance, and only for Leftovers with a drop prefab
            // that has an attachable model. Every other answer stands.
            if (__result || !FoodRules.IsLeftovers(item) || item.m_dropPrefab == null)
                return;
            __result = ItemStand.GetAttachPrefab(item.m_dropPrefab) != null;
        }
    }

    // Surface a station's status on its hover line.
    [HarmonyPatch(typeof(Container), "GetHoverText")]
    internal static class ContainerHoverPatch
    {
        private static void Postfix(Container __instance, ref string __result)
        {
            var station = __instance.GetComponent<LeftoverStation>();
            if (station != null)
                __result += station.StatusText();
        }
    }
}
