using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Finds and shows the flushes of a machine: runs of a flush config's symbols stacked on a reel,
/// each shown with the config's prefab over the rows it covers.
/// </summary>
public class FlushVFXComponent
{
    /// <summary>
    /// Per reel, the run of the config's symbols through the payline's row, grown up and down
    /// while the symbols match; runs shorter than the config's MinHeight are left out.
    /// </summary>
    public List<FlushSpawnDatum> FillVerticalGrid(FlushVFXConfig config, List<SimpleReelView> reels, int visibleSymbolsPerReel, Payline payline)
    {
        var data = new List<FlushSpawnDatum>();
        for (int reel = 0; reel < reels.Count && reel < payline.Rows.Count; reel++)
        {
            int row = payline.Rows[reel];
            if (!IsFlushSymbol(config, reels[reel], row))
            {
                continue;
            }
            int top = row;
            int bottom = row;
            while (top > 0 && IsFlushSymbol(config, reels[reel], top - 1))
            {
                top--;
            }
            while (bottom < visibleSymbolsPerReel - 1 && IsFlushSymbol(config, reels[reel], bottom + 1))
            {
                bottom++;
            }
            int height = bottom - top + 1;
            if (height >= config.MinHeight)
            {
                data.Add(new FlushSpawnDatum { Reel = reel, Row = top, Height = height, PrefabName = config.PrefabName });
            }
        }
        return data;
    }

    /// <summary>
    /// Keeps, tallest first, the flushes that overlap no flush kept on the same reel.
    /// </summary>
    public void FilterOverlappingHeightSpawnData(List<FlushSpawnDatum> unfiltered, List<FlushSpawnDatum> filtered)
    {
        foreach (FlushSpawnDatum datum in unfiltered.OrderByDescending(d => d.Height))
        {
            bool overlaps = filtered.Any(kept => kept.Reel == datum.Reel
                && kept.Row < datum.Row + datum.Height && datum.Row < kept.Row + kept.Height);
            if (!overlaps)
            {
                filtered.Add(datum);
            }
        }
    }

    /// <summary>
    /// Shows the flushes of the reel, centred on the rows each covers.
    /// </summary>
    public void TrySpawnFlushSymbols(SimpleMachineView view, SimpleReelView reel, List<FlushSpawnDatum> data, List<GameObject> instances)
    {
        foreach (FlushSpawnDatum datum in data.Where(d => d.Reel == reel.ReelIndex))
        {
            GameObject prefab = view.LoadAsset<GameObject>(datum.PrefabName);
            if (prefab == null)
            {
                continue;
            }
            GameObject instance = prefab.InstantiateOnParent(reel.SymbolHolder);
            float y = (reel.GetVisibleStopPosition(datum.Row) + reel.GetVisibleStopPosition(datum.Row + datum.Height - 1)) / 2f;
            instance.transform.localPosition = new Vector3(0f, y, -1f);
            instances.Add(instance);
        }
    }

    private static bool IsFlushSymbol(FlushVFXConfig config, SimpleReelView reel, int row)
    {
        SimpleSymbol symbol = reel.GetSymbolAtIndex(row);
        return symbol != null && config.Symbols.Contains(symbol.SymbolName);
    }
}
