/*
 * BepInEx entry point that needs Jotunn and requires every peer to run the mod at a matching minor
 * version. Awake sets the static logger and binds the admin-only balance settings, which the
 * stations read again on each tick. It then adds the English strings, defers content registration
 * until the vanilla prefabs exist, and applies the Harmony patches. Start hands the same Harmony
 * instance to the optional compatibility hooks.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace LynxLeftovers
{
    [BepInPlugin(Guid, ModName, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid    = "lynx.lynxleftovers";
        public const string ModName = "LynxLeftovers";
        public const string Version = "1.0.2";
        public const string BuildLabel = Version;

        /// <summary>
        /// Static, so station and patch code can reach the plugin and its log without holding a
        /// reference.
        /// </summary>
        public static Plugin Instance;
        public static BepInEx.Logging.ManualLogSource Log;

        public static ConfigEntry<float>  PointsPerLeftover;   // health+stam+eitr -> one Leftovers
        public static ConfigEntry<float>  GrindSeconds;        // grinder time per food item
        public static ConfigEntry<float>  StewSeconds;         // stewpot time per food item
        public static ConfigEntry<float>  StewCostRatio;       // leftovers to make a food's-worth Hearty (before the point rate)
        public static ConfigEntry<float>  HeartyMultiplier;    // health/stam/eitr multiplier on a steeped food
        public static ConfigEntry<string> ExcludedFoods;       // comma-separated prefab names, e.g. "Honey"
        /// <summary>
        /// Read in LeftoverStation.Update, where elapsed time is clamped to this many minutes plus
        /// one second, so 60 allows at most 3601 s of work in one tick.
        /// </summary>
        public static ConfigEntry<float>  MaxCatchUpMinutes;   // offline work cap
        public static ConfigEntry<string> BuildCategory;       // hammer menu category name

        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // One attributes object is shared by every balance entry and marks each of them
            // admin-only for the configuration manager.
            var admin = new ConfigurationManagerAttributes { IsAdminOnly = true };

            // Limited to 10 to 1000; both stations also floor the value at 1 before dividing by
            // it.
            PointsPerLeftover = Config.Bind("Balance", "PointsPerLeftover", 100f,
                new ConfigDescription("Food value (health + stamina + eitr) that makes one Leftovers. The Stewpot uses the same unit.",
                    new AcceptableValueRange<float>(10f, 1000f), admin));

            // Limited to 1 to 600 seconds; the grinder divides it by the PovCompat speed factor.
            GrindSeconds = Config.Bind("Balance", "GrindSeconds", 10f,
                new ConfigDescription("Seconds the Meat Grinder takes per food item.", new AcceptableValueRange<float>(1f, 600f), admin));

            StewSeconds = Config.Bind("Balance", "StewSeconds", 30f,
                new ConfigDescription("Seconds the Stewpot takes to make one food item Hearty.", new AcceptableValueRange<float>(1f, 600f), admin));

            // The Stewpot cost is value × ratio ÷ PointsPerLeftover, so a food worth 80, a ratio
            // of 1 and 100 points per Leftovers costs 0.8 stock.
            StewCostRatio = Config.Bind("Balance", "StewCostRatio", 1f,
                new ConfigDescription("Leftovers cost to make a food Hearty, as a multiple of that food's own value. 1.0 = one food's worth of scraps upgrades one food of equal worth.",
                    new AcceptableValueRange<float>(0.05f, 10f), admin));

            HeartyMultiplier = Config.Bind("Balance", "HeartyMultiplier", 1.15f,
                new ConfigDescription("Multiplier applied to a Hearty food's health, stamina and eitr. Duration is unchanged.",
                    new AcceptableValueRange<float>(1f, 3f), admin));

            // Free text with no acceptable-value range, but still admin-only.
            ExcludedFoods = Config.Bind("Balance", "ExcludedFoods", "Honey",
                new ConfigDescription("Comma-separated item prefab names the grinder and Stewpot refuse, in addition to anything that comes off a pickable plant/bush.", null, admin));

            // A value of 0 is allowed and leaves one second of work per tick after an absence.
            MaxCatchUpMinutes = Config.Bind("Balance", "MaxCatchUpMinutes", 60f,
                new ConfigDescription("When a station's area loads after being away, it catches up on at most this many minutes of work.",
                    new AcceptableValueRange<float>(0f, 1440f), admin));

            // This uses the plain-string description overload, so the entry has no range and no
            // admin flag.
            BuildCategory = Config.Bind("General", "BuildCategory", "Leftovers",
                "Hammer menu tab for the Meat Grinder and Stock Cask. Any non-vanilla name gives them their own tab (default: Leftovers). Vanilla tab names (Misc, Crafting, Furniture...) are accepted but may only show them under the All tab. Restart to apply.");

            AddLocalization();

            // Registering prefabs needs the game's own prefabs, so it waits for this event.
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;

            // The plugin Guid is the Harmony id, and Start hands this same instance to the compat
            // hooks.
            _harmony = new Harmony(Guid);
            // Applies the ItemStand, Container hover and Player.EatFood postfixes and the Container.Interact
            // prefix in this assembly.
            _harmony.PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo(ModName + " " + Version + " loaded");
        }

        private void Start()
        {
            // The compat hooks are applied in Start, after this plugin's Awake has created the
            // Harmony instance they need.
            DrawersCompat.TryApply(_harmony);
            PovCompat.TryApply(_harmony);
            SeneaLCompat.TryApply(_harmony);
        }

        private void OnVanillaPrefabsAvailable()
        {
            // The handler unsubscribes first, so registration runs at most once even if the event
            // fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
            try
            {
                Content.Register();
            }
            catch (System.Exception e)
            {
                // The failure is logged and caught here, so it does not propagate out of the
                // prefab event.
                Log.LogError("Failed to register LynxLeftovers content: " + e);
            }
        }

        private static void AddLocalization()
        {
            // AddTranslation takes the language by ref, which is why lang is a local variable.
            var loc = LocalizationManager.Instance.GetLocalization();
            string lang = "English";
            loc.AddTranslation(ref lang, new System.Collections.Generic.Dictionary<string, string>
            {
                { "item_lynx_leftovers",       "Leftovers" },
                { "item_lynx_leftovers_desc",  "Ground-up scraps of old meals. Rendered into stock in a Stock Cask." },
                { "piece_lynx_grinder",        "Meat Grinder" },
                { "piece_lynx_grinder_desc",   "Put cooked food you'll never eat inside. It grinds it into Leftovers." },
                { "piece_lynx_stockcask",      "Stock Cask" },
                { "piece_lynx_stockcask_desc", "Put Leftovers and a food stack inside. The Leftovers become stock, and food steeped in it comes out Hearty." },
                { "lynx_hearty",               "Hearty" },
            });
        }
    }
}
