/// <summary>
/// A skippable operation whose skip-or-complete hook tells the current slot machine UI to finish
/// its win update.
/// </summary>
public class CompleteReplayWinOperation : MachineViewOperation
{
    public CompleteReplayWinOperation(SimpleMachineView view) : base(view)
    {
        Skippable = true;
    }
    
    protected override void OnSkippedOrCompleted()
    {
        View.Root.UI.CurrentSlotMachineUI.CompleteUpdateWin();
    }
}
