/// <summary>
/// The state machine behind one of GameLogic's screens (a slot or a bonus).
/// </summary>
public class ScreenStateMachine : BaseStateMachine
{
}
