// The stand-in's host loop. Unity itself drives Awake/OnEnable/Start/Update/LateUpdate and coroutines;
// here HostLoop does: AddComponent and SetActive call Activate (Awake, OnEnable, OnDisable as in Unity),
// and a host runs frames with HostLoop.Frame()/Frames()/RunFor(), which advance Time, call Start,
// FixedUpdate, Update and LateUpdate on active MonoBehaviours (found by reflection, any visibility),
// step coroutines and Invoke timers, and carry out delayed Destroy calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class HostLoop
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(Object obj, float at)> s_DelayedDestroy = new List<(Object, float)>();
        sealed class Timer { public MonoBehaviour target; public string method; public float at, repeat; }
        static readonly List<Timer> s_Timers = new List<Timer>();

        /// <summary>Seconds one Frame() advances when no step is given.</summary>
        public static float DefaultDeltaTime = 1f / 60f;
        /// <summary>True while Frame() runs (input pressed outside a frame counts for the next one).</summary>
        public static bool InFrame { get; private set; }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                         .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                    if (m != null) break;
                }
                s_Methods[(type, name)] = m;
                return m;
            }
        }
        internal static void CallIfPresent(object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            try { var r = m.Invoke(target, null); if (r is IEnumerator e && target is MonoBehaviour mb && name == "Start") mb.StartCoroutine(e); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        /// <summary>Brings the behaviours under <paramref name="go"/> in line with what is active:
        /// Awake once a GameObject is first active, then OnEnable/OnDisable as a behaviour turns on or off.</summary>
        public static void Activate(GameObject go)
        {
            if (go == null || go.__destroyed || go.transform == null) return;
            bool active = go.activeInHierarchy;
            if (active && !go.__awoken)
            {
                go.__awoken = true;
                foreach (var mb in go.__components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.__awoken && Object.IsAlive(mb)) { mb.__awoken = true; CallIfPresent(mb, "Awake"); }
            }
            if (active)
                foreach (var mb in go.__components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.__awoken && Object.IsAlive(mb)) { mb.__awoken = true; CallIfPresent(mb, "Awake"); }
            foreach (var b in go.__components.OfType<Behaviour>().ToArray())
            {
                if (!Object.IsAlive(b)) continue;
                bool want = active && b.enabled;
                if (want == b.__notifiedEnabled) continue;
                b.__notifiedEnabled = want;
                if (b is MonoBehaviour m)
                {
                    if (!want) { foreach (var c in m.__coroutines.ToArray()) { } }
                    CallIfPresent(m, want ? "OnEnable" : "OnDisable");
                }
            }
            if (!active)
                foreach (var mb in go.__components.OfType<MonoBehaviour>()) { foreach (var c in mb.__coroutines) c.Stop(); mb.__coroutines.Clear(); }
            foreach (var ch in go.transform.__children.ToArray()) Activate(ch.gameObject);
        }

        internal static void OnComponentDestroyed(Component c)
        {
            if (c is Behaviour b && b.__notifiedEnabled) { b.__notifiedEnabled = false; if (b is MonoBehaviour m0) CallIfPresent(m0, "OnDisable"); }
            if (c is MonoBehaviour m)
            {
                m.StopAllCoroutines();
                CancelInvoke(m, null);
                if (m.__awoken) CallIfPresent(m, "OnDestroy");
            }
        }

        internal static void ScheduleDestroy(Object o, float at) { lock (s_DelayedDestroy) s_DelayedDestroy.Add((o, at)); }
        internal static void ScheduleInvoke(MonoBehaviour mb, string method, float delay, float repeat) => s_Timers.Add(new Timer { target = mb, method = method, at = Time.time + delay, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method) => s_Timers.RemoveAll(t => t.target == (object)mb && (method == null || t.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => s_Timers.Any(t => t.target == (object)mb && (method == null || t.method == method));

        static MonoBehaviour[] LiveBehaviours()
        {
            Object[] all; lock (Object.s_Live) all = Object.s_Live.ToArray();
            return all.OfType<MonoBehaviour>().Where(m => m.isActiveAndEnabled).ToArray();
        }
        static MonoBehaviour[] AllWithCoroutines()
        {
            Object[] all; lock (Object.s_Live) all = Object.s_Live.ToArray();
            return all.OfType<MonoBehaviour>().Where(m => Object.IsAlive(m) && m.__coroutines.Count > 0).ToArray();
        }
        static void CallAll(string name)
        {
            foreach (var mb in LiveBehaviours()) if (mb.isActiveAndEnabled && FindMethod(mb.GetType(), name) != null) CallIfPresent(mb, name);
        }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds (DefaultDeltaTime when not given).</summary>
        public static void Frame(float deltaTime = -1f)
        {
            if (deltaTime < 0f) deltaTime = DefaultDeltaTime;
            bool outer = !InFrame; InFrame = true;
            try { RunFrame(deltaTime); } finally { if (outer) InFrame = false; }
        }
        static void RunFrame(float deltaTime)
        {
            // Objects a host constructed itself (e.g. `new Plugin()`) get their Awake/OnEnable here.
            GameObject[] gos; lock (Object.s_Live) gos = Object.s_Live.OfType<GameObject>().Where(g => g.transform != null && g.transform.parent == null).ToArray();
            foreach (var g in gos) Activate(g);

            float scaled = deltaTime * Time.timeScale;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = scaled;
            // smoothDeltaTime gets the raw scaled step of this frame, with none of the smoothing
            // across frames that Unity applies.
            Time.smoothDeltaTime = scaled;
            Time.time += scaled;
            Time.timeAsDouble = Time.time;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.realtimeSinceStartupAsDouble = Time.realtimeSinceStartup;
            Time.timeSinceLevelLoad += scaled;
            Time.frameCount++;
            Time.renderedFrameCount++;

            foreach (var mb in LiveBehaviours())
                if (!mb.__started && mb.isActiveAndEnabled) { mb.__started = true; CallIfPresent(mb, "Start"); }

            // Fixed steps that fit in this frame.
            Time.fixedTime += 0f;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                // Only inFixedTimeStep changes around a fixed step: Time.deltaTime keeps the
                // frame's scaled step inside FixedUpdate, whereas Unity returns fixedDeltaTime
                // there.
                Time.inFixedTimeStep = true;
                CallAll("FixedUpdate");
                StepCoroutines(Coroutine.Phase.FixedUpdate);
                Time.inFixedTimeStep = false;
            }

            CallAll("Update");
            RunTimers();
            StepCoroutines(Coroutine.Phase.Update);
            CallAll("LateUpdate");
            StepCoroutines(Coroutine.Phase.EndOfFrame);
            RunDelayedDestroys();
        }
        /// <summary>Runs <paramref name="count"/> frames.</summary>
        public static void Frames(int count, float deltaTime = -1f) { for (int i = 0; i < count; i++) Frame(deltaTime); }
        /// <summary>Runs frames until <paramref name="seconds"/> of game time have passed.</summary>
        public static void RunFor(float seconds, float deltaTime = -1f)
        {
            if (deltaTime <= 0f) deltaTime = DefaultDeltaTime;
            float end = Time.time + seconds;
            while (Time.time < end - 1e-6f) Frame(Math.Min(deltaTime, Math.Max(1e-4f, (end - Time.time) / Math.Max(Time.timeScale, 1e-6f))));
        }
        /// <summary>Runs frames until <paramref name="done"/> holds or <paramref name="maxFrames"/> pass; true if it held.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000, float deltaTime = -1f)
        {
            for (int i = 0; i < maxFrames; i++) { if (done()) return true; Frame(deltaTime); }
            return done();
        }

        static void RunTimers()
        {
            foreach (var t in s_Timers.ToArray())
            {
                if (!s_Timers.Contains(t)) continue;
                if (!Object.IsAlive(t.target)) { s_Timers.Remove(t); continue; }
                if (Time.time + 1e-6f < t.at) continue;
                if (t.repeat > 0f) t.at += t.repeat; else s_Timers.Remove(t);
                var m = FindMethod(t.target.GetType(), t.method);
                if (m != null) { try { m.Invoke(t.target, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); } }
            }
        }
        static void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (var mb in AllWithCoroutines())
                foreach (var co in mb.__coroutines.ToArray())
                {
                    if (co.Done) { mb.__coroutines.Remove(co); continue; }
                    if (co.ReadyIn(phase)) co.Step();
                    if (co.Done) mb.__coroutines.Remove(co);
                }
        }
        static void RunDelayedDestroys()
        {
            (Object, float)[] due;
            lock (s_DelayedDestroy) { due = s_DelayedDestroy.Where(d => d.at <= Time.time + 1e-6f).ToArray(); s_DelayedDestroy.RemoveAll(d => d.at <= Time.time + 1e-6f); }
            foreach (var (o, _) in due) Object.Destroy(o);
        }

        /// <summary>Destroys every object and resets the clock, for a fresh scene between jobs.</summary>
        public static void Reset()
        {
            GameObject[] gos; lock (Object.s_Live) gos = Object.s_Live.OfType<GameObject>().Where(g => g.transform != null && g.transform.parent == null).ToArray();
            foreach (var g in gos) Object.DestroyImmediate(g);
            lock (s_DelayedDestroy) s_DelayedDestroy.Clear();
            s_Timers.Clear();
            Time.ResetClock();
        }
    }

    public static class Time
    {
        /// <summary>
        /// Every clock here has a public setter, where Unity's Time.time, frameCount and the like
        /// are read-only; RunFrame advances them and ResetClock zeroes them.
        /// </summary>
        public static float time { get; set; }
        public static double timeAsDouble { get; set; }
        public static float deltaTime { get; set; } = 1f / 60f;
        public static float unscaledTime { get; set; }
        public static double unscaledTimeAsDouble => unscaledTime;
        public static float unscaledDeltaTime { get; set; } = 1f / 60f;
        public static float smoothDeltaTime { get; set; } = 1f / 60f;
        public static float fixedTime { get; set; }
        public static double fixedTimeAsDouble => fixedTime;
        /// <summary>
        /// Equals fixedTime and so follows timeScale, as fixedUnscaledDeltaTime follows
        /// fixedDeltaTime; in Unity both unscaled values keep real speed when timeScale changes.
        /// </summary>
        public static float fixedUnscaledTime => fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// Never read here: RunFrame neither caps deltaTime nor limits the fixed steps of one frame
        /// as Unity does with this value, so with fixedDeltaTime 0.02 one Frame(1f) runs about 50
        /// FixedUpdate passes.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; set; }
        public static int renderedFrameCount { get; set; }
        /// <summary>
        /// Advanced by each frame's unscaled step in RunFrame, not by the wall clock as in Unity,
        /// so WaitForSecondsRealtime waits on host frames.
        /// </summary>
        public static float realtimeSinceStartup { get; set; }
        public static double realtimeSinceStartupAsDouble { get; set; }
        public static float timeSinceLevelLoad { get; set; }
        public static double timeSinceLevelLoadAsDouble => timeSinceLevelLoad;
        public static bool inFixedTimeStep { get; set; }
        /// <summary>
        /// Stored only and read by nothing here, whereas in Unity a non-zero value makes time
        /// advance by a fixed step per frame.
        /// </summary>
        public static int captureFramerate { get; set; }
        internal static void ResetClock()
        {
            time = 0; timeAsDouble = 0; unscaledTime = 0; fixedTime = 0; frameCount = 0; renderedFrameCount = 0;
            realtimeSinceStartup = 0; realtimeSinceStartupAsDouble = 0; timeSinceLevelLoad = 0; timeScale = 1f;
            deltaTime = unscaledDeltaTime = smoothDeltaTime = 1f / 60f;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until; public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
        public override void Reset() { m_Until = Time.realtimeSinceStartup + waitTime; }
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> m_P; public WaitUntil(Func<bool> predicate) { m_P = predicate; } public override bool keepWaiting => !m_P(); }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> m_P; public WaitWhile(Func<bool> predicate) { m_P = predicate; } public override bool keepWaiting => m_P(); }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Starts true and only Complete touches it, so progress is only ever 0 or 1, where Unity
        /// reports a fraction while work goes on.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
#pragma warning disable CS0067
        public event Action<AsyncOperation> completed;
#pragma warning restore CS0067
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    /// <summary>A running coroutine: a stack of enumerators stepped by the host loop.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }
        internal readonly MonoBehaviour __owner;
        internal readonly IEnumerator __routine;
        internal string __methodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_WaitUntil;
        internal bool Done { get; private set; }
        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method) { __owner = owner; __routine = routine; __methodName = method; m_Stack.Push(routine); }
        internal void Stop() { Done = true; m_Stack.Clear(); }
        internal bool ReadyIn(Phase phase)
        {
            if (Done) return false;
            switch (m_Wait)
            {
                case null: return phase == Phase.Update;
                case WaitForSeconds _: return phase == Phase.Update && Time.time + 1e-6f >= m_WaitUntil;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case Coroutine c: return phase == Phase.Update && c.Done;
                case AsyncOperation a: return phase == Phase.Update && a.isDone;
                default: return phase == Phase.Update;
            }
        }
        internal void Step()
        {
            while (!Done)
            {
                if (m_Stack.Count == 0) { Done = true; return; }
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Done = true; return; }
                if (!more) { m_Stack.Pop(); if (m_Stack.Count == 0) { Done = true; return; } continue; }
                var y = top.Current;
                switch (y)
                {
                    case WaitForSeconds w: m_Wait = w; m_WaitUntil = Time.time + w.m_Seconds; return;
                    case Coroutine c: if (c.Done) continue; m_Wait = c; return;
                    case IEnumerator e: m_Stack.Push(e); continue; // nested routine (and CustomYieldInstruction)
                    default: m_Wait = y; return;
                }
            }
        }
    }
}
