/*
 * Has the view's WildBurstFeatureView clean up wild burst visuals, and stops early when the view
 * lacks that component.
 */
using System.Collections;
using UnityEngine;
using Engine;

public class ClearWildBurstVFXInstanceOperation : MachineViewOperation
{
    public ClearWildBurstVFXInstanceOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        var wildBurstFeatureView = View.GetComponent<WildBurstFeatureView>();
        if (wildBurstFeatureView == null)
            yield break;

        wildBurstFeatureView.CleanUp();

        Complete();

        yield break;
    }
}
