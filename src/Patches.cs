/*
 * Harmony patches tie the stations and Hearty food into game classes. They let Leftovers hang on
 * item stands and add a station's status to its container hover text. They turn alternate use on a
 * station into a request to eject its output. They also write Hearty values into the food entry
 * that is created when a player eats.
 */
using HarmonyLib;
using UnityEngine;

namespace LynxLeftovers
{
    [HarmonyPatch(typeof(ItemStand), "CanAttach")]
    internal static class ItemStandPatch
    {
        /// <summary>
        /// This only acts when the game refused the item: Leftovers are then allowed if the item
        /// stand has an attach prefab for their drop prefab.
        /// </summary>
        private static void Postfix(ItemDrop.ItemData item, ref bool __result)
        {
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

    // Alt+Use on a station takes its finished items out instead of opening it.
    [HarmonyPatch(typeof(Container), "Interact")]
    internal static class ContainerInteractPatch
    {
        /// <summary>
        /// Returning false skips the original Interact, so the container does not open, and
        /// __result true reports the use as handled. A plain use, or a container without a station,
        /// runs the original unchanged.
        /// </summary>
        private static bool Prefix(Container __instance, bool alt, ref bool __result)
        {
            var station = __instance.GetComponent<LeftoverStation>();
            if (!alt || station == null)
                return true;
            station.RequestTakeOutput();
            __result = true;
            return false;
        }
    }

    // The food entry that eating makes gets the Hearty values.
    [HarmonyPatch(typeof(Player), "EatFood")]
    internal static class PlayerEatFoodPatch
    {
        /// <summary>
        /// Failed eats are skipped. The food entry is matched by reference to the eaten item, and
        /// its health, stamina and eitr are replaced with the values FoodRules gives for that item.
        /// </summary>
        private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            if (!__result)
                return;
            foreach (Player.Food food in __instance.GetFoods())
            {
                if (food.m_item != item)
                    continue;
                food.m_health = FoodRules.Health(item);
                food.m_stamina = FoodRules.Stamina(item);
                food.m_eitr = FoodRules.Eitr(item);
            }
        }
    }
}
