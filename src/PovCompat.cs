using System;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace LynxLeftovers
{
    /// <summary>
    /// Takes a station's speed factor and extra-roll chance from the Pov mod. Applied only when
    /// Pov is installed: each tick puts Pov's current values for the station on its ZDO, where
    /// the Meat Grinder and the Stock Cask read them.
    /// </summary>
    internal static class PovCompat
    {
        /// <summary>
        /// Must equal Pov's BepInEx plugin GUID, or nothing is applied.
        /// </summary>
        public const string PovGuid = "com.sampleauthor.pov";

        private const string KeySpeed = "lynx_pov_speed";
        private const string KeyExtra = "lynx_pov_extra";

        private static MethodInfo _speedFactor;
        private static MethodInfo _extraRollChance;

        public static void TryApply(Harmony harmony)
        {
            if (!Chainloader.PluginInfos.ContainsKey(PovGuid))
            {
                return;
            }
            try
            {
                // Pov's API is looked up by name, so nothing here references Pov. A missing method
                // just lowers the count logged below.
                Type api = AccessTools.TypeByName("Pov.PovApi");
                _speedFactor = api != null ? AccessTools.Method(api, "GetSpeedFactor") : null;
                _extraRollChance = api != null ? AccessTools.Method(api, "GetExtraRollChance") : null;
                int applied = (_speedFactor != null ? 1 : 0) + (_extraRollChance != null ? 1 : 0);
                Plugin.Log.LogInfo($"Pov found: applied {applied}/2 station bonuses");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Pov compatibility failed (stations keep their own speed): " + ex.Message);
            }
        }

        /// <summary>
        /// Puts Pov's current speed factor and extra-roll chance for this station on its ZDO.
        /// </summary>
        public static void Refresh(ZNetView nview)
        {
            var args = new object[] { nview.gameObject };
            if (_speedFactor != null)
            {
                nview.GetZDO().Set(KeySpeed, (float)_speedFactor.Invoke(null, args));
            }
            if (_extraRollChance != null)
            {
                nview.GetZDO().Set(KeyExtra, (float)_extraRollChance.Invoke(null, args));
            }
        }

        /// <summary>
        /// How many times faster the station works; 1 without Pov.
        /// </summary>
        public static float SpeedFactor(ZNetView nview)
        {
            return nview.GetZDO().GetFloat(KeySpeed, 1f);
        }

        /// <summary>
        /// Rolls the extra-roll chance once for each of the items made and returns the wins; 0
        /// without Pov.
        /// </summary>
        public static int ExtraRolls(ZNetView nview, int made)
        {
            float chance = nview.GetZDO().GetFloat(KeyExtra, 0f);
            int wins = 0;
            for (int i = 0; i < made; i++)
            {
                if (UnityEngine.Random.value < chance)
                {
                    wins++;
                }
            }
            return wins;
        }
    }
}
