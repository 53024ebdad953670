/*
 * Refreshes the racing feature's progress display on the view. Machines without racing configs
 * complete immediately. When the view component or the engine racing feature is missing, the
 * operation simply ends its coroutine.
 */
using System.Collections;

using UnityEngine;

public class ShowRacingOperation : MachineViewOperation
{
    public ShowRacingOperation(SimpleMachineView view) : base(view)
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

        RacingFeatureView racingFeatureDialogView = View.GetComponent<RacingFeatureView>();
        if (racingFeatureDialogView == null)
        {
            yield break;
        }

        Engine.RacingFeature machineFeature = View.Machine.GetFeature<Engine.RacingFeature>();
        if (machineFeature == null)
        {
            yield break;
        }

        racingFeatureDialogView.UpdateProgressView();
    }
}
