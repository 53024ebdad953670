/*
 * Runs a bonus round from the top-level state machine. On entry it picks a starting sub-state on
 * the bonus machine by its machine type and waits for the bonus view to report completion. It then
 * fades back to the main slot and logs a bonus heartbeat stat. When the fade completes it adds the
 * bonus total to the last spin's winnings and returns to PlayingGameState.
 */
using UnityEngine;
using Engine;
using System;

public class BonusGameState : GameState
{
    private double TotalWinnings;

    public BonusGameState()
    {
    }

    public override void EnterState()
    {
        base.EnterState();



        // Any leftover sub-state is exited and cleared first, so the bonus starts from no
        // sub-state. The HiLo and Pachinko states shown remove their view handlers in ExitState.
        if (CurrentBonus.CurrentState != null)
        {
            CurrentBonus.CurrentState.ExitState();
            CurrentBonus.CurrentState = null;
        }

        // A machine type not matched by the chain below starts no sub-state.
        CurrentBonus.View.OnComplete += View_OnComplete;

        if (CurrentBonus.Machine is PickRandomBonusMachine)
        {
            CurrentBonus.TransitionTo(new PickRandomGameState());
        }        
        else if (CurrentBonus.Machine is DealNoDealBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartDealNoDealState());
        }
        else if(CurrentBonus.Machine is MoneyBagsBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartMoneyBagsState());
        }
        else if(CurrentBonus.Machine is FindPairBonusMachine)
        {
            CurrentBonus.TransitionTo(new FindPairGameState());
        }
        else if (CurrentBonus.Machine is HiLoBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartHiLoState());
        }
        else if(CurrentBonus.Machine is WheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new WheelGameState());
        }
        else if (CurrentBonus.Machine is PachinkoBonusMachine)
        {
            CurrentBonus.TransitionTo(new PachinkoBonusState());
        }
        else if (CurrentBonus.Machine is PyramidProgressiveMachine)
        {
            CurrentBonus.TransitionTo(new PyramidProgressiveGameState());
        }
        else if (CurrentBonus.Machine is MegaWheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new MegaWheelGameState());
        }
        else if (CurrentBonus.Machine is TripleWheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new TripleWheelGameState());
        }
    }


    void View_OnComplete()
    {
        // Unsubscribed at once so a second OnComplete cannot start another transition.
        CurrentBonus.View.OnComplete -= View_OnComplete;

        // Copied before the transition because the completion handler reads CurrentSlot.
        // CurrentSlot casts the same Game.CurrentScreenStateMachine that CurrentBonus does.
        TotalWinnings = CurrentBonus.TotalWinnings;
        
        Game.TransitionComplete += Game_TransitionComplete;
		Game.Transition(TransitionTarget.MainSlot, TransitionType.FadeBlack);
		Game.TransitionMidway += Game_TransitionMidway;

		StatsManager.Instance.AppendHeartbeatStatsData(
			"Bonus", Game.CurrentSlotMachine.Config.Name, 1);
    }

	private void Game_TransitionMidway(object sender, EventArgs e)
	{
		Game.TransitionMidway -= Game_TransitionMidway;
		// The UI is reactivated at the midpoint of the fade, while the screen is hidden. ExitState
		// activates it again.
		Game.ActivateUI();
	} 

    void Game_TransitionComplete(object sender, EventArgs e)
    {      
        Game.TransitionComplete -= Game_TransitionComplete;

        // The bonus total reaches the slot as a BonusWinning on the last spin's result.
        CurrentSlot.LastSpin.Result.Winnings.Add(new BonusWinning(TotalWinnings));

        StateMachine.TransitionTo(new PlayingGameState());
        CurrentSlot.View.RaiseWaitComplete();
    }

    public override void ExitState()
    {
        Game.ActivateUI();
        base.ExitState();
    }
}
