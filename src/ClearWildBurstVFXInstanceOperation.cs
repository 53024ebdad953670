using System.Collections;
using Engine.Commands;
using UnityEngine;
using Engine;
using Engine.Model;

public class ClearWildBurstVFXInstanceOperation : MachineViewOperation
{
    public ClearWildBurstVFXInstanceOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        // Only machines with a WildBurstFeatureView have bursts to clean up.
        var wildBurstFeatureView = View.GetComponent<WildBurstFeatureView>();
        if (wildBurstFeatureView == null)
            yield break;

        wildBurstFeatureView.CleanUp();

        Complete();

        yield break;
    }
}
