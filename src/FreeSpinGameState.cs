/*
 * Runs a free-spin session. On entry it clears the win display and zeroes the auto-spin machine's
 * total. It then hooks the cannot-afford-spin event, sets the reel speed from config and starts
 * spinning. When no further spin can be paid for, it collects the total, wipes sticky symbols,
 * clears buffs and flashes back to the main slot. At the end of that flash the total is recorded
 * as a bonus winning and play resumes.
 */
using UnityEngine;
using Engine;
using Engine.Config;
using System;


public class FreeSpinGameState : GameState
{
    private double TotalWinnings;

    public FreeSpinGameState()
    {
    }

    public override void EnterState()
    {
        base.EnterState();

        // Starts the session with an empty win display.
        Game.UI.CurrentSlotMachineUI.UpdateWin(0, false, false);

        (CurrentSlot as AutoSpinSlotsStateMachine).TotalWinnings = 0;
        (CurrentSlot as AutoSpinSlotsStateMachine).View.OnCannotAffordSpin += FreeSpinGameState_OnCannotAffordSpin;
        (CurrentSlot as AutoSpinSlotsStateMachine).View.SetReelSpinSpeed(CurrentSlot.View.Config.SpinningSpeed);

        (CurrentSlot as AutoSpinSlotsStateMachine).TransitionTo(new SpinningGameState());
    }

    /// <summary>
    /// The session ends here: the view raises this event once no further spin can be paid for.
    /// </summary>
    private void FreeSpinGameState_OnCannotAffordSpin(object sender, EventArgs e)
    {
        // The total is stored before leaving, because the completion handler runs after the screen
        // changes.
        TotalWinnings = (CurrentSlot as AutoSpinSlotsStateMachine).TotalWinnings;

        (CurrentSlot as AutoSpinSlotsStateMachine).View.WipeStickySymbols();

        // Clear out the buffs when free spins are done.
        UserManager.Instance.User.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);

        (CurrentSlot as AutoSpinSlotsStateMachine).View.OnCannotAffordSpin -= FreeSpinGameState_OnCannotAffordSpin;

        Game.TransitionMidway += Game_TransitionMidway;

        // Only the exact string "Quick" selects the fast flash. Any other value uses the normal
        // flash.
        if (CurrentSlot.SlotMachine.Config.FreespinTransition == "Quick")
        {
            Game.Transition(TransitionTarget.MainSlot, TransitionType.FlashWhiteFast, null);
        }
        else
        {
            Game.Transition(TransitionTarget.MainSlot, TransitionType.FlashWhite, null);
        }

        Game.TransitionComplete += Game_TransitionComplete;
    }

    private void Game_TransitionMidway(object sender, EventArgs e)
    {
        // The free-spin count is hidden at the midpoint of the flash. The handler removes itself,
        // so it runs once.
        Game.UI.CurrentSlotMachineUI.HideFreeSpinCount(false);
        Game.TransitionMidway -= Game_TransitionMidway;
    }

    private void Game_TransitionComplete(object sender, EventArgs e)
    {
        Game.TransitionComplete -= Game_TransitionComplete;

        // Same hand-off as the bonus round: the session total is appended to the last spin as a
        // BonusWinning.
        CurrentSlot.LastSpin.Result.Winnings.Add(new BonusWinning(TotalWinnings));

        StateMachine.TransitionTo(new PlayingGameState());
        CurrentSlot.View.RaiseWaitComplete();

        // When autospinning, the free-spin count is hidden again after returning to
        // PlayingGameState.
        if (Game.Autospinning)
        {
            Game.UI.CurrentSlotMachineUI.HideFreeSpinCount(true);
        }
    }

    public override void ExitState()
    {        
        base.ExitState();
    }
}
