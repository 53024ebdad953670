/*
 * Resets the user's progressive jackpot for this machine and tier. When the machine UI is
 * available, it waits for the UI's reset callback before completing; otherwise it completes at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class ResetProgressiveJackpotOperation : MachineViewOperation {

    private readonly string m_jackpotTier;
    
	public ResetProgressiveJackpotOperation(SimpleMachineView view, string jackpotTeir) : base(view)
    {
        this.Skippable = false;
        this.SkipBlock = true;
        this.AutoComplete = false;

        m_jackpotTier = jackpotTeir;
    }

    protected override IEnumerator Process()
    {
        UserManager.Instance.User.ResetJackpot(View.Root.GetMachineName(), m_jackpotTier);
        
        if(View != null && View.Root != null && View.Root.UI != null && View.Root.UI.CurrentSlotMachineUI != null)
        {
            // Completion is left to the UI, so the queue waits until the jackpot display has
            // finished resetting.
            View.Root.UI.CurrentSlotMachineUI.ResetProgressiveJackpotWin(() => this.Complete());
        }
        else
        {
            this.Complete();
        }

        yield break;
    }
}
