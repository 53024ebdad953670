/*
 * Moves a trail display on the machine view forward, then queues tutorial steps that wait for the
 * user. In the normal case it advances the trail, waits as long as the move reports, and picks a
 * tutorial from the spin's winnings. With isPreWin it only initialises the trail and disables its
 * buttons. It can't be skipped and completes itself, including when the view has no
 * TrailProgression component.
 */
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

public class TrailProgressionOperation : MachineViewOperation
{
    bool PreWin = false;
    Spin SpinResult;
    bool IsOnTrail = false;

    public TrailProgressionOperation(SimpleMachineView view, bool isPreWin = false, Spin spin = null)
        : base(view)
    {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = true;
        PreWin = isPreWin;
        // SpinResult is read only on the normal path, so a normal call needs a spin passed in.
        SpinResult = spin;

    }

    protected override IEnumerator Process()
    {
        TrailProgression freespinView = View.GetComponent<TrailProgression>();

        if (freespinView != null)
        {

            if(PreWin == false)
            {
                // Slide trail to new location
                float numSecondsToWait = freespinView.ProgressThroughTrail();

                // Wait for end of trail progression animation
                yield return new WaitForSeconds(numSecondsToWait);

                // Persistent state machine tutorial
                PersistentStateMachineTutorialLogic(numSecondsToWait);
            }
            else
            {
                freespinView.Init();
                freespinView.DisableButtons();
            }
            
        }
        Complete();
    }
        
 
    /// <summary>
    /// Each tutorial is pushed as a WaitForActionOperation that stays open until SetComplete is
    /// called. Numbering: 1 for a credit win, 2 for a trail win, 4 on the secondary machine, and 3
    /// for a spin with no winnings once 1 or 2 has been triggered. The winnings loop stops after
    /// the first push and follows the list order.
    /// </summary>
    private void PersistentStateMachineTutorialLogic(float numSecondsToWait)
    {
        PersistentStateMachineTutorial persistentStateMachineTutorial = View.Root.gameObject.GetComponent<PersistentStateMachineTutorial>();

        if (persistentStateMachineTutorial)
        {
            foreach (Resource returnResource in SpinResult.AllWinnings())
            {
                // Example: winnings [Trail, Credit] with tutorial 2 done and 1 not. Trail is
                // passed over, Credit pushes tutorial 1 and the loop ends. On the primary machine,
                // a resource whose name contains neither word is passed over.
                if (View.IsSecondaryMachine() == false)
                {
                    if (returnResource.Name.Contains("Credit") && !persistentStateMachineTutorial.TutorialOneTriggered)
                    {
                        WaitForActionOperation trailCreditsOperation = new WaitForActionOperation();

                        persistentStateMachineTutorial.SetTutorial(trailCreditsOperation, 1);
                        View.PushOperationToQueue(trailCreditsOperation);

                        break;
                    }

                    else if (returnResource.Name.Contains("Trail") && !persistentStateMachineTutorial.TutorialTwoTriggered)
                    {
                        WaitForActionOperation trailProgressionTutorial = new WaitForActionOperation();

                        persistentStateMachineTutorial.SetTutorial(trailProgressionTutorial, 2);
                        View.PushOperationToQueue(trailProgressionTutorial);

                        break;
                    }
                }
                else if (View.IsSecondaryMachine() && !persistentStateMachineTutorial.TutorialFourTriggered)
                {
                    WaitForActionOperation freespinTutorial = new WaitForActionOperation();

                    persistentStateMachineTutorial.SetTutorial(freespinTutorial, 4);
                    View.PushOperationToQueue(freespinTutorial);

                    break;
                }
            }

            // This check is separate from the loop and runs only on the primary machine when the
            // winnings list is empty.
            if(SpinResult.AllWinnings().Count == 0 && View.IsSecondaryMachine() == false)
            {
                if (persistentStateMachineTutorial.TutorialOneTriggered || persistentStateMachineTutorial.TutorialTwoTriggered)
                {
                    if (!persistentStateMachineTutorial.TutorialThreeTriggered)
                    {
                        WaitForActionOperation spinAgainTutorial = new WaitForActionOperation();

                        persistentStateMachineTutorial.SetTutorial(spinAgainTutorial, 3);
                        View.PushOperationToQueue(spinAgainTutorial);
                    }
                }
            }
        }
    }
}
