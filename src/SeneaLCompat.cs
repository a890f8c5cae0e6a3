using System;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace LynxLeftovers
{
    /// <summary>
    /// Makes the SeneaL mod's food stats report Hearty values. Applied only when SeneaL is
    /// installed: its health, stamina and eitr readers give FoodRules' values for Hearty food.
    /// </summary>
    internal static class SeneaLCompat
    {
        /// <summary>
        /// Must equal SeneaL's BepInEx plugin GUID, or nothing is patched.
        /// </summary>
        public const string SeneaLGuid = "com.sampleauthor.seneal";

        public static void TryApply(Harmony harmony)
        {
            if (!Chainloader.PluginInfos.ContainsKey(SeneaLGuid))
            {
                return;
            }
            try
            {
                // Each method is looked up by name and patched on its own. A missing one just
                // lowers the count logged below.
                Type stats = AccessTools.TypeByName("SeneaL.FoodStats");
                int applied = Patch(harmony, stats, "GetHealth", nameof(HealthPostfix))
                    + Patch(harmony, stats, "GetStamina", nameof(StaminaPostfix))
                    + Patch(harmony, stats, "GetEitr", nameof(EitrPostfix));
                Plugin.Log.LogInfo($"SeneaL found: applied {applied}/3 Hearty food value patches");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("SeneaL compatibility patch failed (it may show plain values for Hearty food): " + ex.Message);
            }
        }

        private static int Patch(Harmony harmony, Type type, string method, string postfix)
        {
            var original = type != null ? AccessTools.Method(type, method) : null;
            if (original == null)
            {
                return 0;
            }
            harmony.Patch(original, postfix: new HarmonyMethod(typeof(SeneaLCompat), postfix));
            return 1;
        }

        private static void HealthPostfix(ItemDrop.ItemData __0, ref float __result)
        {
            if (FoodRules.IsHearty(__0))
            {
                __result = FoodRules.Health(__0);
            }
        }

        private static void StaminaPostfix(ItemDrop.ItemData __0, ref float __result)
        {
            if (FoodRules.IsHearty(__0))
            {
                __result = FoodRules.Stamina(__0);
            }
        }

        private static void EitrPostfix(ItemDrop.ItemData __0, ref float __result)
        {
            if (FoodRules.IsHearty(__0))
            {
                __result = FoodRules.Eitr(__0);
            }
        }
    }
}
