/// <summary>
/// Finishes the slot UI's credit update when this operation is skipped or completes.
/// </summary>
public class CompleteCreditsOperation : MachineViewOperation {
	public CompleteCreditsOperation(SimpleMachineView view) : base(view) {
		Skippable = true;
	}

	protected override void OnSkippedOrCompleted() {
		View.Root.UI.CurrentSlotMachineUI.CompleteUpdateCredits();
	}
}
