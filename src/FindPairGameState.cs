using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Find-the-pair bonus: the machine turns the board over and pays the pairs found; the view shows
/// the tiles in the order they were turned.
/// </summary>
public class FindPairGameState : BonusState
{
    public FindPairGameState()
    {
    }

    public override void EnterState()
    {
        Spin spin = PlayRound((Machine as FindPairBonusMachine).Config);

        // A tile shows its picture; the one that completes a pair shows, and adds, the pair's pay.
        var tiles = new Queue<Resource>(spin.Result.TotalPicks.Cast<PickRandomResult>().Select(p => spin.Result.WinningResources.Contains(p.Reward) ? p.Reward : new Resource { Name = p.Asset }));
        (View as IPickRandomBonusView).InitWinnings(tiles, new Queue<Resource>());

        base.EnterState();
    }
}
