/*
 * For a PreFSWheelMachine bonus, calls its RemoveOnQueueEmpty; any other feature is left alone.
 * Process yields one frame, then the default AutoComplete finishes the operation. It can be
 * skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class RemoveOnQueueEmptyOperation : MachineViewOperation
{
    public RemoveOnQueueEmptyOperation(SimpleMachineView view, SimpleMachineFeature bonusMachine) : base(view)
    {
        Skippable = true;
        BonusMachine = bonusMachine;
    }

    private SimpleMachineFeature BonusMachine { get; set; }

    protected override IEnumerator Process()
    {
        if(BonusMachine is PreFSWheelMachine)
        {
            ((PreFSWheelMachine)BonusMachine).RemoveOnQueueEmpty();
        }

        yield return null;
    }
}
