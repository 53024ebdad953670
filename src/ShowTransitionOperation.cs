/*
 * Triggers a given transition and completes when the transition reports done; a null transition
 * completes at once. With a feature and endAutoSpin, autospin stops before the trigger and the
 * free-spin win label exits afterward.
 */
using System.Collections;

public class ShowTransitionOperation : MachineOperation
{
  public ShowTransitionOperation(SimpleTransition transition, SimpleMachineFeature feature = null, bool endAutoSpin = false)
  {
    AutoComplete = false;
    Transition = transition;
    Feature = feature;
    EndAutoSpin = endAutoSpin;
  }

  private SimpleTransition Transition { get; set; }
  private SimpleMachineFeature Feature { get; set; }
  private bool EndAutoSpin { get; set; }

  protected override IEnumerator Process()
  {
    if (Transition == null)
    {
      Complete();
      yield break;
    }
    if (Feature != null && EndAutoSpin == true)
    {
      Feature.Root.StopAutospin();
    }
    // Plain assignment replaces any other completion handler on this transition.
    Transition.OnComplete = TransitionComplete;
    Transition.Trigger(useSwapAsset: false);
  }

  protected virtual void TransitionComplete()
  {
    if (Feature != null && EndAutoSpin == true)
    {
      Feature.Root.UI.CurrentSlotMachineUI.ExitFreeSpinWinLabel();
    }
    Complete();
  }
}
