/*
 * Checks whether the last spin's bet equals the max bet and, when the sweepstakes spin count has
 * reached its reward limit for that bet type, asks the UI to show the "spin" ticket reward toaster
 * for this machine; it calls Complete either way.
 */
using System.Collections;
using Engine;

public class ShowTicketsRewardedToasterOperation : MachineViewOperation
{
  SlotLogic Logic;
  Spin LastSpin;

  public ShowTicketsRewardedToasterOperation(SimpleMachineView view, SlotLogic logic, Spin spin)
    : base(view)
  {
    Skippable = false;
    Logic = logic;
    LastSpin = spin;
  }

  protected override IEnumerator Process()
  {
    TryShowToaster();
    Complete();
    yield return null;
  }

  private void TryShowToaster()
  {
    //max
    Bet maxBet = Logic.GetMaxBet();
    double maxBetAmount = maxBet.BetAmount;

    //is max bet
    bool isMaxBet = LastSpin.BetAmount == maxBetAmount;

    // is the countdown finished
    if (SweepstakesMananger.Instance.IsSpinLimitReachedForReward(View.Root.SpinCount, isMaxBet) == false) return;

    View.Root.UI.CheckNeedToShowTicketRewardToaster("spin", View.Root.MachineName, isMaxBet);
  }


}
