/*
 * Two operations that do no work in Process: the base Process completes them at once. Both reset
 * the minimal win amount on the current machine UI inside OnSkippedOrCompleted, so the reset
 * happens whether they complete or are skipped.
 */
using UnityEngine;
using Engine;


public class ResetWinAmountMinimalOpeartion : MachineOperation
{
    public ResetWinAmountMinimalOpeartion(SimpleMachineFeature view)
    {
        View = view;
    }

    public SimpleMachineFeature View { get; set; }

    protected override void OnSkippedOrCompleted()
    {
        View.Root.UI.CurrentSlotMachineUI.ResetMinimalWinAmount();
    }
}

/// <summary>
/// Behaves the same as ResetWinAmountMinimalOpeartion: it resets the minimal win amount when it
/// completes or is skipped.
/// </summary>
public class EnterSecondaryMachineMinimalOperation : MachineOperation
{
    public EnterSecondaryMachineMinimalOperation(SimpleMachineFeature view)
    {
        View = view;
    }


    public SimpleMachineFeature View { get; set; }

    protected override void OnSkippedOrCompleted()
    {
        View.Root.UI.CurrentSlotMachineUI.ResetMinimalWinAmount();
    }
}
