/*
 * Shows the last spin's win on the slot UI, or SpecificAmount when one is positive. It plays a
 * tier sound chosen by the win-to-bet ratio and starts the credits animation unless the win is
 * flagged as big. It then increments View.CurrentWinDisplay, which HideWinsOperation compares to
 * detect a newer win. There are three display paths: a manual rollup time, an optional reset to
 * zero, a sticky-reset machine that zeroes and then shows the value, or the default single update.
 * IsWinDelta supplies UpdateWin's second argument on the manual and default paths. A skip shows
 * the spin's full award instantly and increments the counter again.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;

public class ShowWinsOperation : MachineViewOperation
{
  public ShowWinsOperation(SimpleMachineView view, float manualTime = 0, double specificAmount = 0, bool zeroFirst = false, bool skipWinSound = false, bool isBigWin = false)
    : base(view)
  {
    Skippable = true;
    ManualTime = manualTime;
    SpecificAmount = specificAmount;
    ZeroFirst = zeroFirst;
    SkipWinSound = skipWinSound;
    IsBigWin = isBigWin;
  }

  private float ManualTime { get; set; }
  private double SpecificAmount { get; set; }
  private bool ZeroFirst { get; set; }
  private bool SkipWinSound { get; set; }
  private bool IsBigWin { get; set; }
  public bool Instant { get; set; }

  protected override IEnumerator Process()
  {
    UILogic ui = View.Root.UI;

    double totalCreditsAwarded = View.LastSpinResult.Spin.GetCreditsAwarded();
    // A SpecificAmount of 0 or less falls back to the spin's own award.
    if (SpecificAmount > 0)
    {
      totalCreditsAwarded = SpecificAmount;
    }

    double currentBetAmount = View.LastSpinResult.Spin.BetAmount;
    double winRatio = 0;
    // With a bet of 0 the ratio stays 0, so no sound plays.
    if (currentBetAmount > 0)
    {
      winRatio = totalCreditsAwarded / currentBetAmount;
    }

    if (!SkipWinSound)
    {
      PlayWinSound(winRatio);
    }

    if (ManualTime > 0)
    {
      if (ZeroFirst)
      {
        ui.CurrentSlotMachineUI.UpdateWin(0, false, true);
      }
      // ManualTime is passed as the rollup duration.
      ui.CurrentSlotMachineUI.UpdateWin(totalCreditsAwarded, IsWinDelta(), false, ManualTime);
      if(!IsBigWin)
        ui.CurrentSlotMachineUI.StartUpdateCreditsAnimations(totalCreditsAwarded,View.IsSecondaryMachine());
    }
    else if (View.Machine.Config.StickyWinningReset == true)
    {
      ui.CurrentSlotMachineUI.UpdateWin(0, false, true);
      // On sticky-reset machines the value is never flagged as a delta.
      ui.CurrentSlotMachineUI.UpdateWin(totalCreditsAwarded, false, Instant);
      if (!IsBigWin)
           ui.CurrentSlotMachineUI.StartUpdateCreditsAnimations(totalCreditsAwarded,View.IsSecondaryMachine());
    }
    else
    {
      ui.CurrentSlotMachineUI.UpdateWin(totalCreditsAwarded, IsWinDelta(), Instant);
      if (!IsBigWin)
        ui.CurrentSlotMachineUI.StartUpdateCreditsAnimations(totalCreditsAwarded,View.IsSecondaryMachine());
    }

    View.CurrentWinDisplay++;

    yield break;
  }

  protected override void OnSkippedOrCompleted()
  {
    // Explicitly set the win output to the actual win value if the
    // operation was skipped to make sure the values are in the correct state.
    if (WasSkipped == true)
    {
      // Uses the spin's award, not SpecificAmount, for the corrected value.
      View.Root.UI.CurrentSlotMachineUI.UpdateWin(View.LastSpinResult.Spin.GetCreditsAwarded(), IsWinDelta(), true);
      View.CurrentWinDisplay++;
    }
  }

  private void PlayWinSound(double winRatio)
  {
    // play a tier sound based on the amount won
    if (winRatio == 0)
    {
      return;
    }

    if (View.Machine.Config == null || View.Machine.Config.WinSounds == null)
    {
      return;
    }

    foreach (WinSound winSound in View.Machine.Config.WinSounds)
    {
      // Tiers are half-open and the first match wins; with tiers [0,5) and [5,20), a ratio of 5
      // plays the second tier's sound.
      if (winRatio >= winSound.MinWin && winRatio < winSound.MaxWin)
      {
        View.Root.Sound.Play(winSound.SoundName, true, false);
        break;
      }
    }
  }

  private bool IsWinDelta()
  {
    bool isWinDelta = false;

    bool showDigitAnimation = false;

    LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(View.Machine.Config.Name);
    if (lockedReels.Length > 0)
    {
      foreach (LockedReelBuff lockedReelBuff in lockedReels)
      {
        // Unlike HideWinsOperation, this check does not require turns to remain.
        if (lockedReelBuff != null && lockedReelBuff.TurnsRemaining < (lockedReelBuff.TotalTurns - 1))
        {
          showDigitAnimation = true;
        }
      }
    }
    LockedReelsFeature lockedReelsFeature = View.Machine.GetFeature<LockedReelsFeature>();
    if (lockedReelsFeature != null)
    {
      List<LockedReelBuff> lockedReelBuffs = lockedReelsFeature.GetLockedReelBuffs(UserManager.Instance.User);
      if (lockedReelBuffs.Count > 0)
      {
        foreach (LockedReelBuff lockedReelBuff in lockedReelBuffs)
        {
          if (lockedReelBuff.TurnsRemaining > 0)
          {
            showDigitAnimation = true;
          }
        }
      }
    }

    // Also true on secondary machines and machines with a trail.
    if (showDigitAnimation || !View.LastSpinResult.IsPrimaryMachine || View.Machine.Config.Trail != null)
    {
      isWinDelta = true;
    }

    return isWinDelta;
  }
}
