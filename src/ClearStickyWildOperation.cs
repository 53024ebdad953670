/*
 * Clears sticky wild state only for the sticky patterns Wilds, MeltingWilds and
 * MeltingWildsSingleSymbol. It first clears the user's buffs for this machine and bet resource,
 * then the wilds held by StickyWildsFeatureView.
 */
using System.Collections;
using UnityEngine;
using Engine;

public class ClearStickyWildOperation : MachineViewOperation
{
    public ClearStickyWildOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        if(View.Machine.Config.StickyPattern != "Wilds" &&
            View.Machine.Config.StickyPattern != "MeltingWilds" &&
            View.Machine.Config.StickyPattern != "MeltingWildsSingleSymbol")
        {
            yield break;
        }

        // Buffs are cleared before the component lookup, so they are removed even when the view
        // lacks StickyWildsFeatureView.
        UserManager.Instance.User.BuffManager.ClearBuffs(View.Machine.Config.Name, View.Machine.Config.BetResource);

        var stickyWildsFeatureView = View.GetComponent<StickyWildsFeatureView>();

        if (stickyWildsFeatureView == null)
            yield break;

        if (stickyWildsFeatureView != null)
        {
            stickyWildsFeatureView.ClearStickyWilds();
        }

        Complete();
    }
}
