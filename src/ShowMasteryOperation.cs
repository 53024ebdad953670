/*
 * Updates the machine mastery display and shows a mastery toaster for five seconds in the
 * background. Process returns early when the MachineMastery experiment is 0 or there is no level
 * to show. Skip schedules a one-second delayed skip, and OnSkippedOrCompleted hides the toaster.
 */
using Engine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShowMasteryOperation : MachineViewOperation
{
    private bool shownToaster = false;
    private MachineMasteryLevel MasteryLevel;
    private const float ToasterDelay = 1f;
    private readonly float AnimationDuration;

    public bool ShouldShow { get; private set; }
    private bool IsSkipped { get; set; }

    public ShowMasteryOperation(SimpleMachineView view, MachineMasteryLevel masteryLevel) : base(view)
    {
        RunInBackground = true;
        Skippable = true;
        SkipBlock = true;
        AutoComplete = false;

        // A null mastery level or level 0 means no toaster, though Process still passes the level
        // to UpdateMastery.
        if (masteryLevel != null && masteryLevel.Level != 0)
        {
            ShouldShow = true;
        }
        else
        {
            ShouldShow = false;
        }

        AnimationDuration = 5f;
        MasteryLevel = masteryLevel;
    }

    protected override IEnumerator Process()
    {
        if (UserManager.Instance.GetExperiment("MachineMastery") == 0)
        {
            Complete();
            yield break;
        }
        // The mastery display updates whenever the experiment is on, even when no toaster follows.
        View.Root.UI.UpdateMastery(MasteryLevel);

        if (!ShouldShow)
        {
            Complete();
            yield break;
        }

        if (!shownToaster)
        {
            View.Root.UI.ShowMasteryToaster(MasteryLevel);
            shownToaster = true;
        }

        if (AnimationDuration > 0f)
        {
            yield return new WaitForSeconds(AnimationDuration);
        }

        Complete();
    }

    public override bool Skip()
    {
        // Only the first call schedules the delayed skip, and later calls do nothing. Every call
        // returns false; the skip itself happens in DelayedSkip after ToasterDelay (1 second),
        // which calls OnSkipped and Complete.
        if (!IsSkipped)
        {
            IsSkipped = true;
            UnityRunner.Instance.StartCoroutine(DelayedSkip(ToasterDelay));
        }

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
        View.Root.UI.HideMasteryToaster();
    }

}
