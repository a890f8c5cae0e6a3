/*
 * Drives one shared plugin host through text commands such as build, put, wait, take and hover,
 * and asserts on the text each command returns. Some tests also read config entries, game
 * singletons and private members through reflection. Test parallelization is off and every class
 * shares one collection fixture, because the plugin's state is static. Each test's constructor
 * destroys loose drops first. Tests that change a config value put it back in a finally block. One
 * test starts the example assembly as its own process to see how it behaves with no other mods and
 * no .cfg.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using HarmonyLib;
using ItemDrawers.Game;
using LynxLeftovers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The plugin's state is static: the host boots once, with all three mods and a .cfg.
    public class HostFixture
    {
        /// <summary>
        /// Gathers everything written to the console since boot, so log assertions check the whole
        /// history and not just the current test.
        /// </summary>
        public readonly StringWriter Log = new StringWriter();
        public readonly Host Host;

        public HostFixture()
        {
            // Uses a fresh temp directory so that only the .cfg written below is read. Its
            // MaxCatchUpMinutes of 5000 is above what the plugin keeps, and the load test expects
            // 1440.
            string dir = Directory.CreateTempSubdirectory("lynx").FullName;
            File.WriteAllText(Path.Combine(dir, Plugin.Guid + ".cfg"),
                "[Balance]\nMaxCatchUpMinutes = 5000\n\n[General]\n# from the file\nBuildCategory = Furniture\n");
            // Must run before the Host is built, or the load and compat messages would go to the
            // real console.
            Console.SetOut(Log);
            Host = new Host(new[] { "ItemDrawers", "Pov", "SeneaL" }, dir);
        }
    }

    /// <summary>
    /// Binds HostFixture to every class in the "host" collection, so xUnit builds the host once and
    /// hands the same instance to each test.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    [Collection("host")]
    public class JobTests
    {
        private readonly HostFixture m_fixture;

        /// <summary>
        /// xUnit creates a new JobTests for every test, so this cleanup runs before each one. It
        /// keeps MakeHearty's Single() and the ground counts from seeing drops left by earlier
        /// tests.
        /// </summary>
        public JobTests(HostFixture fixture)
        {
            m_fixture = fixture;
            foreach (ItemDrop drop in UnityEngine.Object.FindObjectsOfType<ItemDrop>())
                UnityEngine.Object.Destroy(drop.gameObject);
        }

        private string Run(params string[] lines)
        {
            // Sends each line to Host.Run in order and joins the outputs, so one string holds
            // every command's reply. No lines gives an empty string.
            return string.Concat(lines.Select(m_fixture.Host.Run));
        }

        // One Hearty item of the prefab, dropped on the ground.
        private ItemDrop MakeHearty(string prefab)
        {
            // Puts 2 Leftovers of stock with one item into a cask, waits, and takes the result.
            // Single() throws unless exactly one drop exists afterwards.
            Run("build cask", "put LynxLeftovers 2", "put " + prefab + " 1", "wait 30", "take");
            return UnityEngine.Object.FindObjectsOfType<ItemDrop>().Single();
        }

        private ZDO Zdo()
        {
            // Reads the saved data of Host.Piece, so callers must build something first.
            return m_fixture.Host.Piece.GetComponent<ZNetView>().GetZDO();
        }

        private static string RunExample(string input)
        {
            string dir = Directory.CreateTempSubdirectory("lynx").FullName;
            // Runs the assembly that holds Host as a separate dotnet process, pointed at an empty
            // config directory. Closing stdin ends its input. Stdout is read to the end before
            // WaitForExit, so a full pipe cannot block the child.
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(Host).Assembly.Location + "\" --config \"" + dir + "\"")
                { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir };
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Load_BindsTheCfgClampedAddsStringsAndPatches()
        {
            // GrindSeconds is not in the .cfg, so 10 is its default. The Harmony owners check
            // proves the plugin's own patch is on Container.Interact.
            Assert.Contains("LynxLeftovers 1.0.2 loaded", m_fixture.Log.ToString());
            Assert.Equal(1440f, Plugin.MaxCatchUpMinutes.Value);
            Assert.Equal("Furniture", Plugin.BuildCategory.Value);
            Assert.Equal(10f, Plugin.GrindSeconds.Value);
            Assert.Equal("Leftovers", Localization.instance.Localize("$item_lynx_leftovers"));
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Container), "Interact")).Owners);
        }

        [Fact]
        public void Compat_AppliesWithItsPluginOnly()
        {
            string log = m_fixture.Log.ToString();
            // Each compat line reports how many of that mod's patches applied out of how many were
            // tried.
            Assert.Contains("ItemDrawers found: applied 3/3", log);
            Assert.Contains("Pov found: applied 2/2", log);
            Assert.Contains("SeneaL found: applied 3/3", log);

            // Alone and without a .cfg: no compat, and the default custom tab.
            string alone = RunExample("menu\n");
            Assert.Contains("LynxLeftovers 1.0.2 loaded", alone);
            Assert.DoesNotContain("found", alone);
            Assert.Contains("(LynxMeatGrinder), tab Leftovers,", alone);
        }

        [Fact]
        public void Content_RegistersItemAndPiecesAndLeavesVanillaAlone()
        {
            string menu = Run("menu");
            // Each line gives the full registered description, so any change to stack, weight,
            // recipe, station or tab shows up here. "tab Furniture" comes from the .cfg.
            Assert.Contains("Item: Leftovers (LynxLeftovers), stack 50, weight 0.3, food 0/0/0, teleportable True, icon LynxLeftovers, attach leftovers_jar, collider box", menu);
            Assert.Contains("Meat Grinder (LynxMeatGrinder), tab Furniture, station forge, needs Iron 3, SurtlingCore 1, BarrelRings 2", menu);
            Assert.Contains("Stock Cask (LynxStockCask), tab Furniture, station forge, needs Iron 5, BarrelRings 1", menu);

            // The vanilla prefabs the content is built from must keep their names, colliders,
            // child transforms and category after registration.
            GameObject entrails = ObjectDB.instance.GetItemPrefab("Entrails");
            Assert.Equal("$item_entrails", entrails.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
            Assert.True(entrails.GetComponent<BoxCollider>() && entrails.transform.Find("attach/entrails"));
            GameObject barrel = ZNetScene.instance.GetPrefab("piece_chest_barrel");
            Assert.True(barrel.transform.Find("New/Open") && barrel.transform.Find("New/blackmetalchest") && barrel.transform.Find("collider"));
            Assert.Equal(Piece.PieceCategory.Misc, barrel.GetComponent<Piece>().m_category);

            // A failed registration is logged, not thrown.
            List<GameObject> prefabs = ZNetScene.instance.m_prefabs;
            // With Entrails gone from the prefab list, rerunning the private registration step
            // must fail. The finally block puts the prefab back for later tests.
            prefabs.Remove(entrails);
            try
            {
                AccessTools.Method(typeof(Plugin), "OnVanillaPrefabsAvailable").Invoke(Plugin.Instance, null);
            }
            finally
            {
                prefabs.Add(entrails);
            }
            // The failure shows up only as this log line, because Invoke would have surfaced any
            // exception and failed the test.
            Assert.Contains("Failed to register LynxLeftovers content", m_fixture.Log.ToString());
        }

        [Fact]
        public void BuildTab_VanillaNameSetsTheCategoryEmptyIsCraftingOtherIsCustom()
        {
            // Content is reached by reflection because the test cannot call it directly.
            Type content = typeof(Plugin).Assembly.GetType("LynxLeftovers.Content");
            MethodInfo apply = AccessTools.Method(content, "ApplyVanillaCategory");
            MethodInfo custom = AccessTools.Method(content, "CustomCategoryOrNull");
            Piece piece = new GameObject("tab").AddComponent<Piece>();
            string saved = Plugin.BuildCategory.Value;
            try
            {
                // Each case gives the setting, the category expected on the piece, and the
                // expected custom tab. An empty setting gives Crafting. " furniture " is matched
                // after trimming and regardless of case. "All" is not applied to the piece and
                // becomes the custom tab name.
                foreach (var c in new[] { ("", Piece.PieceCategory.Crafting, null), (" furniture ", Piece.PieceCategory.Furniture, null), ("All", Piece.PieceCategory.Misc, "All") })
                {
                    Plugin.BuildCategory.Value = c.Item1;
                    // Resets to Misc before each call, so the "All" case shows the category was
                    // left untouched.
                    piece.m_category = Piece.PieceCategory.Misc;
                    apply.Invoke(null, new object[] { piece.gameObject });
                    Assert.Equal(c.Item2, piece.m_category);
                    Assert.Equal(c.Item3, custom.Invoke(null, null));
                }
            }
            finally
            {
                Plugin.BuildCategory.Value = saved;
            }
        }

        [Fact]
        public void Grinder_GrindsFoodBanksTheRestAndRefusesExcludedAndPickedFood()
        {
            Assert.Contains("Idle - add cooked food", Run("build grinder", "hover"));
            // Honey and Raspberry are accepted but not ground, so they stay in the store and later
            // show under Holds.
            Assert.Contains("Grinding: Cooked meat", Run("put CookedMeat 3", "put Honey 2", "put Raspberry 1", "wait 5", "hover"));
            string hover = Run("wait 30", "hover");
            Assert.Contains("Next Leftovers: 60%", hover);
            Assert.Contains("Ready: 3 Leftovers", hover);
            Assert.Contains("Holds: 2 Honey, 1 Raspberry", hover);
        }

        [Fact]
        public void StockCask_MakesFoodHeartyWhenThereIsStockEnough()
        {
            // One Leftovers of stock is short of the 1.20 that Cooked meat needs, so the hover
            // shows this warning.
            Assert.Contains("<color=#ff8060>Needs 1.20 stock for Cooked meat</color>",
                Run("build cask", "put LynxLeftovers 1", "put CookedMeat 2", "wait 5", "hover"));
            // With 6 Leftovers of stock, two Cooked meat use 2 × 1.20 = 2.40, leaving the 3.60
            // shown.
            string hover = Run("put LynxLeftovers 5", "wait 65", "hover");
            Assert.Contains("Ready: 2 Hearty Cooked meat", hover);
            Assert.Contains("Stock: 3.60", hover);
        }

        [Fact]
        public void Output_TakeAndDestroyDropTheStoreAndAFullStackDropsByItself()
        {
            Assert.Contains("Dropped: 1 LynxLeftovers", Run("build grinder", "put CookedMeat 1", "wait 10", "take"));
            // The first take already emptied the store, so a second take drops nothing.
            Assert.Contains("Dropped: nothing", Run("take"));
            Assert.Contains("Dropped: 1 LynxLeftovers", Run("put CookedMeat 1", "wait 10", "destroy"));

            float points = Plugin.PointsPerLeftover.Value;
            try
            {
                Plugin.PointsPerLeftover.Value = 10f;
                // Output that reaches the stack size of 50 drops by itself, and the rest stays
                // ready in the grinder.
                Assert.Contains("Dropped: 50 LynxLeftovers", Run("build grinder", "put CookedMeat 5", "wait 50"));
                Assert.Contains("Ready: 10 Leftovers", Run("hover"));
            }
            finally
            {
                Plugin.PointsPerLeftover.Value = points;
            }
        }

        [Fact]
        public void CatchUp_WorksOffTimeAwayUpToTheCap()
        {
            float grind = Plugin.GrindSeconds.Value, cap = Plugin.MaxCatchUpMinutes.Value;
            try
            {
                // At 600 seconds per item, the 60-minute cap lets 120 minutes away count as 60.
                // That grinds 6 items, so 20 − 6 = 14 stay held.
                Plugin.GrindSeconds.Value = 600f;
                Plugin.MaxCatchUpMinutes.Value = 60f;
                Assert.Contains("Holds: 14 CookedMeat", Run("build grinder", "put CookedMeat 20", "away 120", "hover"));
                // With a cap of 0, time away grinds nothing and all 20 stay. The stored progress
                // is expected to read 1.
                Plugin.MaxCatchUpMinutes.Value = 0f;
                Assert.Contains("Holds: 20 CookedMeat", Run("build grinder", "put CookedMeat 20", "away 120", "hover"));
                Assert.Equal(1f, Zdo().GetFloat("lynx_progress"));
            }
            finally
            {
                Plugin.GrindSeconds.Value = grind;
                Plugin.MaxCatchUpMinutes.Value = cap;
            }
        }

        [Fact]
        public void OldSaves_BecomeRealStacksOnFirstTouch()
        {
            Run("build grinder");
            // Mixes a valid entry, an unknown prefab and an entry with no count. Only the 2
            // CookedMeat come out as a drop, and the key is cleared afterwards.
            Zdo().Set("lynx_out", "CookedMeat:2|Nope:1|Bad");
            Assert.Contains("(older items)", Run("hover"));
            Assert.Contains("Dropped: 2 CookedMeat", Run("take"));
            Assert.Equal("", Zdo().GetString("lynx_out"));
        }

        [Fact]
        public void EatingHeartyFood_GivesMultipliedValues()
        {
            MakeHearty("YggdrasilPorridge");
            // Hearty values are the plain ones times 1.15: 27 → 31.05, 13 → 14.95, 80 → 92.
            Assert.Contains("Ate Hearty YggdrasilPorridge: health 31.05, stamina 14.95, eitr 92", Run("eat YggdrasilPorridge"));
            Assert.Contains("Ate YggdrasilPorridge: health 27, stamina 13, eitr 80", Run("eat YggdrasilPorridge"));
        }

        [Fact]
        public void ItemStand_TakesLeftoversOnly()
        {
            // The item stand accepts Leftovers and refuses other items, whether vanilla or food.
            Assert.Contains("The item stand takes LynxLeftovers", Run("hang LynxLeftovers"));
            Assert.Contains("does not take Entrails", Run("hang Entrails"));
            Assert.Contains("does not take CookedMeat", Run("hang CookedMeat"));
        }

        [Fact]
        public void Drawers_RefuseHideAndSkipHeartyFood()
        {
            Assert.Contains("Drawer CookedMeat: 1", Run("drawer CookedMeat"));
            Run("drawer LynxLeftovers");
            ItemDrop hearty = MakeHearty("CookedMeat");
            // A hearty item has no prefab name, so drawers cannot key it.
            Assert.Null(ItemFacts.PrefabNameOf(hearty.m_itemData));
            Assert.Contains("Message: Drawers can't keep Hearty food Hearty", Run("drawer CookedMeat"));

            // After pickup the drawers gain the plain items, and the hearty one stays on the
            // ground.
            string pickup = Run("build grinder", "put CookedMeat 1", "wait 10", "take", "pickup");
            Assert.Contains("Drawer CookedMeat: 1\n", pickup);
            Assert.Contains("Drawer LynxLeftovers: 2\n", pickup);
            Assert.Contains("On the ground: 1 Hearty CookedMeat\n", pickup);
        }

        [Fact]
        public void AutoPickupThatThrows_StillRestoresBlankedDrops()
        {
            ItemDrop hearty = MakeHearty("CookedMeat");
            ItemDrop.ItemData data = hearty.m_itemData;
            // s_instances is private, so it is read by reflection. The null is removed in finally
            // so later pickups do not throw.
            var drops = (List<ItemDrop>)AccessTools.Field(typeof(ItemDrop), "s_instances").GetValue(null);
            // A null left in the list makes the pickup throw.
            drops.Add(null);
            try
            {
                Assert.Throws<NullReferenceException>(DrawerManager.RunAutoPickup);
            }
            finally
            {
                drops.Remove(null);
            }
            // Even after the pickup threw, the drop must hold its original item data object again.
            Assert.Same(data, hearty.m_itemData);
        }

        [Fact]
        public void Pov_SetsStationSpeedAndExtraRolls()
        {
            try
            {
                // Doubling the station speed lets one Cooked meat finish within 5 seconds instead
                // of the default 10.
                Pov.PovPlugin.SpeedFactor.Value = 2f;
                Assert.Contains("Ready: 1 Leftovers", Run("build grinder", "put CookedMeat 1", "wait 5", "hover"));
                // A chance of 1 makes the extra roll happen every time, so one item yields 2
                // Leftovers.
                Pov.PovPlugin.ExtraRollChance.Value = 1f;
                Assert.Contains("Ready: 2 Leftovers", Run("build grinder", "put CookedMeat 1", "wait 5", "hover"));
            }
            finally
            {
                // Restores fixed values, not saved ones, so the test expects 1 and 0 to be the
                // starting values.
                Pov.PovPlugin.SpeedFactor.Value = 1f;
                Pov.PovPlugin.ExtraRollChance.Value = 0f;
            }
        }

        [Fact]
        public void SeneaL_ReportsHeartyValues()
        {
            ItemDrop.ItemData hearty = MakeHearty("YggdrasilPorridge").m_itemData;
            // SeneaL reports the same multiplied values that eating gives, checked to 3 decimal
            // places.
            Assert.Equal(31.05f, SeneaL.FoodStats.GetHealth(hearty), 3);
            Assert.Equal(14.95f, SeneaL.FoodStats.GetStamina(hearty), 3);
            Assert.Equal(92f, SeneaL.FoodStats.GetEitr(hearty), 3);
            ItemDrop.ItemData plain = ObjectDB.instance.GetItemPrefab("YggdrasilPorridge").GetComponent<ItemDrop>().m_itemData;
            Assert.Equal(27f, SeneaL.FoodStats.GetHealth(plain));
        }

        [Fact]
        public void FoodRules_ValueExclusionsAndHearty()
        {
            ItemDrop.ItemData Item(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
            ItemDrop.ItemData meat = Item("CookedMeat");
            // Replaces the shared data so the food values are known: 20 food and −5 stamina give a
            // Value of 20.
            meat.m_shared = new ItemDrop.ItemData.SharedData { m_itemType = ItemDrop.ItemData.ItemType.Consumable, m_food = 20f, m_foodStamina = -5f };
            Assert.Equal(20f, FoodRules.Value(meat));
            meat.m_quality = 2;
            // Quality 2 counts as hearty until the item's own max quality reaches 3.
            Assert.True(FoodRules.IsHearty(meat));
            meat.m_shared.m_maxQuality = 3;
            Assert.False(FoodRules.IsHearty(meat));

            // By default CookedMeat is grindable, while Raspberry, Leftovers and Honey are not.
            Assert.True(FoodRules.IsGrindable(Item("CookedMeat")));
            Assert.False(FoodRules.IsGrindable(Item("Raspberry")));
            Assert.False(FoodRules.IsGrindable(Item("LynxLeftovers")));
            Assert.False(FoodRules.IsGrindable(Item("Honey")));
            string excluded = Plugin.ExcludedFoods.Value;
            try
            {
                // Setting the list to "CookedMeat" makes Honey grindable and CookedMeat not, so
                // the setting replaces the default exclusions.
                Plugin.ExcludedFoods.Value = "CookedMeat";
                Assert.True(FoodRules.IsGrindable(Item("Honey")));
                Assert.False(FoodRules.IsGrindable(Item("CookedMeat")));
            }
            finally
            {
                Plugin.ExcludedFoods.Value = excluded;
            }
        }
    }
}
