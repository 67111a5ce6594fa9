// Stand-in for the Unity engine's player loop: script messages, coroutines, Invoke, deferred Destroy and the
// main-thread synchronization context. The host and the tests drive it with Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class Pending { public Object target; public float at; }
        sealed class Invocation { public MonoBehaviour owner; public string method; public float at; public float repeat; }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<Pending> destroys = new List<Pending>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly MainThreadContext context = new MainThreadContext();
        static int deferDepth;
        internal static int buildingAsset;
        internal static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        internal static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        /// <summary>Runs one frame: Start, Update, coroutines and posted continuations, Invoke, LateUpdate, end of frame, Destroy.</summary>
        public static void Frame()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            Time.BeginFrame();
            SceneManager.ProcessPendingLoads();
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.started && Runs(mb)) { mb.started = true; Call(mb, "Start"); }
            // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times per
            // frame on a fixed timestep.
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && Runs(mb)) Call(mb, "FixedUpdate");
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && Runs(mb)) Call(mb, "Update");
            context.RunPosted();
            StepCoroutines(false);
            RunInvokes();
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && Runs(mb)) Call(mb, "LateUpdate");
            StepCoroutines(true);
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Runs frames until the condition holds or the timeout (in real seconds) passes; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Runs frames for the given real time.</summary>
        public static void RunFor(float seconds) { DateTime end = DateTime.UtcNow.AddSeconds(seconds); RunUntil(() => DateTime.UtcNow > end, seconds + 1f); }

        /// <summary>Sends OnApplicationQuit and destroys every object, as when the player stops.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours()) if (mb.awoken) Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            Reset();
        }

        /// <summary>Destroys every scene object and forgets every coroutine, invoke and pending destroy.</summary>
        public static void Reset()
        {
            foreach (GameObject go in SceneManager.AllRoots()) go.DestroyNow();
            coroutines.Clear(); invocations.Clear(); destroys.Clear(); deferred.Clear();
            deferDepth = 0;
            SceneManager.ResetScenes();
            Resources.Unload();
            context.Clear();
            Input.Reset();
        }

        /// <summary>Starts the player as the engine does: BeforeSceneLoad methods, the first scene (its objects awake),
        /// AfterSceneLoad methods; Start and the first Update come with the first Frame().</summary>
        public static void StartPlayer(string firstScene, params Assembly[] assemblies)
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            Application.quitRequested = false;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            RunInitializeOnLoadMethods(RuntimeInitializeLoadType.BeforeSceneLoad, assemblies);
            SceneManager.LoadScene(firstScene);
            SceneManager.ProcessPendingLoads();
            RunInitializeOnLoadMethods(RuntimeInitializeLoadType.AfterSceneLoad, assemblies);
        }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of the given load type found in the assemblies.</summary>
        public static void RunInitializeOnLoadMethods(RuntimeInitializeLoadType loadType, params Assembly[] assemblies)
        {
            foreach (Assembly asm in assemblies)
                foreach (Type t in asm.GetTypes())
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr == null || attr.loadType != loadType || m.ContainsGenericParameters) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    }
        }

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneManager.AllObjects())
                foreach (Component c in go.ComponentsSnapshot())
                    if (c is MonoBehaviour mb && mb.awoken) list.Add(mb);
            return list;
        }

        /// <summary>Runs the action on the main thread during the next frame.</summary>
        internal static void Post(Action action) => context.Post(_ => action(), null);

        internal static IEnumerable<GameObject> SceneObjects() => SceneManager.AllObjects();

        // ---- awakening ----
        /// <summary>While the returned scope is open, new or activated behaviours wait; closing it wakes them in order.</summary>
        public static IDisposable DeferAwake() { deferDepth++; return new Scope(); }

        sealed class Scope : IDisposable
        {
            bool done;
            public void Dispose()
            {
                if (done) return;
                done = true;
                if (--deferDepth > 0) return;
                List<MonoBehaviour> list = deferred.ToList();
                deferred.Clear();
                foreach (MonoBehaviour mb in list)
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy) Awaken(mb);
            }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (deferDepth > 0) { if (!deferred.Contains(mb)) deferred.Add(mb); return; }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.ComponentsInChildren(typeof(MonoBehaviour), false).ToList())
                Awaken(c);
        }

        internal static void Deactivate(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all)
                foreach (Component c in g.ComponentsSnapshot())
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        StopCoroutines(mb);
                        if (mb.enabled) Call(mb, "OnDisable");
                    }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            if (!go.activeSelf && into.Count > 0) return;
            into.Add(go);
            foreach (Transform child in go.transform.ChildrenSnapshot()) Collect(child.gameObject, into);
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                        .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                    if (found != null) break;
                }
                methods[(type, name)] = found;
                return found;
            }
        }

        static void Call(MonoBehaviour mb, string name) => Message(mb, name, null);

        internal static bool Message(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object result = m.Invoke(mb, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
                if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, mb); }
            return true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) { if (co.owner == owner) Finish(co); }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToList()) if (co.owner == owner && co.root == routine) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines.ToList()) if (co.owner == owner && co.methodName == methodName) Finish(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.ToList()) if (co.owner == owner) Finish(co);
            // This also cancels the owner's Invoke calls, so StopAllCoroutines drops them too; in
            // Unity StopAllCoroutines leaves Invoke running.
            invocations.RemoveAll(i => i.owner == owner);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            co.stack.Clear();
            coroutines.Remove(co);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done || co.startFrame == Time.frameCount && !endOfFrame) continue;
                if (co.owner.destroyed) { Finish(co); continue; }
                if (Ready(co.waiting, endOfFrame)) Advance(co);
            }
        }

        static bool Ready(object waiting, bool endOfFrame)
        {
            switch (waiting)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds w: return !endOfFrame && Time.time >= w.until;
                case Coroutine c: return c.done;
                case CustomYieldInstruction cy: return !endOfFrame && !cy.keepWaiting;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                // WaitForFixedUpdate lands here and resumes in the next frame's step after Update;
                // Unity resumes it right after FixedUpdate.
                default: return !endOfFrame;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                if (current is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waiting = current;
                co.startFrame = Time.frameCount;
                if (current is Coroutine other && other.done) continue;
                return;
            }
            if (co.stack.Count == 0) Finish(co);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            invocations.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invocations.RemoveAll(i => i.owner == owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invocations.Any(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (Invocation i in invocations.ToList())
            {
                if (Time.time < i.at || !invocations.Contains(i)) continue;
                if (i.owner.destroyed) { invocations.Remove(i); continue; }
                if (i.repeat > 0f) i.at += i.repeat; else invocations.Remove(i);
                if (i.owner.gameObject.activeInHierarchy && !Message(i.owner, i.method, null))
                    Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.method} couldn't be called.");
            }
        }

        // ---- Destroy ----
        internal static void ScheduleDestroy(Object target, float t)
        {
            lock (destroys) destroys.Add(new Pending { target = target, at = Time.time + t });
        }

        static void RunDestroys()
        {
            List<Pending> due;
            lock (destroys)
            {
                due = destroys.Where(p => p.at <= Time.time).ToList();
                destroys.RemoveAll(due.Contains);
            }
            foreach (Pending p in due) if (!p.target.destroyed) p.target.DestroyNow();
        }

        /// <summary>The engine's main-thread context: work posted from other threads runs during the next frame.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Enqueue((d, state)); }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public void Clear() { lock (posted) posted.Clear(); }

            public void RunPosted()
            {
                int count;
                lock (posted) count = posted.Count;
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (posted) item = posted.Dequeue();
                    try { item.d(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
