using Engine;

/// <summary>
/// The state machine behind a slot screen: it holds the machine, the view and the last spin that
/// the slot states share, and starts idle.
/// </summary>
public class SlotsStateMachine : ScreenStateMachine
{
    public SlotsStateMachine(ISlotMachine machine, SlotMachineView view, GameLogic game)
    {
        SlotMachine = machine;
        View = view;
        GameLogic = game;
        TransitionTo(new IdleGameState());
    }

    public ISlotMachine SlotMachine { get; private set; }
    public SlotMachineView View { get; private set; }
    public GameLogic GameLogic { get; private set; }
    public Spin LastSpin { get; set; }
    public bool Autospinning { get; set; }
}
