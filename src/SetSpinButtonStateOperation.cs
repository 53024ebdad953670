/*
 * Sets the spin button's look and clickability. Process toggles the spin button blocker on Classic
 * or Mission machine UIs. On skip or completion, the requested state is stored on the machine root
 * as an override and applied together with the free-spin text.
 */
using System.Collections;

public class SetSpinButtonStateOperation : MachineOperation {
    public SetSpinButtonStateOperation(SimpleMachineFeature view, string buttonState = null, string freespinText = "",
        bool isClickable = true) {
        View = view;
        State = buttonState;
        FreeSpinText = freespinText;
        IsClickable = isClickable;
    }

    private string State { get; set; }

    private string FreeSpinText { get; set; }

    private SimpleMachineFeature View { get; set; }

    private bool IsClickable { get; set; }

    protected override IEnumerator Process() {
        // We need to check if the slot has its buttons blocked before calling SetSpin...
        if (View.Root.UI.CurrentSlotMachineUI is ClassicMachineSpecificUI) {
            var test = View.Root.UI.CurrentSlotMachineUI as ClassicMachineSpecificUI;
            if (test.SpinButtonBlocker != null) {
                // An active blocker stands for a non-clickable button; other UI types skip this
                // step.
                test.SpinButtonBlocker.SetActive(IsClickable == false);
            }
        }
        else if (View.Root.UI.CurrentSlotMachineUI is MissionMachineSpecificUI) {
            var test = View.Root.UI.CurrentSlotMachineUI as MissionMachineSpecificUI;
            if (test.SpinButtonBlocker != null) {
                test.SpinButtonBlocker.SetActive(IsClickable == false);
            }
        }

        yield break;
    }

    protected override void OnSkippedOrCompleted() {
        View.Root.ButtonStateOverride = State;
        // A null state is stored as is but displayed as default.
        View.Root.UI.CurrentSlotMachineUI.SetSpinButtonState(State ?? "default", FreeSpinText);
    }
}
