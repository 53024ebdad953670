/*
 * Sets AutoComplete to false and can't be skipped, so it finishes only when outside code calls
 * SetComplete.
 */
using UnityEngine;
using System.Collections;

public class WaitForActionOperation : MachineOperation
{
    public WaitForActionOperation()
    {
        AutoComplete = false;
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        yield return null;
    }

    public void SetComplete()
    {
        this.Complete();
    }
}
