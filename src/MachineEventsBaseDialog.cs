/*
 * Every machine event dialog opens by growing elastically from a tenth of its width and height
 * over 1.25 seconds.
 */
using Holoville.HOTween;
using UnityEngine;

public class MachineEventsBaseDialog : DialogView
{
    public override void Open()
    {
        base.Open();

        HOTween.From(transform, 1.25f, new TweenParms().Prop("localScale", new Vector3(transform.localScale.x * 0.1f, transform.localScale.y * 0.1f, transform.localScale.z)).Ease(EaseType.EaseOutElastic));
    }
}
