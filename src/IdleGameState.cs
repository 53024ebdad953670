using System;

/// <summary>
/// The slot at rest: the player may drag, change bets and use the secondary UI, and the spin
/// button starts a spin when the bet can be paid.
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
        if (GameLogic != null)
        {
            GameLogic.SecondaryUIEnabled = true;
        }
        base.EnterState();
    }

    public override void ExitState()
    {
        View.OnSpin -= View_OnSpin;
        base.ExitState();
    }

    void View_OnSpin(object sender, EventArgs e)
    {
        AttemptSpin();
    }
}
