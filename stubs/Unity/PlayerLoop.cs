// Stand-in for the Unity player's frame loop: keeps the live objects of each scene, runs the
// component lifecycle (Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnDisable/OnDestroy in
// DefaultExecutionOrder), coroutines, Invoke, deferred Destroy, and paces frames to real time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The start's handle on the stand-in player: scene table, boot and frames.</summary>
    public static class UnityPlayer
    {
        /// <summary>Adds a scene to the table; its build index is its place in the table.</summary>
        public static void RegisterScene(string name, params SceneRoot[] roots) => SceneManager.Register(name, roots);
        /// <summary>Called after each frame with nothing; a start may hook its own work here.</summary>
        public static event Action AfterFrame;
        public static bool QuitRequested => PlayerLoop.s_Quit;
        public static int TargetFrameRate = 60;

        public static void Boot(int buildIndex = 0) { SceneManager.LoadScene(buildIndex); Frame(); }
        public static void Frame()
        {
            PlayerLoop.Frame();
            AfterFrame?.Invoke();
        }
        /// <summary>Runs paced frames for the given real seconds (or until quit).</summary>
        public static void Run(float seconds) => RunUntil(() => false, seconds);
        /// <summary>Runs paced frames until the condition holds, the time is up, or the game quits. True when the condition held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            var sw = Stopwatch.StartNew();
            double frame = 1.0 / Math.Max(1, TargetFrameRate);
            long n = 0;
            while (!PlayerLoop.s_Quit)
            {
                if (condition()) return true;
                if (sw.Elapsed.TotalSeconds >= maxSeconds) return false;
                Frame();
                n++;
                double wait = n * frame - sw.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            return condition();
        }
        /// <summary>
        /// Kinds of object that never carry each other's behaviour (a character is never a plot):
        /// a placeholder holding the first answers a probe for the others with no, as the real
        /// prefab would, instead of growing a blank one. The start names them.
        /// </summary>
        public static void NeverTogether(Type holder, params Type[] others)
        {
            if (!GameObject.s_NeverTogether.TryGetValue(holder, out var set)) GameObject.s_NeverTogether[holder] = set = new HashSet<Type>();
            set.UnionWith(others);
        }
        /// <summary>Destroys every object and scene and clears the clock, the input and the scene table (for tests).</summary>
        public static void Reset() => PlayerLoop.Reset();
    }

    /// <summary>One root object of a scene in the start's scene table: its name and components.</summary>
    public sealed class SceneRoot
    {
        public readonly string Name;
        public readonly Type[] Components;
        public readonly SceneRoot[] Children;
        /// <summary>What the scene file would set on the object (position, tag, field values), run before it wakes.</summary>
        public Action<GameObject> Setup;
        /// <summary>
        /// A prefab that has only its listed components and its fields' objects: asked for another
        /// component it answers null, as a Unity prefab does, instead of a blank placeholder.
        /// </summary>
        public bool OnlyListed;
        public SceneRoot(string name, params Type[] components) { Name = name; Components = components; Children = new SceneRoot[0]; }
        public SceneRoot(string name, Type[] components, params SceneRoot[] children) { Name = name; Components = components; Children = children; }
    }

    internal static class PlayerLoop
    {
        internal static bool s_Quit;
        private static int s_Suspend;
        private static readonly List<GameObject> s_PendingRefresh = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static long s_Seq;
        private static readonly Dictionary<MonoBehaviour, long> s_Order = new Dictionary<MonoBehaviour, long>();
        private static readonly List<(Object obj, float time)> s_Destroys = new List<(Object, float)>();
        internal static readonly List<Action> s_UpdateHooks = new List<Action>();
        internal static readonly List<Action> s_LateUpdateHooks = new List<Action>();
        internal static readonly List<Action> s_FixedHooks = new List<Action>();
        internal static readonly List<Action> s_ResetHooks = new List<Action>();

        // ---------------- scenes and roots ----------------
        internal static void RegisterNewRoot(GameObject go)
        {
            go.m_SceneHandle = SceneManager.NewObjectScene();
            AddRoot(go);
            RefreshLive(go);
        }
        internal static void AddRoot(GameObject go) => SceneManager.Data(go.m_SceneHandle)?.roots.Add(go);
        internal static void RemoveRoot(GameObject go) => SceneManager.Data(go.m_SceneHandle)?.roots.Remove(go);
        internal static int RootIndex(GameObject go) => SceneManager.Data(go.m_SceneHandle)?.roots.IndexOf(go) ?? 0;
        internal static void SetRootIndex(GameObject go, int index)
        {
            var l = SceneManager.Data(go.m_SceneHandle)?.roots;
            if (l == null) return;
            l.Remove(go); l.Insert(Math.Max(0, Math.Min(index, l.Count)), go);
        }

        internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
        {
            foreach (var s in SceneManager.LoadedData().ToArray())
                foreach (var r in s.roots.ToArray())
                    foreach (var g in r.Walk(includeInactive)) yield return g;
        }
        internal static IEnumerable<GameObject> LiveGameObjects() => AllGameObjects(false);

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject)) return AllGameObjects(includeInactive).Cast<Object>().ToList();
            var list = new List<Object>();
            foreach (var g in AllGameObjects(includeInactive))
                foreach (var c in g.m_Components)
                    if (!Object.IsNull(c) && type.IsInstanceOfType(c)) list.Add(c);
            return list;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var s in SceneManager.LoadedData())
                    foreach (var r in s.roots)
                        if (r.name == parts[0] && r.activeInHierarchy)
                        {
                            var t = parts.Length > 1 ? r.transform.Find(parts[1]) : r.transform;
                            if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                        }
                return null;
            }
            return LiveGameObjects().FirstOrDefault(g => g.name == name);
        }

        // ---------------- activation ----------------
        internal static void Suspend() => s_Suspend++;
        internal static void Resume()
        {
            if (--s_Suspend > 0) return;
            var pending = s_PendingRefresh.ToList();
            s_PendingRefresh.Clear();
            var wake = new List<MonoBehaviour>();
            foreach (var g in pending) if (!g.m_Destroyed) Collect(g, wake, new List<MonoBehaviour>());
            foreach (var mb in wake.OrderBy(ExecOrder)) Wake(mb);
        }

        internal static void RefreshLive(GameObject go)
        {
            if (go.m_Destroyed) return;
            if (s_Suspend > 0) { if (!s_PendingRefresh.Contains(go)) s_PendingRefresh.Add(go); return; }
            var wake = new List<MonoBehaviour>();
            var sleep = new List<MonoBehaviour>();
            Collect(go, wake, sleep);
            foreach (var mb in sleep) Sleep(mb);
            foreach (var mb in wake) Wake(mb);
        }

        private static void Collect(GameObject go, List<MonoBehaviour> wake, List<MonoBehaviour> sleep)
        {
            var p = go.transform.m_Parent;
            bool parentLive = p == null ? go.m_SceneHandle != 0 : p.gameObject.m_Live;
            SetLive(go, parentLive && go.m_ActiveSelf, wake, sleep);
        }

        private static void SetLive(GameObject go, bool live, List<MonoBehaviour> wake, List<MonoBehaviour> sleep)
        {
            if (go.m_Destroyed) return;
            if (go.m_Live != live)
            {
                go.m_Live = live;
                foreach (var c in go.m_Components.OfType<MonoBehaviour>()) (live ? wake : sleep).Add(c);
            }
            foreach (var ch in go.transform.m_Children.ToArray())
                SetLive(ch.gameObject, live && ch.gameObject.m_ActiveSelf, wake, sleep);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            s_Behaviours.Add(mb);
            s_Order[mb] = ++s_Seq;
            if (s_Suspend > 0) { if (!s_PendingRefresh.Contains(c.gameObject)) s_PendingRefresh.Add(c.gameObject); return; }
            if (c.gameObject.m_Live) Wake(mb);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed || !mb.gameObject.m_Live) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled) { mb.m_OnEnableCalled = true; Call(mb, "OnEnable"); }
            else if (!mb.m_Enabled && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Call(mb, "OnDisable"); }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.gameObject.m_Live) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); }
            if (mb.m_Destroyed || !mb.gameObject.m_Live) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled) { mb.m_OnEnableCalled = true; Call(mb, "OnEnable"); }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Call(mb, "OnDisable"); }
            Coroutines.StopAll(mb);
        }

        internal static void NotifyParentChanged(Transform t)
        {
            foreach (var mb in t.gameObject.m_Components.OfType<MonoBehaviour>().ToArray())
                if (mb.m_Awoken) Call(mb, "OnTransformParentChanged");
        }

        // ---------------- destroy ----------------
        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add((obj, t <= 0 ? -1f : Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    var all = go.Walk(true).ToList();
                    var sleep = new List<MonoBehaviour>();
                    SetLive(go, false, new List<MonoBehaviour>(), sleep);
                    foreach (var mb in sleep) Sleep(mb);
                    foreach (var g in all)
                        foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToArray())
                            if (mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
                    if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
                    else RemoveRoot(go);
                    foreach (var g in all)
                    {
                        foreach (var c in g.m_Components) Forget(c);
                        g.m_Destroyed = true;
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        Sleep(m);
                        if (m.m_Awoken) Call(m, "OnDestroy");
                    }
                    c.gameObject?.m_Components.Remove(c);
                    Forget(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Remove(mb);
                s_Order.Remove(mb);
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
        }

        private static void ProcessDestroys()
        {
            if (s_Destroys.Count == 0) return;
            var due = s_Destroys.Where(d => d.time <= Time.time).ToList();
            s_Destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        // ---------------- the frame ----------------
        private static bool s_InFrame;
        internal static void Frame()
        {
            if (s_InFrame) return;
            s_InFrame = true;
            try
            {
                Time.BeginFrame();
                Input.BeginFrame();
                SceneManager.ProcessOperations();
                RunStarts();
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.BeginFixed();
                    RunPhase("FixedUpdate");
                    foreach (var h in s_FixedHooks.ToArray()) Safe(h);
                    Coroutines.Resume(Coroutines.Phase.Fixed);
                    Time.EndFixed();
                }
                RunPhase("Update");
                Invokes.Tick();
                Coroutines.Resume(Coroutines.Phase.Frame);
                foreach (var h in s_UpdateHooks.ToArray()) Safe(h);
                RunPhase("LateUpdate");
                foreach (var h in s_LateUpdateHooks.ToArray()) Safe(h);
                Coroutines.Resume(Coroutines.Phase.EndOfFrame);
                ProcessDestroys();
                Time.EndFrame();
            }
            finally { s_InFrame = false; }
        }

        private static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        private static int ExecOrder(MonoBehaviour mb)
            => mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
        private static IEnumerable<MonoBehaviour> Ordered(IEnumerable<MonoBehaviour> list)
            => list.OrderBy(ExecOrder).ThenBy(mb => s_Order.TryGetValue(mb, out var o) ? o : 0);

        private static void RunStarts()
        {
            // Start runs before a behaviour's first Update, and new behaviours started by another
            // Start get theirs in the same pass.
            for (int guard = 0; guard < 8; guard++)
            {
                var pending = Ordered(s_Behaviours.Where(mb => !mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled)).ToList();
                if (pending.Count == 0) return;
                foreach (var mb in pending)
                {
                    if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    var r = Call(mb, "Start");
                    if (r is IEnumerator e) mb.StartCoroutine(e);
                }
            }
        }

        private static void RunPhase(string method)
        {
            var list = Ordered(s_Behaviours.Where(mb => mb.m_Started && HasMethod(mb.GetType(), method))).ToList();
            foreach (var mb in list)
                if (!mb.m_Destroyed && mb.isActiveAndEnabled) Call(mb, method);
        }

        // ---------------- reflection ----------------
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (s_Methods.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            s_Methods[(t, name)] = m;
            return m;
        }
        private static bool HasMethod(Type t, string name) { var m = FindMethod(t, name); return m != null && m.GetParameters().Length == 0; }

        internal static object Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }
        internal static void CallByName(MonoBehaviour mb, string name, object arg)
        {
            var m = FindMethod(mb.GetType(), name);
            // A name the type does not declare is passed over with no message here, whereas Unity
            // logs an error when Invoke names a method it cannot find.
            if (m == null) return;
            try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Quit()
        {
            if (s_Quit) return;
            // Only OnApplicationQuit runs before the flag is set; no object is disabled or
            // destroyed, whereas Unity, on quitting, goes on to call OnDisable and OnDestroy on
            // live behaviours.
            foreach (var mb in s_Behaviours.ToArray()) if (mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnApplicationQuit");
            s_Quit = true;
        }

        internal static void Reset()
        {
            foreach (var s in SceneManager.LoadedData().ToArray())
                foreach (var r in s.roots.ToArray()) DestroyNow(r);
            s_Behaviours.Clear(); s_Order.Clear(); s_Destroys.Clear(); s_PendingRefresh.Clear();
            s_Suspend = 0; s_Quit = false;
            Coroutines.Clear(); Invokes.Clear();
            foreach (var h in s_ResetHooks.ToArray()) h();
            SceneManager.ResetAll();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Forget();
        }
    }

    // ---------------- coroutines ----------------
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_Until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
        public override void Reset() { m_Until = Time.realtimeSinceStartup + waitTime; }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Coroutines.Phase phase;
        internal int yieldFrame;
        internal float resumeAt;
        internal Func<bool> until;
    }

    internal static class Coroutines
    {
        internal enum Phase { Frame, Fixed, EndOfFrame }
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (Object.IsNull(owner) || !owner.gameObject.m_Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co) { if (co != null && co.owner == owner) Finish(co); }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Running.Where(c => c.owner == owner && c.root == routine).ToArray()) Finish(co);
        }
        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var co in s_Running.Where(c => c.owner == owner && c.methodName == methodName).ToArray()) Finish(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running.Where(c => c.owner == owner).ToArray()) Finish(co);
        }
        internal static void Clear() { s_Running.Clear(); }
        private static void Finish(Coroutine co) { co.done = true; s_Running.Remove(co); }

        internal static void Resume(Phase phase)
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.done || co.phase != phase) continue;
                if (phase != Phase.EndOfFrame && co.yieldFrame == Time.frameCount && phase == Phase.Frame) continue;
                if (co.until != null && !co.until()) continue;
                if (co.resumeAt > 0 && Time.time < co.resumeAt) continue;
                Advance(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                co.until = null; co.resumeAt = 0; co.phase = Phase.Frame; co.yieldFrame = Time.frameCount;
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: co.resumeAt = Time.time + w.m_Seconds; if (w.m_Seconds <= 0) co.resumeAt = 0; return;
                    case WaitForEndOfFrame _: co.phase = Phase.EndOfFrame; return;
                    case WaitForFixedUpdate _: co.phase = Phase.Fixed; return;
                    case Coroutine other: co.until = () => other.done; return;
                    case AsyncOperation op: co.until = () => op.isDone; return;
                    case CustomYieldInstruction cy: co.until = () => !cy.keepWaiting; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: return;
                }
            }
        }
    }

    internal static class Invokes
    {
        private class Entry { public MonoBehaviour mb; public string name; public float at; public float repeat; }
        private static readonly List<Entry> s_Entries = new List<Entry>();
        internal static void Add(MonoBehaviour mb, string name, float time, float repeat) => s_Entries.Add(new Entry { mb = mb, name = name, at = Time.time + time, repeat = repeat });
        internal static void Cancel(MonoBehaviour mb, string name) => s_Entries.RemoveAll(e => e.mb == (object)mb && (name == null || e.name == name));
        internal static void Clear() => s_Entries.Clear();
        internal static void Tick()
        {
            foreach (var e in s_Entries.Where(x => x.at <= Time.time).ToList())
            {
                if (!s_Entries.Contains(e)) continue;
                if (e.repeat > 0) e.at += e.repeat; else s_Entries.Remove(e);
                if (Object.IsNull(e.mb)) { s_Entries.Remove(e); continue; }
                if (e.mb.gameObject.activeInHierarchy) PlayerLoop.CallByName(e.mb, e.name, null);
            }
        }
    }
}
