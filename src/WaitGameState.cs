using System;

/// <summary>
/// Holds the slot while something else plays (a bonus round, free spins), until the view raises
/// OnWaitComplete; then goes on to the next state.
/// </summary>
public class WaitGameState : SlotsGameState
{
    private BaseState Next;

    public WaitGameState(BaseState next)
    {
        Next = next;
    }

    public override void EnterState()
    {
        View.OnWaitComplete += View_OnWaitComplete;
        base.EnterState();
    }

    public override void ExitState()
    {
        View.OnWaitComplete -= View_OnWaitComplete;
        base.ExitState();
    }

    void View_OnWaitComplete(object sender, EventArgs e)
    {
        StateMachine.TransitionTo(Next);
    }
}
