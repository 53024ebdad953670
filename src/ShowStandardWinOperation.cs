/*
 * Plays the "EnterStandardWin" transition for wins under the machine's big-win threshold, with
 * swappable steps stretched to the credit rollup time. The constructor computes the win-to-bet
 * ratio, with any jackpot payout removed, and picks the rollup time. It then sets ShouldShow and
 * DurationSeconds, so callers know before Process runs whether the win shows and for how long.
 * Process completes at once in turbo mode or when nothing is to show. Otherwise it triggers the
 * transition, spawns an optional "StandardWinAnimation" prefab under the view, and completes when
 * the transition reports completion. The spawned prefab is destroyed on skip or completion.
 */
using Engine;
using System;
using System.Collections;
using UnityEngine;

public class ShowStandardWinOperation : MachineViewOperation
{
  private GameObject StandardWinAnimationGO;

  public ShowStandardWinOperation(SimpleMachineView view, Winning winJackpot = null, bool ignoreWinRatio = false)
    : base(view)
  {
    Skippable = false;
    SkipBlock = true;
    AutoComplete = false;

    double totalCreditsAwarded = View.LastSpinResult.Spin.GetCreditsAwarded();
    double currentBetAmount = View.LastSpinResult.Spin.BetAmount;

    // The jackpot is shown elsewhere; for example, 500 awarded with a 300 jackpot on a bet of 10
    // gives a ratio of 20.
    if (winJackpot != null)
      totalCreditsAwarded -= winJackpot.Payout.Amount;

    if (currentBetAmount > 0)
    {
      WinRatio = totalCreditsAwarded / currentBetAmount;
      CreditRollupDuration = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(WinRatio, View.Machine.Config, true);
      // If timing not specified, use the win ratio as the duration.
      if (CreditRollupDuration == 0)
      {
        // For example, a ratio of 4 with no configured timing rolls up over 4 seconds.
        CreditRollupDuration = (float)WinRatio;
      }

      // A zero ratio still shows when any winning's name contains "Trail", with a fixed 1-second
      // rollup.
      if (WinRatio <= 0)
      {
        foreach (Resource winning in View.LastSpinResult.Spin.AllWinnings())
        {
          if (winning.Name.Contains("Trail"))
          {
            ignoreWinRatio = true;
            CreditRollupDuration = 1;
          }
        }
      }
    }

    // With a threshold of 10, ratios of 4 show and 12 do not; with a bet of 0 the ratio stays 0,
    // so only ignoreWinRatio can let the win show.
    if ((View.Machine.Config != null && WinRatio > 0 && WinRatio < View.Machine.Config.BigWinThreshold) || ignoreWinRatio)
    {
      SimpleTransition transition = View.Root.FindTransition("EnterStandardWin");
      if (transition != null)
      {
        TransitionToUse = transition;

        foreach (var transitionStep in TransitionToUse.Steps)
        {
          if (transitionStep.Swappable)
          {
            transitionStep.DurationSeconds = CreditRollupDuration;
          }

          // The total includes the swapped steps' new durations.
          DurationSeconds += transitionStep.DurationSeconds;
        }
        ShouldShow = true;
      }
    }

  }

  public bool ShouldShow { get; private set; }

  public float DurationSeconds { get; private set; }

  private float CreditRollupDuration { get; set; }
  private double WinRatio { get; set; }
  private SimpleTransition TransitionToUse { get; set; }
  private int SkipAttempts { get; set; }

  protected override IEnumerator Process()
  {
    if (View.Root.IsTurboModeEnabled() == true)
    {
      Complete();
      yield break;
    }

    if (!ShouldShow || TransitionToUse == null)
    {
      Complete();
      yield break;
    }

    // Subscribed before Trigger so a completion raised during Trigger is not missed.
    TransitionToUse.OnComplete += OnTransitionComplete;

    TransitionToUse.Trigger(useSwapAsset: true);

    if (View.Root.PrefabReferences.Contains("StandardWinAnimation"))
    {
      GameObject standardWinAnimationPrefab = View.Root.PrefabReferences.Get("StandardWinAnimation");

      StandardWinAnimationGO = Util.InstantiateOnParent(standardWinAnimationPrefab, View.transform);
    }
  }

  public override bool Skip()
  {
    // The first skip fast-forwards the transition and reports success only if its queue has
    // drained; the second and any later skip complete outright.
    SkipAttempts++;

    if (SkipAttempts == 1)
    {
      if (TransitionToUse != null)
      {
        TransitionToUse.Skip();

        if (TransitionToUse.IsQueueEmpty() == true)
        {
          return true;
        }
      }
    }
    else if (SkipAttempts >= 2)
    {
      Complete();
      return true;
    }
    return false;
  }

  protected override void OnSkippedOrCompleted()
  {
    // Clean up instantiated StandardWin Animations
    if (StandardWinAnimationGO != null)
    {
      UnityEngine.Object.Destroy(StandardWinAnimationGO);
      StandardWinAnimationGO = null;
    }
  }

  private void OnTransitionComplete()
  {
    // Unsubscribed so a later trigger of the same scene transition cannot complete this operation
    // again.
    if (TransitionToUse != null)
      TransitionToUse.OnComplete -= OnTransitionComplete;

    Complete();
  }
}
