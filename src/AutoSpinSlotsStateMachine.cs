using Engine;

/// <summary>
/// A slot that spins by itself (free spins) and adds up what its spins win.
/// </summary>
public class AutoSpinSlotsStateMachine : SlotsStateMachine
{
    public AutoSpinSlotsStateMachine(ISlotMachine machine, SlotMachineView view, GameLogic game)
        : base(machine, view, game)
    {
    }

    public double TotalWinnings { get; set; }
}
