/*
 * Top-level state machine that holds the GameLogic and exposes its current screen machine.
 */
using UnityEngine;

public class GameStateMachine : BaseStateMachine
{
	private static GameStateMachine instance = null;
	private GameStateMachine()
	{
	}

	public GameStateMachine(GameLogic game)
	{
		Game = game;
	}

	/// <summary>
	/// Instance is built lazily through the private constructor, so it has no Game until one is
	/// assigned. The public constructor does not set it.
	/// </summary>
	public static GameStateMachine Instance
	{
		get
		{
			if (instance == null)
				instance = new GameStateMachine();
			return instance;
		}
	}

	public GameLogic Game {get;set;}

	public ScreenStateMachine CurrentStateMachine
	{
		get
		{
			return Game.CurrentScreenStateMachine;
		}		
	}
}
