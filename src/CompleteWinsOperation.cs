/// <summary>
/// Skippable operation whose only effect, on skip or on completion, is to finish the current slot
/// UI's win update.
/// </summary>
public class CompleteWinsOperation : MachineViewOperation
{
  public CompleteWinsOperation(SimpleMachineView view)
    : base(view)
  {
    Skippable = true;
  }

  protected override void OnSkippedOrCompleted()
  {
    View.Root.UI.CurrentSlotMachineUI.CompleteUpdateWin();
  }
}
