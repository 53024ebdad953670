/*
 * Places the object at (750, 750, 0) turned 180 degrees, then tweens it linearly to the given
 * position while rotating upright over Duration seconds. It holds there for KillTime seconds and
 * is then destroyed.
 */
using UnityEngine;
using Holoville.HOTween;

public class LinearSwapAnimationDoober_Fast : SwapAnimationDoober {
    
    public float Duration;
    public float KillTime;
    
    override public void SetTarget (Vector3 pos) {
        
        transform.position = new Vector3(750f, 750f, 0f);
        transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
        
        Sequence seq = new Sequence();
        
        seq.Append(HOTween.To(transform, Duration, new TweenParms()
            .Prop("position", pos)
            .Prop("localRotation", Quaternion.Euler(0f, 0f, 0f))
            .Ease(EaseType.Linear)
        ));
        // Total lifetime is Duration plus KillTime, so 0.5 and 0.2 destroy the object 0.7 seconds
        // after SetTarget.
        seq.AppendInterval(KillTime);
        seq.AppendCallback(delegate () {
            Destroy(gameObject);
        });
        
        seq.Play();
    }
    
}
