// Replaces HOTween (Holoville): the parameters a tween or sequence is built from, and the ease and loop
// kinds the game names.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    /// <summary>
    /// Only part of HOTween's EaseType is declared in this stub; HOTween also names eases such as
    /// EaseInQuart, EaseInQuint, EaseInCirc and EaseInBounce, which this enum lacks.
    /// </summary>
    public enum EaseType
    {
        Linear,
        EaseInSine, EaseOutSine, EaseInOutSine,
        EaseInQuad, EaseOutQuad, EaseInOutQuad,
        EaseInCubic, EaseOutCubic, EaseInOutCubic,
        EaseInExpo, EaseOutExpo,
        EaseOutCirc, EaseInOutCirc,
        EaseInElastic, EaseOutElastic,
        EaseInBack, EaseOutBack, EaseInOutBack,
        EaseOutBounce
    }

    /// <summary>
    /// HOTween's LoopType also has YoyoInverse and Incremental, which this stub leaves out.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public class TweenParms
    {
        internal readonly List<(string name, object value, bool relative)> props = new List<(string, object, bool)>();
        internal EaseType ease = EaseType.EaseOutQuad;
        internal AnimationCurve curve;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool speedBased;
        internal TweenDelegate.TweenCallback onStart, onUpdate, onComplete;
        internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
        internal object[] completeParms;

        /// <summary>Tweens the named field or property to the value (a plain value or a plugin).</summary>
        public TweenParms Prop(string propName, object endValue, bool isRelative = false)
        {
            props.Add((propName, endValue, isRelative));
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            ease = easeType;
            curve = null;
            return this;
        }

        public TweenParms Ease(AnimationCurve animationCurve)
        {
            curve = animationCurve;
            return this;
        }

        public TweenParms Delay(float seconds)
        {
            delay = seconds;
            return this;
        }

        /// <summary>Plays the tween this many times; -1 loops forever.</summary>
        public TweenParms Loops(int count, LoopType type = LoopType.Restart)
        {
            loops = count;
            loopType = type;
            return this;
        }

        /// <summary>Makes the duration a speed: units of change per second.</summary>
        public TweenParms SpeedBased()
        {
            speedBased = true;
            return this;
        }

        public TweenParms OnStart(TweenDelegate.TweenCallback callback)
        {
            onStart = callback;
            return this;
        }

        public TweenParms OnUpdate(TweenDelegate.TweenCallback callback)
        {
            onUpdate = callback;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
        {
            onComplete = callback;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms callback, params object[] parms)
        {
            onCompleteWParms = callback;
            completeParms = parms;
            return this;
        }
    }

    public class SequenceParms
    {
        internal int loops = 1;

        public SequenceParms Loops(int count)
        {
            loops = count;
            return this;
        }
    }
}
