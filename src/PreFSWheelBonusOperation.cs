/*
 * Plays the intro for the pre-free-spin wheel bonus as one HOTween sequence. The sequence slides
 * GUI panels in from their positions and out to the left, toggles GUI sections, and times voice
 * lines by bonus counts. Quick mode shows only the quick panel and the selections-remaining panel.
 * With AutoComplete off, the operation finishes only through the Complete callback at the end of
 * the chosen sequence, so the queue waits for the whole animation. The sequence is stored in a
 * public field, so other code can reach it while it plays.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Engine;

public class PreFSWheelBonusOperation : MachineOperation 
{
    public PreFSWheelMachine View;
    public Sequence InfoAnimationSequence;
    float OffScreenTop = 20;
    /// <summary>
    /// Local x that panels slide out to when they leave the screen.
    /// </summary>
    float OffScreenXLeft = -60;
    bool QuickBonusMode;

    public PreFSWheelBonusOperation(PreFSWheelMachine view, bool quickBonusMode)
    {
        Skippable = false;
        SkipBlock = true;

        AutoComplete = false;
        View = view;
        QuickBonusMode = quickBonusMode;
    }

    protected override System.Collections.IEnumerator Process()
    {
        if (QuickBonusMode)
        {
            PlayQuickBonusSequence();
        }
        else
        {
            PlayStandardBonusSequence();
        }
        yield break;
    }

    /// <summary>
    /// Timeline: quick panel in over 0.5 s, hold 2 s, out over 0.2 s, then disabled.
    /// Selections-remaining panel in over 0.2 s, hold 0.5 s, out over 0.2 s. Complete fires at
    /// about 3.6 s.
    /// </summary>
    void PlayQuickBonusSequence()
    {
        View.InitOrDisableGUISection("QuickGUI", true);

        InfoAnimationSequence = new Sequence();
        InfoAnimationSequence.Append(HOTween.To(View.QuickGUI.transform, .5f, new TweenParms().Prop("localPosition", new Vector3(0f, 0f, View.QuickGUI.transform.localPosition.z)).Ease(EaseType.EaseOutExpo)));
        InfoAnimationSequence.AppendInterval(2);
        InfoAnimationSequence.Append(HOTween.To(View.QuickGUI.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(OffScreenXLeft, 0f, View.QuickGUI.transform.localPosition.z)).Ease(EaseType.EaseOutExpo)));
        InfoAnimationSequence.AppendCallback(delegate()
        {
            View.InitOrDisableGUISection("QuickGUI", false);
        });

        // Selection Remaining
        InfoAnimationSequence.Append(HOTween.To(View.SelectionRemainingGUI.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(0f, 0f, View.SelectionRemainingGUI.transform.localPosition.z)).Ease(EaseType.EaseOutExpo)));
        InfoAnimationSequence.AppendInterval(.5f);
        InfoAnimationSequence.Append(HOTween.To(View.SelectionRemainingGUI.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(OffScreenXLeft, 0f, View.SelectionRemainingGUI.transform.localPosition.z)).Ease(EaseType.EaseOutExpo)));
        InfoAnimationSequence.AppendCallback(delegate()
        {
            Complete();
        });

        InfoAnimationSequence.Play();
    }

    /// <summary>
    /// Append and AppendInterval return the sequence's new total length, so lastY marks the time
    /// where the next voice cue is inserted while intervals space the cues apart.
    /// </summary>
    void PlayStandardBonusSequence()
    {
        float lastY                 = 0f;

        InfoAnimationSequence = new Sequence();
        InfoAnimationSequence.AppendCallback(delegate ()
        {
            View.InitOrDisableGUISection("StartGUI", true);
            View.InitOrDisableGUISection("RemainingGUI", true);
            View.PlayMachineAudio(View.Config.Name, "vo_bonus_welcome", string.Empty, false);
        });
        //Welcome Tap
        InfoAnimationSequence.Append(HOTween.To(View.StartTitle.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(0f, 1f, 0f)).Ease(EaseType.Linear)));
        // Inserted at 0, so this slide runs alongside the title tween. Together they give a 0.5 s
        // start before the 2 s hold, putting lastY at 2.5 and then at 2.7 after the slide out.
        InfoAnimationSequence.Insert(lastY, HOTween.To(View.StartPart1.transform, .5f, new TweenParms().Prop("localPosition", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseOutExpo)));
        lastY = InfoAnimationSequence.AppendInterval(2);
        lastY = InfoAnimationSequence.Append(HOTween.To(View.StartPart1.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(OffScreenXLeft, 0f, 0f)).Ease(EaseType.EaseOutExpo)));

        //You Landed
        InfoAnimationSequence.Insert(lastY, HOTween.To(View.StartPart2.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseOutExpo)));
        // Cues land at about 2.7 s (you landed), 3.4 s (count), 3.9 s (bonus symbols), 4.9 s
        // (awarded), 5.9 s (selection count), 6.4 s (prize or prizes) and 7.4 s (round start).
        InfoAnimationSequence.InsertCallback(lastY, delegate ()
        {
            View.PlayMachineAudio(View.Config.Name, "vo_you_landed", string.Empty, true);
        });
        lastY = InfoAnimationSequence.AppendInterval(.5f);

        // Number of bonus options
        InfoAnimationSequence.InsertCallback(lastY, delegate ()
        {
            // {0:00} pads the count to at least two digits, so 3 becomes "03" as the clip suffix.
            string bonusOptionNumber = string.Format("{0:00}", View.CurrentBonusSymbolsNum);
            View.PlayMachineAudio(View.Config.Name, "vo_number_", bonusOptionNumber, true);
        });
        lastY = InfoAnimationSequence.AppendInterval(.5f);

        // BonusOption Message
        InfoAnimationSequence.InsertCallback(lastY, delegate ()
        {
            View.PlayMachineAudio(View.Config.Name, "vo_bonus_symbols", string.Empty, true);
        });
        lastY = InfoAnimationSequence.AppendInterval(1);

        // Award List
        InfoAnimationSequence.InsertCallback(lastY, delegate ()
        {
            View.PlayMachineAudio(View.Config.Name, "vo_you_awarded", string.Empty, true);
        });
        lastY = InfoAnimationSequence.AppendInterval(1);

        // Free Award
        InfoAnimationSequence.InsertCallback(lastY, delegate ()
        {
            string SelectionNumber;
            // When any options were eliminated earlier, their count is announced; otherwise the
            // count of selected options is.
            if (View.BonusResult.PreviouslyEliminated.Count > 0)
            {
                SelectionNumber = string.Format("{0:00}", View.BonusResult.PreviouslyEliminated.Count);
            }
            else
            {
                SelectionNumber = string.Format("{0:00}", View.BonusResult.Selected.Count);
            }

            View.PlayMachineAudio(View.Config.Name, "vo_number_", SelectionNumber, true);

        });
        lastY = InfoAnimationSequence.AppendInterval(.5f);
        InfoAnimationSequence.InsertCallback(lastY, delegate ()
        {
            // More than one selected option uses the plural clip; zero or one uses the singular.
            if (View.BonusResult.Selected.Count > 1)
            {
                View.PlayMachineAudio(View.Config.Name, "vo_prizes", string.Empty, true);
            }
            else
            {
                View.PlayMachineAudio(View.Config.Name, "vo_prize", string.Empty, true);
            }
        });
        lastY = InfoAnimationSequence.AppendInterval(1);

        // Bonus Start
        InfoAnimationSequence.InsertCallback(lastY, delegate ()
        {
            View.PlayMachineAudio(View.Config.Name, "vo_bonus_round_start", string.Empty, true);
        });
        InfoAnimationSequence.Append(HOTween.To(View.StartPart2.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(OffScreenXLeft, 0f, 0f)).Ease(EaseType.EaseOutExpo)));
        InfoAnimationSequence.AppendCallback(delegate ()
        {
            View.StartTitle.SetActive(false);
            View.InitOrDisableGUISection("StartGUI", false);
        });

        // Selection Remaining
        lastY = InfoAnimationSequence.Append(HOTween.To(View.SelectionRemainingGUI.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(0f, 0f, 0)).Ease(EaseType.EaseOutExpo)));
        InfoAnimationSequence.AppendInterval(.5f);
        InfoAnimationSequence.Append(HOTween.To(View.SelectionRemainingGUI.transform, .2f, new TweenParms().Prop("localPosition", new Vector3(OffScreenXLeft, 0f, 0f)).Ease(EaseType.EaseOutExpo)));
        // Fires after the second panel slides out, at about 8.5 s. This is the only point where
        // the standard sequence completes the operation.
        InfoAnimationSequence.AppendCallback(delegate()
        {
            Complete();
        });

        InfoAnimationSequence.Play();
    }
}
