/*
 * Passes the view to its ExpandingWildFeatureView component, if one is attached, and returns at
 * once without waiting on it.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class ShowExpandingWildOperation : MachineViewOperation
{
    public ShowExpandingWildOperation(SimpleMachineView view) : base(view)
    {
    }

    protected override IEnumerator Process()
    {
        var fv = View.GetComponent<ExpandingWildFeatureView>();

        if (fv != null)
        {
            fv.Init(View);
        }

        yield break;
    }
}
