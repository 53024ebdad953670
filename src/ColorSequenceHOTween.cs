/*
 * Builds a HOTween sequence that tints the tk2dSprite on the same object through each configured
 * color in turn and then back to its starting color. Start throws if the sprite or the ease curve
 * is missing, records the original color, and starts playback.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class ColorSequenceHOTween : MonoBehaviour {

    public float TimePerColor = 1.0f;
    public Color[] Colors;
    /// <summary>
    /// HOTween treats -1 loops as endless repetition.
    /// </summary>
    public int LoopAmount = -1;
    public AnimationCurve TransitionEaseType;

    private Sequence Anim;
    private tk2dSprite spriteToAnimate;
    private int ColorCounter = 0;
    private Color OriginalColor;
    

	void Start () {

        spriteToAnimate = GetComponent<tk2dSprite>();
        if (spriteToAnimate == null)
            throw new Exception("missing sprite.  Called from ColorSequence.cs");

        if (this.TransitionEaseType == null)
            throw new Exception("missing TransitionEaseType.  Called from ColorSequence.cs");

        // The color is captured before any tween runs, so the final step restores the sprite's
        // pre-animation tint.
        OriginalColor = spriteToAnimate.color;

        CreateColorSequence();
	}

    void CreateColorSequence()
    {
        Anim = new Sequence(new SequenceParms().Loops(this.LoopAmount));        
        for(int i = 0; i < Colors.Length; i++)
        {
            Anim.Append(HOTween.To(spriteToAnimate, TimePerColor,
                new TweenParms().Prop("color", Colors[i])
                .Ease(this.TransitionEaseType)));
        }

        // Without this closing tween, each loop would jump from the last color straight back to
        // the first.
        Anim.Append(HOTween.To(spriteToAnimate, TimePerColor,
                new TweenParms().Prop("color", OriginalColor)
                .Ease(this.TransitionEaseType)));
        Play();
    }

    public void Play()
    {
        Anim.Restart();
    }

    public void Stop()
    {
        Anim.Pause();
    }
	
}
