/*
 * After a spin, reports the result to ChallengeManager and then decides which challenge dialog, if
 * any, to show. When the DailyChallenges experiment is 1, it checks repeatable daily challenges;
 * otherwise it handles the single active challenge. Dialogs are opened with
 * OnChallengeDialogClosed as the callback, which completes the operation, detaches itself and may
 * refresh the challenge UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class ChallengeOnSpinResultOperation : MachineViewOperation
{
    private Spin Spin;
    private User User;
    private DialogView ChallengeDialog;
    private SimpleMachineView View;

    public ChallengeOnSpinResultOperation(SimpleMachineView view, Spin spin, User user) : base(view)
    {
        Skippable = false;
        AutoComplete = false;
        View = view;
        Spin = spin;
        User = user;
    }

    protected override IEnumerator Process()
	{
        ChallengeManager.Instance.OnSpinResult(Spin, Config, View.Root.UI);

        var challenge = ChallengeManager.Instance.ActiveChallenge;

        if(UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            if(!ChallengeManager.Instance.IsDailyChallengesCompleted(User))
            {
                var numCompleted = 0;
                var numRedeemed = 0;

                var challenges = ChallengeManager.Instance.GetChallenges();

                // Only completed repeatable challenges are counted, so numRedeemed can never
                // exceed numCompleted. Each completed but unredeemed challenge opens its own
                // completion dialog.
                foreach (var c in challenges)
                {
                    var userData = ChallengeManager.Instance.FetchOrCreateUserData(User, c);

                    if (userData.Completed && c.Repeatable)
                    {
                        numCompleted++;
                        if (userData.Redeemed)
                        {
                            numRedeemed++;
                        }
                        else
                        {
                            ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, c, "completion", OnChallengeDialogClosed, true);
                        }
                    }
                }

                // Redeemed challenges are a subset of completed ones, so the redeemed count
                // decides the outcome. With a required number of 3, three completed and two
                // redeemed opens no summary dialog, while three of each opens the dialog with a
                // null challenge.
                if (numCompleted >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum && 
                    numRedeemed >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum)
                {
                    //daily challenges completed
                    ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, null, "completion", OnChallengeDialogClosed, false);
                }
            }

            Complete();
        }
        else if (challenge != null)
        {
            // For these two challenge keys, no dialog is shown here.
            if(ChallengeManager.Instance.CurrentChallengeKey == "IndividualChallenges" || 
                ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
            {
                Complete();
                yield break;
            }

            if (ChallengeManager.Instance.IsCompleted(challenge))
            {
                ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, challenge, "completion", OnChallengeDialogClosed);
            }
            else if (!User.HasFlag("ChallengeDialogSeen_" + challenge.Key))
            {
                // This dialog keeps appearing until the user has the flag ChallengeDialogSeen_
                // plus the challenge key. The machine name is passed where the completed case
                // passes "completion".
                ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, challenge, View.Root.GetMachineName(), OnChallengeDialogClosed);
            }
            else Complete();
        }
		else Complete();
	}

    // Event handler for OnDialogClosed
    protected void OnChallengeDialogClosed()
    {
        Complete();

        // Removing the handler stops a later close of the same dialog from running it again.
        ChallengeManager.Instance.CurrentChallengeDialog.OnDialogClosed -= OnChallengeDialogClosed;
        // The UI refresh runs only outside the daily challenge experiment, and only when every
        // link from View to CurrentSlotMachineUI exists.
        if(UserManager.Instance.GetExperiment("DailyChallenges") == 0 &&
            View != null && View.Root != null && View.Root.UI != null && View.Root.UI.CurrentSlotMachineUI != null )
        {
            View.Root.UI.CurrentSlotMachineUI.UpdateChallengeUI(BaseMachineSpecificUI.UpdateChallangeUISource.Default);
        }
    }
}
