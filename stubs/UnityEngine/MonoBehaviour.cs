// Stand-in for the Unity engine: MonoBehaviour, the base of every script. Its lifecycle methods (Awake,
// OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, public or not) are found by
// reflection and called by the frame loop; coroutines and Invoke run on the same loop.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool onEnableCalled;
        internal bool started;
        internal bool pendingLoad;
        internal bool dying;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object routine = Runtime.Call(this, methodName, value);
            return routine is IEnumerator e ? Coroutines.Start(this, e, methodName) : null;
        }

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.root == routine);

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);

        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

        /// <summary>Calls the named method after time seconds of game time.</summary>
        public void Invoke(string methodName, float time) => Runtime.AddInvoke(this, methodName, time);
    }
}
