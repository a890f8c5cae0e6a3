/*
 * Turns cooked food in the station's container into Leftovers, one item at a time, on the owner's
 * once-a-second tick from the base class. Tick adds the elapsed seconds to the saved progress and
 * removes an item each time a full grind time is covered. It banks that item's food value as
 * points, and each whole block of points becomes one Leftovers in the output store. Progress,
 * points, the active flag and the status are written back to the ZDO, where StatusText reads them.
 */
using System.Linq;
using UnityEngine;

namespace LynxLeftovers
{
    public class MeatGrinder : LeftoverStation
    {
        /// <summary>
        /// Migrated old-format output is stamped with quality 1, which keeps it in stacks apart
        /// from the Stewpot's Hearty quality.
        /// </summary>
        protected override int OutputQuality { get { return 1; } }   // Leftovers

        protected override void Tick(ZDO zdo, Inventory inv, float dt)
        {
            float prog = zdo.GetFloat(KeyProgress, 0f) + dt;
            float pts  = zdo.GetFloat(KeyPoints, 0f);
            // The grind time is floored at 0.1 s and divided by the PovCompat speed factor, so 10
            // s with a factor of 2 gives 5 s per item.
            float perItem = Mathf.Max(0.1f, Plugin.GrindSeconds.Value) / PovCompat.SpeedFactor(m_nview);
            float perLeftover = Mathf.Max(1f, Plugin.PointsPerLeftover.Value);

            bool working = false;
            string status = "";
            int made = 0;
            const int sanity = 1000;   // never spin on a bad config value

            // After a long absence one tick can grind many items: 3601 s of progress at 10 s per
            // item grinds 360 items and keeps 1 s.
            for (int i = 0; i < sanity; i++)
            {
                var item = FindFirst(inv, FoodRules.IsGrindable);
                if (item == null) { prog = 0f; break; }      // idle: drop the partial cut

                working = true;
                status = item.m_shared.m_name;
                if (prog < perItem) break;                    // mid-grind - resume next tick

                // Spare progress carries over to the next item, so 25 s at 10 s per item grinds
                // two items and keeps 5 s.
                prog -= perItem;
                pts  += FoodRules.Value(item);
                inv.RemoveItem(item, 1);

                // Points beyond a whole Leftovers stay banked, so 150 points at 100 per Leftovers
                // makes one and keeps 50.
                while (pts >= perLeftover) { pts -= perLeftover; made++; }
            }

            if (made > 0)
            {
                // Extra rolls from PovCompat are added to this tick's total before one stack is
                // built and stored.
                made += PovCompat.ExtraRolls(m_nview, made);
                var leftovers = NewItem(FoodRules.LeftoversPrefab, made);
                if (leftovers != null)
                    AddOutput(zdo, leftovers);
            }

            zdo.Set(KeyProgress, prog);
            zdo.Set(KeyPoints, pts);
            zdo.Set(KeyActive, working);
            zdo.Set(KeyStatus, status);
        }

        public override string StatusText()
        {
            if (m_nview == null || !m_nview.IsValid()) return "";
            var zdo = m_nview.GetZDO();
            // Shows the banked points as a share of one Leftovers, so 50 of 100 reads 50%.
            float pct = 100f * zdo.GetFloat(KeyPoints, 0f) / Mathf.Max(1f, Plugin.PointsPerLeftover.Value);
            string stat = zdo.GetBool(KeyActive, false)
                ? "Grinding: " + Localize(zdo.GetString(KeyStatus, ""))
                : "<color=#a0a0a0>Idle - add cooked food</color>";
            return Localize(string.Format("\n{0}\nNext Leftovers: {1:0}%", stat, pct) + OutputText());
        }
    }
}
