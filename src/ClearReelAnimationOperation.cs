/*
 * Hides both the win and the lose animation on every reel of the view when the operation is
 * skipped or completed.
 */
using UnityEngine;

public class ClearReelAnimationOperation : MachineViewOperation
{
    public ClearReelAnimationOperation(SimpleMachineView view) : base(view)
    {
        Skippable = true;
    }

    protected override void OnSkippedOrCompleted()
    {
        foreach (var reel in View.Reels)
        {
            reel.HideWinAnimation();
            reel.HideLoseAnimation();
        }
    }
}
