using UnityEngine;
using Engine;

//Operations are asynchronous operations that manipulate the UI
//Ex: rollup, values increasing/decreasing, displays, etc
public class ResetWinAmountOperation : MachineOperation
{
    public ResetWinAmountOperation(SimpleMachineFeature view)
    {
        View = view;
    }

    public SimpleMachineFeature View { get; set; }

    /// <summary>
    /// Runs whether completed or skipped, so the win display is always reset.
    /// </summary>
    protected override void OnSkippedOrCompleted()
    {
        View.Root.UI.CurrentSlotMachineUI.ResetWinAmount();
    }
}
