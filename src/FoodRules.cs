using System.Collections.Generic;
using UnityEngine;

namespace LynxLeftovers
{
    /// <summary>
    /// Food classification for leftovers and Hearty food. Hearty food is a single-quality
    /// consumable with food values, raised to quality 2 or more; its food values are scaled
    /// by the configured multiplier.
    /// </summary>
    public static class FoodRules
    {
        public const string LeftoversPrefab = "LynxLeftovers";
        /// <summary>
        /// This is above the highest maxQuality IsHeartyCapable allows (1), so quality 2 or more
        /// marks Hearty rather than an upgrade.
        /// </summary>
        public const int HeartyQuality = 2;

        // Prefab names that may not be ground, rebuilt when the ExcludedFoods config changes.
        private static HashSet<string> _excluded;
        private static string _excludedConfigSnapshot;

        /// <summary>
        /// Name of the item's drop prefab, or null when it has none.
        /// </summary>
        public static string PrefabName(ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null)
            {
                return null;
            }
            return item.m_dropPrefab.name;
        }

        public static float Value(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
            {
                return 0f;
            }
            var s = item.m_shared;
            // Negative values count as 0: food 20, stamina -5 and eitr 0 give 20.
            return Mathf.Max(0f, s.m_food) + Mathf.Max(0f, s.m_foodStamina) + Mathf.Max(0f, s.m_foodEitr);
        }

        public static bool IsHeartyCapable(ItemDrop.ItemData item)
        {
            // maxQuality must be at most 1 and the summed values positive. Leftovers, with all
            // values zero, fail.
            return item != null
                && item.m_shared != null
                && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                && item.m_shared.m_maxQuality <= 1
                && Value(item) > 0f;
        }

        public static bool IsHearty(ItemDrop.ItemData item)
        {
            return item != null && item.m_quality >= HeartyQuality && IsHeartyCapable(item);
        }

        public static bool IsLeftovers(ItemDrop.ItemData item)
        {
            return PrefabName(item) == LeftoversPrefab;
        }

        /// <summary>
        /// Grindable = hearty-capable food with a known prefab that is not on the
        /// exclusion list.
        /// </summary>
        public static bool IsGrindable(ItemDrop.ItemData item)
        {
            if (!IsHeartyCapable(item))
            {
                return false;
            }
            string pn = PrefabName(item);
            // Items with no drop prefab can't be matched against the list and are never grindable.
            if (string.IsNullOrEmpty(pn))
            {
                return false;
            }
            return !Excluded().Contains(pn);
        }

        /// <summary>Cookable by the machines: grindable and not already Hearty.</summary>
        public static bool IsEligibleFood(ItemDrop.ItemData item)
        {
            return IsGrindable(item) && !IsHearty(item);
        }

        /// <summary>
        /// Hearty bonus multiplier from config; 1 for ordinary food.
        /// </summary>
        public static float Multiplier(ItemDrop.ItemData item)
        {
            return IsHearty(item) ? Plugin.HeartyMultiplier.Value : 1f;
        }

        /// <summary>Effective food values with the Hearty multiplier applied.</summary>
        public static float Health(ItemDrop.ItemData item)
        {
            // Not clamped, unlike Value. For example, m_food 30 with a multiplier of 1.5 gives 45,
            // and ordinary food gives 30.
            return item.m_shared.m_food * Multiplier(item);
        }

        public static float Stamina(ItemDrop.ItemData item)
        {
            return item.m_shared.m_foodStamina * Multiplier(item);
        }

        public static float Eitr(ItemDrop.ItemData item)
        {
            return item.m_shared.m_foodEitr * Multiplier(item);
        }

        private static HashSet<string> Excluded()
        {
            // Rebuilt whenever the config string changes.
            string cfg = Plugin.ExcludedFoods.Value ?? "";
            // A cache hit only when the config text is unchanged since the last build.
            if (_excluded != null && cfg == _excludedConfigSnapshot)
            {
                return _excluded;
            }

            // Nothing is cached until the world's prefabs are loaded.
            if (ZNetScene.instance == null)
            {
                // Before the scene exists nothing is cached. This returns the last built set, or
                // an empty one that excludes nothing.
                return _excluded ?? new HashSet<string>();
            }

            // Ordinal comparison: names must match prefab names exactly, case included.
            var set = new HashSet<string>(System.StringComparer.Ordinal);
            foreach (string raw in cfg.Split(','))
            {
                string name = raw.Trim();
                if (name.Length > 0)
                {
                    set.Add(name);
                }
            }
            // Items harvested from pickables are always excluded as well.
            int fromPickables = 0;
            foreach (var pre in ZNetScene.instance.m_prefabs)
            {
                if (pre == null)
                {
                    continue;
                }
                foreach (Pickable p in pre.GetComponentsInChildren<Pickable>(true))
                {
                    // Add is true only for a new name, so the count skips names already listed in
                    // the config.
                    if (p != null && p.m_itemPrefab != null && set.Add(p.m_itemPrefab.name))
                    {
                        fromPickables++;
                    }
                }
            }

            // The set and snapshot are stored together after a full build. A config change
            // rebuilds both and rescans the pickables.
            _excluded = set;
            _excludedConfigSnapshot = cfg;
            Plugin.Log.LogInfo($"Food exclusion list built: {set.Count} items ({fromPickables} from pickables)");
            return set;
        }
    }
}
