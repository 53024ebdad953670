using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Wheel bonus: the machine spins the wheel and pays the slice landed; a wheel view spins to it.
/// </summary>
public class WheelGameState : BonusState
{
    public WheelGameState()
    {
    }

    public override void EnterState()
    {
        MachineConfig config = GetConfig();
        double bet = GetAnteOrBet(config);
        Spin spin = PlayRound(config);

        Resource won = spin.Result.WinningResources.FirstOrDefault() ?? new Resource { Name = User.CreditsResource, Count = 0 };
        if (View is MegaWheelBonusView)
        {
            (View as MegaWheelBonusView).Init(spin.Result.FinalPositions[0], won, GetSlicePayouts(bet), bet);
        }
        else if (View is IPickRandomBonusView)
        {
            (View as IPickRandomBonusView).InitWinnings(new Queue<Resource>(spin.Result.WinningResources), new Queue<Resource>());
        }

        base.EnterState();
    }

    protected virtual MachineConfig GetConfig()
    {
        return (Machine as WheelBonusMachine).Config;
    }

    /// <summary>
    /// What each slice of the (first) wheel pays at the bet.
    /// </summary>
    protected virtual List<double> GetSlicePayouts(double bet)
    {
        return (Machine as WheelBonusMachine).Config.Payouts.Select(p => p.BetMultiplier * bet).ToList();
    }
}
