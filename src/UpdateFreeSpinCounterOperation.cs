/*
 * When the machine's bet resource isn't named "Credits", reads its count as the free spins left.
 * After an optional delay, it passes that count to the view's counter. Bets in credits leave the
 * counter untouched.
 */
using Engine;
using System.Collections;
using UnityEngine;

public class UpdateFreeSpinCounterOperation : MachineViewOperation
{
    private float Delay;

    public UpdateFreeSpinCounterOperation(SimpleMachineView view, float delay = 0.0f)
        : base(view)
    {
        this.Skippable = true;
        this.Delay = delay;
    }

    private UILogic UI { get; set; }
    private tk2dTextMesh FreeSpinCounter { get; set; }

    protected override IEnumerator Process()
    {
        if (UserManager.Instance.User.GetResource(View.Machine.Config.BetResource).Name != "Credits")
        {
            // The cast to int drops any fractional part of the count.
            int freespinsRemaining = (int)UserManager.Instance.User.GetResource(View.Machine.Config.BetResource).Count;

            if (this.Delay > 0)
            {
                yield return new WaitForSeconds(this.Delay);
            }

            View.UpdateFreespinCount(freespinsRemaining);

            yield return null;
        }
    }
}
