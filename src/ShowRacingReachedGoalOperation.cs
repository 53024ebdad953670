/*
 * When the racing feature reports that its goal was reached, shows the end-goal dialog for the
 * chosen contender's placement and holds the operation until the prize is collected, then
 * completes. Machines without racing configs complete immediately.
 */
using System.Collections;

using UnityEngine;

public class ShowRacingReachedGoalOperation : MachineViewOperation
{
    public ShowRacingReachedGoalOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        if (View.Machine.Config.RacingConfigs == null)
        {
            Complete();
            yield break;
        }

        Engine.RacingFeature machineFeature = View.Machine.GetFeature<Engine.RacingFeature>();
        if (machineFeature == null)
        {
            yield break;
        }

        RacingFeatureDialogView racingFeatureDialogView = View.GetComponent<RacingFeatureDialogView>();
        if (racingFeatureDialogView == null)
        {
            yield break;
        }

        if (machineFeature.GoalReached)
        {
            racingFeatureDialogView.ShowEndGoalReachedDialog(machineFeature.ChosenContender.Placement);

            // The per-frame wait on PrizeCollected runs only when the dialog object is linked.
            // Otherwise the error is logged and the operation completes straight away.
            if (racingFeatureDialogView.EndGoalReachedDialog != null)
            {
                while (racingFeatureDialogView.PrizeCollected == false)
                {
                    yield return null;
                }
            }
            else
            {
                Debug.LogError("EndGoalReachedDialog is not linked to prefab!  Ending operation queue early " +
                    "so game won't hang. Machine: " + View.Machine.Config.Name);
            }
            Complete();
        }
    }
}
