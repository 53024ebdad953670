/*
 * Stops reels like its base operation and, after each reel stops, counts the scatter symbols
 * visible on it into a running total kept across reels. The scatter symbols and the threshold come
 * from the concurrent scatter payout with the lowest count in the previous machine's config. Once
 * the total reaches the threshold, each newly stopped reel that shows a scatter makes every
 * stopped reel spawn symbol counters for the total.
 */
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StopAllReelsWithScattersOperation : StopAllReelsOperation
{
    private int ScatterCount;
    private int ScatterThreshold;
    private List<Symbol> ScatterSymbols;

    public StopAllReelsWithScattersOperation(SimpleMachineView view, float secondsBetweenStops = 0.5f)
        : base(view, secondsBetweenStops)
    {
        ScatterCount = 0;
        ScatterSymbols = new List<Symbol>();

        // The config comes from the previous machine of the last spin result.
        Engine.SlotConfig lastMachineConfig = view.Root.LastSpinResult.PreviousMachine.Config;

        if (lastMachineConfig != null)
        {
            List<Payout> scatterPayouts = lastMachineConfig.Payouts.FindAll(payout => payout is ConcurrentScatterPayout);

            if (scatterPayouts != null && scatterPayouts.Count > 0)
            {
                //ordering by count. Take the payout config with the lowest count, ie the threshold.
                scatterPayouts = scatterPayouts.OrderBy(p => p.Count).ToList();

                ScatterSymbols = scatterPayouts[0].GetMatchingSymbols();
                ScatterThreshold = scatterPayouts[0].Count;
            }
        }
    }

    protected override void DoPostStopAnimations(SimpleReelView reelView)
    {
        // Base stop animations run first, then the scatter count is updated.
        base.DoPostStopAnimations(reelView);

        UpdateScatterCount(reelView);
    }

    private void UpdateScatterCount(SimpleReelView reelView)
    {
        // With no scatter payout the list stays empty and every reel skips counting.
        if (ScatterSymbols.Count == 0)
        {
            return; //no scatters in this game
        }

        List<SimpleSymbol> Symbols = reelView.GetSymbolViews();
        bool hitsScatter = false;

        // Only visible rows 0 to VisibleSymbolHeight-1 are checked. Each row showing a scatter
        // adds one, so a reel with two visible scatters adds two.
        for (int visibleIndex = 0; visibleIndex < reelView.VisibleSymbolHeight; visibleIndex++)
        {
            SimpleSymbol symbolView = Symbols.FirstOrDefault(s => s.VisibleIndex == visibleIndex);

            if (symbolView != null && ScatterSymbols.FirstOrDefault(s => s.Name == symbolView.Symbol.Name) != null)
            {
                ScatterCount += 1;
                hitsScatter = true;
            }
        }

        // Example: threshold 3 and reels landing 1, 0 and 2 scatters give totals of 1, 1 and 3.
        // The third reel both reaches 3 and hits a scatter, so counters spawn. A later reel with
        // no scatter spawns nothing even though the total is 3.
        if (ScatterCount >= ScatterThreshold && hitsScatter)
        {
            foreach (SimpleReelView reel in View.Reels)
            {
                // Only reels that have already stopped get counters. Reels still spinning get them
                // only if a later scatter reel triggers again.
                if (!reel.IsSpinning)
                {
                    reel.SpawnSymbolCounters(ScatterCount, ScatterSymbols);
                }
            }
        }
    }
}
