/*
 * Sends the user's current experience to the slot machine UI without animation and shows the "Good
 * Luck!" message, ending at once.
 */
using System.Collections;

public class UpdateExpOperation : MachineViewOperation
{
    public UpdateExpOperation(SimpleMachineView view)
        : base(view)
    {
    }

    protected override IEnumerator Process()
    {
        View.Root.UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, false, 0.0f);
        View.Root.UI.CurrentSlotMachineUI.ShowMessage("Good Luck!");
        yield break;
    }
}
