/// <summary>
/// Holds one current state. A transition exits the current state, then makes the next one current
/// and enters it, so a state that transitions from its own EnterState is exited first.
/// </summary>
public class BaseStateMachine
{
    public BaseStateMachine()
    {
    }

    public BaseState CurrentState { get; set; }

    public void TransitionTo(BaseState next)
    {
        if (CurrentState != null)
        {
            CurrentState.ExitState();
        }

        CurrentState = next;
        next.StateMachine = this;
        next.EnterState();
    }
}
