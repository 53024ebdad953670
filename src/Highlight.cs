/*
 * Moves its transform around the edges of a rectangle in an endless loop, starting and ending at
 * Origin. Setting Box rebuilds the looping sequence from the new size. Play restarts the sequence
 * and Stop pauses it, so Box must be set before either is called, since Anim starts out null.
 */
using UnityEngine;
using Holoville.HOTween;

public class Highlight : MonoBehaviour {
    Sequence Anim;
    public Vector3 Origin;
    Vector2 box;
    float edgeSpeed = 0.25f;
    
    void Start () {
    }
    
    void Update () {
    }
    
    public Vector2 Box {
        get {
            return box;
        }
        set {
            box = value;
            
            // Snapping to Origin first makes the first leg start at the rectangle's corner rather
            // than wherever the transform was left.
            transform.localPosition = new Vector3(Origin.x, Origin.y, Origin.z);
            
            // Loops(-1) repeats forever. The legs visit (Origin.x + w, Origin.y), then (Origin.x +
            // w, Origin.y + h), then (Origin.x, Origin.y + h), then Origin again. Each leg takes
            // edgeSpeed seconds, so one lap takes 1 second at the default 0.25.
            Anim = new Sequence(new SequenceParms().Loops(-1));
            Anim.Append(HOTween.To(transform, edgeSpeed, new TweenParms()
                .Ease(EaseType.Linear)
                .Prop("localPosition", new Vector3(Origin.x + value.x, Origin.y, Origin.z))
            ));
            Anim.Append(HOTween.To(transform, edgeSpeed, new TweenParms()
                .Ease(EaseType.Linear)
                .Prop("localPosition", new Vector3(Origin.x + value.x, Origin.y + value.y, Origin.z))
            ));
            Anim.Append(HOTween.To(transform, edgeSpeed, new TweenParms()
                .Ease(EaseType.Linear)
                .Prop("localPosition", new Vector3(Origin.x, Origin.y + value.y, Origin.z))
            ));
            Anim.Append(HOTween.To(transform, edgeSpeed, new TweenParms()
                .Ease(EaseType.Linear)
                .Prop("localPosition", new Vector3(Origin.x, Origin.y, Origin.z))
            ));
        }
    }
    
    /// <summary>
    /// Restart plays the current sequence from its first leg.
    /// </summary>
    public void Play () {
        Anim.Restart();
    }
    
    public void Stop () {
        Anim.Pause();
    }
}
