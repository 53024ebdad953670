using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Random = UnityEngine.Random;

/*
 * This file handles UI events generated from the buttons on the in-game UI.
 * Also it handles the low-level work to change bet amounts.
 */
public partial class GameLogic : MonoBehaviour {
    /// <summary>
    /// Lock the spin button for a little bit so that we don't double trigger spins.
    /// </summary>
    public void LockSpinButton(float delta){
        // Spins are refused until this time; UISpin allows a spin only once Time.time has passed
        // it.
        ValidSpinTime = Time.time + delta;
    }

    public float GetValidSpinTime(){
        return ValidSpinTime;
    }

	/// <summary>
	/// A press spins at once unless autospin is on, then starts the hold timer. It also stops
	/// autospin unless autospin was forced on, and the forced flag is always cleared.
	/// </summary>
	public void UISpin_Down(){
		spinDown = true;
		if(!Autospinning){
			UISpin();
		}
		lastSpinClick = Time.time;
		StartCoroutine(HoldSpin());
		if(!ForceAutoSpinning){
			Autospinning = false;
		}
		ForceAutoSpinning = false;
	}

	public void UISpin_Up(){
		spinDown = false;
	}

	public IEnumerator HoldSpin(){
		//If the user is still holding the spin button after a second, then the game will autospin
		yield return new WaitForSeconds(1.0f);
		if(spinDown){
			// Requires the press to be at least 0.9 s old, so a later press does not turn on
			// autospin through an earlier press's timer.
			if(Time.time - lastSpinClick >= 0.9){
				Autospinning = true;
				UISpin();
			}
		}
		yield return null;
	}

	/// <summary>
    /// If the current time is greater than when the spin button is valid, 
    /// allow a spin.  This used to be a local test but now adjusts the game 
    /// logic, changing spin animations and the UI.
    /// </summary>
    public void UISpin() {
        // Input before ValidSpinTime is ignored, which keeps a double tap from starting two spins.
        if (ValidSpinTime < Time.time) {
            UI.CurrentSlotMachineUI.ClearForSpin();
            if (CurrentScreen != null && CurrentScreen.GetComponent<SlotMachineView>() != null) {
				CurrentScreen.GetComponent<SlotMachineView>().Spin();
			}
            UI.CurrentSlotMachineUI.HideProgressiveToasters(true);
        }
    }

    /// <summary>
    /// Set the autospin flag to true.  Activate a spin if possible.
    /// </summary>
    public void EnableForceAutospin() {
        Autospinning = true;
        // The forced flag makes the next spin press leave autospin running instead of stopping it.
        ForceAutoSpinning = true;
        UISpin();
    }

    public void DisableForceAutospin() {
        ForceAutoSpinning = false;
    }

    public void StartAutospin() {
        Autospinning = true;
        ForceAutoSpinning = false;
    }

    public void StopAutospin() {
        Autospinning = false;
    }

    /// <summary>
    /// Confirm a transition.  Turn the dialog off and run the function.
    /// </summary>
    public void UITransitionConfirm() {
        // Confirming a transition always stops autospin, even when no action is waiting.
        Autospinning = false;
        if(UI != null && UI.TransitionDialog != null){
            UI.TransitionDialog.SetActive(false);
        }
        if(TransitionApproveAction != null){
            TransitionApproveAction();
        }
    }
	/// <summary>
    /// Get the list of possible bets for this level and slot machine
    /// </summary>
    public List<Bet> GetPossibleBets(){
        List<Bet> bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum, CurrentSlotMachine.Config.Name);
        if(bets == null || bets.Count == 0){
            // Falls back to the level's general bet list when the machine has no bets of its own.
            bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum, null);
        }
        return bets;
    }
    /// <summary>
    /// Make the bet button recalculate the bet value based on the current bet, 
	/// the direction (can be 0), or set it to the MaxBet.  Fill in the UI once we 
	/// have the new number.
    /// direction: -1 < 0 < 1, 
    /// maxBet: if true and direction 1, set it latest bet possible.
    /// </summary>
    public double AdjustBet(int direction, double current = 0.00, bool maxBet = false) {

        // Determine the next bet to be applied.
        if(current <= 0){
            // A current of 0 or less means the user's saved bet amount is used.
            current = UserManager.Instance.User.BetAmount;
        }
        List<Bet> bets = GetPossibleBets();
        int cbet = 0;
        // Finds the highest bet not above current. Example: bets 10, 20, 50 with current 25 gives
        // index 1. A current below every bet gives -1.
        for(int i=0;i<bets.Count;i++){
            if(bets[i].BetAmount > current){
                cbet = i-1;
                break;
            }else{
                cbet = i;
            }
        }
        int maxCap = -1;
        if(UserManager.Instance.GetExperiment("FtueForceWin") == 1){ 
			// A missing install date counts as today, so the days since install are 0.
			int daysSince = (int)Math.Floor( ( DateTime.UtcNow - (UserManager.Instance.User.Stats.InstallDate ?? DateTime.UtcNow) ).TotalDays );
            if(ConfigManager.Instance.FtueLevelCap != null && daysSince <= ConfigManager.Instance.FtueDays){
                if(ConfigManager.Instance.FtueLevelCap.ContainsKey(UserManager.Instance.User.Level.LevelNum.ToString())){
                    if(!string.IsNullOrEmpty(ConfigManager.Instance.FtueLevelCap[UserManager.Instance.User.Level.LevelNum.ToString()].ToString())){
                      maxCap =  Convert.ToInt32(ConfigManager.Instance.FtueLevelCap[UserManager.Instance.User.Level.LevelNum.ToString()]);
                    }
                }
            }
		}

        if(maxBet && direction == 1) {  // If this is bet max, set the button to max.
            cbet = bets.Count - 1;
        }else if(maxBet && direction == -1){
            cbet = 0;
        }else{  // Otherwise adjust the bank a little.
            cbet += direction;
        }

        if(cbet < 0){
            // A current below the lowest bet with direction 0 goes to the lowest bet, or to the
            // highest at level 1 or below unless the config asks for the default minimum bet.
            if(direction == 0){   // This case is a teeny bit ugly.
                if(GameConfig.Instance.DefaultMinBet()){
                    cbet = 0;
                }else{
                    if(UserManager.Instance.User.Level.LevelNum <= 1){
                        cbet = bets.Count - 1;
                    }else{
                        cbet = 0;
                    }
                }
            }else{
                cbet = 0;
            }
        }else if(cbet >= bets.Count){
            cbet = bets.Count - 1;
        }

        int maxCapBetIndex = 0;
        // maxCapBetIndex is the last bet at or below the cap. An index of 0 is treated as no cap,
        // so a cap that allows only the first bet has no effect.
        if (maxCap > 0) {
            for (int i = 0; i < bets.Count; i++) {
                if (bets[i].BetAmount > maxCap) {
                    maxCapBetIndex = i - 1;
                    break;
                } else {
                    maxCapBetIndex = i;
                }
            }
        }
        if(cbet > maxCapBetIndex && maxCapBetIndex != 0){
            cbet = Math.Max(maxCapBetIndex, 0);
        }

        // Adjusts the buttons only; the caller must store the returned amount.
        bool canAddMore = !(cbet == bets.Count-1);
        bool canSubMore = !(cbet == 0);
        UI.CurrentSlotMachineUI.UpdateBetButton(canAddMore, canSubMore);

        // Return the least significant thing to be displayed.
        return bets[cbet].BetAmount;
    }
    /// <summary>
    /// If the bet button is Add and the user is allowed to adjust bets do that.
    /// We can't do this if the user is doing other actions, like say, free spins.
    /// </summary>
    public void UIAddBet() {
		// The displayed bet is first reset to the saved bet amount, so an adjustment always starts
		// from that value.
		Bet = UserManager.Instance.User.BetAmount;	// override memcached bet if it mismatches what the user sees
        if (!UI.UIAdjustmentsAllowed) {
            return;
        }

        CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
        Autospinning = false;
        if (!SecondaryUIEnabled) {
            return;
        }
        double current = this.Bet;

        Bet = UserManager.Instance.SetBet(AdjustBet(1, 0.00));
		// The tournament window is told that the bet changed; it must exist, since no null check
		// is made.
		UI.TournamentWindow.StartTournament("null");
		UI.CurrentSlotMachineUI.ModifyProgressiveUI(current, Bet);
        // The reminder shows only when the bet did not change, meaning the player is already at
        // the limit.
        bool show = Mathf.Approximately((float)Bet, (float)current);
        UI.CurrentSlotMachineUI.ShowBetReminder(show, Bet);
        PlayBetButtonSound();
    }

    /// <summary>
    /// If the Lower bet button is pressed and the user is allowed to adjust bets,
    /// do that.  Otherwise do nothing.  We can't do this if the user is doing other
    /// actions, like say, free spins.
    /// </summary>
    public void UISubBet() {
		Bet = UserManager.Instance.User.BetAmount;	// override memcached bet if it mismatches what the user sees
        if (!UI.UIAdjustmentsAllowed) {
            return;
        }

        CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
        Autospinning = false;
        if (!SecondaryUIEnabled) {
            return;
        }

        double current = this.Bet;
        Bet = UserManager.Instance.SetBet(AdjustBet(-1, 0.00));
		UI.TournamentWindow.StartTournament("null");
        UI.CurrentSlotMachineUI.ModifyProgressiveUI(current, Bet);
        UI.CurrentSlotMachineUI.ShowBetReminder(false, Bet);
        PlayBetButtonSound(false);
    }

    private void PlayBetButtonSound(bool isAscending = true){
        int limit = UI.CurrentSlotMachineUI.BetButtonSounds.Length;
        if(limit <= 0){
            return;
        }

        List<Bet> bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum, CurrentSlotMachine.Config.Name);
        int betIndex = bets.FindIndex((b) => {return Mathf.Approximately((float)Bet, (float)b.BetAmount);});
        // sanity check - if bet defined by slotmachine is not found in the bets list, do nothing
        if(betIndex < 0){
            return;
        }

        // Example: 8 bets and 5 sounds means bet indices 4 to 7 all use sound 4.
        int soundIndex = betIndex >= limit ? limit-1 : betIndex; // For when there are more Bets than Sounds.

        if (isAscending) {
			// The highest bet always plays the last sound, whatever its index.
			SlotsAudioManager.Instance.Play(betIndex == bets.Count - 1 ?
				UI.CurrentSlotMachineUI.BetButtonSounds[UI.CurrentSlotMachineUI.BetButtonSounds.Length-1] : // If it's max, then play last sound.
                UI.CurrentSlotMachineUI.BetButtonSounds[soundIndex], 1f);
        }
        else if(soundIndex < UI.CurrentSlotMachineUI.BetButtonSoundsDown.Length){ // Else, hit the ramp.
            SlotsAudioManager.Instance.Play(UI.CurrentSlotMachineUI.BetButtonSoundsDown[soundIndex], 1f);
        }
    }

    /// <summary>
    /// If the user is allowed to use other interface parts, then set bet to the 
	/// highest possible level.
    /// </summary>
    public void UIMaxBet() {
        
        if (!UI.UIAdjustmentsAllowed) {
            return;
        }

        CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
        Autospinning = false;
        if (!SecondaryUIEnabled) {
            return;
        }

        double current = this.Bet;
        Bet = UserManager.Instance.SetBet(AdjustBet(1, 0.00, true));
        if(UI.CurrentSlotMachineUI.BetButtonSounds.Length > 0){
            SlotsAudioManager.Instance.Play(UI.CurrentSlotMachineUI.BetButtonSounds[UI.CurrentSlotMachineUI.BetButtonSounds.Length-1], 1f);
        }

        // TOURNEY START
        UI.TournamentWindow.StartTournament("null");
        UI.CurrentSlotMachineUI.ModifyProgressiveUI(current, Bet);
        bool show = Mathf.Approximately((float)Bet, (float)current);
        UI.CurrentSlotMachineUI.ShowBetReminder(show, Bet);
    }

    /// <summary>
    /// Set the specific new bet
    /// </summary>
    /// <param name="newBet">New bet level</param>
    public void UISetBet(double newBet)
    {
        var bets = GetPossibleBets();
        // Looks up the index of newBet and of the current bet by exact match and moves by their
        // difference. First throws if either amount is not in the list.
        var maxIndex = bets.Select((bet, index) => new {bet, index}).First(pb => pb.bet.BetAmount == newBet).index;
        var currentIndex = bets.Select((bet, index) => new { bet, index }).First(pb => pb.bet.BetAmount == Bet).index;
        var newDirection = maxIndex - currentIndex;
		Bet = UserManager.Instance.SetBet(AdjustBet(newDirection, 0.00));
    }
}
