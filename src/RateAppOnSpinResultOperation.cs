/*
 * After a spin, decides from the win-to-bet ratio whether to queue the rate-app dialog. When the
 * dialog is queued, the operation stays pending until the dialog reports it closed. Otherwise it
 * completes at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class RateAppOnSpinResultOperation : MachineViewOperation
{
    private User User;
    private RateAppDialogV2 RateAppDialog;

    public RateAppOnSpinResultOperation(SimpleMachineView view, User user) : base(view)
    {
        Skippable = false;
        AutoComplete = false;
        User = user;
    }

    protected override IEnumerator Process()
    {
        // Calculate how much different in terms of credit we have with current spin.
        double totalWinsFromSpin = (double)View.LastSpinResult.Spin.GetCreditsAwarded();
        double currentBet = View.LastSpinResult.Spin.BetAmount;

        // A zero or negative bet completes straight away, so the ratio below never divides by
        // zero.
        if (currentBet <= 0)
        {
            // skip unknown
            Complete();
            yield break;
        }

        // For example, a 2500 credit win on a 100 bet gives a multiplier of 25.
        double multiplier = totalWinsFromSpin / currentBet;
        bool shouldOpen = RateAppDialogV2.CanShowFromMultiplier(multiplier);

        if(shouldOpen && !(View.Root.UI.CurrentSlotMachineUI is HourlyMachineSpecificUI) && RateAppDialogV2.ShouldShow())
        {
            this.RateAppDialog = View.Root.UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1");
			this.RateAppDialog.Source = UserManager.Instance.LastMachineSpunInSession;

            // On close, the credit roll-up sound plays and the displayed credits are refreshed
            // from User.
            RateAppDialog.OnClose += () =>
            {
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1, 0, -1, null);
                View.Root.UI.CurrentSlotMachineUI.UpdateCredits(User.Credits, false, false);
            };

            this.RateAppDialog.OnDialogClosed += this.OnDialogClosed;
        }
        else
        {
            Complete();
        }

        yield break;
    }

    /// <summary>
    /// The only way this operation completes once the dialog is shown. The handler then
    /// unsubscribes itself from the dialog.
    /// </summary>
    protected void OnDialogClosed()
    {
        Complete();
        this.RateAppDialog.OnDialogClosed -= this.OnDialogClosed;
    }
}
