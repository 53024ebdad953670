/*
 * Base for the top-level game states. It offers typed shortcuts to the owning GameStateMachine,
 * its GameLogic and the current screen machine.
 */
using UnityEngine;

public class GameState : BaseState
{	
	public GameState () : base()
	{
	}

	public GameStateMachine GameStateMachine
	{
		get {return StateMachine as GameStateMachine;}
	}

	public GameLogic Game
	{
		get
		{
			return (StateMachine as GameStateMachine).Game;
		}
	}

    /// <summary>
    /// CurrentSlot and CurrentBonus cast the same screen machine with as. Whichever does not match
    /// the screen's type is null.
    /// </summary>
    public SlotsStateMachine CurrentSlot
    {
        get { return Game.CurrentScreenStateMachine as SlotsStateMachine; }
    }

	public BonusStateMachine CurrentBonus
	{
		get { return Game.CurrentScreenStateMachine as BonusStateMachine; }
	}

    /// <summary>
    /// Virtual function to be called after game transition completes
    /// </summary>
    public virtual void TransitionComplete() { }
}
