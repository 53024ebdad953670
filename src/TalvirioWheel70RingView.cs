/*
 * Rotates the ring to the angle configured for a win type and yields until that animation's
 * duration has passed.
 */
using System;
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Linq;

public class TalvirioWheel70RingView : MonoBehaviour
{
    public TalvirioWheel70RingAnimation[] Animations;

    public IEnumerator CoPlayAnimation(string winType)
    {
        var anim = this.Animations.FirstOrDefault(x => x.WinType == winType);
        if (anim == null)
        {
            throw new Exception("Unrecognized animation " + winType);
        }

        // Resetting to zero first makes each angle absolute rather than cumulative. The tween then
        // turns the ring about Z by the negated Angle.
        this.transform.eulerAngles = Vector3.zero;
       
        HOTween.To(this.transform, anim.Duration, new TweenParms()
            .Prop("eulerAngles", Vector3.forward * -anim.Angle)
            .Ease(anim.Curve));
        
        yield return new WaitForSeconds(anim.Duration);
    }

    public void Reset()
    {
        this.transform.eulerAngles = Vector3.zero;
    }
}
