/*
 * Lobby state that moves to PlayingGameState once a game transition completes.
 */
using UnityEngine;

public class LobbyGameState : GameState
{		
	public LobbyGameState () : base()
	{
	}

	public override void EnterState()
	{
        base.EnterState();
	}    

    void Lobby_ReloadLobby()
    {
        StateMachine.TransitionTo(new InitLoadingGameState());
    }

    /// <summary>
    /// Overrides the GameState hook, which is empty by default.
    /// </summary>
    public override void TransitionComplete()
    {
        StateMachine.TransitionTo(new PlayingGameState());
    }

    public override void ExitState()
	{
        base.ExitState();
	}
}
