// Stand-in for the Unity engine: coroutines and what they can wait for (null, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, a nested IEnumerator or Coroutine, an
// AsyncOperation, a WWW in a later frame), resumed by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        /// <summary>Raised when the operation is done; a handler added afterwards is called at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove => completedHandlers -= value;
        }

        /// <summary>Marks the operation done and raises completed.</summary>
        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            progress = 1f;
            completedHandlers?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        internal int waitFrame;
        internal float waitTime;
        internal object waitOn;

        internal enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Operation,
            Routine
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!Object.Alive(owner) || owner.owner == null || !owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.owner == (object)owner && !c.done && which(c))
                {
                    Finish(c);
                }
            }
        }

        internal static void Clear() => running.Clear();

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.stack.Clear();
            running.Remove(c);
            foreach (Coroutine waiting in running.ToArray())
            {
                if (!waiting.done && waiting.wait == Coroutine.Wait.Routine && waiting.waitOn == c)
                {
                    Step(waiting);
                }
            }
        }

        /// <summary>Runs the coroutine up to its next yield and records what it waits for.</summary>
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                c.waitFrame = Time.frameCount;
                c.waitOn = y;
                switch (y)
                {
                    case WaitForSeconds w:
                        c.wait = Coroutine.Wait.Seconds;
                        c.waitTime = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.wait = Coroutine.Wait.EndOfFrame;
                        c.waitFrame = Runtime.inFrame && !Runtime.endOfFrame ? Time.frameCount : Time.frameCount + 1;
                        return;
                    case AsyncOperation _:
                        c.wait = Coroutine.Wait.Operation;
                        return;
                    case Coroutine routine:
                        if (routine.done)
                        {
                            continue;
                        }
                        c.wait = Coroutine.Wait.Routine;
                        return;
                    case WWW _:
                        // A request just sent is in flight: the coroutine goes on in a later frame.
                        c.wait = Coroutine.Wait.Operation;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    // WaitForFixedUpdate also lands here, so it resumes after Update in the next
                    // frame, whereas Unity resumes it after the next FixedUpdate.
                    default:
                        c.wait = Coroutine.Wait.NextFrame;
                        return;
                }
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (endOfFrame)
            {
                return c.wait == Coroutine.Wait.EndOfFrame && Time.frameCount >= c.waitFrame;
            }
            bool later = Time.frameCount > c.waitFrame;
            switch (c.wait)
            {
                case Coroutine.Wait.NextFrame:
                    return later;
                case Coroutine.Wait.Seconds:
                    return later && Time.time >= c.waitTime;
                case Coroutine.Wait.Operation:
                    return later && (c.waitOn is WWW www ? www.isDone : ((AsyncOperation)c.waitOn).isDone);
                case Coroutine.Wait.Routine:
                    return ((Coroutine)c.waitOn).done;
                default:
                    return false;
            }
        }

        /// <summary>Resumes the coroutines whose wait is over (after Update, or at the frame's end).</summary>
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if (!Object.Alive(c.owner))
                {
                    Finish(c);
                }
                else if (Ready(c, endOfFrame))
                {
                    Step(c);
                }
            }
        }
    }
}
