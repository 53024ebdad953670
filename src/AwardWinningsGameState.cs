using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Pays out the look of the last spin: the total win (a big win past the machine's thresholds),
/// then each winning line and each scatter that pays credits in turn (a bonus's scatter looping on
/// would hold the credit meter back until the next tap), and the level-up the spin's experience
/// reached. Free spins add the win to their running total. The animations then play in
/// PlayPostSpinAnimationGameState.
/// </summary>
public class AwardWinningsGameState : SlotsGameState
{
    public AwardWinningsGameState()
    {
    }

    public override void EnterState()
    {
        base.EnterState();

        var anims = new List<SlotAnimation>();
        double credits = LastSpin.GetCreditsAwarded();
        var autoSpin = StateMachine as AutoSpinSlotsStateMachine;
        if (autoSpin != null)
        {
            autoSpin.TotalWinnings += credits;
        }

        List<WinningLine> lines = LastSpin.Result.Winnings.OfType<WinningLine>().ToList();
        List<WinningScatter> scatters = LastSpin.Result.Winnings.OfType<WinningScatter>().Where(s => !(s is WinningIndependantScatter)).ToList();
        if (credits > 0 || lines.Count > 0 || scatters.Count > 0)
        {
            anims.Add(new AllWinningLinesAnimations(lines, scatters, credits, autoSpin != null, GetBigWin(credits),
                SlotMachine.Config.GetWinSound(credits, LastSpin.BetAmount), Autospinning));
            foreach (WinningLine line in lines)
            {
                anims.Add(new WinningLineAnimation(line, LastSpin.BetAmount, User));
            }
            foreach (WinningScatter scatter in scatters.Where(s => s.Payout.IsCredits))
            {
                anims.Add(new WinningScatterAnimation(scatter, LastSpin.BetAmount, User));
            }
        }

        if (User.CheckLevelUp())
        {
            anims.Add(new ShowLevelUpDialogAnimation { Level = User.Level });
        }

        StateMachine.TransitionTo(new PlayPostSpinAnimationGameState(anims));
    }

    /// <summary>
    /// The win as a multiple of the bet, against the machine's big, mega and ultra thresholds.
    /// </summary>
    private BigWinType GetBigWin(double credits)
    {
        double multiple = LastSpin.BetAmount > 0 ? credits / LastSpin.BetAmount : 0;
        SlotConfig config = SlotMachine.Config;
        if (multiple >= config.UltraWinThreshold)
        {
            return BigWinType.EpicWin;
        }
        if (multiple >= config.MegaWinThreshold)
        {
            return BigWinType.MegaWin;
        }
        if (multiple >= config.BigWinThreshold)
        {
            return BigWinType.BigWin;
        }
        return BigWinType.Not;
    }
}
