/*
 * Gathers every flush spawn datum from the last spin's flush VFX results into one list. Both this
 * list and the caller's final list are then handed to a FlushVFXComponent that filters overlapping
 * heights. The final list is the caller's own object, not a copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class CalculateFlushVFXOperation : MachineViewOperation
{
    private Spin LastSpin { get; set; }
    private List<FlushSpawnDatum> UnfilteredFlushSpawnData { get; set; }
    private List<FlushSpawnDatum> FinalFlushSpawnData { get; set; }
    private FlushVFXComponent FlushVFXHelper { get; set; }

    public CalculateFlushVFXOperation(SimpleMachineView view, Spin lastSpin, List<FlushSpawnDatum> finalFlushSpawnData) : base(view)
    {
        Skippable = false;
        LastSpin = lastSpin;
        // Each operation builds its own unfiltered list, so data from other operations does not
        // mix in.
        UnfilteredFlushSpawnData = new List<FlushSpawnDatum>();
        FinalFlushSpawnData = finalFlushSpawnData;
        FlushVFXHelper = new FlushVFXComponent();
    }

    protected override IEnumerator Process()
    {
        // With no last spin there is nothing to gather, so the operation completes right away.
        if (LastSpin == null)
        {
            Complete();
            yield break;
        }

        foreach (var flushVFXResult in LastSpin.Result.FlushVFXResults)
        {
            foreach (var flushSpawnDatum in flushVFXResult.FlushSpawnData)
            {
                UnfilteredFlushSpawnData.Add(flushSpawnDatum);
            }
        }

        FlushVFXHelper.FilterOverlappingHeightSpawnData(UnfilteredFlushSpawnData, FinalFlushSpawnData);
    }
}
