/*
 * Runs the game states that follow a spin: playing queued result animations, finalizing the spin,
 * and closing out an autospin run. PlayPostSpinAnimationGameState plays the head of a shared
 * animation list, then rotates it. It hands that same list to a fresh copy of itself, or ends in
 * FinalizeSpinGameState when nothing is left to show, when autospin or a pending dialog needs the
 * reels, or when the player spins or clears. FinalizeSpinGameState updates credits and dialogs,
 * then spins again, moves to FinishAutoSpin, or goes idle. FinishAutoSpin shows a free-spin
 * summary and returns to idle after its duration.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

// This state lets the user keep playing while post-spin animations are finishing up.
public class PlayPostSpinAnimationGameState : SlotsGameState
{
    /// <summary>
    /// Shared list: every chained animation state gets the same instance, so rotations and clears
    /// made by one state are seen by the next.
    /// </summary>
    private List<SlotAnimation> Animations;
    /// <summary>
    /// Set just before handing off to another animation state, so ExitState leaves the current
    /// animation running.
    /// </summary>
    private bool NextStateIsAnimation = false;
    public PlayPostSpinAnimationGameState(List<SlotAnimation> anims)
    {
        Animations = anims;
    }
    public override void EnterState()
    {
        /*
         * Don't re-enable secondary ui when there are animations that block the ui, play out
         * Or if there the machine is currently in melting wilds
         * */
        bool blocked = false;
        foreach(SlotAnimation sa in Animations)
        {
            if(sa.BlockSecondaryUI)
            {
                blocked = true;
            }
        }

        // Secondary UI stays off if any queued animation blocks it or a melting wild buff is
        // active on this machine and bet.
        if (!blocked && !UserManager.Instance.User.BuffManager.HasActiveMeltingWild(SlotMachine.Config.Name, SlotMachine.Config.BetResource))
        {
            GameLogic.SecondaryUIEnabled = true;
        }
        
        //listen for events
        View.OnSpin += UIBridge_OnSpin;
        View.OnClearAnimations += View_OnClearAnimations;
        View.OnFlushMandatoryAnimations += View_FlushMandatoryAnimations;

        base.EnterState();

        //play right away
        if (Animations.Count > 0)
        {
            SlotAnimation firstAnim = Animations[0];
            // RanOnce drives HasUnplayedAnimations, which decides whether autospin or a pending
            // dialog may cut the sequence short.
            firstAnim.RanOnce = true;

            if (firstAnim.UILockTime > 0f)
            {
                View.DragModeEnabled = false;
            }
            else
            {
                View.DragModeEnabled = true;
            }

            // A zero or positive duration advances on a timer. A negative duration waits for the
            // view to report completion.
            if (firstAnim.Duration >= 0f)
            {
                View.AddTimerEntry(firstAnim.Duration, CycleAnimation);
            }
            else
            {
                View.OnAnimationComplete += OnAnimationCompleteCycle;
            }

            View.DisplayAnimation(firstAnim);

            if (firstAnim.Duration != 0f && !string.IsNullOrEmpty(firstAnim.Notif))
            {
                GameLogic.UI.UpdateNotif(firstAnim.Notif);
            }
        }
        else
        {
            View.DragModeEnabled = true;
            // With an empty list and an active state, CycleAnimation always moves on to
            // FinalizeSpinGameState.
            this.CycleAnimation();
        }
    }

    void OnAnimationCompleteCycle(object sender, System.EventArgs e)
    {
        this.CycleAnimation();
    }

    public override void ExitState()
    {
        //stop listening for events
        View.OnClearAnimations -= View_OnClearAnimations;
        View.OnFlushMandatoryAnimations -= View_FlushMandatoryAnimations;
        View.OnSpin -= UIBridge_OnSpin;

        // Turned off on every exit; the next animation state turns it back on in its own
        // EnterState if allowed.
        GameLogic.SecondaryUIEnabled = false;
        View.OnAnimationComplete -= OnAnimationCompleteCycle;

        if (!NextStateIsAnimation)
        {
            View.StopAnimations(false);
        }

        base.ExitState();
    }

    void View_OnClearAnimations(object sender, System.EventArgs e)
    {
        // Clearing is ignored while any queued animation still locks the UI.
        if(Animations.Find(a => a.UILockTime > 0f) != null)
        {
            //is giving a not-so-subtle hint for the user
            return;
        }

        // Drops the animation now playing; remaining mandatory ones are shown at once before
        // finalizing.
        Animations.RemoveAt(0);

        foreach(SlotAnimation anim in Animations)
        {
            if(anim.Mandatory)
            {
                View.DisplayAnimation(anim);
            }
        }

        StateMachine.TransitionTo(new FinalizeSpinGameState());
    }
    void View_FlushMandatoryAnimations(object sender, System.EventArgs e)
    {
        foreach (SlotAnimation anim in Animations)
        {
            if (anim.Mandatory)
            {
                View.DisplayAnimation(anim);
            }
        }
        // Emptying the shared list makes the next CycleAnimation find no animations and finalize.
        Animations.Clear();
    }

    public void CycleAnimation()
    {
        if (Active)
        {
            if (Animations.Count > 0)
            {
                SlotAnimation anim = Animations[0];
                // Rotates the queue: [A(loops), B] becomes [B, A], while a non-looping head is
                // dropped. A lone looping animation therefore replays until the player spins or
                // clears.
                Animations.Remove(anim);

                if (anim.CanLoop)
                {
                    Animations.Add(anim);
                }
            }

            MeltingStickySymbolBuff meltingBuff = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(SlotMachine.Config.Name, SlotMachine.Config.BetResource).Find(b => b is MeltingStickySymbolBuff) as MeltingStickySymbolBuff;
            if (StateMachine is AutoSpinSlotsStateMachine && !HasUnplayedAnimations())
            {
                StateMachine.TransitionTo(new FinalizeSpinGameState());
            }
            // during melting wild, don't go back to the spin state when free spins are active
            else if (meltingBuff != null && meltingBuff.AwardFreeSpins && meltingBuff.TurnsRemaining > 0 && !HasUnplayedAnimations(true)) // animations will be done before switching to FS so this should prevent that back-transition
            {
                StateMachine.TransitionTo(new FinalizeSpinGameState());
            }
            else if (Animations.Count == 0)
            {
                StateMachine.TransitionTo(new FinalizeSpinGameState());
            }
            else
            {
                // if autospinning, don't try scheduling anything funky like a dialog
                // or the event notification because then we will hitch and keep
                // animations playing after they are done playing.
                if ((Autospinning || HasPendingDialog()) && !HasUnplayedAnimations())
                {
                    StateMachine.TransitionTo(new FinalizeSpinGameState());
                }
                else
                {
                    NextStateIsAnimation = true;
                    StateMachine.TransitionTo(new PlayPostSpinAnimationGameState(Animations));
                }
            }
        }
    }

    private bool HasPendingDialog()
    {
        // Win multiplier is credits won over the bet; 500 won on a 50 bet gives 10.
        double credits2 = ResourceEx.SumResource(LastSpin.AllWinnings(), "Credits");
        double winMultiplier = credits2 / LastSpin.BetAmount;

        Challenge challenge = ChallengeManager.Instance.ActiveChallenge;

        SpecialOffer offer = SpecialOfferManager.Instance.GetActiveOffer<LowCreditsTrigger, LowCreditsTriggerParams>(new LowCreditsTriggerParams(User.Credits));

        // True when the same dialogs that FinalizeSpinGameState raises are due: a rate-app prompt,
        // a completed challenge, or a low-credits offer.
        return (RateAppDialogV2.CanShowFromMultiplier(winMultiplier) && RateAppDialogV2.ShouldShow()) ||
               (challenge != null && ChallengeManager.Instance.IsCompleted(challenge)) ||
               offer != null;
    }
    bool HasUnplayedAnimations(bool excludeWinningLineAnimation=false)
    {
        List<SlotAnimation> candidates = Animations;
        if(excludeWinningLineAnimation)
        {
            candidates = Animations.FindAll(a => !(a is WinningLineAnimation));
        }

        return candidates.Find(a => !a.RanOnce) != null;
    }

    void UIBridge_OnSpin(object sender, System.EventArgs e)
    {
        // Spin presses are ignored until the valid spin time lies before the current frame time.
        if (GameLogic.GetValidSpinTime() >= Time.time)
        {
            return;
        }

        bool restartFreespins = false;
        SlotAnimation first = Animations[0];
        // Skipping a winning-line animation makes FinalizeSpinGameState start the next spin
        // itself.
        if (first is WinningLineAnimation || first is AllWinningLinesAnimations)
            restartFreespins = true;

        Animations.RemoveAt(0);

        foreach (SlotAnimation anim in Animations)
        {
            if (anim.Mandatory)
            {
                View.DisplayAnimation(anim);
            }
        }
        StateMachine.TransitionTo(new FinalizeSpinGameState(restartFreespins));
    }
}

public class FinalizeSpinGameState : SlotsGameState
{
    private bool userInitiated = false;
    public FinalizeSpinGameState(bool initiated = false)
    {
        userInitiated = initiated;
    }

    public override void EnterState()
    {
        base.EnterState();
        // The userInitiated flag passes through to the view's stop, here to stop winning-line
        // animations skipped by a spin.
        View.StopAnimations(userInitiated);

        // Records each machine at most once per session.
        if (!UserManager.Instance.MachinesPlayedThisSession.Contains(UserManager.Instance.LastMachineSpunInSession))
        {
            UserManager.Instance.MachinesPlayedThisSession.Add(UserManager.Instance.LastMachineSpunInSession);
        }

        if (StateMachine is AutoSpinSlotsStateMachine)
        {
            // Under the autospin machine this chains straight into the next spin, or ends the run
            // when the bet can no longer be afforded.
            if (SlotMachine.CanSpin(User.BetAmount, User))
            {
                View.SetReelSpinSpeed(SlotMachine.Config.SpinningSpeed);
                AttemptSpin();
            }
            else
            {
                StateMachine.TransitionTo(new FinishAutoSpin());
            }
        }
        else
        {
            GameLogic.UI.CurrentSlotMachineUI.UpdateCredits(User.Credits, false, true);

            double credits2 = ResourceEx.SumResource(LastSpin.AllWinnings(), "Credits");
            double winMultiplier = credits2 / LastSpin.BetAmount;

            // A rate-app prompt or a challenge dialog stops autospin and drops a pending user
            // spin, so play falls through to idle. The melting-wild branch below is checked first,
            // so it can still spin.
            if(GameLogic.TryRateAppFlow(winMultiplier))
            {
                GameLogic.Autospinning = false;
                userInitiated = false;
            }

            Challenge challenge = ChallengeManager.Instance.ActiveChallenge;
            if (challenge != null && 
                ChallengeManager.Instance.IsCompleted(challenge))
            {
                ChallengeManager.Instance.InitChallengeDialog(GameLogic.UI, challenge, "completion");
                GameLogic.Autospinning = false;
                userInitiated = false;
            }

            LowCreditsTriggerParams triggerParams = new LowCreditsTriggerParams(User.Credits);
            
            IncentiveManager.Instance.ScheduleTriggeredNotifications<LowCreditsTrigger, LowCreditsTriggerParams>(triggerParams);
            
            SpecialOffer offer = SpecialOfferManager.Instance.GetActiveOffer<LowCreditsTrigger, LowCreditsTriggerParams>(triggerParams);

            if (offer != null)
            {
                UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(offer));
            }

            MeltingStickySymbolBuff meltingBuff = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(SlotMachine.Config.Name, SlotMachine.Config.BetResource).Find(b => b is MeltingStickySymbolBuff) as MeltingStickySymbolBuff;
            // Melting wild free spins keep spinning regardless of autospin or user intent.
            if (meltingBuff != null && meltingBuff.AwardFreeSpins && meltingBuff.TurnsRemaining > 0) // when the wild melts, start the next spin and once that's done go to FS animation when appropriate
            {
                AttemptSpin();
            }
            else if (Autospinning)
            {
                View.SetReelSpinSpeed(SlotMachine.Config.SpinningSpeed);
                AttemptSpin();
            }
            else if(userInitiated)
            {
                AttemptSpin();
            }
            else
            {
                StateMachine.TransitionTo(new IdleGameState());
            }
        }
    }

}

public class FinishAutoSpin : SlotsGameState
{
    public FinishAutoSpin(){}

    public override void EnterState()
    {
        AutoSpinSlotsStateMachine machine = StateMachine as AutoSpinSlotsStateMachine;
        if (machine != null)
        {
            ShowFreeSpinSummaryDialogAnimation anim = new ShowFreeSpinSummaryDialogAnimation();
            // The summary shows the running total kept by the autospin state machine.
            anim.TotalWinnings = machine.TotalWinnings;

            View.DisplayAnimation(anim);
            // Leaving the state waits for the summary animation's duration.
            View.AddTimerEntry(anim.Duration, ExitAutoSpin);
        }

        if (SlotMachine.Config.StickyClearPattern == "Transition")
        {
            // Machines configured with the "Transition" pattern clear their sticky symbols by
            // passing an empty list.
            View.UpdateStickySymbols(new List<StickySymbolBuff>(), true, false, false);
        }

        base.EnterState();
    }

    public void ExitAutoSpin()
    {
        View.StopAnimations();

        SlotsStateMachine sl = StateMachine as SlotsStateMachine;
        if (sl != null)
        {
            // Raises the view's cannot-afford event after the summary, then returns to idle.
            sl.View.RaiseCannotAffordSpin();
        }

        StateMachine.TransitionTo(new IdleGameState());
    }

}
