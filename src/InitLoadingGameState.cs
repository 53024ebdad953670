/*
 * Game state with no behaviour beyond the GameState base.
 */
using UnityEngine;

public class InitLoadingGameState : GameState
{
	public InitLoadingGameState () : base()
	{
	}
}
