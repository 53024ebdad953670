/*
 * Runs the end of a slot spin as a chain of states. StopSpinningGameState schedules every reel's
 * stop, with anticipation effects and instant stops, counts the completed stops, then moves to a
 * mystery reveal or to the pre-bonus animations. MysteryRevealState spins temporary column reels
 * in a coroutine to swap the center symbols. PreBonusCheckAnimationState builds resource-grant
 * animations, and PlayPreBonusCheckAnimationGameState plays them, one per state instance, all
 * sharing one list. CheckBonusGameState picks a bonus round, free spins, a jackpot or plain
 * winnings and starts a hot-seat check. Each state subscribes to view events in EnterState,
 * removes them in ExitState and moves on with StateMachine.TransitionTo using a fresh state
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

/// <summary>
/// Schedules each reel's stop with one timer per reel, at times that grow reel by reel. It counts
/// the stop completions the view reports and leaves for the next state once every reel has stopped.
/// </summary>
public class StopSpinningGameState : SlotsGameState
{
    /// <summary>
    /// Reel indices that stop at time zero instead of on the staggered schedule; EnterState may
    /// extend this list to cover a whole super symbol.
    /// </summary>
    private List<int> InstantStops;
    /// <summary>
    /// One stop timer per reel in reel order, so the list index equals the reel index, followed by
    /// the music timer when there is one; UIBridge_OnReelTouched depends on that alignment.
    /// </summary>
    private List<TimerEntry> StopTimers;
    /// <summary>
    /// Highlight and anticipation-buildup timers, which View_OnSpin marks invalid instead of
    /// bringing forward.
    /// </summary>
    private List<TimerEntry> EffectTimers;
    /// <summary>
    /// Count of OnSpinComplete events, compared against the reel count to detect that the spin is
    /// over.
    /// </summary>
    private int ReelsStopped;
    private bool UserStopped;

    /// <summary>
    /// A null list becomes an empty one, so EnterState can query and extend InstantStops without a
    /// null check.
    /// </summary>
    public StopSpinningGameState(List<int> instantStops = null, bool userStopped = false)
    {
        ReelsStopped = 0;

        InstantStops = instantStops ?? new List<int>();
        UserStopped = userStopped;
    }

    public override void EnterState()
    {
        // Handlers are added here and removed in ExitState, so the three view events only reach
        // this state while it is active.
        View.OnSpinComplete += UIBridge_OnSpinComplete;
        View.OnReelTouched += UIBridge_OnReelTouched;
        View.OnSpin += View_OnSpin;

        SlotMachine.Config.ResetSymbolHitCounts();
        StopTimers = new List<TimerEntry>();
        EffectTimers = new List<TimerEntry>();
        float stopTime = 0.0f;
        bool contactAnti = false;

        SuperSymbolVisualBuff retriveSuperBuff = null;

        // A buff spans reel i when X <= i < X + Size. Each pass overwrites retriveSuperBuff, so
        // the value kept is the super symbol buff, if any, that spans the last index in
        // InstantStops.
        foreach (int i in InstantStops)
        {
            retriveSuperBuff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(b => b is SuperSymbolVisualBuff && ((SuperSymbolVisualBuff)b).X <= i && ((SuperSymbolVisualBuff)b).X + ((SuperSymbolVisualBuff)b).Size > i) as SuperSymbolVisualBuff;
        }

        // If that buff spans an instant reel, every reel it covers joins the instant stops. With X
        // = 1, Size = 3 and InstantStops {2}, the list becomes {2, 1, 3}, so the whole super
        // symbol stops at once.
        if (retriveSuperBuff != null)
        {
            for (int i = retriveSuperBuff.X; i < retriveSuperBuff.X + retriveSuperBuff.Size; i++)
            {
                if (!InstantStops.Contains(i))
                {
                    InstantStops.Add(i);
                }
            }
        }

        // A single SyncReelStopData object. Every reel covered by a super symbol buff receives
        // this same instance, and other reels get null.
        SyncReelStopData sync = new SyncReelStopData();

        TimerEntry musicTimer = null;

        // The first buff-covered reel that is not instantly stopped clears this flag, and it is
        // never set again. Only that reel adds time gaps; later covered reels keep the current
        // stopTime and stop together with it.
        bool isFirst = true;

        // stopTime accumulates across this loop. With SpinTimeBetweenEachStop 0.2, a modifier of 1
        // and no anticipation, reels stop at 0, 0.2 and 0.4. If reel 2 anticipates with an
        // anticipation gap of 1.0, its highlight is scheduled at 0.2, the buildup at 0.7 and its
        // stop at 0.2 + 1.0 + 0.2 = 1.4.
        for (int i = 0; i < SlotMachine.Config.ReelCount; i++)
        {
            // Copied on each iteration, so the timer lambdas capture this reel's index.
            int curIndex = i;
            SuperSymbolVisualBuff susbuff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(b => b is SuperSymbolVisualBuff && ((SuperSymbolVisualBuff)b).X <= curIndex && ((SuperSymbolVisualBuff)b).X + ((SuperSymbolVisualBuff)b).Size > i) as SuperSymbolVisualBuff;
            // True whenever a super symbol buff covers this reel, not only on the first reel the
            // buff covers.
            bool firstTimeForThisReel = susbuff != null;

            // Set when this reel ends an anticipation run, so its stop callback silences the
            // buildup sound.
            bool lastAnticipate = false;
            // Instant reels skip every anticipation effect and never advance stopTime in this
            // block.
            if (!InstantStops.Contains(curIndex))
            {
                bool hasAnticipation = LastSpin.Result.AnticipationResults.Reels.Contains(i);
                SuperSymbolAnticipationResult superSymbolAnticipation = LastSpin.Result.AnticipationResults.SuperSymbols.Find(ss => ss.ReelIndex == i);

                //Don't apply the Anticipation effect to this reel if we're columning in a mystery
                if (LastSpin.Result.MysteryReveal != null)
                {
                    hasAnticipation = false;
                    superSymbolAnticipation = null;
                }

                // Effects are scheduled at the current stopTime, before this reel's gaps are added
                // below, so the highlight comes ahead of this reel's stop.
                if (hasAnticipation || superSymbolAnticipation != null)
                {
                    if (superSymbolAnticipation != null)
                    {
                        EffectTimers.Add(View.AddTimerEntry(stopTime, () =>
                        {
                            View.ShowSuperSymbolHighlight(curIndex, superSymbolAnticipation.Size);
                        }));

                        // For a super symbol of Size 2 starting at reel 3, the run ends here
                        // unless reel 4 is also listed as an anticipation reel.
                        if (!LastSpin.Result.AnticipationResults.Reels.Contains(i + superSymbolAnticipation.Size - 1))
                        {
                            lastAnticipate = true;
                        }

                    }
                    else if (hasAnticipation)
                    {
                        EffectTimers.Add(View.AddTimerEntry(stopTime, () =>
                        {
                            View.ShowReelHighlight(curIndex);
                        }));

                        // A plain anticipation run ends on this reel when the next reel is not an
                        // anticipation reel.
                        if (!LastSpin.Result.AnticipationResults.Reels.Contains(i + 1))
                        {
                            lastAnticipate = true;
                        }

                    }

                    // Only the first anticipating reel schedules the buildup sound and the speed
                    // change, half a second after its highlight.
                    if (!contactAnti)
                    {
                        EffectTimers.Add(View.AddTimerEntry(stopTime + 0.5f, () =>
                        {
                            SlotsAudioManager.Instance.Play(GameLogic.AudioReferences.Get("AnticipationBuildup"));

                            View.ChangeReelSpeeds(SlotMachine.Config.AnticipationSpinningSpeed);
                        }));

                        contactAnti = true;
                    }

                    if (!firstTimeForThisReel || isFirst)
                    {
                        stopTime += SlotMachine.Config.AnticiationSpinTimeBetweenEachStop * GameLogic.SpinSpeedModifier;
                    }
                }

                // Reel 0 gets no base gap, so a reel 0 that neither anticipates nor stops
                // instantly is scheduled at time zero.
                if (i != 0)
                {
                    if (!firstTimeForThisReel || isFirst)
                    {
                        stopTime += SlotMachine.Config.SpinTimeBetweenEachStop * GameLogic.SpinSpeedModifier;
                    }
                }

                if (firstTimeForThisReel)
                {
                    isFirst = false;
                }
            }
            // The rows of this reel listed as anticipation symbols, without duplicates. With
            // RequiredSymbolCountForVFX 3, reels 0 and 1 collect none, and reels from 2 onward do.
            List<int> antSymbols = new List<int>();

            AnticipationResults anti = LastSpin.Result.AnticipationResults;
            if (i >= anti.RequiredSymbolCountForVFX - 1)
            {
                List<Point2> results = LastSpin.Result.AnticipationResults.Symbols.FindAll(v => v.x == i);
                foreach (Point2 p in results)
                {
                    if (!antSymbols.Contains(Convert.ToInt32(p.y)))
                    {
                        antSymbols.Add(Convert.ToInt32(p.y));
                    }
                }              
            }

            SyncReelStopData currentSync = null;
            if (firstTimeForThisReel)
            {
                currentSync = sync;
            }

            // Respin landings for this reel; only the first entry's curve is used when the reel
            // stops.
            List<RespinData> respins = LastSpin.Result.RespinSymbolLanding.Where(a => a.reel == curIndex).ToList();

            // Instant reels fire at time zero whatever stopTime holds; other reels fire at the
            // time accumulated so far.
            StopTimers.Add(View.AddTimerEntry(InstantStops.Contains(curIndex) ? 0 : stopTime, () =>
            {		
                if (lastAnticipate)
                {
                    View.StopSounds();
                }

                bool respinAnim = false;
                int respinCurve = 0;

                if (respins.Count > 0)
                {
                    respinAnim = true;
                    respinCurve = respins[0].curve;
                }

                View.StopSpinning(curIndex, false, antSymbols, currentSync, UserStopped, LastSpin.Result.AnticipationResults, respinAnim, respinCurve);
                View.HideAllHighlights();
            }));

            // A respin landing delays every later reel by the view's respin stop duration.
            if(respins.Count > 0)
            {
                stopTime += View.RespinStopDuration;
            }

            // On the second-to-last reel, this schedules the background's SpinEndInstant message
            // at 95% of one base gap after this reel's stop. That is just before the final reel
            // would stop if it only added the base gap.
            if (SlotMachine.Config.StopMusicBeforeFinalReel && i == (SlotMachine.Config.ReelCount - 2))
            {
                musicTimer = View.AddTimerEntry(stopTime + SlotMachine.Config.SpinTimeBetweenEachStop * GameLogic.SpinSpeedModifier * 0.95f, () =>
                {
                    GameLogic.Background.SendMessage("SpinEndInstant", SendMessageOptions.DontRequireReceiver);
                });
            }
        }

        // Appended after the loop so that the per-reel timers keep indices 0 to ReelCount - 1.
        if (musicTimer != null)
        {
            StopTimers.Add(musicTimer);
        }

        base.EnterState();
    }

    /// <summary>
    /// A spin press while the reels are stopping sets every stop timer, the music timer included,
    /// to time zero. It also marks all effect timers invalid, so pending highlights and buildup are
    /// dropped.
    /// </summary>
    void View_OnSpin(object sender, EventArgs e)
    {
        for (int i = 0; i < StopTimers.Count; i++)
        {
            StopTimers[i].Time = 0;
        }

        foreach (var effect in EffectTimers)
        {
            effect.Valid = false;
        }
    }

    public override void ExitState()
    {
        View.OnSpin -= View_OnSpin;
        View.OnSpinComplete -= UIBridge_OnSpinComplete;
        View.OnReelTouched -= UIBridge_OnReelTouched;

        base.ExitState();
    }

    private void UIBridge_OnReelTouched(object sender, ReelTouchedEventArgs e)
    {
        // ReelIndex addresses StopTimers directly, relying on their per-reel order; only the
        // touched reel's stop time is zeroed.
        StopTimers[e.ReelIndex].Time = 0;
    }

    /// <summary>
    /// Called once per reel stop. The state moves on only when the count reaches ReelCount, so with
    /// 5 reels the fifth call proceeds.
    /// </summary>
    private void UIBridge_OnSpinComplete(object sender, SpinCompleteEventArgs e)
    {
        ReelsStopped++;

        if (ReelsStopped == SlotMachine.Config.ReelCount)
        {
            View.SpinningComplete();
            // A mystery reveal result goes through MysteryRevealState first, which itself ends in
            // PreBonusCheckAnimationState.
            if (LastSpin.Result.MysteryReveal != null)
            {
                StateMachine.TransitionTo(new MysteryRevealState());
            }
            else
            {
                StateMachine.TransitionTo(new PreBonusCheckAnimationState());
            }

            // Max bet means the spin's bet equals the last entry in the configured bets list. The
            // sweepstakes check runs after the transition has already been requested.
            bool maxBetPlaced = SlotMachine.Config.Bets.Last().BetAmount == LastSpin.BetAmount;
            if (SweepstakesMananger.Instance.IsSpinLimitReachedForReward(User.Stats.SpinCount, maxBetPlaced))
            {
                GameLogic.UI.CheckNeedToShowTicketRewardToaster("spin", SlotMachine.Config.Name, maxBetPlaced);
            }
        }
    }
}

/// <summary>
/// Replaces mismatched center symbols by spinning a temporary column reel over each affected reel.
/// The reels are handled one after another inside a coroutine.
/// </summary>
public class MysteryRevealState : SlotsGameState
{
    public MysteryRevealState()
        : base()
    {
    }

    public override void EnterState()
    {
        // Runs on UnityRunner, so the reveal continues over several frames while EnterState
        // returns at once.
        UnityRunner.Instance.StartCoroutine(BeginReveal(LastSpin.Result.MysteryReveal));

        base.EnterState();
    }

    private System.Collections.IEnumerator BeginReveal(MysteryReveal reveal)
    {
        //Grab what we need first
        SingleLineSlotConfig config = SlotMachine.Config as SingleLineSlotConfig;
        List<int> finalPositions = LastSpin.Result.FinalPositions;
        List<Symbol> actualSymbols = reveal.ActualResults;
        // With three visible symbols per reel, the center row is 1.
        int centerLine = config.VisibleSymbolsPerReel / 2;
        yield return new WaitForSeconds(0.5f);

        for (int reelIndex = 0; reelIndex < config.ReelCount; reelIndex++)
        {
            //Grab what syombol is at the center of the reel where the column should be
            int offsetIndex = (finalPositions[reelIndex] + centerLine) % config.Layout[reelIndex].Count;
            // With final position 9, center row 1 and a layout of 10 symbols, offsetIndex wraps to
            // 0.
            Symbol symbolAtReelIndex = config.Layout[reelIndex][offsetIndex].Symbol;

            //If the symbol is the final symbol in the mistery, we don't need to cover it up
            if(symbolAtReelIndex == actualSymbols[reelIndex])
            {
                continue;
            }

            //Load in the "Column" reel from the asset bundle and instantiate it
            GameObject mysteryReelPrefab = View.LoadAsset<GameObject>(config.Name + "_MysteryReel");
            if(mysteryReelPrefab == null)
            {
                continue;
            }

            GameObject reelObject = UnityEngine.Object.Instantiate(mysteryReelPrefab) as GameObject;
            reelObject.transform.parent = View.Reels[reelIndex].transform;
            reelObject.transform.localPosition = Vector3.zero;
			
            //Check that the instantiation succeeded and begin the spin
            if (reelObject.transform.parent == null || !reelObject.activeInHierarchy)
            {
                continue;
            }

            //Play the start of column sound effect from the Wild card prefab
            PlayAudioOnEvent audioEvent = reelObject.GetComponent<PlayAudioOnEvent>();
            if(audioEvent != null)
            {
                audioEvent.OnEvent("Spinning");
            }

            ReelView mysteryReel = reelObject.GetComponentInChildren<ReelView>();
            if(mysteryReel == null)
            {
                continue;
            }

            //Make a fake reel just for this column
            MysterySymbolConfig mysterySymbolConfig = config.MysterySymbolConfigs[0];
            List<WeightedSymbol> weightedSymbols = new List<WeightedSymbol>();
            // Only substitute names found in config.Symbols become weighted symbols, kept in
            // Substitutes order.
            foreach (string symbolName in mysterySymbolConfig.Substitutes)
            {
                Symbol s = config.Symbols.FirstOrDefault(symbol => symbol.Name == symbolName);
                if (s == null)
                {
                    continue;
                }

                weightedSymbols.Add(new WeightedSymbol { Symbol = s });
            }

            ReelView existingReel = View.Reels[reelIndex];
            BoxCollider collider = mysteryReel.GetComponent<BoxCollider>();
            mysteryReel.SlotConfig = config;
            mysteryReel.VisibleSymbols = 3;
            mysteryReel.Size = new Vector2(collider.size.x, collider.size.y);
            mysteryReel.ArtSet = existingReel.ArtSet;
            mysteryReel.Symbols = weightedSymbols;
            mysteryReel.SymbolBG = config.SymbolBG;
            // Integer Random.Range excludes its upper bound, so the start position is picked from
            // 0 to Count - 2.
            mysteryReel.ReelPosition = UnityEngine.Random.Range(0, weightedSymbols.Count - 1);
            mysteryReel.MachineName = config.Name;

            // Setting spindle position after loading a new set will cause it to reset, so this needs to happen after the
            // above code. In addition, setting position locally again after parenting to our existing reel should
            // ensure we're in the exact same place and we don't get any visual artifacts.
            Vector3 position = mysteryReel.transform.localPosition;
            mysteryReel.transform.localPosition = position;

            // The OnSpinCompleted handler clears this flag, and the wait loop below polls it each
            // frame.
            bool spinning = true;
            mysteryReel.StartSpin(config.SpinningSpeed, true);
            mysteryReel.OnSpinCompleted += (object o, EventArgs s) =>
            {
                spinning = false;
            };

            // The column spins at full speed for 1.5 seconds before slowing.
            yield return new WaitForSeconds(1.5f);

            //Start slowing the reel
            mysteryReel.ChangeReelSpeeds(mysteryReel.SpinSpeed * .5f);

            //Figure out the symbol stop
            int stop = mysterySymbolConfig.Substitutes.IndexOf(actualSymbols[reelIndex].Name) - 1;
            // The stop is one position before the target's index in Substitutes and wraps around.
            // With four substitutes, index 2 gives 1, and index 0 gives -1, which becomes 3.
            if (stop < 0)
            {
                stop += mysterySymbolConfig.Substitutes.Count;
            }

            mysteryReel.CompleteSpinAt(stop, false);

            // Yields one frame at a time until the column reports that its spin is complete.
            while (spinning)
            {
                yield return null;
            }

            if (audioEvent != null)
            {
                audioEvent.OnEvent("End");
            }

            yield return new WaitForSeconds(0.1f);

            //Now DESTROY the column
            UnityEngine.Object.Destroy(reelObject);

            //Switch the symbol on the underlying reel permanently
            existingReel.ReplaceSymbols(symbolAtReelIndex, actualSymbols[reelIndex]);

            //Play the equivalent of a wild win on the underlying reel, since the column is taking its place
            GameObject VFXPrefab = null;
			VFXPrefab = View.LoadAsset<GameObject>(config.Name + "_VFX_Win");
	
            if (VFXPrefab != null)
            {
                GameObject prefab = UnityEngine.Object.Instantiate(VFXPrefab) as GameObject;
                prefab.transform.parent = View.Reels[reelIndex].transform;
                prefab.transform.localPosition = Vector3.zero;
            }
		}

        // After every reel is handled, a one-second pause comes before the pre-bonus animations.
        yield return new WaitForSeconds(1.0f);
        StateMachine.TransitionTo(new PreBonusCheckAnimationState());
    }

}

/// <summary>
/// If any pre-bonus animations exist, it hands them to PlayPreBonusCheckAnimationGameState and
/// locks the spin button. Otherwise it goes straight to CheckBonusGameState.
/// </summary>
public class PreBonusCheckAnimationState : SlotsGameState
{
    public PreBonusCheckAnimationState() : base()
    {
    }

    public override void EnterState()
    {
        base.EnterState();

        float timeToShowAnimation = 0;

        List<SlotAnimation> anims = BuildAnimations();

        if (anims.Count > 0)
        {
            StateMachine.TransitionTo(new PlayPreBonusCheckAnimationGameState(anims));

            // The spin button stays locked for the sum of all UILockTime values; for example, 1.5
            // and 2 give 3.5 seconds.
            foreach (SlotAnimation a in anims)
            {
                timeToShowAnimation += a.UILockTime;
            }

            GameLogic.LockSpinButton(timeToShowAnimation);
        }
        else
        {
            StateMachine.TransitionTo(new CheckBonusGameState());
        }

        // Reported for every spin, whichever branch was taken.
        MachineEventManager.Instance.SpinWin(this.View.Config.Name, this.LastSpin.Result);
    }

    public List<SlotAnimation> BuildAnimations()
    {
        List<SlotAnimation> anims = new List<SlotAnimation>();

        for (int reel = 0; reel < View.Reels.Count; reel++)
        {
            // The list is indexed by layout position, not by visible row; a null list means this
            // reel grants nothing.
            List<Resource> symbols = View.Reels[reel].ResourceGrantSymbols;

            if (symbols == null)
            {
                continue;
            }

            for (int i = 0; i < SlotMachine.Config.VisibleSymbolsPerReel; i++)
            {
                // Visible row i maps to layout index (final + i) mod layout length. With final 8,
                // a layout of 10 and three visible rows, rows 0 to 2 read indices 8, 9 and 0.
                int symbolIndex = (LastSpin.Result.FinalPositions[reel] + i) % SlotMachine.Config.Layout[reel].Count;
                Resource resourceSymbol = symbols[symbolIndex];

                if (resourceSymbol != null)
                {
                    anims.Add(new ResouceGrantAnimation() { Resource = resourceSymbol, ReelIndex = reel, ReelPos = i });
                }
            }
        }

        // The trailing delay is added only when grant animations exist, so a list holding only the
        // fragment animation has none.
        if (anims.Count > 0)
        {
            anims.Add(new DelayAnimation(1, true));
        }

		// The fragment animation is added only when in-machine progression is enabled and the
		// spin's winnings include the meter's resource.
		if (GameLogic.InMachineProgressionEnabled && LastSpin.AllWinnings().Exists(r => r.Name == GameLogic.ProgressMeter.NamespacedResource)){
			anims.Add(new BonusFragmentGrantedAnimation(GameLogic.ProgressMeter.StepAnimationTime));
		}

        return anims;
    }
}

/// <summary>
/// Plays one animation per state instance. CycleAnimation passes the same list to a new instance,
/// so all instances share the list and rotate it.
/// </summary>
public class PlayPreBonusCheckAnimationGameState : SlotsGameState
{
    private List<SlotAnimation> Animations;

    /// <summary>
    /// Set just before moving to another instance of this state, so ExitState skips StopAnimations.
    /// </summary>
    private bool NextStateIsAnimation = false;

    public PlayPreBonusCheckAnimationGameState(List<SlotAnimation> anims)
    {
        Animations = anims;
    }

    public override void EnterState()
    {
        // Secondary UI is enabled only when no queued animation blocks it and no melting wild is
        // active.
        bool uiLock = false;
        foreach (SlotAnimation a in Animations)
        {
            if (a.BlockSecondaryUI)
            {
                uiLock = true;
            }
        }

        bool meltingWildPresent = false;

        if (UserManager.Instance.User.BuffManager.HasActiveMeltingWild(SlotMachine.Config.Name, SlotMachine.Config.BetResource))
        {
            meltingWildPresent = true;
        }

        if (!uiLock && !meltingWildPresent)
        {
            GameLogic.SecondaryUIEnabled = true;
        }

        base.EnterState();

        if (Animations.Count > 0)
        {
            // The head animation is marked as run; HasUnplayedAnimations uses that flag to end the
            // looping.
            SlotAnimation animation = Animations[0];
            animation.RanOnce = true;
			
            // Dragging is disabled while the animation locks the UI.
            if (animation.UILockTime > 0)
            {
                View.DragModeEnabled = false;
            }
            else
            {
                View.DragModeEnabled = true;
            }

            // A non-negative Duration advances on a timer. A negative one waits for the view's
            // OnAnimationComplete, which ExitState unsubscribes.
            if (animation.Duration >= 0)
            {
                View.AddTimerEntry(animation.Duration, CycleAnimation);
            }
            else
            {
                View.OnAnimationComplete += OnAnimationCompleteCycle;
            }

            View.DisplayAnimation(animation);

            // A zero-duration animation shows no notification.
            if (animation.Duration != 0 && !string.IsNullOrEmpty(animation.Notif))
            {
                GameLogic.UI.UpdateNotif(animation.Notif);
            }
        }
        else
        {
            // An empty list goes through CycleAnimation, which moves straight to
            // CheckBonusGameState.
            View.DragModeEnabled = true;
            CycleAnimation();
        }
    }

    void OnAnimationCompleteCycle(object sender, EventArgs e)
    {
        CycleAnimation();
    }

    public override void ExitState()
    {
        // Secondary UI is turned off on every exit, and a following instance enables it again if
        // nothing blocks it.
        GameLogic.SecondaryUIEnabled = false;

        View.OnAnimationComplete -= OnAnimationCompleteCycle;

        if (!NextStateIsAnimation)
        {
            View.StopAnimations(false);
        }

        base.ExitState();
    }

    void View_OnClearAnimations(object sender, EventArgs e)
    {
        Animations.RemoveAt(0);

        foreach (SlotAnimation anim in Animations)
        {
            if (anim.Mandatory)
            {
                View.DisplayAnimation(anim);
            }
        }

        StateMachine.TransitionTo(new CheckBonusGameState());
    }

    public void CycleAnimation()
    {
        // A timer or event callback that arrives after this state has been left does nothing.
        if (!Active)
        {
            return;
        }

        if(Animations.Count > 0)
        {
            //Assume animations are acyclic
            SlotAnimation anim = Animations[0];
            Animations.Remove(anim);

            // MultiPayout
            if (anim.CanLoop)
            {
                // Looping animations go back to the tail. With [A looping, B], after A the list is
                // [B, A]; B plays next and leaves [A]; A has already run, so the flow moves to
                // CheckBonusGameState.
                Animations.Add(anim);
            }
        }

        if (Animations.Count == 0)
        {
            StateMachine.TransitionTo(new CheckBonusGameState());
        }
        else if (!HasUnplayedAnimations())
        {
            StateMachine.TransitionTo(new CheckBonusGameState());
        }
        else
        {
            NextStateIsAnimation = true;
            StateMachine.TransitionTo(new PlayPreBonusCheckAnimationGameState(Animations));
        }
    }

    private bool HasUnplayedAnimations()
    {
        return Animations.Find(a => !a.RanOnce) != null;
    }
}

/// <summary>
/// Chooses what follows the spin animations, in this order of precedence: a machine event, a bonus
/// round, free spins, a jackpot or plain winnings. It also starts a hot-seat check.
/// </summary>
public class CheckBonusGameState : SlotsGameState
{
    public CheckBonusGameState()
        : base()
    {
    }

    public override void EnterState()
    {
        base.EnterState();

        WinningProgressiveJackpot progressiveJackpotWinnings = LastSpin.Result.Winnings.Find(w => w is WinningProgressiveJackpot) as WinningProgressiveJackpot;

        // When the machine event manager takes the bonus attempt, this state makes no transition
        // here.
        if (MachineEventManager.Instance.TriggerBonusAttempt(View.MachineName, StateMachine as SlotsStateMachine))
        {
            //Reference check - leave it as a possible pause in the gamestate flow, but move on if this special event resolves
        }
        else if (User.GetResource("Bonus").Count > 0)
        {
            TradeResult tradeResult = LastSpin.Result.Winnings.Find(w => w is TradeResult) as TradeResult;
            Payout bonusPayout;
            // A bonus won through a trade uses the payout whose reward type contains
            // BonusFragment; otherwise the payout with reward type Bonus is used.
            if (tradeResult != null && tradeResult.Payout.RewardType == "Bonus")
            {
                bonusPayout = SlotMachine.Config.Payouts.Find(p => p.RewardType.Contains("BonusFragment"));

                if (GameLogic.InMachineProgressionEnabled)
                {
                    View.DisplayAnimation(new BonusFragmentTradeAnimation(GameLogic.ProgressMeter.CompletionAnimationTime));
                }
            }
            else
            {
                bonusPayout = SlotMachine.Config.Payouts.Find(p => p.RewardType == "Bonus");
            }

            if (bonusPayout != null)
            {
                // A set-line payout highlights all its matching symbols; other payouts highlight
                // their single symbol.
                if (bonusPayout is SetLinePayout)
                {
                    View.DisplayAnimation(new BonusSymbolSetTriggeredAnimation(((bonusPayout as SetLinePayout)).GetMatchingSymbols()));
                }
                else
                {
                    View.DisplayAnimation(new BonusSymbolTriggeredAnimation(bonusPayout.Symbol));
                }
            }          

            // View_OnAnimationComplete runs three seconds later and moves on to the bonus round.
            View.AddTimerEntry(3.0f, View_OnAnimationComplete);

            View.PlayBonusSound();

            GameLogic.UI.DialogManager.CloseAllDialogs();
        }
        else if (!(StateMachine is AutoSpinSlotsStateMachine) && User.GetResource("FreeSpin").Count > 0)
        {
            // trade resource takes precedence over freespin
            TradeResult tradeResult = LastSpin.Result.Winnings.Find(w => w is TradeResult) as TradeResult;
            // A free spin won by trade has no trigger animation and completes at once.
            if (tradeResult != null && tradeResult.Payout.RewardType == "FreeSpin")
            {
                View_OnAnimationComplete();
            }
            else
            {
                View.DisplayAnimation(new BonusSymbolTriggeredAnimation(SlotMachine.Config.Payouts.Find(p => p.RewardType == "FreeSpin").Symbol));

				// A Quick transition shortens the wait from 3 seconds to 1.
				if (SlotMachine.Config.FreespinTransition == "Quick")
				{
					View.AddTimerEntry(1, View_OnAnimationComplete);
				}
				else
				{
					View.AddTimerEntry(3.0f, View_OnAnimationComplete);
				}
                View.PlayFreespinSound();
            }
        }
        else if (progressiveJackpotWinnings != null)
        {
            StateMachine.TransitionTo(new AwardJackpotGameState(progressiveJackpotWinnings));
        }
        else
        {
            StateMachine.TransitionTo(new AwardWinningsGameState());
        }

        // Runs after whichever branch above was taken; a spin with ReplayCount above zero skips
        // the hot-seat check.
        if (LastSpin.Result.ReplayCount <= 0)
        {
            UnityRunner.Instance.StartCoroutine(CheckHotSeat(LastSpin));
        }
    }

    /// <summary>
    /// Receives the spin when the coroutine starts instead of reading it after the delay. With an
    /// active melting sticky buff that has turns, the spin's credits add to the free spin credits,
    /// and the respin check runs only once TurnsRemaining is 0. Otherwise the standard hot-seat
    /// check receives this spin.
    /// </summary>
    private System.Collections.IEnumerator CheckHotSeat(Spin spin)
    {
        yield return new WaitForSeconds(.5f);
        MeltingStickySymbolBuff meltingBuff = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(SlotMachine.Config.Name, SlotMachine.Config.BetResource).Find(b => b is MeltingStickySymbolBuff) as MeltingStickySymbolBuff;
        if(meltingBuff != null)
        {
            Debug.Log(" totalturns: "+ meltingBuff.TotalTurns+ "   remaining: "+meltingBuff.TurnsRemaining);
        }
        if (meltingBuff != null && meltingBuff.TotalTurns > 0)
        {
            HotSeatManager.Instance.TotalFreeSpinCredits += spin.GetCreditsAwarded();

            if (meltingBuff.TurnsRemaining == 0)
            {
                HotSeatManager.Instance.CheckHotSeatStateMachineRespin(GameLogic);
            }
        }
        else
        {
            HotSeatManager.Instance.CheckHotSeatStateMachine(GameLogic, spin);
        }
    }

    /// <summary>
    /// Completion callback of the bonus and free spin timers. A trade pair takes precedence over
    /// plain bonus or free spin resources, and each branch goes through WaitGameState before
    /// AwardWinningsGameState.
    /// </summary>
    private void View_OnAnimationComplete()
    {
        // The timer can fire after the state has been left, and this guard then ignores it.
        if (!Active)
        {
			return;
        }

        Debug.Log ("BONUS ANIMATION COMPLETE");
        // check if this was a trade
        TradeSource tradeSource = LastSpin.Result.Winnings.Find(w => w is TradeSource) as TradeSource;
        TradeResult tradeResult = LastSpin.Result.Winnings.Find(w => w is TradeResult) as TradeResult;
        // A trade counts only when the winnings hold both a source and a result.
        if (tradeSource != null && tradeResult != null)
        {
            // The fragments traded are spent, so the meter starts again.
            if (GameLogic.InMachineProgressionEnabled)
            {
                View.DisplayAnimation(new BonusFragmentResetAnimation(GameLogic.ProgressMeter.ResetAnimationTime));
            }
            if (tradeResult.Payout.RewardType == "FreeSpin")
            {
                (StateMachine as SlotsStateMachine).View.RaiseFreeSpin(tradeSource.Payout.RewardType);
                StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
            }
            else if (tradeResult.Payout.RewardType == "Bonus")
            {
                (StateMachine as SlotsStateMachine).View.RaiseBonusRound();
                StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
            }
        }
        else if (User.GetResource("Bonus").Count > 0)
        {
            (StateMachine as SlotsStateMachine).View.RaiseBonusRound();
            StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
        }
        else if (!(StateMachine is AutoSpinSlotsStateMachine) && User.GetResource("FreeSpin").Count > 0)
        {
            // With 5 free spins, the notice reads "5 Free Power Spins!".
            GameLogic.UI.UpdateLargeNotif((int)User.GetResource("FreeSpin").Count + " Free Power Spins!");

            (StateMachine as SlotsStateMachine).View.RaiseFreeSpin(null);
            StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
        }
    }
}
