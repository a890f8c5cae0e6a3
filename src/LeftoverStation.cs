using System;
using System.Linq;
using UnityEngine;

namespace LynxLeftovers
{
    // State lives on the ZDO so a station advances while its area is loaded and
    // catches up, in one bounded step, when it loads back in - the game clock keeps
    // running while you're away.
    //   lynx_last          game ticks the last tick covered
    //   lynx_progress      seconds worked toward the current food/leftover
    //   lynx_points        banked leftover "points"
    //   lynx_active        1 while working
    //   lynx_status        display string for the station's current food
    public abstract class LeftoverStation : MonoBehaviour
    {
        protected const string KeyLast = "lynx_last";
        protected const string KeyProgress = "lynx_progress";
        protected const string KeyPoints = "lynx_points";
        protected const string KeyActive = "lynx_active";
        protected const string KeyStatus = "lynx_status";
        /// <summary>
        /// lynx_out now holds only the old "Name:count|..." string and is emptied on migration. The
        /// output inventory is also named after this key.
        /// </summary>
        protected const string KeyOutput = "lynx_out";
        private   const string KeyOutInv = "lynx_outinv";
        private   const string RpcTake = "LynxLeftovers_TakeOutput";

        public GameObject m_activeVisual;   // shown while working
        public Transform  m_outputPoint;    // where finished leftovers are dropped

        // Spin animation while working.
        public Transform[] m_spinY;   // around local Y - for main axle
        public Transform[] m_spinZ;   // around local Z - for grind plates
        public float m_spinYSpeed = 120f;   // degrees per second (main grinder)
        public float m_spinZSpeed = -360f;  // degrees per second (grind plates)

        protected ZNetView m_nview;
        protected Container m_container;
        private float m_tickTimer;

        protected abstract int OutputQuality { get; }
        protected abstract void Tick(ZDO zdo, Inventory inv, float dt);
        public abstract string StatusText();

        protected virtual void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_container = GetComponent<Container>();
            // A piece with no ZDO registers no take RPC.
            if (m_nview != null && m_nview.GetZDO() != null)
                m_nview.Register(RpcTake, RPC_TakeOutput);

            var wnt = GetComponent<WearNTear>();
            if (wnt != null)
                wnt.m_onDestroyed += OnDestroyedPiece;
        }

        // ---- output store (a real inventory saved as bytes, so anything the game can carry -
        // ---- including Hearty steeped items with their own names and effects - can sit in it) ----
        private static Inventory LoadOut(ZDO zdo)
        {
            // Holds at most 64 stacks. Once full, AddItem fails and the item drops on the ground
            // instead.
            var inv = new Inventory(KeyOutput, null, 8, 8);
            var bytes = zdo.GetByteArray(KeyOutInv, null);
            // A missing or empty array gives an empty store.
            if (bytes != null && bytes.Length > 0)
                inv.Load(new ZPackage(bytes));
            return inv;
        }

        private static void SaveOut(ZDO zdo, Inventory inv)
        {
            var zp = new ZPackage();
            inv.Save(zp);
            zdo.Set(KeyOutInv, zp.GetArray());
        }

        protected void AddOutput(ZDO zdo, ItemDrop.ItemData item)
        {
            var inv = LoadOut(zdo);
            // Migration runs before the new item is added, so old stacks claim slots first. The
            // single SaveOut below writes both the migrated stacks and the cleared old string.
            MigrateOldOutput(zdo, inv);
            if (!inv.AddItem(item))
                DropItemStack(item, item.m_stack);          // no room at all - don't lose it
            // Any stack the inventory has topped out at comes back out as a solid pile.
            foreach (var s in inv.GetAllItems().ToList())
            {
                // Guarded to at least 1, so an item with a max stack of 0 or 1 drops as soon as it
                // lands. At max 50, a pile reaching 50 drops whole and frees its slot.
                int max = Mathf.Max(1, s.m_shared.m_maxStackSize);
                if (s.m_stack >= max)
                {
                    DropItemStack(s, s.m_stack);
                    inv.RemoveItem(s);
                }
            }
            SaveOut(zdo, inv);
        }

        // A fresh ItemData cloned from the item's own prefab, so it carries its icon, name and
        // tooltip.
        protected static ItemDrop.ItemData NewItem(string prefab, int count)
        {
            var pre = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var drop = pre != null ? pre.GetComponent<ItemDrop>() : null;
            // Null when ObjectDB is not up or the prefab has no ItemDrop. Callers skip null.
            if (drop == null) return null;
            var d = drop.m_itemData.Clone();
            d.m_dropPrefab = pre;
            d.m_stack = count;
            return d;
        }

        // Old string stores ("Name:count|..." in lynx_out) become real stacks on first touch,
        // so saves from before the inventory change lose nothing.
        private void MigrateOldOutput(ZDO zdo, Inventory inv)
        {
            var blob = zdo.GetString(KeyOutput, "");
            if (string.IsNullOrEmpty(blob)) return;
            foreach (var part in blob.Split('|'))
            {
                var kv = part.Split(':');
                int cnt;
                // Parts that don't split into exactly name and count, or whose count is not a
                // positive integer, are skipped.
                if (kv.Length != 2 || !int.TryParse(kv[1], out cnt) || cnt <= 0) continue;
                var d = NewItem(kv[0], cnt);
                // Names that no longer resolve to a prefab are skipped.
                if (d == null) continue;
                d.m_quality = OutputQuality;        // keep Hearty sorted into its own stack
                if (!inv.AddItem(d)) DropItemStack(d, cnt);
            }
            // Emptied so migration happens only once per station.
            zdo.Set(KeyOutput, "");
        }

        private void DropAllOutput()
        {
            var zdo = m_nview.GetZDO();
            var inv = LoadOut(zdo);
            MigrateOldOutput(zdo, inv);
            foreach (var d in inv.GetAllItems().ToList())
                DropItemStack(d, d.m_stack);
            // Cleared and saved straight after dropping, so a second take can't drop the same
            // items again.
            inv.RemoveAll();
            SaveOut(zdo, inv);
        }

        private void DropItemStack(ItemDrop.ItemData item, int count)
        {
            if (item == null || count <= 0) return;
            ItemDrop.DropItem(item, count, OutputPos(), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
        }

        public void RequestTakeOutput()
        {
            if (m_nview != null && m_nview.IsValid())
                m_nview.InvokeRPC(RpcTake);
        }

        private void RPC_TakeOutput(long sender)
        {
            // Only the owner acts, so the output drops once no matter who asked.
            if (m_nview.IsOwner())
                DropAllOutput();
        }

        private void OnDestroyedPiece()
        {
            // The owner empties the store onto the ground when the piece is destroyed.
            if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
                DropAllOutput();
        }

        protected string OutputText()
        {
            if (m_nview == null || !m_nview.IsValid()) return "";
            var zdo = m_nview.GetZDO();
            var parts = LoadOut(zdo).GetAllItems()
                .Select(it => string.Format("{0} {1}{2}",
                    it.m_stack, FoodRules.IsHearty(it) ? "Hearty " : "",
                    Localize(it.m_shared.m_name))).ToList();
            // Hover never migrates (it writes nothing), so unmigrated old stacks are only flagged.
            if (!string.IsNullOrEmpty(zdo.GetString(KeyOutput, "")))
                parts.Add("(older items)");
            if (parts.Count == 0) return "";
            // The $KEY_ tokens are resolved by the Localize call that wraps this in StatusText.
            return "\nReady: " + string.Join(", ", parts) + "\n[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Take it out now";
        }

        protected virtual void Update()
        {
            if (m_nview == null || !m_nview.IsValid()) return;
            // Visuals follow the ZDO flag, so every client shows the owner's state. Only the owner
            // runs the tick below.
            bool active = m_nview.GetZDO().GetBool(KeyActive, false);
            if (m_activeVisual != null && m_activeVisual.activeSelf != active)
                m_activeVisual.SetActive(active);

            if (active)
            {
                float dt = Time.deltaTime;
                if (m_spinY != null)
                    foreach (var t in m_spinY) if (t) t.Rotate(0f, m_spinYSpeed * dt, 0f, Space.Self);
                if (m_spinZ != null)
                    foreach (var t in m_spinZ) if (t) t.Rotate(0f, 0f, m_spinZSpeed * dt, Space.Self);
            }

            if (!m_nview.IsOwner()) return;
            m_tickTimer += Time.deltaTime;
            // The timer only paces ticks to about once a second. How much work is done comes from
            // the game clock below.
            if (m_tickTimer < 1f) return;
            m_tickTimer = 0f;

            var zdo = m_nview.GetZDO();
            var now = ZNet.instance.GetTime();
            long lastTicks = zdo.GetLong(KeyLast, 0L);
            float elapsed = 1f;                         // fresh station: one normal second
            if (lastTicks != 0L)
            {
                elapsed = (float)(now - new DateTime(lastTicks)).TotalSeconds;
                // A backwards clock clamps to 0 seconds of work. After two hours away with a
                // 60-minute cap, the first tick gets 3601 seconds.
                elapsed = Mathf.Clamp(elapsed, 0f, Plugin.MaxCatchUpMinutes.Value * 60f + 1f);
            }
            // Stamped before the inventory check, so time that passes without an inventory is
            // never replayed later.
            zdo.Set(KeyLast, now.Ticks);

            var inv = m_container != null ? m_container.GetInventory() : null;
            if (inv == null) return;

            PovCompat.Refresh(m_nview);
            // A throwing tick keeps whatever it had already written to the ZDO. Its elapsed span
            // is already stamped and won't be retried.
            try { Tick(zdo, inv, elapsed); }
            catch (Exception e) { Plugin.Log.LogError(string.Format("{0} tick failed: {1}", name, e)); }
        }

        // First match in inventory order (top row, left to right) - predictable for the player.
        protected static ItemDrop.ItemData FindFirst(Inventory inv, Func<ItemDrop.ItemData, bool> pred)
        {
            // Null when nothing matches.
            ItemDrop.ItemData best = null;
            foreach (var it in inv.GetAllItems())
            {
                if (!pred(it)) continue;
                if (best == null
                    || it.m_gridPos.y < best.m_gridPos.y
                    || (it.m_gridPos.y == best.m_gridPos.y && it.m_gridPos.x < best.m_gridPos.x))
                    best = it;
            }
            return best;
        }

        protected Vector3 OutputPos()
        {
            return (m_outputPoint != null ? m_outputPoint.position : transform.position + Vector3.up)
                + UnityEngine.Random.insideUnitSphere * 0.05f;
        }

        protected static string Localize(string s)
        {
            return Localization.instance != null ? Localization.instance.Localize(s) : s;
        }
    }
}
