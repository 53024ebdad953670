using System;
using Collapsing;
using Engine;

/// <summary>
/// Machine view of a collapsing grid bonus: each spin of the bonus drops a grid on Grid, whose
/// matches clear, pay and refill until none is left, the pay scale filling PayoutScalar. After the
/// last drop the reels come back with the bonus's total.
/// </summary>
public class SimpleCollapsingMachine : SimpleMachineFeature
{
    public CollapsingGridView Grid;
    public PayPerSymbolView PayoutScalar;
    public float TimeToWaitAfterEndBonus = 2.0f;

    private CollapsingReelConfig Config { get; set; }
    private double TotalWinnings { get; set; }

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        if (!(machine is CollapsingReelBonusMachine))
        {
            throw new InvalidOperationException("SimpleCollapsingMachine (View) must have a CollapsingReelBonusMachine instance. Is the config correct?");
        }

        Config = ((CollapsingReelBonusMachine)machine).Config;
        Grid.PayoutScalarView = PayoutScalar;
        Grid.Init(Config);
        base.Init(machine, root);
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        CollapsingReelGameResult result = spin.Spin.Result.CollapsingResult;

        // The meter reads its width when it starts, so it takes the pay scale once shown.
        if (PayoutScalar != null)
        {
            PayoutScalar.SetConfig(Config.PayPerSymbol);
        }

        OperationQueue.Push(new CoroutineOperation(Grid.ShowResult(result)));
        OperationQueue.Push(new LambdaOperation(() =>
        {
            TotalWinnings += result.TotalWin;
            Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits, 1, false);
            Root.UI.CurrentSlotMachineUI.UpdateWin(result.TotalWin, true, false, 1f);
        }));

        // The last drop of the bonus hands back to the reels.
        if (spin.ChangedMachine == spin.PrimaryMachine)
        {
            OperationQueue.Push(new WaitOperation(TimeToWaitAfterEndBonus));
            OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus", true)));
            OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
            OperationQueue.Push(new LambdaOperation(() =>
            {
                FinalizeExitBonus(TotalWinnings);
                TotalWinnings = 0;
            }));
        }

        OperationQueue.Execute();
    }

    /// <summary>
    /// Idle after each drop, so the bonus's next drop spins by itself.
    /// </summary>
    protected override void OnQueueEmpty()
    {
        base.OnQueueEmpty();
        if (OnIdle != null)
        {
            OnIdle();
        }
    }
}
