using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace LynxLeftovers
{
    /// <summary>
    /// Keeps Hearty food out of the ItemDrawers mod, which would otherwise store it as the
    /// plain food. Applied only when ItemDrawers is installed: Hearty food is refused when
    /// used on a drawer, reports no prefab name to the drawers, and is hidden from the
    /// drawers' auto pickup.
    /// </summary>
    internal static class DrawersCompat
    {
        /// <summary>
        /// Must equal ItemDrawers' BepInEx plugin GUID, or nothing is patched.
        /// </summary>
        public const string ItemDrawersGuid = "com.sampleauthor.itemdrawers";

        private static System.Reflection.FieldInfo _instancesField;

        public static void TryApply(Harmony harmony)
        {
            if (!Chainloader.PluginInfos.ContainsKey(ItemDrawersGuid))
            {
                return;
            }
            try
            {
                // Each type and method is looked up by name and patched on its own. A missing one
                // just lowers the count logged below.
                Type drawerComp = AccessTools.TypeByName("ItemDrawers.Game.DrawerComponent");
                Type drawerMgr = AccessTools.TypeByName("ItemDrawers.Game.DrawerManager");
                Type factory = AccessTools.TypeByName("ItemDrawers.Game.ItemFacts");
                // This is ItemDrop's private static list of live drops. Auto pickup is patched
                // only if the field exists.
                _instancesField = AccessTools.Field(typeof(ItemDrop), "s_instances");
                int applied = 0;

                var useItem = drawerComp != null ? AccessTools.Method(drawerComp, "UseItem") : null;
                if (useItem != null)
                {
                    harmony.Patch(useItem, prefix: new HarmonyMethod(typeof(DrawersCompat), nameof(UseItemPrefix)));
                    applied++;
                }
                var prefabNameOf = factory != null ? AccessTools.Method(factory, "PrefabNameOf") : null;
                if (prefabNameOf != null)
                {
                    harmony.Patch(prefabNameOf, postfix: new HarmonyMethod(typeof(DrawersCompat), nameof(PrefabNameOfPostfix)));
                    applied++;
                }
                var runAutoPickup = drawerMgr != null ? AccessTools.Method(drawerMgr, "RunAutoPickup") : null;
                if (runAutoPickup != null && _instancesField != null)
                {
                    harmony.Patch(runAutoPickup,
                        prefix: new HarmonyMethod(typeof(DrawersCompat), nameof(PickupPrefix)),
                        finalizer: new HarmonyMethod(typeof(DrawersCompat), nameof(PickupFinalizer)));
                    applied++;
                }
                Plugin.Log.LogInfo($"ItemDrawers found: applied {applied}/3 Hearty-food compatibility patches");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("ItemDrawers compatibility patch failed (Hearty food may lose its bonus in drawers): " + ex.Message);
            }
        }

        /// <summary>
        /// Refuse to store Hearty food, with an in-game message.
        /// </summary>
        private static bool UseItemPrefix(Humanoid __0, ItemDrop.ItemData __1, ref bool __result)
        {
            // Harmony binds __0 and __1 by argument position, so these patches need none of
            // ItemDrawers' parameter names.
            if (!FoodRules.IsHearty(__1))
            {
                return true;
            }
            if (__0 != null)
            {
                __0.Message(MessageHud.MessageType.Center, "Drawers can't keep Hearty food Hearty", 0, null);
            }
            // Report the use as handled and skip the drawer's own code.
            __result = true;
            return false;
        }

        /// <summary>
        /// Hearty food reports no prefab name to the drawers.
        /// </summary>
        private static void PrefabNameOfPostfix(ItemDrop.ItemData __0, ref string __result)
        {
            if (FoodRules.IsHearty(__0))
            {
                __result = null;
            }
        }

        /// <summary>
        /// Hearty item drops whose item data is blanked during the drawers' auto pickup and
        /// restored afterwards, so the pickup never takes them.
        /// </summary>
        private static readonly List<KeyValuePair<ItemDrop, ItemDrop.ItemData>> Blanked =
            new List<KeyValuePair<ItemDrop, ItemDrop.ItemData>>();

        private static void PickupPrefix()
        {
            // Cleared first so nothing from an earlier run gets restored.
            Blanked.Clear();
            // Anything other than a List<ItemDrop> leaves nothing blanked.
            if (!(_instancesField.GetValue(null) is List<ItemDrop> instances))
            {
                return;
            }
            foreach (ItemDrop id in instances)
            {
                if (id != null && FoodRules.IsHearty(id.m_itemData))
                {
                    Blanked.Add(new KeyValuePair<ItemDrop, ItemDrop.ItemData>(id, id.m_itemData));
                    // The drop stays in the list but carries no item data for the length of the
                    // pickup.
                    id.m_itemData = null;
                }
            }
        }

        private static Exception PickupFinalizer(Exception __exception)
        {
            // Harmony runs a finalizer even when the original throws, so blanked drops always get
            // their data back.
            foreach (KeyValuePair<ItemDrop, ItemDrop.ItemData> kv in Blanked)
            {
                // Drops destroyed during the pickup are skipped.
                if (kv.Key != null)
                {
                    kv.Key.m_itemData = kv.Value;
                }
            }
            Blanked.Clear();
            // Returning the exception unchanged lets it propagate as before.
            return __exception;
        }
    }
}
