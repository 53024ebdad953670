// Replaces HOTween (Holoville): a tween that moves named fields or properties of one target by
// reflection (float, double, int, Vector2, Vector3, Color, Quaternion by Euler angles), with the eases
// of EaseType or an AnimationCurve; it stops when its Unity target is destroyed.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public class Tweener : TweenComponent
    {
        readonly object target;
        readonly List<Prop> props = new List<Prop>();
        readonly EaseType ease;
        readonly AnimationCurve curve;
        readonly bool isFrom;
        internal readonly bool speedBased;
        bool ready;

        internal Tweener(object target, float duration, TweenParms p, bool isFrom)
        {
            this.target = target;
            this.duration = duration;
            this.isFrom = isFrom;
            delay = p.delay;
            loops = p.loops;
            loopKind = p.loopType;
            ease = p.ease;
            curve = p.curve;
            speedBased = p.speedBased;
            onStart = p.onStart;
            onUpdate = p.onUpdate;
            onComplete = p.onComplete;
            onCompleteWParms = p.onCompleteWParms;
            completeParms = p.completeParms;
            foreach (var (name, value, relative) in p.props)
            {
                props.Add(new Prop(name, value, relative));
            }
            if (isFrom)
            {
                // A From tween puts the target at its start value at once, even during its delay.
                Startup();
            }
        }

        bool TargetGone => target == null || target is UnityEngine.Object o && o == null;

        /// <summary>Reads the start values; a speed-based tween turns its speed into a duration here.</summary>
        internal override void Startup()
        {
            if (ready)
            {
                return;
            }
            ready = true;
            if (TargetGone)
            {
                Kill();
                return;
            }
            double change = 0;
            props.RemoveAll(p => !p.Init(target, isFrom));
            foreach (var p in props)
            {
                change = Math.Max(change, p.Distance);
            }
            if (speedBased)
            {
                duration = duration > 0 ? (float)(change / duration) : 0;
            }
            if (isFrom)
            {
                Run(0);
            }
        }

        internal override void Run(float time)
        {
            if (TargetGone)
            {
                Kill();
                return;
            }
            int loop = duration > 0 ? (int)(time / duration) : 0;
            if (loopCount > 0 && loop >= loopCount)
            {
                loop = loopCount - 1;
            }
            float t = duration > 0 ? Math.Min(1f, (time - loop * duration) / duration) : 1f;
            // Only Yoyo changes direction here. Any other loop type replays from the start value
            // on each loop, so an Incremental loop does not build on the previous loop's end value
            // as it does in HOTween.
            if (loopKind == LoopType.Yoyo && loop % 2 == 1)
            {
                t = 1f - t;
            }
            double e = curve != null ? curve.Evaluate(t) : Eased(ease, t);
            foreach (var p in props)
            {
                p.Set(target, e);
            }
        }

        internal override void Rewind()
        {
            if (ready)
            {
                Run(0);
            }
        }

        internal override void Collect(object target, bool nested, List<Tweener> found)
        {
            if (!killed && ReferenceEquals(target, this.target))
            {
                found.Add(this);
            }
        }

        static double Eased(EaseType ease, double t)
        {
            const double back = 1.70158, back2 = back * 1.525, elastic = 2 * Math.PI / 3;
            double u = 1 - t;
            switch (ease)
            {
                case EaseType.EaseInSine: return 1 - Math.Cos(t * Math.PI / 2);
                case EaseType.EaseOutSine: return Math.Sin(t * Math.PI / 2);
                case EaseType.EaseInOutSine: return (1 - Math.Cos(t * Math.PI)) / 2;
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return 1 - u * u;
                case EaseType.EaseInOutQuad: return t < 0.5 ? 2 * t * t : 1 - 2 * u * u;
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: return 1 - u * u * u;
                case EaseType.EaseInOutCubic: return t < 0.5 ? 4 * t * t * t : 1 - 4 * u * u * u;
                case EaseType.EaseInExpo: return t <= 0 ? 0 : Math.Pow(2, 10 * t - 10);
                case EaseType.EaseOutExpo: return t >= 1 ? 1 : 1 - Math.Pow(2, -10 * t);
                case EaseType.EaseOutCirc: return Math.Sqrt(1 - u * u);
                case EaseType.EaseInOutCirc:
                    return t < 0.5 ? (1 - Math.Sqrt(1 - 4 * t * t)) / 2 : (1 + Math.Sqrt(1 - 4 * u * u)) / 2;
                case EaseType.EaseInElastic:
                    return t <= 0 || t >= 1 ? t : -Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * elastic);
                case EaseType.EaseOutElastic:
                    return t <= 0 || t >= 1 ? t : Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * elastic) + 1;
                case EaseType.EaseInBack: return t * t * ((back + 1) * t - back);
                case EaseType.EaseOutBack: return 1 - u * u * ((back + 1) * u - back);
                case EaseType.EaseInOutBack:
                    return t < 0.5
                        ? 2 * t * t * ((back2 + 1) * 2 * t - back2)
                        : 1 - 2 * u * u * ((back2 + 1) * 2 * u - back2);
                case EaseType.EaseOutBounce:
                    if (t < 1 / 2.75) return 7.5625 * t * t;
                    if (t < 2 / 2.75) return 7.5625 * (t -= 1.5 / 2.75) * t + 0.75;
                    if (t < 2.5 / 2.75) return 7.5625 * (t -= 2.25 / 2.75) * t + 0.9375;
                    return 7.5625 * (t -= 2.625 / 2.75) * t + 0.984375;
                // Any ease without a case here moves linearly, unlike HOTween, which gives each of
                // its eases its own curve, including the quart, quint and in-out bounce ones.
                default: return t;
            }
        }

        /// <summary>One tweened member: its values are kept as components (x, y, z; r, g, b, a; Euler angles).</summary>
        sealed class Prop
        {
            readonly string name;
            readonly object value;
            readonly bool relative;
            MemberInfo member;
            Type type;
            int axis = -1;
            double[] start, end;

            internal Prop(string name, object value, bool relative)
            {
                this.name = name;
                this.value = value;
                this.relative = relative;
            }

            internal double Distance
            {
                get
                {
                    double sum = 0;
                    for (int i = 0; i < end.Length; i++)
                    {
                        sum += (end[i] - start[i]) * (end[i] - start[i]);
                    }
                    return Math.Sqrt(sum);
                }
            }

            internal bool Init(object target, bool isFrom)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                for (var t = target.GetType(); t != null && member == null; t = t.BaseType)
                {
                    member = (MemberInfo)t.GetProperty(name, flags) ?? t.GetField(name, flags);
                }
                if (member == null)
                {
                    Debug.LogWarning("HOTween: " + target.GetType().Name + " has no field or property " + name);
                    return false;
                }
                type = member is PropertyInfo pi ? pi.PropertyType : ((FieldInfo)member).FieldType;
                double[] now = Split(Get(target));
                object v = value;
                if (v is ABSTweenPlugin plugin)
                {
                    v = plugin.endValue;
                    axis = plugin.axis;
                }
                double[] to = Split(v);
                double[] other = (double[])now.Clone();
                for (int i = 0; i < now.Length; i++)
                {
                    int k = axis < 0 ? i : i == axis ? 0 : -1;
                    if (k >= 0 && k < to.Length)
                    {
                        other[i] = relative ? now[i] + to[k] : to[k];
                        if (type == typeof(Quaternion) && v is Quaternion && !relative)
                        {
                            // A rotation given as a Quaternion turns the short way round.
                            other[i] = now[i] + (((other[i] - now[i]) % 360 + 540) % 360 - 180);
                        }
                    }
                }
                start = isFrom ? other : now;
                end = isFrom ? now : other;
                return true;
            }

            internal void Set(object target, double e)
            {
                double[] c = axis < 0 ? new double[start.Length] : Split(Get(target));
                for (int i = 0; i < c.Length; i++)
                {
                    if (axis < 0 || i == axis)
                    {
                        c[i] = start[i] + (end[i] - start[i]) * e;
                    }
                }
                object v;
                if (type == typeof(Vector2)) v = new Vector2((float)c[0], (float)c[1]);
                else if (type == typeof(Vector3)) v = new Vector3((float)c[0], (float)c[1], (float)c[2]);
                else if (type == typeof(Color)) v = new Color((float)c[0], (float)c[1], (float)c[2], (float)c[3]);
                else if (type == typeof(Quaternion)) v = Quaternion.Euler((float)c[0], (float)c[1], (float)c[2]);
                else v = Convert.ChangeType(c[0], type);
                if (member is PropertyInfo pi)
                {
                    pi.SetValue(target, v);
                }
                else
                {
                    ((FieldInfo)member).SetValue(target, v);
                }
            }

            object Get(object target) => member is PropertyInfo pi ? pi.GetValue(target) : ((FieldInfo)member).GetValue(target);

            static double[] Split(object v)
            {
                switch (v)
                {
                    case Vector2 a: return new double[] { a.x, a.y };
                    case Vector3 a: return new double[] { a.x, a.y, a.z };
                    case Color a: return new double[] { a.r, a.g, a.b, a.a };
                    case Quaternion a:
                        var e = a.eulerAngles;
                        return new double[] { e.x, e.y, e.z };
                    default: return new[] { Convert.ToDouble(v) };
                }
            }
        }
    }
}
