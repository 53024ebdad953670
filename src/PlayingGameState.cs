using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Engine.Config;

#if USE_UNITY_ANALYTICS 
using UnityEngine.Analytics;
#endif

public class PlayingGameState : GameState
{
    private double winningsForDouble;
    private string parentForDouble;

	public PlayingGameState () : base()
	{
	}

	public override void EnterState()
	{
        base.EnterState();
        CurrentSlot.View.OnFreeSpin += CurrentSlot_OnFreeSpin;
        CurrentSlot.View.OnBonusRound += View_OnBonusRound;
        Game.OnGotoLobby += Game_OnGotoLobby;
        Game.OnDirectSlotJump += Game_OnDirectSlotJump;

        Game.UI.UIAdjustmentsAllowed = true;
    }

    private void View_OnBonusRound(object sender, EventArgs e)
    {
        Debug.Log("Entering Bonus Round");

        CurrentSlot.View.OnFreeSpin -= CurrentSlot_OnFreeSpin;
        CurrentSlot.View.OnBonusRound -= View_OnBonusRound;

        Game.TransitionMidway += Game_TransitionMidway;
        Game.TransitionComplete += Bonus_TransitionComplete;

        if (GameLogic.IsMachineProgressive(CurrentSlot.SlotMachine.Config.Name))
        {
			if (Game.IsQualifyingBet)
			{
				if (Game.SameScreenBonusRound)
				{
					Game.Transition(TransitionTarget.Progressive, TransitionType.Instant, null, Game.MainSlot);
				}
                else
                {
                    Game.Transition(TransitionTarget.Progressive, TransitionType.FadeBlack, new TouchToBeginTransitionDialog());
                }
			}
			else
			{
				// No bonus unlocked, so display normal bonus round
				if (Game.SameScreenBonusRound)
				{
					Game.Transition(TransitionTarget.Bonus, TransitionType.Instant, null, Game.MainSlot);
				}
				else
				{
					Game.Transition(TransitionTarget.Bonus, TransitionType.FadeBlack, new TouchToBeginTransitionDialog());
				}
			}
        }
        else
        {
			if (Game.SameScreenBonusRound)
			{
				Game.Transition(TransitionTarget.Bonus, TransitionType.Instant, null, Game.MainSlot);
			}
			else
			{
				Game.Transition(TransitionTarget.Bonus, TransitionType.FadeBlack, new TouchToBeginTransitionDialog());
			}
        }

		StatsManager.Instance.FTUEBonus();
    }

    private void Game_TransitionMidway(object sender, EventArgs e)
    {
        Game.TransitionMidway -= Game_TransitionMidway;
        Game.DeactivateUI();
    }

    private void Bonus_TransitionComplete(object sender, EventArgs e)
    {
        Debug.Log("TRANSITION COMPLETE TO BONUS");
        Game.OnGotoLobby -= Game_OnGotoLobby;
        Game.OnDirectSlotJump -= Game_OnDirectSlotJump;
        Game.TransitionComplete -= Bonus_TransitionComplete;
        StateMachine.TransitionTo(new BonusGameState());
    }

    private void Game_OnGotoLobby(object sender, EventArgs e)
    {
		LoadLobby();
    }

	public void LoadLobby()
	{
        User User = UserManager.Instance.User;

        if (User != null && User.BuffManager != null && CurrentSlot != null && CurrentSlot.SlotMachine != null)
        {
            // Clear out the buffs when exiting a machine.
            User.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);
        }

		if (Game != null)
			Game.LoadLobby();
		else
			Debug.LogError("OnGotoLobbyError - Game is null, this shouldn't happen.");

		StateMachine.TransitionTo(new InitLoadingGameState());
        
		if (Game == null || CurrentSlot == null || CurrentSlot.SlotMachine == null)
		{
			return;
		}

		PopSurvey();
	}

	void PopSurvey()
	{
		MissionAppConfig appConfig = PlatformConstants.GetConfig<MissionAppConfig>();

		// If mission is enabled, do not show NPS
		if (appConfig != null)
		{
			return;
		}

		User User = UserManager.Instance.User;

		double spinCount = User.GetResource(CurrentSlot.SlotMachine.Config.Name + "_SpinCount").Count;
		double rated = User.GetResource(CurrentSlot.SlotMachine.Config.Name + "_NPSRated").Count;

		double npsDismissedTime = User.GetResource("NPSDismissedTime").Count;
		double currentTime = (DateTime.UtcNow - DateTime.MinValue).TotalSeconds;
		double timeSinceDismissed = currentTime - npsDismissedTime;

		if (spinCount > 100 && rated == 0 && timeSinceDismissed > 72 * 60 * 60) // Above, with no previous rated minigame is seen, and it's not in the cool off time (3 days) 
		{
			NPSDialog npsDialog = Game.UI.DialogManager.CreateDialog<NPSDialog>("NPSDialog", "DialogPrefabs/");
			npsDialog.Init(CurrentSlot.SlotMachine.Config.Name, spinCount);
			Game.UI.DialogManager.Queue(npsDialog);
		}
	}

    private void CurrentSlot_OnFreeSpin(object sender, FreeSpinEventArgs e)
    {
        Debug.Log("FREE SPIN TIME");

        CurrentSlot.View.OnFreeSpin -= CurrentSlot_OnFreeSpin;
        CurrentSlot.View.OnBonusRound -= View_OnBonusRound;

        // Transition to free spin screen
        if (!String.IsNullOrEmpty(e.TradeSource))
        {
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhiteFast, new TradeDialog() { TradeSource = e.TradeSource});
        }
        else
        {
			if (CurrentSlot.SlotMachine.Config.FreespinTransition == "SelectMultiplier")
			{
				string pickedValue;
				List<string> unpickedValues;
				UserManager.Instance.User.BuffManager.BuildBuffForMultiplierFreespins(CurrentSlot.SlotMachine.Config.Name, out pickedValue, out unpickedValues);

				Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhite, new PickRewardTransitionDialog() { PickedValue = pickedValue, UnpickedValue = unpickedValues});
			}
			else if (CurrentSlot.SlotMachine.Config.FreespinTransition == "Quick")
			{
				Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhiteFast, null);
			}
			else
			{
				Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhite, new TouchToBeginTransitionDialog());
			}
        }

        Game.TransitionComplete += FreeSpin_TransitionComplete;
        Game.TransitionMidway += Game_TransitionMidway2;

		StatsManager.Instance.FTUEFreeSpin();
    }

    private void Game_TransitionMidway2(object sender, EventArgs e)
    {
        Game.TransitionMidway -= Game_TransitionMidway2;

        // Set the buttons to freespin.
        Game.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", UserManager.Instance.User.GetResource("FreeSpin").Count.ToString());
    }

    private void FreeSpin_TransitionComplete(object sender, EventArgs e)
    {
        Game.OnGotoLobby -= Game_OnGotoLobby;
        Game.OnDirectSlotJump -= Game_OnDirectSlotJump;
        Game.TransitionComplete -= FreeSpin_TransitionComplete;
        StateMachine.TransitionTo(new FreeSpinGameState());
    }

    private void Game_OnDirectSlotJump(object sender, EventArgs e)
    {
        Game.OnGotoLobby -= Game_OnGotoLobby;
        Game.OnDirectSlotJump -= Game_OnDirectSlotJump;

        // Clear out the buffs when exiting a machine.
        UserManager.Instance.User.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);

        StateMachine.TransitionTo(new LobbyGameState());
    }

    public override void ExitState()
    {
        if (Game != null)
        {
            Game.UI.UIAdjustmentsAllowed = false;
        }
        base.ExitState();
    }
}
