/*
 * Runs a bonus wheel feature. DoSpin gets every wheel result at once from the bonus machine and
 * sets the credit total right away. It then queues one wait for the spin button and, for each
 * wheel in order, an animation step followed by an award step. After that it queues either a
 * free-spin transition or an exit back to the base game, and finally a stats step. TotalReward and
 * GoingToNextMachine are set synchronously in DoSpin and read later by the queued steps and by
 * OnQueueEmpty. Init must run first, because it sets BonusMachine and hooks the queue-empty
 * handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Engine;

public class TalvirioWheel70MachineView : SimpleMachineFeature 
{
    /// <summary>
    /// Sum of every "Credits" resource count across all wheel results of the current spin. It is
    /// assigned in DoSpin before any queued step runs, so every later step reads the final total.
    /// </summary>
    private double TotalReward;

    public TalvirioWheel70WheelView[] Wheels;
    public tk2dUIItem SpinButton;
    public tk2dSprite WheelCoverImage;
    public SkeletonAnimation WheelCoverAnim;
    public Transform WheelContainer;

    public Vector3 WheelUpperPosition;
    public Vector3 WheelLowerPosition;
    public float WheelSlideDownTime;
    public float WheelSlideUpTime;

    public float WheelCoverOpenDelay;
    public float WheelCoverOpenTime;
    public float WheelCoverCloseTime;
    public string WheelCoverOpenAnimName;
    public string WheelCoverCloseAnimName;

    public SimpleMachineFeature NextMachineView;

    public TalvirioWheel70RingView RingView;
    
    [Space]
    public AudioClip VoBonusSound;
    public AudioClip VoProgressiveSound;
    public AudioClip VoMultiplierSound;
    public AudioClip VoRespinSound;
    public AudioClip MiniWheelWooshSound;
    public AudioClip WheelZoomSound;
    public AudioClip MainMusic;
    public AudioClip MiniWheelMusic;
    public AudioClip WheelStopProgressiveStinger;
    public AudioClip WheelStopCreditBonusStinger;
    public AudioClip MiniWheelStopStinger;
    public AudioClip SpinButtonSound;

    public float BonusMusicCrossFadeTime = 3f;

    public bool SoundsEnabled = true;
    public bool MusicEnabled = true;
    public bool StingersEnabled = true;


    /// <summary>
    /// True when the last wheel result holds a "FreeSpin" resource. OnQueueEmpty reads it to decide
    /// whether to hand off to the next machine.
    /// </summary>
    private bool GoingToNextMachine;

    private TalvirioWheel70BonusMachine BonusMachine
    {
        get;
        set;
    }

    /// <summary>
    /// Only an TalvirioWheel70BonusMachine is accepted, because DoSpin and SetWheelPayouts read its
    /// results and wheel config.
    /// </summary>
    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        if (!(machine is TalvirioWheel70BonusMachine))
        {
            throw new System.InvalidOperationException("TalvirioWheel70Machine (View) must have a TalvirioWheel70BonusMachine instance. Is the config correct?");
        }

        this.BonusMachine = (TalvirioWheel70BonusMachine)machine;

        // When the queue drains, OnQueueEmpty runs and hands control back through OnIdle.
        this.OperationQueue.OnQueueEmpty += OnQueueEmpty;

        base.Init(machine, root);
    }

    private void OnEnable()
    {
        this.ChangeSnapshot();

        // Root is unset until initialization has happened, so an enable before then only changes
        // the snapshot and skips the view reset and the music.
        if (this.Root != null)
        {
            this.ResetView();
            this.ChangeMusic(this.MainMusic);
        }
    }

    private void ResetView()
    {
        this.SpinButton.gameObject.SetActive(true);
        this.Root.UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);

        // The container starts at the upper (big wheel) position with the static cover shown, and
        // the small wheels at indexes 1 and 3 hidden until CoTransitionToSmallWheel reveals one.
        this.WheelContainer.localPosition = this.WheelUpperPosition;
        this.WheelCoverAnim.gameObject.SetActive(false);
        this.WheelCoverImage.gameObject.SetActive(true);
        this.Wheels[1].gameObject.SetActive(false);
        this.Wheels[3].gameObject.SetActive(false);
        this.WheelCoverAnim.gameObject.SetActive(true);

        this.RingView.Reset();

        foreach (var w in this.Wheels)
        {
            w.ResetValues();
            w.SoundsEnabled = this.SoundsEnabled;
        }

        // Slice values scale with the bet, so payouts are rebuilt from the current BetAmount on
        // every reset.
        this.SetWheelPayouts(UserManager.Instance.User);
    }

    private void SpinButton_OnClick(tk2dUIItem button)
    {
        this.PlaySound(this.SpinButtonSound);
        // Hides the button so it can't be pressed again during the same bonus.
        this.SpinButton.gameObject.SetActive(false);
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        this.TotalReward = 0;

        this.gameObject.SetActive(true);

        // Pushed first, so the music crossfade starts before the queue waits for the player.
        this.OperationQueue.Push(new ChangeMusicOperation(this, spin.CurrentView.GetCurrentMusic(), this.BonusMusicCrossFadeTime, spin.CurrentView.GetCurrentMusicMixer(), spin.CurrentView.ShouldLoopCurrentMusic()));

        var user = UserManager.Instance.User;

        var opts = new SpinOptions();

        // PrespinSetup and PostSpinSetup bracket GetResult and share the same options object.
        SlotLogic.PrespinSetup(this.Root.Logic.Config, opts);

        var result = this.BonusMachine.GetResult(user.BetAmount, user, opts);
                
        SlotLogic.PostSpinSetup(this.Root.Logic.Config, opts);

        // Waits for one press of the spin button. Every wheel step is queued after it, so nothing
        // spins until the player presses.
        var selection = new WaitForSelectionOperation(new List<tk2dUIItem>(){ this.SpinButton }, 1);
        selection.OnItemSelected += this.SpinButton_OnClick;
        this.OperationQueue.Push(selection);
        
        // Running credit total. For example, Credits of 500 on wheel 0 and 200 on wheel 1 give
        // step totals of 500 and then 700, and each award step animates to its own cumulative
        // value.
        double currentWinTotal = 0;
        for (int i = 0; i < result.WheelResults.Count; i++)
        {
            var wheelResult = result.WheelResults[i];
            var stopIndex = wheelResult.StopPosition;

            // Only resources named "Credits" count toward the total. Other resources are still
            // awarded by AwardWheelResources but are not summed.
            currentWinTotal += wheelResult.Resources
                .Where(r => r.Name == "Credits")
                .Sum(r => r.Count);

            Debug.Log("WheelResult: " + i + ", " + wheelResult.WinType);

            // Each wheel's award step is queued right after its spin, so a wheel's resources reach
            // the user only once that wheel has stopped.
            this.OperationQueue.Push(new CoroutineOperation(this.CoSpinWheel(i, stopIndex, wheelResult.WinType)));
            // The closure reads wheelResult and stepWinTotal, both declared inside the loop
            // body, so each award step sees the values from its own iteration.
            var stepWinTotal = currentWinTotal;
            this.OperationQueue.Push(new LambdaOperation(() =>
                {
                    this.AwardWheelResources(wheelResult.Resources, user, stepWinTotal);
                }));
        }

        this.TotalReward = currentWinTotal;
        var machineName = this.Root.Logic.PrimaryMachine.Config.Name;
        // The mastery check uses the total computed above, so the mastery popup is queued after
        // all the wheel steps.
        if (UserManager.Instance.GetExperiment("MachineMastery") > 0)
        {
            var gotNewBiggestWin = UserManager.Instance.WinUpdatesBiggestWinForMachineMastery(machineName, this.TotalReward);
            if (gotNewBiggestWin)
            {
                var masteryLevel = UserManager.Instance.GetMasteryLevelForMachine(machineName);
                this.OperationQueue.Push(new ShowMasteryOperation(this.Root.MainMachineView, masteryLevel));
            }
        }

        // Only the final wheel result decides the free-spin path. Last() throws
        // InvalidOperationException if WheelResults is empty.
        var result2 = result.WheelResults.Last();
        this.GoingToNextMachine = result2.Resources.Any(r => r.Name == "FreeSpin");

        // Free-spin path: refresh the UI, flush the next machine's background queue, then show the
        // EnterFreeSpin transition. OnQueueEmpty later starts autospin on the next machine.
        if (this.GoingToNextMachine)
        {
            this.OperationQueue.Push(new LambdaOperation(() => this.UpdateWinUi()));
            this.OperationQueue.Push(new LambdaOperation(() => this.PreTransitionToNextMachine()));
            this.OperationQueue.Push(new ShowTransitionOperation(this.Root.FindTransition("EnterFreeSpin"), null, false));
        }
        else
        {
            // Exit path: restore the bet button, refresh the UI, and fade the music out (a null
            // clip). Then OnExitMachine queues its own steps, the main machine view is hidden, and
            // the credit exit transition is shown.
            this.OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
            this.OperationQueue.Push(new LambdaOperation(() => this.UpdateWinUi()));
            this.OperationQueue.Push(new ChangeMusicOperation(this, null, this.BonusMusicCrossFadeTime, null, true));
            this.OperationQueue.Push(new LambdaOperation(() => this.OnExitMachine()));
            this.OperationQueue.Push(new LambdaOperation(() => this.Root.MainMachineView.gameObject.SetActive(false)));

            this.OperationQueue.Push(new ShowTransitionOperation(this.Root.FindTransition("ExitBonus_credit"), null, false));
        }

        // Queued last on both paths, so the stats see the final TotalReward after all awards.
        this.OperationQueue.Push(new LambdaOperation(() =>
            {
                this.UpdateStatsAndTournaments();
            }));

        this.OperationQueue.Execute();
    }

    /// <summary>
    /// Wheels and Config.Wheels are paired by index, so Config.Wheels needs at least as many
    /// entries as Wheels or the indexing throws.
    /// </summary>
    private void SetWheelPayouts(User user)
    {
        for (int j = 0; j < this.Wheels.Length; j++)
        {
            this.Wheels[j].SetPayouts(this.BonusMachine.Config.Wheels[j].Payouts, user.BetAmount);
        }
    }

    /// <summary>
    /// Every resource goes to the user, but only "Credits" entries start the credit count-up. That
    /// count-up targets the cumulative total passed in, not this resource's own count.
    /// </summary>
    private void AwardWheelResources(IEnumerable<Resource> resources, User user, double currentWinTotal)
    {
        foreach (var resource in resources)
        {
            user.UpdateResource(resource);
            if (resource.Name == "Credits")
            {
                this.Root.UI.CurrentSlotMachineUI.StartUpdateCreditsAnimations(currentWinTotal, true);
            }
        }
    }

    private void PreTransitionToNextMachine()
    {
        if (this.NextMachineView != null)
        {
            // Flushing before the transition lets the free-spin machine start with an empty
            // background queue.
            this.NextMachineView.FlushBackgroundQueue();
        }
    }

    private void UpdateStatsAndTournaments()
    {
        User user = UserManager.Instance.User;
        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", this.Root.GetMachineName(), this.TotalReward);
        // For example, a TotalReward of 5000 on a bet of 100 gives 50. The thresholds are tested
        // highest first, so only one win tier is recorded. A zero bet gives Infinity, or NaN when
        // the reward is also zero.
        double winMultiplier = this.TotalReward / user.BetAmount;
        UserManager.Instance.User.Stats.TrackWinMultiplier(this.Root.GetMachineName(), winMultiplier);
        if (winMultiplier >= this.Root.GetSlotConfig().UltraWinThreshold)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1.0);
        }
        else if (winMultiplier >= this.Root.GetSlotConfig().MegaWinThreshold)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1.0);
        }
        else if (winMultiplier >= this.Root.GetSlotConfig().BigWinThreshold)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1.0);
        }
        // Records the spin only when a tournament for the generated name exists, has started and
        // has not expired. The big-win flag compares the raw reward with BigWinThreshold times the
        // bet, matching the multiplier test above.
        if (user.HasTournamentForMachine(TournamentManager.GenerateTournamentName()) && user.HasTournamantStarted(TournamentManager.GenerateTournamentName()) && !user.HasTournamantExpired(TournamentManager.GenerateTournamentName()))
        {
            user.RecordSpin(TournamentManager.GenerateTournamentName(), user.BetAmount, this.TotalReward, this.TotalReward >= this.Root.GetSlotConfig().BigWinThreshold * user.BetAmount);
        }
        // Persists the user after the stats and any tournament update.
        UserManager.Instance.Save();
    }

    private IEnumerator CoSpinWheel(int wheelIndex, int stopIndex, string winType)
    {
        // Indexes 1 and 3 slide down to reveal a small wheel, and index 2 slides back up to the
        // big wheel. Any other index, such as 0, spins in place with no transition, so the order
        // 0, 1, 2 goes big, small, big.
        if (wheelIndex == 1 || wheelIndex == 3)
        {
            this.ChangeMusic(this.MiniWheelMusic);
            yield return this.StartCoroutine(this.CoTransitionToSmallWheel(wheelIndex));
        }
        else if (wheelIndex == 2)
        {
            this.ChangeMusic(this.MainMusic);
            yield return this.StartCoroutine(this.CoTransitionToBigWheel(wheelIndex));
        }

        var wheel = this.Wheels[wheelIndex];
        yield return this.StartCoroutine(wheel.CoSpinWheel(stopIndex));

        // Music stops once the wheel lands, so the voice line and stinger play over silence.
        this.ChangeMusic(null);

        this.PlayWinSoundAndStinger(winType);

        // RingView needs an animation whose WinType matches exactly or it throws. The sound switch
        // below lowercases, but this lookup is case-sensitive.
        yield return this.StartCoroutine(this.RingView.CoPlayAnimation(winType));
    }

    private void PlayWinSoundAndStinger(string winType)
    {
        // Win types that match no case play neither a voice line nor a stinger.
        switch (winType.ToLower())
        {
            case "creditsbase":
                PlayStinger(this.WheelStopCreditBonusStinger);
                break;
            case "bonus":
                this.PlaySound(this.VoBonusSound);
                this.PlayStinger(this.WheelStopCreditBonusStinger);
                break;
            case "jackpot":
                this.PlaySound(this.VoProgressiveSound);
                this.PlayStinger(this.WheelStopProgressiveStinger);
                break;
            case "creditsmultiplier":
                this.PlaySound(this.VoMultiplierSound);
                this.PlayStinger(this.MiniWheelStopStinger);
                break;
            case "respin":
                this.PlaySound(this.VoRespinSound);
                this.PlayStinger(this.MiniWheelStopStinger);
                break;
        }
    }

    // wheelIndex should be 1 (top) or 3 (bottom)
    private IEnumerator CoTransitionToSmallWheel(int wheelIndex)
    {
        // The slide tween is not awaited. It runs alongside the WheelCoverOpenDelay wait, so the
        // cover opens after that delay whatever the slide time is.
        HOTween.To(this.WheelContainer, this.WheelSlideDownTime, new TweenParms()
            .Prop("localPosition", this.WheelLowerPosition)
            .Ease(EaseType.Linear));

        this.PlaySound(this.WheelZoomSound);
        yield return new WaitForSeconds(this.WheelCoverOpenDelay);

        // Shows only the requested small wheel and hides the other.
        this.Wheels[1].gameObject.SetActive(wheelIndex == 1);
        this.Wheels[3].gameObject.SetActive(wheelIndex == 3);

        // The static cover is swapped for the animated one so the open animation can play.
        this.WheelCoverImage.gameObject.SetActive(false);
        this.WheelCoverAnim.gameObject.SetActive(true);
        this.WheelCoverAnim.AnimationName = this.WheelCoverOpenAnimName;

        this.PlaySound(this.MiniWheelWooshSound);

        yield return new WaitForSeconds(this.WheelCoverOpenTime);
    }

    private IEnumerator CoTransitionToBigWheel(int wheelIndex)
    {
        // Reverses the small-wheel reveal: plays the close animation and waits for it, then hides
        // both small wheels and restores the static cover.
        this.WheelCoverAnim.AnimationName = this.WheelCoverCloseAnimName;
        this.PlaySound(this.MiniWheelWooshSound);
        yield return new WaitForSeconds(this.WheelCoverCloseTime);

        this.Wheels[1].gameObject.SetActive(false);
        this.Wheels[3].gameObject.SetActive(false);
        this.WheelCoverAnim.gameObject.SetActive(false);
        this.WheelCoverImage.gameObject.SetActive(true);

        // The wheel's reset tween and the container slide both run for WheelSlideUpTime, and the
        // coroutine waits that long for both to finish.
        this.StartCoroutine(this.Wheels[wheelIndex].CoTweenToStartingPosition(this.WheelSlideUpTime));
        HOTween.To(this.WheelContainer, this.WheelSlideUpTime, new TweenParms()
            .Prop("localPosition", this.WheelUpperPosition)
            .Ease(EaseType.EaseInOutQuad));

        this.PlaySound(this.WheelZoomSound);
        yield return new WaitForSeconds(this.WheelSlideUpTime);
    }

    private void UpdateWinUi()
    {
        this.Root.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
        this.Root.UI.CurrentSlotMachineUI.UpdateWin(this.TotalReward);
    }

    private void OnExitMachine()
    {
        // Runs after the wheel steps on the exit path and pushes a second batch onto the same
        // OperationQueue. The level-up check is shown both before and after the bonus win popup.
        this.FinalizeExitBonus(this.TotalReward);

        this.OperationQueue.Push(new LambdaOperation(() => this.UpdateWinUi()));
        this.OperationQueue.Push(new ShowBetButtonStateOperation(this, true));

        this.OperationQueue.Push(new ShowLevelUpOperation(this.Root.MainMachineView));
        this.OperationQueue.Push(new ShowBonusWinOperation(this.Root.MainMachineView, this.TotalReward));
        this.OperationQueue.Push(new ShowLevelUpOperation(this.Root.MainMachineView));

        // RT
        this.OperationQueue.Push(new LambdaOperation(() =>
        {
            // Posts only positive rewards, with the bet truncated to int and the reward to long.
            if (this.TotalReward > 0)
            {
                RTTournamentManager.Instance.TryPostResults((int)UserManager.Instance.User.BetAmount, (long)this.TotalReward);
            }
        }));

        this.OperationQueue.Execute();
    }

    protected virtual void OnQueueEmpty()
    {
        // Does nothing unless a listener is attached. On the free-spin path NextMachineView is
        // used here without a null check, so it must be assigned for that path.
        if (this.OnIdle != null)
        {
            if (this.GoingToNextMachine)
            {
                this.Root.StartAutospin();
                this.Root.SetLastMachine(this.NextMachineView.Machine);
            }

            this.OnIdle.Invoke();
        }
    }

    //---- Sound Helper Functions ----

    private void PlaySound(AudioClip audioClip)
    {
        // A null clip is skipped. Sounds and stingers are gated by separate flags.
        if (audioClip != null && this.SoundsEnabled)
        {
            SlotsAudioManager.Instance.Play(audioClip);
        }
    }

    private void PlayStinger(AudioClip audioClip)
    {
        if (audioClip != null && this.StingersEnabled)
        {
            SlotsAudioManager.Instance.Play(audioClip);
        }
    }

    private void ChangeMusic(AudioClip audioClip)
    {
        // The current music is always stopped, even for a null clip or with music disabled, so
        // ChangeMusic(null) silences the machine.
        this.Root.StopCurrentMusic();
        if (audioClip != null && this.MusicEnabled)
        {
            this.Root.PlayMachineMusic(audioClip, 0f, this.MusicMixerGroup);
        }
    }
}
