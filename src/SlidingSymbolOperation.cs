/*
 * Shifts each reel by its entry in Shifts, indexed by reel, where 0 means no shift. Step delay and
 * speed come from UXData when positive and default to 0.5. After the configured ShiftDelay it
 * starts every nonzero shift at once, then waits until each reports back before completing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlidingSymbolOperation : MachineViewOperation
{
  private List<int> Shifts;

  public SlidingSymbolOperation(SimpleMachineView view, List<int> shifts)
    : base(view)
  {
    Skippable = false;
    SkipBlock = true;

    Shifts = shifts;
  }

  int m_shiftsRemaining;

  protected override IEnumerator Process()
  {
    float shiftStepDelay = 0.5f;
    float shiftSpeed = 0.5f;

    UXConfig UXData = View.UXData;
    if (UXData != null)
    {
      if (UXData.ShiftStepDelay > 0)
      {
        shiftStepDelay = UXData.ShiftStepDelay;
      }
      if (UXData.ShiftSymbolSpeed > 0)
      {
        shiftSpeed = UXData.ShiftSymbolSpeed;
      }
    }

    if (View.UXData != null && Shifts.Count > 0)
    {
      yield return new WaitForSeconds(View.UXData.ShiftDelay);
    }

    m_shiftsRemaining = 0;
    View.Root.Sound.Play(Sound.Features);

    for (int reel = 0; reel < Shifts.Count; reel++)
    {
      if (Shifts[reel] != 0)
      {
        // Counted before Shift starts, so a callback that fires at once still balances the count.
        m_shiftsRemaining++;
        View.Reels[reel].Shift(Shifts[reel], reel, View, shiftStepDelay, shiftSpeed, () =>
        {
          m_shiftsRemaining--;
        });
      }
    }

    if (Shifts.Count > 0)
    {
      // With shifts of 2 and -1 on two reels, the count starts at 2 and the wait ends after both
      // callbacks.
      yield return new WaitUntil(() =>
      {
        return m_shiftsRemaining <= 0;
      });
    }

    Complete();
  }
}
