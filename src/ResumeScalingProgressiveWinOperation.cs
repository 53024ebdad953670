/*
 * Resumes the scaling progressive updates for this machine, found by its config name, and
 * completes in the same step. A machine with no such manager throws, which stops the operation
 * before it completes.
 */
using System;
using System.Collections;

public class ResumeScalingProgressiveWinOperation : MachineViewOperation
{
    public ResumeScalingProgressiveWinOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = true;
    }

    protected override IEnumerator Process()
    {
        ScalingProgressiveManager progManager =
            PersistedLogicManager.Instance.GetScalingProgManagerForMachine(View.Machine.Config.Name);
        if (progManager == null)
        {
            throw new Exception("In ResumeScalingProgressiveWinOperation.cs:Process() - ScalingProgManager is NULL");
        }

        progManager.ResumeUpdates();

        Complete();

        yield break;
    }
}
