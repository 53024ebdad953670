using System.Collections.Generic;
using Engine;

/// <summary>
/// Pick bonus: the picks are drawn up front and their credits paid; the view reveals them as the
/// player picks and completes once they run out.
/// </summary>
public class PickRandomGameState : BonusState
{
    public PickRandomGameState()
    {
    }

    public override void EnterState()
    {
        PickRandomBonusMachine machine = Machine as PickRandomBonusMachine;
        double bet = GetAnteOrBet(machine.Config);

        Queue<Resource> winnings = null;
        Queue<Resource> nonWinnings = null;
        Seeded(options => winnings = machine.BuildWinnings(bet, out nonWinnings, options.PRNG));

        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        double total = 0;
        foreach (Resource won in winnings)
        {
            if (won.Name == User.CreditsResource)
            {
                User.UpdateResource(won);
                total += won.Count;
            }
        }
        (StateMachine as BonusStateMachine).TotalWinnings = total;

        (View as IPickRandomBonusView).InitWinnings(winnings, nonWinnings);

        base.EnterState();
    }
}
