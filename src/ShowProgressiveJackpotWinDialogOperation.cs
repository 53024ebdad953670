/*
 * An unskippable operation that asks the current slot machine UI to show the progressive jackpot
 * win dialog, passing Complete as the callback so the operation ends only when the dialog invokes
 * it.
 */
using System.Collections;

public class ShowProgressiveJackpotWinDialogOperation : MachineViewOperation
{
    public ShowProgressiveJackpotWinDialogOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = false;
    }

    protected override IEnumerator Process()
    {
        if (View != null && View.Root != null && View.Root.UI != null && View.Root.UI.CurrentSlotMachineUI != null)
        {
            View.Root.UI.CurrentSlotMachineUI.ShowProgressiveJackpotWin(Complete);
        }
        else
        {
            // When there is no UI to show the dialog, the operation completes at once so nothing
            // waits on a callback.
            Complete();
        }
        yield break;
    }
}
