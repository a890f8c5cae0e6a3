// The example host: boots the stand-in game, loads LynxLeftovers (and the mods named with --with)
// as BepInEx would, fires Jotunn's event, then runs one command a line from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using ItemDrawers.Game;
using Jotunn.Managers;
using LynxLeftovers;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var mods = new List<string>();
            string config = null;
            // Flags are read in pairs, so an odd trailing argument and any unknown flag are
            // ignored. Repeated --with flags add up and the last --config wins, so "--with
            // Pov,SeneaL --with ItemDrawers" loads three extra mods.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--with") mods.AddRange(args[i + 1].Split(','));
                else if (args[i] == "--config") config = args[i + 1];
            }
            var host = new Host(mods, config);
            string line;
            while ((line = Console.ReadLine()) != null)
                Console.Write(host.Run(line));
        }
    }

    /// <summary>
    /// Holds the game state that command lines act on between calls: the player, the last built
    /// piece, one drawer per prefab and a single item stand.
    /// </summary>
    public class Host
    {
        private static readonly Dictionary<string, Type> s_mods = new Dictionary<string, Type>
        {
            { "ItemDrawers", typeof(ItemDrawers.ItemDrawersPlugin) },
            { "Pov", typeof(Pov.PovPlugin) },
            { "SeneaL", typeof(SeneaL.SeneaLPlugin) },
        };

        private readonly Player m_player;
        /// <summary>
        /// One drawer per prefab name, made on its first drawer command and kept for later drawer
        /// and pickup output.
        /// </summary>
        private readonly Dictionary<string, DrawerComponent> m_drawers = new Dictionary<string, DrawerComponent>();
        private ItemStand m_stand;
        /// <summary>
        /// Count of pieces built so far. It is read before the increment, so the first three pieces
        /// stand at x = 0, 4 and 8.
        /// </summary>
        private int m_built;

        /// <summary>The piece placed last, which the commands act on.</summary>
        public GameObject Piece { get; private set; }

        public Host(IEnumerable<string> mods, string configDir)
        {
            // This must be set before any plugin is constructed, because the plugin base class
            // builds its config file path from Paths.ConfigPath in its constructor.
            if (configDir != null) Paths.ConfigPath = configDir;
            Vanilla.Boot();
            Chainloader.LoadPlugin(typeof(Plugin));
            foreach (string mod in mods)
            {
                if (s_mods.TryGetValue(mod, out Type type)) Chainloader.LoadPlugin(type);
                else Console.WriteLine("unknown mod: " + mod);
            }
            // A zero-length frame gives the freshly loaded plugins their Start before the prefab
            // event fires, so handlers they subscribe there still receive it.
            MonoBehaviour.RunFrame(0f);
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            m_player = new GameObject("Player").AddComponent<Player>();
        }

        /// <summary>Runs one command and returns what it printed, with anything it dropped.</summary>
        public string Run(string line)
        {
            // Empty entries are dropped, so a blank or all-space line produces no output at all.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            // Snapshot of the drops present before the command; whatever appears afterwards is
            // reported as dropped by it.
            var before = new HashSet<ItemDrop>(UnityEngine.Object.FindObjectsOfType<ItemDrop>());
            string output;
            try
            {
                output = Command(w);
            }
            catch (Exception e)
            {
                // Any failure, such as a missing argument, a bad number or an unknown prefab,
                // becomes one error line. The Dropped report is skipped, and changes made before
                // the throw are kept.
                return "error: " + line + ": " + e.Message + "\n";
            }
            var dropped = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Where(d => !before.Contains(d)).Select(d => d.m_itemData).ToList();
            // take and destroy always report, printing "Dropped: nothing" when they leave nothing
            // behind; other commands report only when something appeared.
            if (dropped.Count > 0 || w[0] == "take" || w[0] == "destroy")
                output += "Dropped: " + List(dropped) + "\n";
            return output;
        }

        private string Command(string[] w)
        {
            switch (w[0])
            {
                case "menu":
                    return Menu();
                case "build":
                    // Only these two short names are accepted; anything else throws, and Run turns
                    // that into an error line.
                    string prefab = w[1] == "grinder" ? "LynxMeatGrinder" : w[1] == "cask" ? "LynxStockCask" : throw new ArgumentException("build grinder or cask");
                    Piece = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(4f * m_built++, 0f, 0f), Quaternion.identity);
                    // The game goes on after placing: the new piece has its first frame.
                    MonoBehaviour.RunFrame(1f);
                    return "Built " + L(Piece.GetComponent<Piece>().m_name) + "\n";
                case "put":
                    ItemDrop.ItemData item = NewItem(w[1], int.Parse(w[2]));
                    // When AddItem reports that the items did not all fit, the line gives
                    // item.m_stack after the call as the amount without room.
                    bool fits = Station().GetInventory().AddItem(item);
                    return "Put " + w[2] + " " + w[1] + (fits ? "" : ", no room for " + item.m_stack) + "\n";
                case "wait":
                    // Each frame has one second of delta time; a count of zero or less runs no
                    // frame.
                    for (int i = int.Parse(w[1]); i > 0; i--) MonoBehaviour.RunFrame(1f);
                    return "";
                case "away":
                    // The argument is multiplied by 60 before it is added to the network time, so
                    // "away 2.5" adds 150. One frame then lets components see the jump.
                    ZNet.instance.m_netTime += double.Parse(w[1]) * 60.0;
                    MonoBehaviour.RunFrame(1f);
                    return "";
                case "hover":
                    return Station().GetHoverText() + "\nHolds: " + List(Station().GetInventory().GetAllItems()) + "\n";
                case "take":
                    Station().Interact(m_player, false, true);
                    return "";
                case "destroy":
                    Station().GetComponent<WearNTear>().Destroy();
                    return "";
                case "eat":
                    return Eat(w[1]);
                case "hang":
                    if (!m_stand) m_stand = new GameObject("itemstand").AddComponent<ItemStand>();
                    return "The item stand " + (m_stand.CanAttach(NewItem(w[1], 1)) ? "takes " : "does not take ") + w[1] + "\n";
                case "drawer":
                    return Drawer(w[1]);
                case "pickup":
                    DrawerManager.RunAutoPickup();
                    return Drawers() + "On the ground: " + List(UnityEngine.Object.FindObjectsOfType<ItemDrop>().Select(d => d.m_itemData)) + "\n";
            }
            throw new ArgumentException("unknown command");
        }

        /// <summary>
        /// Describes each piece of the Hammer table on its own line, then the leftovers item. If
        /// that item is missing from ObjectDB, it stops after the pieces with a note.
        /// </summary>
        private static string Menu()
        {
            var sb = new StringBuilder();
            foreach (GameObject p in ZNetScene.instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces)
            {
                Piece piece = p.GetComponent<Piece>();
                // PieceManager gives a custom tab its registered name and any other category its
                // enum name.
                sb.AppendLine("Hammer: " + L(piece.m_name) + " (" + p.name + "), tab " + PieceManager.Instance.GetCategoryName(piece.m_category)
                    + ", station " + (piece.m_craftingStation ? piece.m_craftingStation.name : "none")
                    + ", needs " + string.Join(", ", piece.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount)));
            }
            GameObject go = ObjectDB.instance.GetItemPrefab(FoodRules.LeftoversPrefab);
            if (go == null) return sb + "Item: " + FoodRules.LeftoversPrefab + " is not registered\n";
            ItemDrop.ItemData.SharedData s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            GameObject attach = ItemStand.GetAttachPrefab(go);
            sb.AppendLine("Item: " + L(s.m_name) + " (" + go.name + "), stack " + s.m_maxStackSize + ", weight " + s.m_weight
                + ", food " + s.m_food + "/" + s.m_foodStamina + "/" + s.m_foodEitr + ", teleportable " + s.m_teleportable
                + ", icon " + (s.m_icons.Length > 0 && s.m_icons[0] ? s.m_icons[0].name : "none")
                + ", attach " + (attach ? string.Join(" ", attach.transform.Cast<Transform>().Select(t => t.name)) : "none")
                + ", collider " + (go.GetComponent<BoxCollider>() ? "box" : "none"));
            return sb.ToString();
        }

        private string Eat(string prefab)
        {
            // An item of this prefab lying on the ground is eaten first, one at a time, and the
            // drop is removed when its last one is gone; otherwise a fresh single item is eaten.
            // Example: a drop of 2 becomes 1, then disappears on the next eat.
            ItemDrop drop = FindDrop(prefab);
            ItemDrop.ItemData item = NewItem(prefab, 1);
            if (drop)
            {
                item = drop.m_itemData.Clone();
                item.m_stack = 1;
                if (--drop.m_itemData.m_stack <= 0) UnityEngine.Object.Destroy(drop.gameObject);
            }
            m_player.EatFood(item);
            Player.Food food = m_player.GetFoods().Last();
            string text = string.Format("Ate {0}{1}: health {2:0.##}, stamina {3:0.##}, eitr {4:0.##}\n",
                FoodRules.IsHearty(item) ? "Hearty " : "", prefab, food.m_health, food.m_stamina, food.m_eitr);
            // This second line appears only when the plugin with this GUID is loaded. It prints
            // the values SeneaL.FoodStats gives for the same item.
            if (Chainloader.PluginInfos.ContainsKey("com.sampleauthor.seneal"))
                text += string.Format("SeneaL: health {0:0.##}, stamina {1:0.##}, eitr {2:0.##}\n",
                    SeneaL.FoodStats.GetHealth(item), SeneaL.FoodStats.GetStamina(item), SeneaL.FoodStats.GetEitr(item));
            return text;
        }

        // A drawer for each prefab named; a dropped item of that prefab goes in, else a fresh one.
        private string Drawer(string prefab)
        {
            if (!Chainloader.PluginInfos.ContainsKey("com.sampleauthor.itemdrawers"))
                throw new InvalidOperationException("ItemDrawers is not loaded");
            if (!m_drawers.TryGetValue(prefab, out DrawerComponent drawer))
                m_drawers[prefab] = drawer = new GameObject("drawer").AddComponent<DrawerComponent>();
            ItemDrop drop = FindDrop(prefab);
            int held = drawer.m_count;
            // Cleared so that only a message shown during this UseItem call is reported.
            MessageHud.instance.m_lastMessage = null;
            drawer.UseItem(m_player, drop ? drop.m_itemData : NewItem(prefab, 1));
            // The ground drop is removed only when the drawer's count rose, meaning the item went
            // in; a refused drop stays on the ground.
            if (drop && drawer.m_count > held) UnityEngine.Object.Destroy(drop.gameObject);
            string message = MessageHud.instance.m_lastMessage;
            return (message != null ? "Message: " + message + "\n" : "") + Drawers();
        }

        private string Drawers()
        {
            return string.Concat(m_drawers.Select(kv => "Drawer " + kv.Key + ": " + kv.Value.m_count + "\n"));
        }

        private Container Station()
        {
            // Throws until a piece is built. A destroyed piece also counts as null, so the same
            // error follows once it is gone.
            return Piece ? Piece.GetComponent<Container>() : throw new InvalidOperationException("build a piece first");
        }

        private static ItemDrop FindDrop(string prefab)
        {
            // Null when no drop of that prefab lies around.
            return UnityEngine.Object.FindObjectsOfType<ItemDrop>().FirstOrDefault(d => d.m_itemData.m_dropPrefab.name == prefab);
        }

        private static ItemDrop.ItemData NewItem(string prefab, int count)
        {
            // The prefab's item data is cloned, so setting the stack never changes the prefab
            // itself.
            GameObject go = ObjectDB.instance.GetItemPrefab(prefab) ?? throw new ArgumentException("unknown prefab " + prefab);
            ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = count;
            return item;
        }

        private static string List(IEnumerable<ItemDrop.ItemData> items)
        {
            // Each stack becomes its count, "Hearty " when FoodRules.IsHearty holds, and the
            // prefab name, all joined with commas; an empty sequence gives "nothing".
            string list = string.Join(", ", items.Select(i => i.m_stack + " " + (FoodRules.IsHearty(i) ? "Hearty " : "") + i.m_dropPrefab.name));
            return list.Length > 0 ? list : "nothing";
        }

        private static string L(string text)
        {
            return Localization.instance.Localize(text);
        }
    }
}
