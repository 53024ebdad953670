/*
 * Plays a machine's custom win animation after a spin and rolls up the credit amount shown on it.
 * The constructor picks the credit amount and the animation. Process either runs the
 * "EnterCustomWin" transition, filling its swappable steps with the animation prefab, or spawns
 * the prefab directly and waits out its duration. Skip shortens that wait or schedules a delayed
 * transition skip. OnSkippedOrCompleted starts the credit counter animation and destroys the
 * spawned instance. The transition path ends through OnTransitionComplete, while the direct path
 * completes itself.
 */
using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShowCustomWinOperation : MachineViewOperation
{
    public readonly SimpleMachineRoot.WinAnimation AnimationToUse;
    public float AnimationDuration { get; private set; }

    private readonly double m_winRatio;
    private GameObject m_animationInstance;
    private bool m_isSkipped;
    private SimpleTransition m_transitionToUse;
    private DateTime m_endAnimationTime;
    private double m_creditAmount;

    /// <summary>
    /// A supplied creditOverrideAmount replaces the spin's awarded credits for the rollup shown on
    /// the animation. AutoComplete is off, so the operation stays open until Complete is called
    /// from Process or OnTransitionComplete.
    /// </summary>
    public ShowCustomWinOperation(SimpleMachineView view, double? creditOverrideAmount = null) : base(view)
    {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = false;

        // Leaving early keeps AnimationToUse null, which makes Process complete immediately and
        // OnSkippedOrCompleted do nothing.
        if (View.Machine.Config == null || View.LastSpinResult.Spin == null || View.Root.CustomWinAnimation == null)
            return;

        if (creditOverrideAmount != null)
        {
            m_creditAmount = creditOverrideAmount.Value;
        }
        else
        {    
            m_creditAmount = View.LastSpinResult.Spin.GetCreditsAwarded();
        }

        AnimationToUse = view.Root.CustomWinAnimation;

        if (AnimationToUse != null)
        {
            AnimationDuration = AnimationToUse.Duration;
        }
    }


    protected override IEnumerator Process()
    {
        if (AnimationToUse == null)
        {
            Complete();
            yield break;
        }

        View.Root.ResetMusicIdle();
        View.Root.MuteCurrentMusic();

        View.Root.StartFadeInCurrentMusic(2f, AnimationDuration - 1.5f);

        m_transitionToUse = View.Root.FindTransition("EnterCustomWin");
        if (m_transitionToUse != null)
        {
            // Only steps flagged Swappable take the animation prefab, parent and duration; other
            // steps of the transition run as configured. The OnExecute handlers keep the spawned
            // instance so Skip and OnSkippedOrCompleted can reach it.
            IEnumerable<SimpleTransition.TransitionStep> swappables = m_transitionToUse.Steps.Where(s => s.Swappable);
            foreach (SimpleTransition.TransitionStep step in swappables)
            {
                step.PrefabToSpawn = new GameObject[] { AnimationToUse.Prefab };
                step.Parent = View.transform;
                step.DurationSeconds = AnimationDuration;
                step.OnExecute += t =>
                {
                    if (t.SpawnedInstance != null)
                    {
                        TrySetCreditTarget(t.SpawnedInstance);
                        View.Root.UI.CurrentSlotMachineUI.UpdateWin(m_creditAmount, false);
                        m_animationInstance = t.SpawnedInstance;
                    }
                };
            }
            // On this path completion is driven by the transition's OnComplete, not by a timer.
            m_transitionToUse.OnComplete += OnTransitionComplete;
            m_transitionToUse.Trigger();
        }
        else
        {
            m_animationInstance = Util.InstantiateOnParent(AnimationToUse.Prefab, View.transform);

            TrySetCreditTarget(m_animationInstance);

            // The loop rereads m_endAnimationTime each frame, so when Skip moves it to one second
            // from now the wait is cut short. A duration of zero or less skips waiting entirely.
            if (AnimationDuration > 0f)
            {
                m_endAnimationTime = DateTime.Now + TimeSpan.FromSeconds(AnimationDuration);
                while (DateTime.Now < m_endAnimationTime)
                {
                    yield return null;
                }
            }
            Complete();
        }

    }

    /// <summary>
    /// Skip is refused while no instance exists, which on the transition path means before a
    /// swappable step has executed. A second call after the first does nothing. Every call returns
    /// false.
    /// </summary>
    public override bool Skip()
    {
        if (m_isSkipped || m_animationInstance == null)
            return false;

        m_isSkipped = true;

        // Get out soon
        m_endAnimationTime = DateTime.Now + TimeSpan.FromSeconds(1);

        // With UnskippableBigWins set, the transition is skipped only after a full
        // AnimationDuration. Otherwise it is skipped after one second, including when no UXConfig
        // is found.
        if (m_transitionToUse != null)
        {
            UXConfig ux = PlatformConstants.GetConfig<UXConfig>();
            if (ux != null)
            {
                if (ux.UnskippableBigWins)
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
        // If the operation has already finished, OnSkippedOrCompleted has cleared
        // m_transitionToUse and the delayed skip does nothing.
        if (m_transitionToUse != null)
        {
            m_transitionToUse.Skip();
        }
    }

    protected override void OnSkippedOrCompleted()
    {
        if (AnimationToUse == null)
            return;

        View.Root.ResetMusicIdle();
        // The rollup here uses the spin's GetCreditsAwarded value rather than m_creditAmount.
        View.Root.UI.CurrentSlotMachineUI.StartUpdateCreditsAnimations(View.LastSpinResult.Spin.GetCreditsAwarded(), View.IsSecondaryMachine());

        m_transitionToUse = null;

        if (m_animationInstance == null)
            return;

        UnityEngine.Object.Destroy(m_animationInstance);
        m_animationInstance = null;
    }

    private void OnTransitionComplete()
    {
        View.Root.StartFadeMusic();
        if (m_transitionToUse != null)
        {
            m_transitionToUse.OnComplete -= OnTransitionComplete;
        }
        Complete();
    }

    /// <summary>
    /// The rollup time comes from the win-to-bet ratio. For example, 500 credits on a bet of 50
    /// gives 10, which GetRollupSecondsForMultiplier turns into seconds. If that yields about zero,
    /// 60% of the animation duration is used, so a 5 second animation rolls up for 3 seconds.
    /// Without a CreditAmountTarget under the instance, nothing is incremented.
    /// </summary>
    private void TrySetCreditTarget(GameObject instance)
    {
        CreditAmountTarget creditPersist = instance.GetComponentInChildren<CreditAmountTarget>();

        double lineBetDividerValue = m_creditAmount / View.LastSpinResult.Spin.BetAmount;

        float rollupSeconds = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(lineBetDividerValue, View.Machine.Config, true);
        if (Mathf.Approximately(rollupSeconds, 0.0f))
        {
            rollupSeconds = AnimationToUse.Duration * 0.6f;
        }

        if (creditPersist != null)
        {
            creditPersist.Increment(m_creditAmount, false, rollupSeconds);
        }

    }
}
