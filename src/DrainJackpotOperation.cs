/*
 * Drains the jackpot display over the given seconds and completes when the UI calls back. If any
 * link from View to CurrentSlotMachineUI is missing, or the time is zero or less, it completes at
 * once.
 */
using System.Collections;

public class DrainJackpotOperation : MachineViewOperation
{
    private readonly float m_jackpotDrainTime;

    public DrainJackpotOperation(SimpleMachineView view, float jackpotDrainTime) : base(view)
    {
        m_jackpotDrainTime = jackpotDrainTime;
        Skippable = true;
        SkipBlock = true;
        AutoComplete = false;
    }

    protected override IEnumerator Process()
    {
        if (View != null && View.Root != null && View.Root.UI != null && View.Root.UI.CurrentSlotMachineUI != null && m_jackpotDrainTime > 0)
        {
            View.Root.UI.CurrentSlotMachineUI.DrainJackpot(m_jackpotDrainTime, Complete);
        }
        else
        {
            Complete();
        }

        yield break;
    }
}
