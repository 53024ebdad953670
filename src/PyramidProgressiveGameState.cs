using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Pyramid bonus: the machine climbs it level by level and pays the climb (the progressive at
/// the top); the view shows what each level paid.
/// </summary>
public class PyramidProgressiveGameState : BonusState
{
    public PyramidProgressiveGameState()
    {
    }

    public override void EnterState()
    {
        Spin spin = PlayRound((Machine as PyramidProgressiveMachine).Config);

        // What each level paid (and the progressive at the top), and the pick that ended the climb.
        var won = new Queue<Resource>(spin.Result.WinningResources);
        var ended = new Queue<Resource>(spin.Result.TotalPicks.Cast<PickRandomResult>().Select(p => p.Reward).Where(r => r.Name == "EndBonus"));
        (View as IProgressiveBonusView).InitWinnings(won, ended);

        base.EnterState();
    }
}
