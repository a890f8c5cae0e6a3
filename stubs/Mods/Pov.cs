// Stand-in for the Pov mod: a BepInEx plugin that gives crafting stations a speed factor and an
// extra-roll chance, both from its own config entries.
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace Pov
{
    [BepInPlugin("com.sampleauthor.pov", "Pov", "1.0.0")]
    public class PovPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<float> SpeedFactor;
        public static ConfigEntry<float> ExtraRollChance;

        private void Awake()
        {
            SpeedFactor = Config.Bind("Stations", "SpeedFactor", 1f,
                new ConfigDescription("How much faster stations work.", new AcceptableValueRange<float>(0.1f, 10f)));
            ExtraRollChance = Config.Bind("Stations", "ExtraRollChance", 0f,
                new ConfigDescription("Chance that a station makes one more of each item.", new AcceptableValueRange<float>(0f, 1f)));
        }
    }

    public static class PovApi
    {
        public static float GetSpeedFactor(GameObject station) { return PovPlugin.SpeedFactor.Value; }
        public static float GetExtraRollChance(GameObject station) { return PovPlugin.ExtraRollChance.Value; }
    }
}
