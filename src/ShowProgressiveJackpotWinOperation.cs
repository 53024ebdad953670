/*
 * Plays a tier-specific progressive jackpot animation over the machine view. The constructor
 * chooses the root's Mini, Major or Grand animation from the tier string, but only on progressive
 * machines and only when that animation has a prefab. Process spawns the chosen animation, waits
 * the manual time and then completes. A skip while an instance exists does not end the operation
 * at once; it starts a one-second coroutine that calls OnSkipped and then Complete. The
 * skip-or-complete hook destroys the instance.
 */
using System.Collections;
using UnityEngine;

public class ShowProgressiveJackpotWinOperation : MachineViewOperation
{
    public ShowProgressiveJackpotWinOperation(SimpleMachineView view, string jackpotTier, float manualTime) : base(view)
    {
        Skippable = true;
        SkipBlock = true;
        AutoComplete = true;

        // An unmatched tier or a non-progressive root leaves the animation null, so Process
        // completes immediately.
        if (View.Root.IsProgressive)
        {
            if (jackpotTier == "MiniJackpot" && View.Root.MiniJackpotWinAnimation.Prefab != null)
            {
                m_animationToUse = View.Root.MiniJackpotWinAnimation;
            }
            else if (jackpotTier == "MajorJackpot" && View.Root.MajorJackpotWinAnimation.Prefab != null)
            {
                m_animationToUse = View.Root.MajorJackpotWinAnimation;
            }
            else if (jackpotTier == "GrandJackpot" && View.Root.GrandJackpotWinAnimation.Prefab != null)
            {
                m_animationToUse = View.Root.GrandJackpotWinAnimation;
            }

            // The duration is taken only when an animation was chosen; otherwise it stays 0.
            if (m_animationToUse != null)
            {
                m_animationDuration = manualTime;
            }
        }
    }

    protected override IEnumerator Process()
    {
        if (m_animationToUse != null)
        {
            m_animationInstance = Util.InstantiateOnParent(m_animationToUse.Prefab, View.transform);
            // A manualTime of 0 or less means the operation completes without waiting after
            // spawning.
            if (m_animationDuration > 0)
            {
                yield return new WaitForSeconds(m_animationDuration);
            }
        }
        Complete();
    }

    public override bool Skip()
    {
        if (m_animationInstance == null)
        {
            return base.Skip();
        }

        // A second skip request while the delayed skip is pending is ignored.
        if (m_isSkipped)
        {
            return false;
        }

        m_isSkipped = true;
        UnityRunner.Instance.StartCoroutine(DelayedSkip(1.0f));

        return false;
    }

    private IEnumerator DelayedSkip(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        OnSkipped();
        Complete();
    }

    protected override void OnSkippedOrCompleted()
    {
        if (m_animationInstance == null)
        {
            return;
        }

        Object.Destroy(m_animationInstance);
        m_animationInstance = null;
    }

    private GameObject m_animationInstance;
    private bool m_isSkipped;
    private readonly SimpleMachineRoot.WinAnimation m_animationToUse;
    private readonly float m_animationDuration;
}
