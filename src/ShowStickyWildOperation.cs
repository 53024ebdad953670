/*
 * Only on a secondary machine whose StickyPattern is "Wilds", "MeltingWilds" or
 * "MeltingWildsSingleSymbol" does it initialize the view's StickyWildsFeatureView and call
 * Complete; otherwise it returns without doing either.
 */
using System.Collections;

public class ShowStickyWildOperation : MachineViewOperation
{
  public ShowStickyWildOperation(SimpleMachineView view)
    : base(view)
  {
    Skippable = false;
  }

  protected override IEnumerator Process()
  {
    if (View.IsSecondaryMachine() == false || 
        (View.Machine.Config.StickyPattern != "Wilds" &&
         View.Machine.Config.StickyPattern != "MeltingWilds" &&
         View.Machine.Config.StickyPattern != "MeltingWildsSingleSymbol"))
    {
      yield break;
    }

    StickyWildsFeatureView featureView = View.GetComponent<StickyWildsFeatureView>();

    if (featureView == null)
    {
      yield break;
    }

    featureView.Init();
    
    Complete();
  }
}
