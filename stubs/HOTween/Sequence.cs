// Replaces HOTween (Holoville): a timeline of tweens, intervals and callbacks, created paused and
// played through with Play or Restart, optionally looping.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    public class Sequence : TweenComponent
    {
        readonly List<(float time, TweenComponent tween)> items = new List<(float, TweenComponent)>();
        readonly List<(float time, TweenDelegate.TweenCallback callback)> callbacks = new List<(float, TweenDelegate.TweenCallback)>();
        int nextCallback;

        public Sequence()
            : this(new SequenceParms())
        {
        }

        public Sequence(SequenceParms parms)
        {
            loops = parms.loops;
            paused = true;
            HOTween.Register(this);
        }

        /// <summary>Adds the tween at the end; returns the new duration.</summary>
        public float Append(TweenComponent tween) => Insert(duration, tween);

        public float Insert(float time, TweenComponent tween)
        {
            HOTween.Remove(tween);
            tween.owner = this;
            if (tween is Tweener t && t.speedBased)
            {
                // Its duration comes from the distance, known once the start values are read.
                t.Startup();
            }
            int i = items.FindLastIndex(x => x.time <= time) + 1;
            items.Insert(i, (time, tween));
            duration = Math.Max(duration, time + tween.delay + tween.FullDuration);
            return duration;
        }

        public float AppendInterval(float seconds)
        {
            duration += seconds;
            return duration;
        }

        public float AppendCallback(TweenDelegate.TweenCallback callback) => InsertCallback(duration, callback);

        public float InsertCallback(float time, TweenDelegate.TweenCallback callback)
        {
            int i = callbacks.FindLastIndex(x => x.time <= time) + 1;
            callbacks.Insert(i, (time, callback));
            duration = Math.Max(duration, time);
            return duration;
        }

        /// <summary>Kills and removes everything in the sequence.</summary>
        public void Clear()
        {
            foreach (var item in items)
            {
                item.tween.Kill();
            }
            items.Clear();
            callbacks.Clear();
            duration = elapsed = 0;
            nextCallback = 0;
        }

        public override void Kill()
        {
            base.Kill();
            foreach (var item in items)
            {
                item.tween.Kill();
            }
        }

        /// <summary>Plays the timeline from the last time to this one, loop by loop, firing the callbacks
        /// passed in time order with the tweens brought to each callback's time first.</summary>
        internal override void Run(float time)
        {
            if (time < elapsed)
            {
                Rewind();
                elapsed = 0;
            }
            int from = LoopAt(elapsed), to = LoopAt(time);
            for (int loop = from; loop <= to; loop++)
            {
                if (loop > from)
                {
                    Rewind();
                }
                float end = loop < to ? duration : time - to * duration;
                while (nextCallback < callbacks.Count && callbacks[nextCallback].time <= end)
                {
                    var cb = callbacks[nextCallback++];
                    Render(cb.time);
                    if (killed)
                    {
                        return;
                    }
                    cb.callback();
                    if (killed)
                    {
                        return;
                    }
                }
                Render(end);
            }
        }

        int LoopAt(float time) => duration <= 0 ? 0 : Math.Min((int)(time / duration), loopCount < 0 ? int.MaxValue : loopCount - 1);

        /// <summary>Brings every tween begun by this time to it, in order of start, so later ones win.</summary>
        void Render(float time)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var (start, tween) = items[i];
                float t = time - start - tween.delay;
                if (tween.killed || t < 0 || tween.complete && t >= tween.FullDuration)
                {
                    continue;
                }
                tween.Seek(t);
                if (killed)
                {
                    return;
                }
            }
        }

        internal override void Rewind()
        {
            nextCallback = 0;
            foreach (var item in items)
            {
                item.tween.complete = false;
            }
            Render(0);
        }

        internal override void Collect(object target, bool nested, List<Tweener> found)
        {
            if (nested)
            {
                foreach (var item in items)
                {
                    item.tween.Collect(target, true, found);
                }
            }
        }
    }
}
