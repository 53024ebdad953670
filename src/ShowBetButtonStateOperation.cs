/// <summary>
/// Shows or hides the bet buttons on the given feature when this operation is skipped or completes.
/// </summary>
public class ShowBetButtonStateOperation : MachineOperation {
	public ShowBetButtonStateOperation(SimpleMachineFeature view, bool visible) {
		View = view;
		Visible = visible;
	}

	public bool Visible { get; set; }

	public SimpleMachineFeature View { get; set; }

	protected override void OnSkippedOrCompleted() {
		View.UpdateBetButtonStates(Visible);
	}
}
