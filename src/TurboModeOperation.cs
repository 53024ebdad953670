/*
 * Does nothing while running. When it completes or is skipped, it asks the view to try skipping,
 * but only if the machine root reports turbo mode enabled.
 */
using Engine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurboModeOperation : MachineViewOperation
{
    public TurboModeOperation(SimpleMachineView view)
        : base(view)
    {
    }

    float Seconds { get; set; }

    protected override IEnumerator Process()
    {
        yield break;
    }

    protected override void OnSkippedOrCompleted()
    {
        if (View.Root.IsTurboModeEnabled())
        {
            View.TrySkip();
        }
    }
}
