using Engine;
using Holoville.HOTween;
using System.Collections;
using UnityEngine;

/// <summary>
/// Trail variant that only lights items and advances the position after the animation, without
/// autospinning, blocking the UI or disabling bet buttons.
/// </summary>
public class FreeSpinTrailProgression : TrailProgression
{
    public override void Start()
    {
        // Runs instead of the base Start, so PersistentTutorial is never looked up here; only the
        // trail reset and win-amount reset happen.
        ResetTrailItems();
        AttachedMachine.Root.UI.CurrentSlotMachineUI.ResetWinAmount();
    }

    /// <summary>
    /// Invoked by the state machine only when image backup is done.
    /// Animate the trail and set the state machine member with the current trail position.
    /// </summary>
    public override float ProgressThroughTrail() {
        var machine = AttachedMachine.Machine as PersistentStateMachine;

        var machTrailPosition = machine.TrailPosition;
        if (machTrailPosition <= TrailPosition || TrailPosition > machine.Trail.NumItems)
        {
            ResetTrailItems();
        }
        else
        {
            // Example: machine at 5 and local at 2 animates 3 items, starting from index 2.
            var numAdditionalPotions = machTrailPosition - TrailPosition;
            StartCoroutine(AnimatePotions(numAdditionalPotions));
            // TrailPosition is updated only after all items have animated, so AnimatePotions
            // indexes from the old position throughout.
            StartCoroutine(SetTrailPosition(numAdditionalPotions, machTrailPosition));
            // Caller waits this long, e.g. 3 items at 0.8s each returns 2.4s.
            return numAdditionalPotions * TimeBetweenAnimation;
        }

        return 0f;
    }

    public IEnumerator SetTrailPosition(int numPotions, int machTrailPosition) 
    {
        yield return new WaitForSeconds(numPotions * TimeBetweenAnimation);
        TrailPosition = machTrailPosition;
    }

    public override void ResetTrailItems()
    {
        if(TrailPosition != 0) // if the trailPosition is 0, nothing else needs to happen.  If it's higher than it has been progressing through the trail and we need to lights down.
        {
            if (LightsOffSound != null)
            {
                LightsOffSound.Play();
            }

            foreach (var trailItems in TrailItems)
            {
                foreach (var item in trailItems.Effects)
                {
                    item.SetActive(false);
                }
            }
            if (tint)
            {
                // Unlike the base class, the fade length comes from TimeForTint, not a fixed 0.6s.
                HOTween.To(tint, TimeForTint, new TweenParms()
                    .Prop("color", Color.clear)
                    .Ease(EaseType.Linear)
                    .OnComplete(() => { Destroy(tint.gameObject); }));
            }
        }
        TrailPosition = 0;
    }
}
