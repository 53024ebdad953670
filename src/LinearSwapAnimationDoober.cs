/*
 * Places the object at (750, 750, 0) turned 180 degrees, then tweens it over 1.5 seconds to the
 * given position while rotating upright, and destroys it when the tween completes.
 */
using UnityEngine;
using Holoville.HOTween;

public class LinearSwapAnimationDoober : SwapAnimationDoober {
    
    override public void SetTarget (Vector3 pos) {
        
        transform.position = new Vector3(750f, 750f, 0f);
        transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
        HOTween.To(transform, 1.5f, new TweenParms()
            .Prop("position", pos)
            .Prop("localRotation", Quaternion.Euler(0f, 0f, 0f))
            .OnComplete(delegate(){
                Destroy(gameObject);
            })
        );
    }
    
}
