/*
 * Animates a number shown on a tk2dTextMesh. Tween sets Value to the start number and gives
 * HOTween a linear tween of the Value property to the target. Each set of Value rewrites the text
 * through the stored format and Util.CreditFormat with no decimals. Init finds the mesh on the
 * same object and disables the component when there is none.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;

//A script that tweens a TextMesh from one number to another smoothly. Designed to avoid Coroutines on big numbers
public class NumberTweenScript : MonoBehaviour
{
    public tk2dTextMesh TextMesh { get; set; }
    private double internalValue;
    private string TextFormat {get; set;}
    
    public double Value {
        get {
            return internalValue;
        }
        // Text is written only after Tween has set TextFormat. Before that, setting Value just
        // stores the number.
        set {
            internalValue = value;
            if (TextMesh !=null && TextFormat != null)
                TextMesh.text = string.Format(TextFormat,Util.CreditFormat(internalValue,false,false, Util.DecimalFormat.NoDecimals, false));
        }
    }
    
    void Start()
    {
        Init();
    }
    
    /// <summary>
    /// Returns at once if a mesh is already assigned. Tween also calls it, so Tween works even
    /// before Start has run.
    /// </summary>
    void Init()
    {
        if (TextMesh !=null)
            return;
        else
            TextMesh = GetComponent<tk2dTextMesh>();
        if (TextMesh == null)
            enabled = false;
        else if (!enabled)
            enabled = true;
    }
    
    public Holoville.HOTween.Tweener Tween(double from, double to, float duration,String format = null, float delay=0f,Holoville.HOTween.Core.TweenDelegate.TweenCallback callback = null) {
        Init();
        // "{0}" shows only the formatted number, while a format such as "x{0}" puts a prefix
        // before it.
        if (format == null)
            format = "{0}";
        TextFormat = format;
        var p = new Holoville.HOTween.TweenParms().Prop("Value", new Holoville.HOTween.Plugins.Core.PlugDouble(to)).Ease(Holoville.HOTween.EaseType.Linear);
        if (delay != 0f)
            p.Delay(delay);
        if (callback!=null)
            p.OnComplete(callback);
        // Setting the start value first shows the starting number immediately, before the tween's
        // first update.
        Value = from;
        return HOTween.To(this, duration, p);
    }
}
