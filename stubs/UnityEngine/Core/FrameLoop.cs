// Stand-in for Unity's player loop: EngineHost (the host's and the tests' handle: Reset, RunFrame, RunFrames,
// RunUntil), the object registry and messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// end-of-frame destroys, and the coroutine scheduler with its yield instructions.
// The host's API: EngineHost.Reset/RunFrame/RunFrames/RunUntil, CreateSceneObject(FromPrefab), ErrorLog;
// SceneManager.SceneBuilders (what a scene holds); Input.SetMouse; Application.quitRequested.
// One frame: pending scene loads/async operations -> Start (objects not started yet) -> trigger stays -> Update ->
// coroutines -> animators (and OnAnimatorMove) -> LateUpdate -> WaitForEndOfFrame coroutines -> destroys due ->
// Time advances by 1/60 (scaled).
// An exception thrown by a message or coroutine is logged (Debug.LogException) and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Every error, assertion and exception logged since Reset (tests may check it is empty).</summary>
        public static readonly List<string> ErrorLog = new List<string>();

        /// <summary>Forgets all objects, scenes, coroutines, time, input and prefs, and sets the paths. A first empty
        /// scene named "Main" is loaded and active (the player's boot scene); the host creates its root there.</summary>
        public static void Reset(string dataPath, string persistentDataPath)
        {
            Application._dataPath = Path.GetFullPath(dataPath);
            Application._persistentDataPath = Path.GetFullPath(persistentDataPath);
            Application.quitRequested = false;
            Directory.CreateDirectory(Application._persistentDataPath);
            ErrorLog.Clear();
            Engine.Reset();
            Coroutines.Reset();
            Time.Reset();
            Input.Reset();
            Prefab.Reset();
            AssetBundle.Reset();
            SceneManager.Reset();
        }

        /// <summary>The player quits: every live behaviour gets OnApplicationQuit (as Unity sends it), then quitRequested is set.</summary>
        public static void Quit()
        {
            foreach (GameObject g in Engine.LiveObjects())
                foreach (Component c in g._components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed) Engine.CallMessage(mb, "OnApplicationQuit");
            Application.quitRequested = true;
        }

        public static void RunFrame() { Engine.RunFrame(); }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.RunFrame(); }
        /// <summary>Runs frames until cond holds (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Engine.RunFrame();
            }
            return cond();
        }

        /// <summary>Builds a scene object as a scene file would hold it: a new root in the scene being built (or the
        /// active one) carrying the components, its empty serialized fields auto-filled (see Prefab), then woken.</summary>
        public static GameObject CreateSceneObject(string name, params Type[] components)
        {
            GameObject go;
            Engine.BuildingTemplate++;
            try
            {
                go = new GameObject(name);
                foreach (Type t in components) go.AddComponent(t);
                Prefab.AutoFill(go);
            }
            finally { Engine.BuildingTemplate--; }
            Engine.MakeLive(go, SceneManager.SceneForNewObjects);
            return go;
        }

        /// <summary>Builds a scene object from a stand-in prefab file (its name without the extension), then wakes it.</summary>
        public static GameObject CreateSceneObjectFromPrefab(string prefabPath)
        {
            GameObject go = Prefab.Build(prefabPath, false);
            Engine.MakeLive(go, SceneManager.SceneForNewObjects);
            return go;
        }
    }

    internal static class Engine
    {
        internal static int BuildingTemplate;
        internal static int Frame;
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<(Object obj, float due)> _pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<AsyncOperation> PendingOps = new List<AsyncOperation>();

        internal static void Reset()
        {
            foreach (GameObject g in _objects) { g._destroyed = true; foreach (Component c in g._components) c._destroyed = true; }
            _objects.Clear();
            _pendingDestroy.Clear();
            PendingOps.Clear();
            BuildingTemplate = 0;
            Frame = 0;
        }

        internal static void Register(GameObject go) { if (!go._isTemplate) _objects.Add(go); }

        internal static GameObject[] LiveObjects() { return _objects.Where(g => !g._destroyed).ToArray(); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject g in LiveObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (Component c in g.LiveComponents.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Turns a template tree (built as a prefab or a copy of one) into live scene objects, then wakes it.</summary>
        internal static void MakeLive(GameObject root, SceneData scene)
        {
            foreach (GameObject g in Tree(root))
                if (g._isTemplate) { g._isTemplate = false; _objects.Add(g); }
            if (root._transform.parent == null) root._sceneData = scene;
            if (root.IsLive) ActivateTree(root);
        }

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform c in root._transform._children.ToArray())
                foreach (GameObject g in Tree(c.gameObject)) yield return g;
        }

        // ---- messages ----
        /// <summary>The parameterless method of that name, private ones of base classes too (the most derived wins).</summary>
        static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (_methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            _methods[key] = m;
            return m;
        }

        /// <summary>Calls the message if the object has it; a Start that returns an IEnumerator runs as a coroutine.</summary>
        internal static void CallMessage(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, null);
                if (r is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.IsLive)
                    Coroutines.Start(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb._awoken) return;
            mb._awoken = true;
            CallMessage(mb, "Awake");
        }
        static void Enable(MonoBehaviour mb)
        {
            if (mb._onEnableCalled || !mb._enabled) return;
            mb._onEnableCalled = true;
            CallMessage(mb, "OnEnable");
        }
        static void Disable(MonoBehaviour mb)
        {
            if (!mb._onEnableCalled) return;
            mb._onEnableCalled = false;
            CallMessage(mb, "OnDisable");
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c._gameObject.IsLive)
            {
                Awake(mb);
                if (!mb._destroyed && mb._gameObject.IsLive) Enable(mb);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b._gameObject == null || !b._gameObject.IsLive || !mb._awoken) return;
            if (mb._enabled) Enable(mb); else Disable(mb);
        }

        /// <summary>The object just became active in the hierarchy: Awake (first time) and OnEnable down its tree.</summary>
        internal static void ActivateTree(GameObject go)
        {
            if (!go.IsLive) return;
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                if (!go.IsLive) return;
                Awake(mb);
                if (!mb._destroyed && go.IsLive) Enable(mb);
            }
            foreach (Transform child in go._transform._children.ToArray())
                if (!child._destroyed && child.gameObject._activeSelf) ActivateTree(child.gameObject);
        }

        /// <summary>The object just stopped being active in the hierarchy: OnDisable down its tree; its coroutines end.</summary>
        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
                else if (c is Animator animator) animator.DropBehaviours();
            foreach (Transform child in go._transform._children.ToArray())
                if (!child._destroyed && child.gameObject._activeSelf) DeactivateTree(child.gameObject);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is GameObject g && g._isTemplate || obj is Component c && c._gameObject != null && c._gameObject._isTemplate)
            {
                DestroyNow(obj);
                return;
            }
            _pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                if (go.IsLive) DeactivateTree(go);
                foreach (GameObject g in Tree(go).Reverse().ToArray())
                {
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) CallMessage(mb, "OnDestroy");
                    foreach (Component c in g._components) { c._destroyed = true; if (c is MonoBehaviour mb) Coroutines.StopAll(mb); }
                    g._destroyed = true;   // dropped from _objects at the end of the frame
                }
                Transform p = go._transform._parent;
                if (p != null) p._children.Remove(go._transform);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (comp._gameObject.IsLive) Disable(mb);
                    if (mb._awoken) CallMessage(mb, "OnDestroy");
                    Coroutines.StopAll(mb);
                }
                comp._destroyed = true;
                comp._gameObject._components.Remove(comp);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        // ---- the frame ----
        internal static void RunFrame()
        {
            Frame++;
            // scene loads and async operations that came due
            foreach (AsyncOperation op in PendingOps.ToArray())
                if (op._dueFrame <= Frame)
                {
                    PendingOps.Remove(op);
                    op.Complete();
                }

            // Start, for behaviours that are enabled and live and have not started (objects made by a Start too)
            for (int pass = 0; pass < 100; pass++)
            {
                var toStart = Behaviours().Where(mb => !mb._started && mb._enabled).ToArray();
                if (toStart.Length == 0) break;
                foreach (MonoBehaviour mb in toStart)
                {
                    if (mb._started || mb._destroyed || !mb._enabled || !mb._gameObject.IsLive) continue;
                    mb._started = true;
                    CallMessage(mb, "Start");
                }
            }

            SendTriggerStay();

            foreach (MonoBehaviour mb in Behaviours().ToArray())
                if (mb._started && mb._enabled && !mb._destroyed && mb._gameObject.IsLive) CallMessage(mb, "Update");

            Coroutines.RunPhase(false);

            foreach (Animator a in LiveObjects().Where(g => g.IsLive).SelectMany(g => g._components.OfType<Animator>()).ToArray())
                if (!a._destroyed && a._gameObject.IsLive && a.enabled)
                {
                    a.Tick();
                    // the animator's root motion goes to the scripts beside it that take it (OnAnimatorMove)
                    foreach (MonoBehaviour mb in a._gameObject._components.OfType<MonoBehaviour>().ToArray())
                        if (mb._started && mb._enabled && !mb._destroyed) CallMessage(mb, "OnAnimatorMove");
                }

            foreach (MonoBehaviour mb in Behaviours().ToArray())
                if (mb._started && mb._enabled && !mb._destroyed && mb._gameObject.IsLive) CallMessage(mb, "LateUpdate");

            Coroutines.RunPhase(true);

            foreach (var d in _pendingDestroy.ToArray())
                if (d.due <= Time.time)
                {
                    _pendingDestroy.Remove(d);
                    DestroyNow(d.obj);
                }

            _objects.RemoveAll(g => g._destroyed);
            Time.Advance();
            Input.EndFrame();
        }

        // physics, once a frame before Update: a trigger collider whose box overlaps another collider's (one of the two
        // objects with a Rigidbody) sends OnTriggerStay(the other collider) to the scripts of both objects
        static void SendTriggerStay()
        {
            Collider[] colliders = LiveObjects().Where(g => g.IsLive).SelectMany(g => g._components.OfType<Collider>())
                .Where(c => !c._destroyed && c.enabled).ToArray();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (a._gameObject == b._gameObject || !(a.isTrigger || b.isTrigger)) continue;
                    if (a._gameObject.GetComponent<Rigidbody>() == null && b._gameObject.GetComponent<Rigidbody>() == null) continue;
                    Bounds ba = a.bounds, bb = b.bounds;
                    if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y
                        || ba.min.z > bb.max.z || bb.min.z > ba.max.z) continue;
                    SendTrigger(a._gameObject, b);
                    SendTrigger(b._gameObject, a);
                }
        }
        static void SendTrigger(GameObject go, Collider other)
        {
            foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
            {
                if (!mb._started || !mb._enabled || mb._destroyed) continue;
                MethodInfo m = mb.GetType().GetMethod("OnTriggerStay", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Collider) }, null);
                if (m == null) continue;
                try { m.Invoke(mb, new object[] { other }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (GameObject g in LiveObjects())
            {
                if (!g.IsLive) continue;
                foreach (Component c in g._components)
                    if (c is MonoBehaviour mb && !mb._destroyed) yield return mb;
            }
        }
    }

    // ---------------- coroutines ----------------

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal object _waitOn;      // what the top enumerator yielded
        internal int _yieldFrame;
        internal float _resumeAt;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int _dueFrame;
        internal Action _work;
        bool _isDone;

        public bool isDone { get { return _isDone; } }
        public float progress { get { return _isDone ? 1f : 0.9f; } }

        /// <summary>An operation whose work runs at the start of a following frame (delayFrames later).</summary>
        internal static AsyncOperation Schedule(Action work, int delayFrames = 1)
        {
            var op = new AsyncOperation { _work = work, _dueFrame = Engine.Frame + delayFrames };
            Engine.PendingOps.Add(op);
            return op;
        }
        internal void Complete()
        {
            try { _work?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            _isDone = true;
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static void Reset() { _running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { _owner = owner };
            co._stack.Push(routine);
            _running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && co._owner == owner) Kill(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in _running.ToArray())
                if (ReferenceEquals(co._owner, owner)) Kill(co);
        }
        static void Kill(Coroutine co) { co._done = true; _running.Remove(co); }

        /// <summary>Runs the coroutine until it yields something to wait on, or ends.</summary>
        static void Step(Coroutine co)
        {
            while (!co._done)
            {
                IEnumerator top = co._stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Kill(co);
                    return;
                }
                if (co._done) return;   // stopped from inside
                if (!moved)
                {
                    co._stack.Pop();
                    if (co._stack.Count == 0) { Kill(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co._stack.Push(nested); continue; }
                if (y is Coroutine other && other._done) continue;
                co._waitOn = y;
                co._yieldFrame = Engine.Frame;
                if (y is WaitForSeconds w) co._resumeAt = Time.time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co._waitOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is Coroutine other) return other._done;
            if (Engine.Frame <= co._yieldFrame) return false;
            if (w is WaitForSeconds) return Time.time >= co._resumeAt;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        internal static void RunPhase(bool endOfFrame)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._done) continue;
                MonoBehaviour owner = co._owner;
                if (owner == null || owner._gameObject == null || !owner._gameObject.IsLive) { Kill(co); continue; }
                if (!Ready(co, endOfFrame)) continue;
                Step(co);
            }
        }
    }
}
