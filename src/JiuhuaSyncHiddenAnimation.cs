/*
 * Opens a reveal by sliding two clipped sprites apart as Progress tweens from 0 to 1 over one
 * second, then destroys the game object. Start places both sprites at their progress-0 positions
 * and starts the tween. Each write to Progress repositions both sprites and changes their clip
 * rectangles.
 */
using UnityEngine;
using Holoville.HOTween;

public class JiuhuaSyncHiddenAnimation : MonoBehaviour {
    
    public tk2dClippedSprite Left;
    public tk2dClippedSprite Right;
    
    float progress = 0f;
    
    void Start () {
        
        float time = 1f;
        Left.transform.localPosition = new Vector3(Left.GetBounds().size.x / 2, -Left.GetBounds().size.y / 2, 0f);
        // Right keeps z -0.1 and Left keeps z 0, here and in Progress, so the two sprites never
        // share a depth.
        Right.transform.localPosition = new Vector3(Right.GetBounds().size.x / 2, -Right.GetBounds().size.y / 2, -0.1f);
        
        HOTween.To(this, time, new TweenParms()
            .Prop("Progress", 1f)
            .OnComplete(delegate(){
                Destroy(gameObject);
            })
        );
    }
    
    public float Progress {
        get {
            return progress;
        }
        set {
            progress = value;
            
            // Each sprite moves by its full width times progress in opposite directions. At
            // progress 0.5, Left shifts half its width left and Right shifts half its width right.
            Left.transform.localPosition = new Vector3(
                Left.GetBounds().size.x / 2 - Left.GetBounds().size.x * progress,
                -Left.GetBounds().size.y / 2,
                0f
            );
            Right.transform.localPosition = new Vector3(
                Right.GetBounds().size.x / 2 + Right.GetBounds().size.x * progress,
                -Right.GetBounds().size.y / 2,
                -0.1f
            );
            
            // Left's clip rectangle x follows progress, while Right's clip width shrinks to 1 -
            // progress, reaching zero at progress 1.
            Left.ClipRect = new Rect(progress, 0f, 1f, 1f);
            Right.ClipRect = new Rect(0f, 0f, 1f - progress, 1f);
        }
    }
    
    void Update () {
    }
}
