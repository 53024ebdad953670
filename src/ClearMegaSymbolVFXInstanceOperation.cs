/*
 * Has the view's MegaSymbolFeatureView clean up mega symbol visuals, and stops early when the view
 * has no such component.
 */
using System.Collections;
using UnityEngine;
using Engine;

public class ClearMegaSymbolVFXInstanceOperation : MachineViewOperation
{
    public ClearMegaSymbolVFXInstanceOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        var megaSymbolFeatureView = View.GetComponent<MegaSymbolFeatureView>();
        if (megaSymbolFeatureView == null)
            yield break;

        megaSymbolFeatureView.CleanUp();

        Complete();

        yield break;
    }
}
