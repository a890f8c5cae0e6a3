/*
 * Makes food Hearty by spending Leftovers. Each owner tick picks the first eligible food and draws
 * whole Leftovers from the container until the banked stock covers that food's cost. After the
 * stew time it removes one food and puts a Hearty copy in the output store. Stock is kept as
 * fractional points on the ZDO, so a Leftovers drawn for one food can pay part of the next. The
 * status stores the name and cost joined by "|", with a "!" prefix when scraps run out; StatusText
 * decodes it.
 */
using System;
using UnityEngine;

namespace LynxLeftovers
{
    public class Stewpot : LeftoverStation
    {
        /// <summary>
        /// Migrated old-format output gets the same quality as the copies Tick stamps.
        /// </summary>
        protected override int OutputQuality { get { return FoodRules.HeartyQuality; } }

        protected override void Tick(ZDO zdo, Inventory inv, float dt)
        {
            float prog = zdo.GetFloat(KeyProgress, 0f) + dt;
            float pts  = zdo.GetFloat(KeyPoints, 0f);
            // The stew time is floored and divided by the speed factor in the same way as the
            // grinder's; the default is 30 s at factor 1.
            float perItem = Mathf.Max(0.1f, Plugin.StewSeconds.Value) / PovCompat.SpeedFactor(m_nview);
            float perLeftover = Mathf.Max(1f, Plugin.PointsPerLeftover.Value);

            bool working = false;
            string status = "";
            // Each pass handles one food, so this caps how many foods a single catch-up tick can
            // finish.
            const int sanity = 1000;

            for (int i = 0; i < sanity; i++)
            {
                var food = FindFirst(inv, FoodRules.IsEligibleFood);
                if (food == null) { prog = 0f; status = ""; break; }

                // The cost is counted in Leftovers: a value of 150, a ratio of 1 and 100 points
                // per Leftovers gives 1.5, so two are drawn and 0.5 stays banked once the food is
                // done.
                float cost = FoodRules.Value(food) * Plugin.StewCostRatio.Value / perLeftover;

                // Draw scraps up to what this food needs, one at a time.
                while (pts + 0.0001f < cost)
                {
                    var scraps = FindFirst(inv, FoodRules.IsLeftovers);
                    if (scraps == null) break;
                    inv.RemoveItem(scraps, 1);
                    pts += 1f;
                }

                // The 0.0001 tolerance stops float rounding from demanding one more Leftovers when
                // the stock already equals the cost.
                if (pts + 0.0001f < cost)
                {
                    // Progress restarts from zero when scraps run short, but the scraps already
                    // drawn stay banked in pts.
                    prog = 0f;
                    status = "!" + food.m_shared.m_name + "|" + cost.ToString("0.00");
                    break;                                     // out of scraps
                }

                working = true;
                status = food.m_shared.m_name + "|" + cost.ToString("0.00");
                if (prog < perItem) break;                     // mid-stew - resume next tick

                prog -= perItem;
                // Because of the tolerance, pts can sit a hair below the cost, so the subtraction
                // is clamped at zero.
                pts = Mathf.Max(0f, pts - cost);
                // The copy is taken before the source stack is reduced. Its quality matches
                // OutputQuality, so migrated old Hearty items stack with new ones.
                var hearty = food.Clone();
                hearty.m_stack = 1;
                hearty.m_quality = FoodRules.HeartyQuality;
                inv.RemoveItem(food, 1);
                // AddOutput may drop a full stack on the ground at the output point instead of
                // storing it.
                AddOutput(zdo, hearty);
            }

            // Written on every tick, so an idle or starved state reaches the hover text.
            zdo.Set(KeyProgress, prog);
            zdo.Set(KeyPoints, pts);
            zdo.Set(KeyActive, working);
            zdo.Set(KeyStatus, status);
        }

        public override string StatusText()
        {
            if (m_nview == null || !m_nview.IsValid()) return "";
            var zdo = m_nview.GetZDO();
            float pts = zdo.GetFloat(KeyPoints, 0f);
            string status = zdo.GetString(KeyStatus, "");

            string line;
            if (string.IsNullOrEmpty(status))
            {
                line = "<color=#a0a0a0>Idle - add Leftovers and a food stack</color>";
            }
            else
            {
                bool starved = status.StartsWith("!");
                // A missing cost part shows as "?"; a blank status was handled above as idle.
                var parts = status.TrimStart('!').Split('|');
                string name = Localize(parts[0]);
                string cost = parts.Length > 1 ? parts[1] : "?";
                line = starved
                    ? "<color=#ff8060>Needs " + cost + " stock for " + name + "</color>"
                    : "Steeping: " + name + " (uses " + cost + " stock)";
            }

            // Count scraps sitting in the inventory too, so the figure matches what will be spent.
            float onHand = 0f;
            if (m_container != null && m_container.GetInventory() != null)
                foreach (var it in m_container.GetInventory().GetAllItems())
                    if (FoodRules.IsLeftovers(it)) onHand += it.m_stack;

            // The figure is banked points plus every Leftovers stack in the container, so 0.5
            // banked and 3 in the container reads 3.50.
            return Localize(string.Format("\n{0}\nStock: {1:0.00}", line, pts + onHand) + OutputText());
        }
    }
}
