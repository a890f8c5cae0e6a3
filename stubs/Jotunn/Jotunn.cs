// Stand-in for Jotunn: its attributes and configs, and the managers that clone prefabs, add items
// and Hammer pieces to the game, feed Localization and render icons (blank: no renderer here).
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored, so no version check ever runs, unlike Jotunn, which compares
        /// the mod between client and server on connection.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel enforce, VersionStrictness strictness) { }
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool? IsAdminOnly;
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public string Category;
        public string CraftingStation;
        public Sprite Icon;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        /// <summary>
        /// fixReference is ignored here; in Jotunn it resolves mock references in the prefab.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab.GetComponent<ItemDrop>();
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
    }

    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>();
            PieceConfig = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig PieceConfig { get; }
    }

    public class CustomLocalization
    {
        // The game runs in English, so only English words reach Localization.
        public void AddTranslation(ref string language, Dictionary<string, string> tokenValue)
        {
            if (language != "English") return;
            foreach (KeyValuePair<string, string> kv in tokenValue)
                Localization.instance.AddWord(kv.Key, kv.Value);
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;

        private readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();
        private Transform m_container;

        /// <summary>Fired by the host once the vanilla prefabs stand.</summary>
        public static void InvokeOnVanillaPrefabsAvailable()
        {
            OnVanillaPrefabsAvailable?.Invoke();
        }

        // The clone sits under an inactive container, so it never wakes and the vanilla prefab is untouched.
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            if (m_container == null)
            {
                var go = new GameObject("_JotunnPrefabs");
                go.SetActive(false);
                m_container = go.transform;
            }
            GameObject clone = UnityEngine.Object.Instantiate(GetPrefab(baseName), m_container, false);
            clone.name = name;
            m_prefabs[name] = clone;
            return clone;
        }

        public GameObject GetPrefab(string name)
        {
            return m_prefabs.TryGetValue(name, out GameObject p) ? p : ZNetScene.instance.GetPrefab(name);
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        /// <summary>
        /// This always returns true and registers at once, even for an item already added, unlike
        /// Jotunn, which refuses an item it already holds and returns false.
        /// </summary>
        public bool AddItem(CustomItem customItem)
        {
            customItem.ItemDrop.m_itemData.m_dropPrefab = customItem.ItemPrefab;
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ZNetScene.instance.m_prefabs.Add(customItem.ItemPrefab);
            return true;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        private readonly List<string> m_categories = new List<string>();

        // Applies the config and adds the piece to its table and to ZNetScene.
        public bool AddPiece(CustomPiece customPiece)
        {
            PieceConfig config = customPiece.PieceConfig;
            Piece piece = customPiece.Piece;
            piece.m_name = config.Name;
            piece.m_description = config.Description;
            if (config.Icon != null) piece.m_icon = config.Icon;
            if (!string.IsNullOrEmpty(config.Category)) piece.m_category = AddPieceCategory(config.Category);
            piece.m_craftingStation = PrefabManager.Instance.GetPrefab(config.CraftingStation)?.GetComponent<CraftingStation>();
            piece.m_resources = config.Requirements.Select(r => new Piece.Requirement
            {
                m_resItem = ObjectDB.instance.GetItemPrefab(r.Item).GetComponent<ItemDrop>(),
                m_amount = r.Amount,
                m_amountPerLevel = r.AmountPerLevel,
                m_recover = r.Recover,
            }).ToArray();
            PrefabManager.Instance.GetPrefab("_" + config.PieceTable + "PieceTable").GetComponent<PieceTable>().m_pieces.Add(customPiece.PiecePrefab);
            // Pieces are likewise added with no duplicate check, and the call always returns true;
            // Jotunn returns false for a piece it already holds.
            ZNetScene.instance.m_prefabs.Add(customPiece.PiecePrefab);
            return true;
        }

        // A custom tab gets the next value after the vanilla ones.
        public Piece.PieceCategory AddPieceCategory(string name)
        {
            if (!m_categories.Contains(name)) m_categories.Add(name);
            return Piece.PieceCategory.Max + 1 + m_categories.IndexOf(name);
        }

        public string GetCategoryName(Piece.PieceCategory category)
        {
            int i = category - Piece.PieceCategory.Max - 1;
            return i >= 0 && i < m_categories.Count ? m_categories[i] : category.ToString();
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization m_localization = new CustomLocalization();

        public CustomLocalization GetLocalization() { return m_localization; }
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

        public Sprite Render(RenderRequest renderRequest)
        {
            return new Sprite { name = renderRequest.Target.name };
        }

        public class RenderRequest
        {
            public RenderRequest(GameObject target) { Target = target; }

            public GameObject Target { get; }
            public Quaternion Rotation;
            public int Width = 128;
            public int Height = 128;
            public bool UseCache = true;
        }
    }
}
