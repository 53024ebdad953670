/*
 * Wraps one action as an operation: Process runs the action once, skips the call when the action
 * is null, and completes immediately.
 */
using System.Collections;
using UnityEngine.Audio;

public class LambdaOperation : MachineOperation
{
    public LambdaOperation(System.Action lambda)
    {
        Lambda = lambda;
    }

    private System.Action Lambda { get; set; }

    protected override IEnumerator Process()
    {
        if(Lambda != null)
        {
            Lambda();
        }

        Complete();
        yield break;
    }
}
