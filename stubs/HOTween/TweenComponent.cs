// Replaces HOTween (Holoville): what tweens and sequences share (time, delay, loops, callbacks and the
// controls Play, Pause, Kill, Complete, Restart), and the callback types of Holoville.HOTween.Core.
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    public abstract class TweenComponent
    {
        internal float duration, delay, elapsed, waited;
        internal int loopCount = 1;
        internal LoopType loopKind;
        internal bool started, paused, killed, complete;
        internal Sequence owner;
        internal TweenDelegate.TweenCallback onStart, onUpdate, onComplete;
        internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
        internal object[] completeParms;

        public bool isComplete => complete;

        /// <summary>Times played; -1 loops forever.</summary>
        public int loops
        {
            get => loopCount;
            set => loopCount = value == 0 ? 1 : value;
        }

        public LoopType loopType
        {
            get => loopKind;
            set => loopKind = value;
        }

        internal float FullDuration => duration <= 0 ? 0 : loopCount < 0 ? float.PositiveInfinity : duration * loopCount;

        public void Play() => paused = false;

        public void Pause() => paused = true;

        public virtual void Kill()
        {
            killed = true;
            HOTween.Remove(this);
        }

        /// <summary>Jumps to the end, firing the callbacks on the way; an endless loop never ends.</summary>
        public void Complete()
        {
            if (!killed && !complete && !float.IsInfinity(FullDuration))
            {
                Seek(FullDuration);
            }
        }

        public void Restart()
        {
            if (killed)
            {
                return;
            }
            elapsed = 0;
            complete = false;
            paused = false;
            Rewind();
            if (owner == null)
            {
                HOTween.Register(this);
            }
        }

        public void GoToAndPlay(float time)
        {
            if (time < elapsed)
            {
                Restart();
            }
            if (killed)
            {
                return;
            }
            paused = false;
            HOTween.Register(this);
            Seek(time);
        }

        public IEnumerator WaitForCompletion()
        {
            while (!complete && !killed)
            {
                yield return null;
            }
        }

        /// <summary>One frame of a top-level tween: the delay first, then the time.</summary>
        internal void Advance(float dt)
        {
            if (!started)
            {
                waited += dt;
                if (waited < delay)
                {
                    return;
                }
                dt = waited - delay;
            }
            Seek(elapsed + dt);
        }

        /// <summary>Moves to the time since this tween's start (past its delay), all loops counted.</summary>
        internal void Seek(float time)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (killed)
                {
                    return;
                }
                onStart?.Invoke();
            }
            float full = FullDuration;
            time = Math.Min(time, full);
            Run(time);
            elapsed = time;
            if (killed)
            {
                return;
            }
            onUpdate?.Invoke();
            if (time < full)
            {
                complete = false;
            }
            else if (!complete && !killed)
            {
                complete = true;
                if (owner == null)
                {
                    HOTween.Remove(this);
                }
                onComplete?.Invoke();
                onCompleteWParms?.Invoke(new TweenEvent(this, completeParms));
            }
        }

        internal virtual void Startup()
        {
        }

        internal abstract void Run(float time);

        internal abstract void Rewind();

        internal abstract void Collect(object target, bool nested, List<Tweener> found);
    }

    public class TweenEvent
    {
        public readonly TweenComponent tween;
        public readonly object[] parms;

        internal TweenEvent(TweenComponent tween, object[] parms)
        {
            this.tween = tween;
            this.parms = parms;
        }
    }
}

namespace Holoville.HOTween.Core
{
    public static class TweenDelegate
    {
        public delegate void TweenCallback();

        public delegate void TweenCallbackWParms(TweenEvent callbackData);
    }
}
