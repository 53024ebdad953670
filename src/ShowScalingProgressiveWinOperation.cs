/*
 * Plays the scaling progressive win animation, then hands the win to the credits display. The
 * constructor records the credits already awarded. Process measures the new credits since then,
 * and either drives the root's EnterBigWin transition with the animation prefab swapped into its
 * swappable steps, or spawns the prefab directly and waits for its duration. Both paths point any
 * CreditAmountTarget inside the spawned instance at the new credits. Skip shortens the wait, and
 * with a transition it skips the transition after a delay. The skip-or-complete hook starts the
 * credits animation and destroys the instance.
 */
using Holoville.HOTween;

using System;
using System.Collections;
using System.Linq;

using UnityEngine;

public class ShowScalingProgressiveWinOperation : MachineViewOperation
{
    public ShowScalingProgressiveWinOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = false;
        // DoInit subtracts this snapshot, so only credits added after construction are shown; 500
        // awarded now and 1,700 later gives 1,200.
        StartingCreditsAmount = View.LastSpinResult.Spin.GetCreditsAwarded();
    }

    public bool ShouldShow
    {
        get;
        private set;
    }

    public float AnimationDuration
    {
        get;
        private set;
    }

    private void DoInit()
    {
        if (View.Machine.Config == null || View.LastSpinResult.Spin == null)
        {
            return;
        }

        CreditsAmount = View.LastSpinResult.Spin.GetCreditsAwarded() - StartingCreditsAmount;
        double bet = View.LastSpinResult.Spin.BetAmount;
        if (bet > 0)
        {
            WinRatio = CreditsAmount / bet;
            // WinRatio and CreditRollupDuration keep their defaults when the bet is 0 or less.
            CreditRollupDuration = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(WinRatio, View.Machine.Config, true);
        }

        AnimationToUse = View.Root.ScalingProgAnimation;
        if (AnimationToUse != null)
        {
            // ShouldShow depends only on the root having a scaling animation. With no config or no
            // spin it stays false, and Process completes at once.
            ShouldShow = true;
            AnimationDuration = AnimationToUse.Duration;
        }
    }

    protected override IEnumerator Process()
    {
        DoInit();

        if (!ShouldShow)
        {
            Complete();
            yield break;
        }

        if (AnimationToUse == null)
        {
            yield break;
        }

        View.Root.ResetMusicIdle();
        View.Root.MuteCurrentMusic();

        View.Root.StartFadeInCurrentMusic(2.0f, AnimationDuration - 1.5f);

        TransitionToUse = View.Root.FindTransition("EnterBigWin", false);
        if (TransitionToUse != null)
        {
            var swappableSteps = TransitionToUse
                .Steps
                .Where(s => s.Swappable);
            foreach (var step in swappableSteps)
            {
                step.PrefabToSpawn = new[] { AnimationToUse.Prefab };
                step.Parent = View.transform;
                step.DurationSeconds = AnimationDuration;

                // The instance exists only once the step spawns it, so the credit target and the
                // instance handle are set from this callback.
                step.OnExecute += (t) =>
                {
                    if (t.SpawnedInstance != null)
                    {
                        TrySetCreditTarget(t.SpawnedInstance);
                        AnimationInstance = t.SpawnedInstance;
                    }
                };
            }

            // Completion on this path comes from the transition's OnComplete; OnTransitionComplete
            // unsubscribes and then completes.
            TransitionToUse.OnComplete += OnTransitionComplete;

            TransitionToUse.Trigger(true);
        }

        else
        {
            AnimationInstance = Util.InstantiateOnParent(AnimationToUse.Prefab, View.transform);
            TrySetCreditTarget(AnimationInstance);
            if (AnimationDuration > 0)
            {
                // A wall-clock deadline is used instead of WaitForSeconds so that Skip can reset
                // it to one second from now.
                EndAnimationTime = DateTime.Now + TimeSpan.FromSeconds(AnimationDuration);
                while (DateTime.Now < EndAnimationTime)
                {
                    yield return null;
                }
            }

            Complete();
        }
    }


    public override bool Skip()
    {
        // A skip that arrives before anything has spawned, or a repeated skip, is ignored.
        if (IsSkipped || AnimationInstance == null)
        {
            return false;
        }

        IsSkipped = true;

        EndAnimationTime = DateTime.Now + TimeSpan.FromSeconds(1);

        if (TransitionToUse != null)
        {
            var uxConfig = PlatformConstants.GetConfig<UXConfig>();
            if (uxConfig != null)
            {
                // When big wins are configured as unskippable, the transition skip waits the full
                // animation duration instead of one second.
                if (uxConfig.UnskippableBigWins)
                {
                    UnityRunner.Instance.StartCoroutine(DelayedSkip(AnimationDuration));
                }
                else
                {
                    UnityRunner.Instance.StartCoroutine(DelayedSkip(1.0f));
                }
            }
            else
            {
                UnityRunner.Instance.StartCoroutine(DelayedSkip(1.0f));
            }
        }

        return false;
    }

    private IEnumerator DelayedSkip(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (TransitionToUse != null)
        {
            TransitionToUse.Skip();
        }
    }

    protected override void OnSkippedOrCompleted()
    {
        View.Root.ResetMusicIdle();
        // The credits animation receives only the new credits measured in DoInit.
        View.Root.UI.CurrentSlotMachineUI.StartUpdateCreditsAnimations(CreditsAmount, View.IsSecondaryMachine());
        TransitionToUse = null;
        if (AnimationInstance == null)
        {
            return;
        }

        UnityEngine.Object.Destroy(AnimationInstance);
        AnimationInstance = null;
    }

    private void OnTransitionComplete()
    {
        View.Root.StartFadeMusic();

        if (TransitionToUse != null)
        {
            // Removing the handler stops a later completion of the same transition object from
            // calling back into this operation.
            TransitionToUse.OnComplete -= OnTransitionComplete;
        }

        Complete();
    }

    private void TrySetCreditTarget(GameObject instance)
    {
        CreditAmountTarget creditsDisplayTarget = instance.GetComponentInChildren<CreditAmountTarget>();
        double winRatio = CreditsAmount / View.LastSpinResult.Spin.BetAmount;
        float creditsRollupSeconds = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(winRatio, View.Machine.Config, false);

        // A zero rollup time from the machine settings falls back to 60% of the animation
        // duration; a 5-second animation gives 3 seconds.
        if (Mathf.Approximately(creditsRollupSeconds, 0))
        {
            creditsRollupSeconds = AnimationToUse.Duration * 0.6f;
        }
        if (creditsDisplayTarget != null)
        {
            creditsDisplayTarget.Increment(CreditsAmount, false, creditsRollupSeconds);
        } 
    }

    public SimpleMachineRoot.WinAnimation AnimationToUse;
    private double WinRatio;
    private GameObject AnimationInstance;
    private bool IsSkipped;
    private SimpleTransition TransitionToUse;
    private DateTime EndAnimationTime;
    private float CreditRollupDuration;
    private double StartingCreditsAmount;
    private double CreditsAmount;
}
