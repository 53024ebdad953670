using Engine;

/// <summary>
/// The state machine behind a bonus screen: the bonus machine, the player, the view and the game
/// whose slot started the bonus. TotalWinnings is what the round paid.
/// </summary>
public class BonusStateMachine : ScreenStateMachine
{
    public BonusStateMachine(ISlotMachine machine, User user, IBonusView view, GameLogic ui)
    {
        Machine = machine;
        User = user;
        View = view;
        UI = ui;
    }

    public ISlotMachine Machine { get; private set; }
    public User User { get; private set; }
    public IBonusView View { get; private set; }
    public GameLogic UI { get; private set; }
    public double TotalWinnings { get; set; }
}
