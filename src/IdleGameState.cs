using System;

/// <summary>
/// The slot at rest: the player may drag, change bets and use the secondary UI (until the slot
/// leaves it), and the spin button starts a spin when the bet can be paid.
/// </summary>
public class IdleGameState : SlotsGameState
{
    public IdleGameState()
    {
    }

    public override void EnterState()
    {
        View.DragModeEnabled = true;
        View.OnSpin += View_OnSpin;
        GameLogic.SecondaryUIEnabled = true;
        base.EnterState();
    }

    public override void ExitState()
    {
        View.OnSpin -= View_OnSpin;
        GameLogic.SecondaryUIEnabled = false;
        base.ExitState();
    }

    void View_OnSpin(object sender, EventArgs e)
    {
        AttemptSpin();
    }
}
