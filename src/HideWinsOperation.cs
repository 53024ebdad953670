/*
 * Clears the win display after a spin and, when asked, starts the credits animation for the amount
 * that was showing. The constructor picks the wait: 0.3s in turbo mode, 0.5s otherwise, or the
 * full spin-to-last-stop time when the locked-reels feature reports buffs. Process leaves the
 * display alone while a locked-reel buff is mid-run. Otherwise it hides the win at once if the
 * operation is not Delayed or was skipped. If it is Delayed, it waits and hides only when
 * ShowWinsOperation raised no new win (CurrentWinDisplay unchanged) and the machine has no trail.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class HideWinsOperation : MachineViewOperation
{
  private const float DEFAULT_DELAY_TIME = 0.5f;

  private bool ShowUpdateCreditAnimation;

  public HideWinsOperation(SimpleMachineView view, bool showUpdateCreditAnimation = false)
    : base(view)
  {
    Skippable = true;
    RunInBackground = true;

    if (view.Root.IsTurboModeEnabled())
    {
      DelayTime = 0.3f;
    }
    else
    {
      DelayTime = DEFAULT_DELAY_TIME;
    }

    LockedReelsFeature lockedReelsFeature = View.Machine.GetFeature<LockedReelsFeature>();
    if (lockedReelsFeature != null)
    {
      List<LockedReelBuff> lockedReelBuffs = lockedReelsFeature.GetLockedReelBuffs(UserManager.Instance.User);
      if (lockedReelBuffs.Count > 0)
      {
        // Waits out a whole spin; for example 1.0s before the first stop plus 0.2s for each of 5
        // reels gives 2.0s.
        DelayTime = View.Machine.Config.SpinTimeBeforeFirstStop + (View.Machine.Config.SpinTimeBetweenEachStop * View.Reels.Count);
      }
    }
    this.ShowUpdateCreditAnimation = showUpdateCreditAnimation;
  }

  public bool Delayed { get; set; }
  public float DelayTime { get; set; }

  protected override IEnumerator Process()
  {
    UILogic ui = GameObject.FindObjectOfType<UILogic>();

    if (ui == null)
    {
      Debug.LogError("Failed to find UI");
      yield break;
    }

    bool inLockedReelState = false;
    LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(View.Machine.Config.Name);
    if (lockedReels.Length > 0)
    {
      foreach (LockedReelBuff lockedReelBuff in lockedReels)
      {
        // A buff counts as mid-run when it is past its first turn and not finished; with
        // TotalTurns 5, TurnsRemaining 1 to 3 qualify, while 4 and 0 do not.
        if (lockedReelBuff != null && lockedReelBuff.TurnsRemaining < (lockedReelBuff.TotalTurns - 1))
        {
          if (lockedReelBuff.TurnsRemaining > 0)
            inLockedReelState = true;
        }
      }
    }

    if (!inLockedReelState)
    {
      // Immediate path, taken when no wait was requested or a skip arrived before Process ran.
      if (Delayed == false || WasSkipped == true)
      {
        ui.CurrentSlotMachineUI.UpdateWin(0, false, true);
        var winAmount = View.LastSpinResult.Spin.GetCreditsAwarded();
        HideWin(ui.CurrentSlotMachineUI);
        yield break;
      }

      // ShowWinsOperation increments this counter each time it displays a win, so a change after
      // the wait means a newer win is on screen.
      int previousWinDisplay = View.CurrentWinDisplay;

      yield return new WaitForSeconds(DelayTime);

      // If nothing new to display, hide the win panel.
      if (previousWinDisplay == View.CurrentWinDisplay && View.Machine.Config.Trail == null)
      {
        ui.CurrentSlotMachineUI.UpdateWin(0, false, true);

        double winAmount = View.LastSpinResult.Spin.GetCreditsAwarded();

        if (ShowUpdateCreditAnimation && winAmount > 0)
        {
          ui.CurrentSlotMachineUI.StartUpdateCreditsAnimations(winAmount, View.IsSecondaryMachine());
        }

        HideWin(ui.CurrentSlotMachineUI);
      }
    }

    Complete();

    yield break;
  }

  protected override void OnSkippedOrCompleted()
  {
    // Explicitly clear win output if the operation was skipped.
    if (WasSkipped == true)
    {
      UILogic ui = GameObject.FindObjectOfType<UILogic>();
      // A skip also clears the display, even if Process had already hidden it.
      HideWin(ui.CurrentSlotMachineUI);
    }
  }

  private void HideWin(BaseMachineSpecificUI machineUI)
  {
    View.Root.UI.CurrentSlotMachineUI.CompleteUpdateWin();
    double result_win = System.Convert.ToDouble(View.Root.UI.CurrentSlotMachineUI.WinDisplay.text);
    if (ShowUpdateCreditAnimation && result_win > 0)
    {
      machineUI.StartUpdateCreditsAnimations(result_win, View.IsSecondaryMachine());
    }

    // Zeroed only after the shown amount has been read for the credits animation.
    machineUI.UpdateWin(0, false, true);
  }
}
