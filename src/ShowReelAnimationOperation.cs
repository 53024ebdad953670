/*
 * Starts either the win or the lose animation on every reel, chosen by the constructor's flag, and
 * ends its coroutine at once. ClearReelAnimationOperation contains the matching hide calls.
 */
using Holoville.HOTween;

using System.Collections;

using UnityEngine;
using UnityEngine.Audio;

public class ShowReelAnimationOperation : MachineViewOperation
{
    public ShowReelAnimationOperation(SimpleMachineView view, bool win) : base(view)
    {
        Skippable = true;
        Win = win;
    }

    public bool Instant
    {
        get;
        set;
    }

    private float ManualTime
    {
        get;
        set;
    }

    private double SpecificAmount
    {
        get;
        set;
    }

    protected override IEnumerator Process()
    {
        foreach (var reel in View.Reels)
        {
            if (Win)
            {
                reel.ShowWinAnimation();
            }
            else
            {
                reel.ShowLoseAnimation();
            }
        }

        yield break;
    }

    private readonly bool Win;
}
