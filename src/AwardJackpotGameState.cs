using Engine;

/// <summary>
/// Shows a progressive jackpot won by the last spin (its tier and amount as an epic win), then
/// awards the spin's winnings, the jackpot among them.
/// </summary>
public class AwardJackpotGameState : SlotsGameState
{
    public const float JackpotTime = 5f;

    private WinningProgressiveJackpot Jackpot;

    public AwardJackpotGameState(WinningProgressiveJackpot jackpot)
    {
        Jackpot = jackpot;
    }

    public override void EnterState()
    {
        base.EnterState();

        View.DragModeEnabled = false;
        Resource won = Jackpot.GetResource();
        GameLogic.UI.UpdateLargeNotif(Jackpot.JackPotTier + " Jackpot! " + Util.CreditFormat(won != null ? won.Count : 0));
        GameLogic.UI.ShowBoardBigWin(JackpotTime, BigWinType.EpicWin, null);
        View.AddTimerEntry(JackpotTime, Award);
    }

    private void Award()
    {
        if (!Active)
        {
            return;
        }
        GameLogic.UI.UpdateLargeNotif(null);
        StateMachine.TransitionTo(new AwardWinningsGameState());
    }
}
