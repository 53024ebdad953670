// Replaces HOTween (Holoville): the static entry point (To, From, Kill, Complete, GetTweenersByTarget)
// and the hidden driver object that advances every tween on the Unity stand-in's frame loop.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
    public static class HOTween
    {
        static readonly List<TweenComponent> tweens = new List<TweenComponent>();
        static Driver driver;

        public static Tweener To(object target, float duration, TweenParms parms) => Add(new Tweener(target, duration, parms, false));

        public static Tweener To(object target, float duration, string propName, object endValue) =>
            To(target, duration, new TweenParms().Prop(propName, endValue));

        public static Tweener From(object target, float duration, TweenParms parms) => Add(new Tweener(target, duration, parms, true));

        static Tweener Add(Tweener t)
        {
            Register(t);
            return t;
        }

        public static void Kill()
        {
            foreach (var t in tweens.ToArray())
            {
                t.Kill();
            }
        }

        /// <summary>Kills the given tween, or every tween (nested ones too) whose target is the object.</summary>
        public static void Kill(object target)
        {
            if (target is TweenComponent tween)
            {
                tween.Kill();
                return;
            }
            foreach (var t in GetTweenersByTarget(target, true))
            {
                t.Kill();
            }
        }

        public static void Complete(object target)
        {
            foreach (var t in GetTweenersByTarget(target, false))
            {
                t.Complete();
            }
        }

        public static List<Tweener> GetTweenersByTarget(object target, bool includeNestedTweens)
        {
            var found = new List<Tweener>();
            foreach (var t in tweens)
            {
                t.Collect(target, includeNestedTweens, found);
            }
            return found;
        }

        internal static void Register(TweenComponent t)
        {
            // The driver is gone only when the host destroyed every object (a reset): old tweens go too.
            if (driver == null)
            {
                tweens.Clear();
                var go = new GameObject("HOTween");
                Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<Driver>();
            }
            if (!tweens.Contains(t))
            {
                tweens.Add(t);
            }
        }

        internal static void Remove(TweenComponent t) => tweens.Remove(t);

        class Driver : MonoBehaviour
        {
            void Update()
            {
                // Tweens added during this pass start on the next frame.
                foreach (var t in tweens.ToArray())
                {
                    if (!t.paused && !t.killed && t.owner == null)
                    {
                        t.Advance(Time.deltaTime);
                    }
                }
            }
        }
    }

    /// <summary>Replaces HOTween's Visual Editor component: the game only finds and destroys it.</summary>
    public class HOTweenComponent : MonoBehaviour
    {
    }
}
