// Stand-in for the Unity engine: the engine's inner loop. Keeps the live objects, calls the lifecycle
// methods by reflection (as Unity does, public or not), runs the frame (Start, FixedUpdate, Update,
// coroutines, Invokes, Start of behaviours made in the frame, LateUpdate, OnGUI, end of frame,
// destruction, scene loads) and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static int assetMode;
        internal static Scene activeScene;
        internal static bool inFrame;
        internal static bool endOfFrame;
        static int deferDepth;
        static int sceneHandle;
        static bool loadingScenes;
        static readonly List<(string name, bool additive)> pendingScenes = new List<(string, bool)>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<(Object obj, float time)> delayedDestroy = new List<(Object, float)>();
        static readonly List<(AsyncOperation op, int frame, Action done)> pendingOps = new List<(AsyncOperation, int, Action)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        sealed class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset)
            {
                objects.Add(go);
            }
        }

        internal static void Added(MonoBehaviour m)
        {
            if (m.owner.isAsset)
            {
                return;
            }
            behaviours.Add(m);
            if (deferDepth > 0)
            {
                m.pendingLoad = true;
                deferred.Add(m);
            }
            else
            {
                Sync(m);
            }
        }

        /// <summary>Holds Awake/OnEnable of new behaviours until EndDefer (scene build, Instantiate).</summary>
        internal static void BeginDefer() => deferDepth++;

        internal static void EndDefer()
        {
            if (--deferDepth > 0)
            {
                return;
            }
            MonoBehaviour[] list = deferred.ToArray();
            deferred.Clear();
            foreach (MonoBehaviour m in list)
            {
                m.pendingLoad = false;
            }
            foreach (MonoBehaviour m in list)
            {
                Sync(m);
            }
        }

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable calls in line with its state.</summary>
        internal static void Sync(MonoBehaviour m)
        {
            if (m.destroyed || m.dying || m.pendingLoad || m.owner == null || m.owner.isAsset)
            {
                return;
            }
            bool active = m.owner.activeInHierarchy;
            if (active && !m.awoken)
            {
                m.awoken = true;
                CallLifecycle(m, "Awake");
                if (m.destroyed || m.dying)
                {
                    return;
                }
                active = m.owner.activeInHierarchy;
            }
            bool want = active && m.selfEnabled;
            if (want && !m.onEnableCalled)
            {
                m.onEnableCalled = true;
                CallLifecycle(m, "OnEnable");
            }
            else if (!want && m.onEnableCalled)
            {
                m.onEnableCalled = false;
                CallLifecycle(m, "OnDisable");
            }
            if (!active)
            {
                Coroutines.Stop(m, c => true);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (go.isAsset)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour m)
                {
                    Sync(m);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        static MethodInfo Find(Type type, string name, Func<MethodInfo, bool> match)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && match(mi))
                    {
                        found = mi;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            methods[(type, name)] = found;
            return found;
        }

        static object Invoke(MethodInfo mi, object target, object[] args)
        {
            try
            {
                return mi.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static object CallLifecycle(MonoBehaviour m, string name)
        {
            MethodInfo mi = Find(m.GetType(), name, x => x.GetParameters().Length == 0);
            return mi == null ? null : Invoke(mi, m, null);
        }

        /// <summary>Calls a method by name with no argument or with value (Invoke, SendMessage).</summary>
        internal static bool CallByName(MonoBehaviour m, string name, object value)
        {
            MethodInfo mi = FindByName(m.GetType(), name, value);
            if (mi == null)
            {
                return false;
            }
            Invoke(mi, m, mi.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }

        internal static object Call(MonoBehaviour m, string name, object value)
        {
            MethodInfo mi = FindByName(m.GetType(), name, value);
            if (mi == null)
            {
                Debug.LogError("Method " + name + " not found on " + m.GetType().Name);
                return null;
            }
            return Invoke(mi, m, mi.GetParameters().Length == 0 ? null : new[] { value });
        }

        static MethodInfo FindByName(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                MethodInfo fallback = null;
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        if (value != null)
                        {
                            return mi;
                        }
                        fallback ??= mi;
                    }
                    else if (ps.Length == 0)
                    {
                        if (value == null)
                        {
                            return mi;
                        }
                        fallback ??= mi;
                    }
                }
                if (fallback != null)
                {
                    return fallback;
                }
            }
            return null;
        }

        internal static void AddInvoke(MonoBehaviour m, string name, float time) =>
            invokes.Add(new Invocation { target = m, method = name, time = Time.time + time });

        /// <summary>Completes an asynchronous operation on a later frame.</summary>
        internal static void CompleteLater(AsyncOperation op, Action done) => pendingOps.Add((op, Time.frameCount, done));

        internal static void Destroy(Object obj, float t)
        {
            if ((object)obj == null)
            {
                return;
            }
            if (t > 0f)
            {
                delayedDestroy.Add((obj, Time.time + t));
            }
            else
            {
                toDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<MonoBehaviour> scripts = new List<MonoBehaviour>();
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree, scripts);
                foreach (MonoBehaviour m in scripts)
                {
                    m.dying = true;
                }
                foreach (MonoBehaviour m in scripts)
                {
                    Retire(m);
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }
                go.transform.Detach();
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour m)
                {
                    m.dying = true;
                    Retire(m);
                }
                c.destroyed = true;
                c.owner?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> tree, List<MonoBehaviour> scripts)
        {
            tree.Add(go);
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour m && !m.destroyed)
                {
                    scripts.Add(m);
                }
            }
            foreach (Transform child in go.transform.children)
            {
                CollectTree(child.gameObject, tree, scripts);
            }
        }

        static void Retire(MonoBehaviour m)
        {
            Coroutines.Stop(m, c => true);
            invokes.RemoveAll(i => i.target == (object)m);
            if (m.onEnableCalled)
            {
                m.onEnableCalled = false;
                CallLifecycle(m, "OnDisable");
            }
            if (m.awoken)
            {
                CallLifecycle(m, "OnDestroy");
            }
            Coroutines.Stop(m, c => true);
            invokes.RemoveAll(i => i.target == (object)m);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.ownScene = Scene.dontDestroyOnLoad;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            bool wantsObject = type.IsAssignableFrom(typeof(GameObject));
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (wantsObject)
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>Queues a scene load: done at the frame's end, or at once when no frame or load runs.</summary>
        internal static void LoadScene(string name, bool additive)
        {
            pendingScenes.Add((name, additive));
            if (!inFrame && !loadingScenes)
            {
                LoadPendingScenes();
            }
        }

        static void LoadPendingScenes()
        {
            loadingScenes = true;
            try
            {
                while (pendingScenes.Count > 0)
                {
                    var next = pendingScenes[0];
                    pendingScenes.RemoveAt(0);
                    LoadSceneNow(next.name, next.additive);
                }
            }
            finally
            {
                loadingScenes = false;
            }
        }

        /// <summary>Loads the scene on a later frame; null (and an error) when no such scene is registered.</summary>
        internal static AsyncOperation LoadSceneAsync(string name, bool additive)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            pendingOps.Add((op, Time.frameCount, () => LoadSceneNow(name, additive)));
            return op;
        }

        static void LoadSceneNow(string name, bool additive)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && go.transform.parent == null && go.ownScene.handle != Scene.dontDestroyOnLoad.handle)
                    {
                        DestroyNow(go);
                    }
                }
            }
            Scene previous = activeScene;
            activeScene = new Scene(name, ++sceneHandle);
            BeginDefer();
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                if (additive)
                {
                    activeScene = previous;
                }
                EndDefer();
            }
        }

        internal static void Frame()
        {
            if (inFrame)
            {
                throw new InvalidOperationException("Frame() called inside a frame");
            }
            inFrame = true;
            endOfFrame = false;
            try
            {
                Time.Advance(EngineHost.FrameTime);
                foreach (var p in pendingOps.ToArray())
                {
                    if (p.frame >= Time.frameCount)
                    {
                        continue;
                    }
                    if (!p.op.allowSceneActivation)
                    {
                        p.op.progress = 0.9f;
                        continue;
                    }
                    pendingOps.Remove(p);
                    try
                    {
                        p.done?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    p.op.Complete();
                }
                MonoBehaviour[] snapshot = behaviours.ToArray();
                StartNew(snapshot);
                // FixedUpdate runs exactly once per frame, before Update, unlike Unity, which runs
                // it zero or more times per frame to keep a fixed timestep.
                Each(snapshot, "FixedUpdate");
                // The 2D step takes the whole frame's deltaTime once per frame, rather than
                // Unity's fixed timestep.
                Physics2D.Simulate(Time.deltaTime);
                Each(snapshot, "Update");
                Coroutines.Resume(false);
                foreach (Invocation i in invokes.ToArray())
                {
                    if (i.time > Time.time || !invokes.Contains(i))
                    {
                        continue;
                    }
                    invokes.Remove(i);
                    if (Object.Alive(i.target))
                    {
                        CallByName(i.target, i.method, null);
                    }
                }
                // Behaviours made during this frame start before LateUpdate, and get it.
                snapshot = behaviours.ToArray();
                StartNew(snapshot);
                Each(snapshot, "LateUpdate");
                // OnGUI is called once per frame, unlike Unity, which calls it once per GUI event,
                // layout and repaint included.
                Each(snapshot, "OnGUI");
                GUI.EndFrame();
                endOfFrame = true;
                Coroutines.Resume(true);
                foreach (var d in delayedDestroy.ToArray())
                {
                    if (d.time <= Time.time)
                    {
                        delayedDestroy.Remove(d);
                        toDestroy.Add(d.obj);
                    }
                }
                while (toDestroy.Count > 0)
                {
                    Object[] batch = toDestroy.ToArray();
                    toDestroy.Clear();
                    foreach (Object o in batch)
                    {
                        DestroyNow(o);
                    }
                }
                LoadPendingScenes();
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(m => m.destroyed);
            }
            finally
            {
                inFrame = false;
                endOfFrame = false;
            }
        }

        static void StartNew(MonoBehaviour[] snapshot)
        {
            foreach (MonoBehaviour m in snapshot)
            {
                if (!m.started && m.onEnableCalled && !m.destroyed && !m.dying)
                {
                    m.started = true;
                    if (CallLifecycle(m, "Start") is IEnumerator routine)
                    {
                        Coroutines.Start(m, routine, null);
                    }
                }
            }
        }

        static void Each(MonoBehaviour[] snapshot, string name)
        {
            foreach (MonoBehaviour m in snapshot)
            {
                if (m.started && m.onEnableCalled && !m.destroyed && !m.dying)
                {
                    MethodInfo mi = Find(m.GetType(), name, x => x.GetParameters().Length == 0);
                    if (mi != null)
                    {
                        Invoke(mi, m, null);
                    }
                }
            }
        }

        internal static void Quit()
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (!m.destroyed && m.awoken)
                {
                    CallLifecycle(m, "OnApplicationQuit");
                }
            }
        }

        internal static void Pause(bool paused)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (!m.destroyed && m.awoken)
                {
                    CallByName(m, "OnApplicationPause", paused);
                }
            }
        }

        internal static void Reset()
        {
            inFrame = false;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            deferred.Clear();
            deferDepth = 0;
            assetMode = 0;
            toDestroy.Clear();
            delayedDestroy.Clear();
            pendingOps.Clear();
            invokes.Clear();
            pendingScenes.Clear();
            loadingScenes = false;
            Coroutines.Clear();
            activeScene = default;
            Time.Reset();
        }
    }
}
