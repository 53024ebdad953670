/*
 * Plays the replay cue on the machine view in one of two modes. Without the pop image it plays the
 * machine's ReplaySound clip and shakes every reel. With the pop image, and only when the view has
 * a GUI graphic, it shows that graphic, plays ReplaySound1 and runs a chained tween that scales
 * up, drifts upward and scales back to zero. The coroutine yields one frame and does not wait for
 * the tweens.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;

using HOTween = Holoville.HOTween.HOTween;

using UnityEngine;

public class ShowReplayOperation : MachineViewOperation
{
    public ShowReplayOperation(SimpleMachineView view, bool isShowPopImage = false) : base(view)
    {
        BlocksUIActions = true;
        Skippable = false;
        IsShowPopImage = isShowPopImage;
    }

    protected override System.Collections.IEnumerator Process()
    {
        AudioClip replaySound = null;
        if (!IsShowPopImage)
        {
            replaySound = View.LoadAsset<AudioClip>(Config.Name + "Audio/ReplaySound");
            if (replaySound != null)
            {
                SlotsAudioManager.Instance.Play(replaySound, 1.0f, 0.0f, replaySound.length);
            }
            
            for (int i = 0; i < View.Reels.Count; i++)
            {
                // The last argument alternates between 1 and -1, so neighbouring reels shake in
                // opposite directions; reels 0, 1 and 2 get -1, 1 and -1.
                if (i % 2 == 1)
                {
                    View.Reels[i].ShakeReel(0.1f, 1.0f, 1);
                }
                else
                {
                    View.Reels[i].ShakeReel(0.1f, 1.0f, -1);
                }
            }
        }
        else if (View.GUIGraphic != null && IsShowPopImage)
        {
            View.GUIGraphic.SetActive(true);
            float up = 0f;
            // When either tournament experiment flag is 1, the graphic is shifted 4 units along x.
            if (UserManager.Instance.GetExperiment("TournamentsV2") == 1 || UserManager.Instance.GetExperiment("RTTournaments") == 1)
            {
                up = 4;
            }

            replaySound = View.LoadAsset<AudioClip>(Config.Name + "Audio/ReplaySound1");
            if (replaySound != null)
            {
                SlotsAudioManager.Instance.Play(replaySound, 1.0f, 0.0f, replaySound.length);
            }
            
            View.GUIGraphic.transform.localPosition = new Vector3(up, 0f, -25f);
            // Starting from zero scale lets the first tween grow the graphic to (2, 2, 1) over 0.2
            // seconds.
            View.GUIGraphic.transform.localScale = new Vector3(0f, 0f, 0f);
            HOTween.To(View.GUIGraphic.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(2f, 2f, 1f))
                .Ease(EaseType.Linear)
                .OnComplete(delegate ()
                {
                    // The position is read when this tween starts, so the graphic moves 3 units up
                    // from where it sits at that moment, over 1.5 seconds.
                    HOTween.To(View.GUIGraphic.transform, 1.5f, new TweenParms().Prop("localPosition", new Vector3(View.GUIGraphic.transform.localPosition.x, View.GUIGraphic.transform.localPosition.y + 3f, View.GUIGraphic.transform.localPosition.z))
                        .Ease(EaseType.Linear)
                        .OnComplete(delegate ()
                        {
                            // Shrinks the graphic back to zero over 0.2 seconds; the final
                            // callback does nothing further.
                            HOTween.To(View.GUIGraphic.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f))
                                .Ease(EaseType.Linear)
                                .OnComplete(delegate ()
                                {
                                    return;
                                }));
                        }));
                }));
        }
        yield return null;
    }

    private bool IsShowPopImage = false;
}
