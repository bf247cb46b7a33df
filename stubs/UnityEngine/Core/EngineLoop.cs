// Stand-in for the engine's player loop: the scene registry, the lifecycle messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, called by reflection as the engine does),
// coroutines and their yield instructions, Invoke timers, the end-of-frame destroy queue and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>A frame's time: 1/30 s, or one over Application.targetFrameRate when the program sets one.</summary>
        public static float FrameStep => Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 30f;
        public static bool HasQuit { get; internal set; }
        public static event Action EndOfFrame;
        internal static bool s_InStep;

        public static void RunFrames(int n) { for (int i = 0; i < n && !HasQuit; i++) Step(); }

        public static void Step()
        {
            if (HasQuit) return;
            MainThreadContext.Install();
            s_InStep = true;
            try
            {
                // Start, before the first Update of each enabled behaviour (also those started by a Start)
                for (int pass = 0; pass < 8; pass++)
                {
                    var pending = World.live.Where(m => !m.m_Started && m.isActiveAndEnabled).ToList();
                    if (pending.Count == 0) break;
                    foreach (var m in pending)
                        if (!m.m_Started && m.isActiveAndEnabled) { m.m_Started = true; Lifecycle.Send(m, "Start"); }
                }
                foreach (var m in World.live.ToList()) if (m.m_Started && m.isActiveAndEnabled) Lifecycle.Send(m, "Update");
                MainThreadContext.s_Instance.Run();
                foreach (var op in World.operations.ToList()) if (op.m_Poll == null || op.m_Poll()) { World.operations.Remove(op); op.Complete(); }
                foreach (var c in World.coroutines.ToList()) if (c.Ready()) c.Advance();
                foreach (Animation a in World.SceneObjects(typeof(Animation)).ToList()) if (a.enabled) a.Tick(FrameStep * Time.timeScale);
                foreach (var inv in World.invokes.Where(i => i.due <= Time.time).ToList())
                {
                    if (inv.rate >= 0) inv.due += Math.Max(inv.rate, 1e-4f); else World.invokes.Remove(inv);
                    if (!inv.target.IsDead) Lifecycle.Send(inv.target, inv.method);
                }
                foreach (var m in World.live.ToList()) if (m.m_Started && m.isActiveAndEnabled) Lifecycle.Send(m, "LateUpdate");
                SceneManagement.SceneManager.ProcessLoads();
                var eof = World.endOfFrame.ToList();
                World.endOfFrame.Clear();
                foreach (var c in eof) if (!c.m_Done) c.Advance();
                EndOfFrame?.Invoke();
                var due = World.destroyQueue.Where(d => d.Value <= Time.time).ToList();
                foreach (var d in due) { World.destroyQueue.Remove(d); Object.DestroyImmediate(d.Key); }
                World.live.RemoveAll(m => m.m_Destroyed);
            }
            finally { s_InStep = false; }
            Time.frameCount++;
            Time.s_Unscaled += FrameStep;
            Time.s_Time += FrameStep * (double)Time.timeScale;
            if (HasQuit) World.TearDown();
        }

        // tests: destroy the scene (OnDisable/OnDestroy), drop prefabs and pending work, start again at time 0
        public static void Reset()
        {
            HasQuit = false;
            World.TearDown();
            foreach (var go in World.allObjects.ToList()) go.m_Destroyed = true;
            World.allObjects.Clear(); World.roots.Clear(); World.live.Clear(); World.coroutines.Clear();
            World.endOfFrame.Clear(); World.destroyQueue.Clear(); World.invokes.Clear(); World.operations.Clear();
            Resources.ClearCache();
            SceneManagement.SceneManager.ResetState();
            Application.ResetState();
            Time.s_Time = Time.s_Unscaled = 0; Time.frameCount = 0; Time.timeScale = 1;
            EndOfFrame = null;
        }
    }

    internal static class World
    {
        internal static readonly List<GameObject> allObjects = new List<GameObject>();    // scene objects and prefabs
        internal static readonly List<Transform> roots = new List<Transform>();           // scene roots in order
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();    // awoken behaviours
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Coroutine> endOfFrame = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

        internal class Invocation { internal MonoBehaviour target; internal string method; internal float due, rate; }

        // scene objects in hierarchy order (depth first from the roots)
        internal static IEnumerable<GameObject> SceneGameObjects()
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.gameObject); foreach (var c in t.m_Children) Walk(c); }
            foreach (var r in roots) Walk(r);
            return list;
        }

        // objects of the type on scene objects that are active in the hierarchy
        internal static IEnumerable<Object> SceneObjects(Type type)
        {
            foreach (var go in SceneGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.Comps(type)) yield return c;
            }
        }

        internal static void TearDown()
        {
            foreach (var r in roots.ToList()) Object.DestroyImmediate(r.gameObject);
        }
    }

    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            var key = (type, name);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_Methods[key] = m;
        }

        // Calls a message method if the behaviour's class has one; exceptions are logged, as the engine does.
        internal static void Send(MonoBehaviour mb, string message)
        {
            var m = Find(mb.GetType(), message);
            if (m == null) return;
            MainThreadContext.Install();
            try
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator e && !mb.IsDead && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                World.live.Add(mb);
                Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.IsDead && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Send(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.IsDead || !mb.gameObject.m_InScene || !mb.gameObject.activeInHierarchy) return;
            if (mb.m_Enabled) Awaken(mb); else Disable(mb);
        }

        // the object just became active in the hierarchy: its subtree's behaviours get Awake/OnEnable
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.IsDead && go.activeInHierarchy) Awaken(mb);
            foreach (var ch in go.transform.m_Children.ToArray())
                if (ch.gameObject.activeInHierarchy) Activate(ch.gameObject);
        }

        // the object just became inactive in the hierarchy: OnDisable, and its coroutines stop
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb) { Disable(mb); mb.StopAllCoroutines(); }
            foreach (var ch in go.transform.m_Children.ToArray())
                if (ch.gameObject.m_ActiveSelf) Deactivate(ch.gameObject);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            if (go.m_InScene && go.activeInHierarchy) Deactivate(go);
            void Kill(GameObject g)
            {
                foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) { mb.StopAllCoroutines(); Send(mb, "OnDestroy"); }
                foreach (var ch in g.transform.m_Children.ToArray()) Kill(ch.gameObject);
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
                World.allObjects.Remove(g);
            }
            Kill(go);
            go.transform.Detach();
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); return; }
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                mb.StopAllCoroutines();
                if (mb.m_Awoken) Send(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
            c.gameObject.m_Components.Remove(c);
        }
    }

    // The engine's main-thread SynchronizationContext: continuations of `await` in scripts are posted here and
    // run once a frame after Update, on the main thread.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal static readonly MainThreadContext s_Instance = new MainThreadContext();
        readonly Queue<KeyValuePair<SendOrPostCallback, object>> m_Queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        Thread m_Thread;

        internal static void Install()
        {
            if (Current == s_Instance) return;
            s_Instance.m_Thread = Thread.CurrentThread;
            SetSynchronizationContext(s_Instance);
        }
        public override void Post(SendOrPostCallback d, object state) { lock (m_Queue) m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == m_Thread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }
        public override SynchronizationContext CreateCopy() => this;
        internal void Run()
        {
            KeyValuePair<SendOrPostCallback, object>[] work;
            lock (m_Queue) { work = m_Queue.ToArray(); m_Queue.Clear(); }
            foreach (var w in work)
                try { w.Key(w.Value); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static double s_Time, s_Unscaled;
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_Unscaled;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => EngineLoop.FrameStep * timeScale;
        public static float unscaledDeltaTime => EngineLoop.FrameStep;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
    }

    // ---- coroutines ----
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
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1;
                return false;
            }
        }
    }

    // Base of the engine's asynchronous operations. A subclass passes a poll function that the frame loop
    // checks once a frame (after Update); when it returns true the operation completes on the main thread.
    // Without a poll function the owner calls Complete() itself.
    public class AsyncOperation : YieldInstruction
    {
        internal readonly Func<bool> m_Poll;
        Action<AsyncOperation> m_Completed;
        float m_Progress;

        public AsyncOperation() { }
        internal AsyncOperation(Func<bool> poll) { m_Poll = poll; World.operations.Add(this); }

        public bool isDone { get; private set; }
        public float progress { get => isDone ? 1f : m_Progress; internal set => m_Progress = value; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            try { m_Completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        int m_ResumeFrame;
        float m_ResumeTime = -1;
        object m_WaitOn;   // Coroutine, AsyncOperation, WaitForEndOfFrame or null
        readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; m_Stack.Push(routine); }

        internal bool Ready()
        {
            if (m_Done || m_WaitOn is Coroutine || m_WaitOn is WaitForEndOfFrame) return false;
            if (m_WaitOn is AsyncOperation op) return op.isDone;
            return Time.frameCount >= m_ResumeFrame && Time.time >= m_ResumeTime;
        }

        internal void Advance()
        {
            m_WaitOn = null;
            m_ResumeTime = -1;
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { Finish(); return; }
                var e = m_Stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (m_Done) return;
                if (!more) { m_Stack.Pop(); continue; }
                m_ResumeFrame = Time.frameCount + 1;
                switch (e.Current)
                {
                    case WaitForSeconds w: m_ResumeTime = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame eof: m_WaitOn = eof; World.endOfFrame.Add(this); return;
                    case Coroutine c:
                        if (c.m_Done) continue;
                        m_WaitOn = c; c.m_Waiters.Add(this); return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        m_WaitOn = op; return;
                    case IEnumerator nested: m_Stack.Push(nested); continue;
                    default: return;  // null or anything else: next frame
                }
            }
        }

        void Finish()
        {
            Stop();
            foreach (var w in m_Waiters) if (!w.m_Done && !w.m_Owner.IsDead) w.Advance();
        }

        internal void Stop()
        {
            m_Done = true;
            World.coroutines.Remove(this);
            m_Owner.m_Coroutines.Remove(this);
        }
    }
}
