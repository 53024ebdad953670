using Engine;

/// <summary>
/// Base of the states of a slot screen: reaches the machine, view, game and last spin through its
/// SlotsStateMachine.
/// </summary>
public class SlotsGameState : BaseState
{
    public SlotsGameState()
    {
    }

    private SlotsStateMachine Slots
    {
        get { return StateMachine as SlotsStateMachine; }
    }

    public ISlotMachine SlotMachine
    {
        get { return Slots.SlotMachine; }
    }

    public SlotMachineView View
    {
        get { return Slots.View; }
    }

    public GameLogic GameLogic
    {
        get { return Slots.GameLogic; }
    }

    public User User
    {
        get { return UserManager.Instance.User; }
    }

    public Spin LastSpin
    {
        get { return Slots.LastSpin; }
        set { Slots.LastSpin = value; }
    }

    public bool Autospinning
    {
        get { return Slots.Autospinning; }
    }

    /// <summary>
    /// Starts the next spin when the bet can be paid; otherwise autospin stops, the slot goes idle
    /// and the view reports that the spin cannot be paid (the main slot offers more credits).
    /// </summary>
    public void AttemptSpin()
    {
        if (SlotMachine.CanSpin(User.BetAmount, User))
        {
            StateMachine.TransitionTo(new SpinningGameState());
        }
        else
        {
            GameLogic.Autospinning = false;
            StateMachine.TransitionTo(new IdleGameState());
            View.RaiseCannotAffordSpin();
            if (!(StateMachine is AutoSpinSlotsStateMachine))
            {
                GameLogic.UI.DisplayOutOfCreditsDialog();
            }
        }
    }
}
