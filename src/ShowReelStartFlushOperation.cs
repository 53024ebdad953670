/*
 * Builds spawn data for the flush visual effects and spawns them on each reel. For each flush
 * config it fills a vertical grid from the reels, the visible rows and the first payline, and
 * merges the results without duplicates. The merged list is filtered for overlapping heights into
 * the caller's final list. Each reel then spawns its flush symbols into the caller's instance
 * list. Machines without flush configs complete immediately.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

public class ShowReelStartFlushOperation : MachineViewOperation
{
    /// <summary>
    /// Both lists are kept by reference, not copied, so the caller sees whatever the helper methods
    /// put in them.
    /// </summary>
    public ShowReelStartFlushOperation(SimpleMachineView view, List<GameObject> flushVFXInstances, List<Engine.FlushSpawnDatum> finalFlushSpawnData) : base(view)
    {
        Skippable = false;
        UnfilteredFlushSpawnData = new List<Engine.FlushSpawnDatum>();
        FinalFlushSpawnData = finalFlushSpawnData;
        FlushVFXInstances = flushVFXInstances;
        FlushVFXHelper = new FlushVFXComponent();
    }

    private List<Engine.FlushSpawnDatum> UnfilteredFlushSpawnData
    {
        get;
        set;
    }

    private List<Engine.FlushSpawnDatum> FinalFlushSpawnData
    {
        get;
        set;
    }

    private List<GameObject> FlushVFXInstances
    {
        get;
        set;
    }

    private FlushVFXComponent FlushVFXHelper
    {
        get;
        set;
    }

    protected override IEnumerator Process()
    {
        if (View.Machine.Config.FlushVFXConfigs == null)
        {
            Complete();
            yield break;
        }

        Engine.MachineSymbols machineSymbols = new Engine.MachineSymbols();

        foreach (Engine.FlushVFXConfig flushVFXConfig in Config.FlushVFXConfigs)
        {
            List<Engine.FlushSpawnDatum> unfilteredFlushSpawnData = FlushVFXHelper.FillVerticalGrid(flushVFXConfig, View.Reels, View.Machine.Config.VisibleSymbolsPerReel, View.Machine.Config.Paylines[0]);
            foreach (Engine.FlushSpawnDatum datum in unfilteredFlushSpawnData)
            {
                // Contains uses the datum type's equality, so equal entries produced by several
                // configs are added only once.
                if (!UnfilteredFlushSpawnData.Contains(datum))
                {
                    UnfilteredFlushSpawnData.Add(datum);
                }
            }
        }

        FlushVFXHelper.FilterOverlappingHeightSpawnData(UnfilteredFlushSpawnData, FinalFlushSpawnData);

        foreach (var reel in View.Reels)
        {
            FlushVFXHelper.TrySpawnFlushSymbols(View, reel, FinalFlushSpawnData, FlushVFXInstances);
        }
    }
}
