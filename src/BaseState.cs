/// <summary>
/// A state of a BaseStateMachine. The machine sets StateMachine before it enters the state; a
/// state is active while it is its machine's current state.
/// </summary>
public class BaseState
{
    public BaseState()
    {
    }

    public BaseStateMachine StateMachine { get; set; }

    public bool Active
    {
        get { return StateMachine != null && StateMachine.CurrentState == this; }
    }

    public virtual void EnterState()
    {
    }

    public virtual void ExitState()
    {
    }
}
