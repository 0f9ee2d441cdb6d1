// Stand-in for the Unity engine: the player loop. Keeps the live objects, calls the message methods by name
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit...), runs
// coroutines and Invoke timers, and carries out deferred destruction. Driven by StandInPlayer.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<Component> deferred = new List<Component>();
        static readonly HashSet<Component> deferredSet = new HashSet<Component>(RefEq.Instance);
        static readonly List<Action> pointerEvents = new List<Action>();
        static int deferDepth;
        static bool compactDue;
        internal static bool quit;

        // Hook for other stand-ins (physics): runs once each fixed step, after the FixedUpdate messages and
        // before the coroutines waiting for WaitForFixedUpdate resume.
        internal static event Action FixedStep;
        // Hook for other stand-ins that keep static state: runs on StandInPlayer.Reset().
        internal static event Action OnReset;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public float repeat;
            public bool cancelled;
        }

        // Compares by reference (Object's own Equals treats every destroyed object as null).
        internal sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }

        enum Phase { Fixed, Update, EndOfFrame }

        static readonly HashSet<Type> coreTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject),
            typeof(Transform), typeof(RectTransform), typeof(GameObject)
        };

        internal static bool IsCoreType(Type t) { return coreTypes.Contains(t); }

        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void Register(Component c) { components.Add(c); }

        internal static IEnumerable<GameObject> ActiveGameObjects()
        {
            foreach (var go in gameObjects.ToArray()) if (go.activeInHierarchy) yield return go;
        }

        // Live objects of a type on active GameObjects (what FindObjectsOfType sees).
        internal static IEnumerable<Object> LiveObjects(Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (var go in ActiveGameObjects()) yield return go;
            foreach (var c in components.ToArray())
                if (!c.destroyed && type.IsInstanceOfType(c) && c.gameObject_.activeInHierarchy) yield return c;
        }

        // ---- messages, found by name (private too, base classes too) and cached per type ----

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // arity 0: a parameterless method (the engine's messages, Invoke); 1: one parameter; -1: either (SendMessage).
        internal static MethodInfo FindMethod(Type type, string name, int arity = 0)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            var key = arity + name;
            if (byName.TryGetValue(key, out found)) return found;
            for (var t = type; t != null && !IsCoreType(t) && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name != name || m.ContainsGenericParameters || (arity >= 0 ? n != arity : n > 1)) continue;
                    if (found == null || n == 0) found = m;
                }
            byName[key] = found;
            return found;
        }

        // Calls a message method if the target has one; returns whether it has. Exceptions are logged.
        internal static bool SendMessage(object target, string name, object arg = null, int arity = 0)
        {
            var m = FindMethod(target.GetType(), name, arity);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                var result = m.Invoke(target, args);
                var routine = result as IEnumerator;
                var mb = target as MonoBehaviour;
                if (routine != null && mb != null) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (ArgumentException e) { Debug.LogException(e, target as Object); }
            return true;
        }

        // ---- activation: Awake once, OnEnable/OnDisable as the component becomes active and enabled or not ----

        internal static void BeginDefer() { deferDepth++; }

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var list = deferred.ToArray();
            deferred.Clear();
            deferredSet.Clear();
            foreach (var c in list) Refresh(c);
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.transform_.children.ToArray()) if (!child.destroyed) Refresh(child.gameObject_);
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.gameObject_ == null) return;
            var b = c as Behaviour;
            if (c.gameObject_.activeInHierarchy)
            {
                if (deferDepth > 0) { if (deferredSet.Add(c)) deferred.Add(c); return; }
                if (!c.awoken)
                {
                    c.awoken = true;
                    SendMessage(c, "Awake");
                    if (c.destroyed || !c.gameObject_.activeInHierarchy) return;
                }
                if (b != null && b.enabledField && !b.enableCalled) { b.enableCalled = true; SendMessage(c, "OnEnable"); }
                else if (b != null && !b.enabledField && b.enableCalled) { b.enableCalled = false; SendMessage(c, "OnDisable"); }
            }
            else
            {
                if (c.enableCalled) { c.enableCalled = false; SendMessage(c, "OnDisable"); }
                if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, co => true);
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.timeValue + Math.Max(0f, t)));
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = destroyQueue.FindAll(e => e.Value <= Time.timeValue);
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(e => e.Value <= Time.timeValue);
                foreach (var e in due) if (!e.Key.destroyed) DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            var c = obj as Component;
            if (go != null) DestroyTree(go);
            else if (c is Transform) Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (c != null)
            {
                if (c.enableCalled) { c.enableCalled = false; SendMessage(c, "OnDisable"); }
                Retire(c);
                c.gameObject_.components.Remove(c);
            }
            else
            {
                SendMessage(obj, "OnDisable");
                SendMessage(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            var all = new List<GameObject>();
            CollectTree(go, all);
            Deactivate(all);
            // As in Unity, the tree is destroyed from its leaves up (an object's children hear OnDestroy before it), and
            // every component of the tree hears OnDestroy before any of them is gone: an OnDestroy still finds the
            // other components of its object and of the tree.
            var leavesFirst = new List<GameObject>();
            CollectTreeLeavesFirst(go, leavesFirst);
            foreach (var g in leavesFirst)
                foreach (var c in g.components.ToArray()) Retire(c, false);
            var parent = go.transform_.parentTransform;
            if (parent != null) parent.children.Remove(go.transform_);
            else go.sceneData.roots.Remove(go);
            foreach (var g in all)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            compactDue = true;
        }

        // Unity deactivates what it destroys: the objects count as inactive and their components hear OnDisable.
        static void Deactivate(List<GameObject> all)
        {
            foreach (var g in all) g.dying = true;
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c.enableCalled) { c.enableCalled = false; SendMessage(c, "OnDisable"); }
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform_.children.ToArray()) CollectTree(child.gameObject_, into);
        }

        static void CollectTreeLeavesFirst(GameObject go, List<GameObject> into)
        {
            foreach (var child in go.transform_.children.ToArray()) CollectTreeLeavesFirst(child.gameObject_, into);
            into.Add(go);
        }

        // Sends OnDestroy (once) and, unless its whole tree is being destroyed, marks the component destroyed.
        static void Retire(Component c, bool now = true)
        {
            if (c.destroyed) return;
            if (!c.retired)
            {
                c.retired = true;
                var mb = c as MonoBehaviour;
                if (mb != null) { StopCoroutines(mb, co => true); CancelInvoke(mb, null); }
                if (c.awoken) SendMessage(c, "OnDestroy");
            }
            if (now) c.destroyed = true;
            compactDue = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) { co.stack.Push((IEnumerator)y); continue; }
                co.waitFor = y;
                co.readyFrame = Time.frameCount + 1;
                var ws = y as WaitForSeconds;
                if (ws != null) co.resumeAt = Time.timeValue + ws.seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            ResumeWaiters(co);
        }

        // Coroutines waiting on a finished coroutine or operation go on at once, as in Unity (a scene loaded
        // asynchronously is handed to its waiter before the new scene's first Start and Update).
        internal static void ResumeWaiters(object awaited)
        {
            foreach (var waiter in coroutines.ToArray())
                if (!waiter.done && ReferenceEquals(waiter.waitFor, awaited)) { waiter.waitFor = null; Step(waiter); }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            var y = co.waitFor;
            if (y is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (y is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (phase != Phase.Update) return false;
            if (y is Coroutine) return ((Coroutine)y).done;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            if (Time.frameCount < co.readyFrame) return false;
            if (y is WaitForSeconds) return Time.timeValue + 1e-5 >= co.resumeAt;
            if (y is CustomYieldInstruction)
            {
                try { return !((CustomYieldInstruction)y).keepWaiting; }
                catch (Exception e) { Debug.LogException(e, co.owner); co.done = true; return false; }
            }
            return true;
        }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject_.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co, phase)) Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (var co in coroutines) if (co.owner == (object)owner && !co.done && which(co)) co.done = true;
        }

        // ---- Invoke / InvokeRepeating ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.timeValue + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var e in invokes) if (e.owner == (object)owner && (method == null || e.method == method)) e.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (var e in invokes) if (!e.cancelled && e.owner == (object)owner && (method == null || e.method == method)) return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (e.cancelled || e.at > Time.timeValue) continue;
                if (e.owner.destroyed) { e.cancelled = true; continue; }
                if (e.repeat > 0f) e.at += e.repeat; else e.cancelled = true;
                if (!SendMessage(e.owner, e.method))
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        // ---- the frame ----

        static void CallAll(string message, bool needStarted)
        {
            foreach (var c in components.ToArray())
            {
                if (c.destroyed || !c.enableCalled || (needStarted && !c.started)) continue;
                if (FindMethod(c.GetType(), message) != null) SendMessage(c, message);
            }
        }

        static void CallStarts()
        {
            foreach (var c in components.ToArray())
            {
                if (c.destroyed || !c.enableCalled || c.started) continue;
                c.started = true;
                SendMessage(c, "Start");
            }
        }

        internal static bool Frame()
        {
            if (quit) return false;
            Time.BeginFrame();
            Input.BeginFrame();
            SceneManager.ProcessPending();
            while (Time.BeginFixedStep())
            {
                CallStarts();
                CallAll("FixedUpdate", true);
                if (FixedStep != null)
                {
                    try { FixedStep(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                RunCoroutines(Phase.Fixed);
                Time.EndFixedStep();
            }
            CallStarts();
            RunPointerEvents();
            CallAll("Update", true);
            RunInvokes();
            RunCoroutines(Phase.Update);
            // Scripts enabled during Update start before LateUpdate, as in Unity.
            CallStarts();
            CallAll("LateUpdate", true);
            Render();
            ProcessDestroys();
            RunCoroutines(Phase.EndOfFrame);
            ProcessDestroys();
            if (Application.quitRequested) Quit();
            Compact();
            return !quit;
        }

        // The pointer events the host sent for this frame, delivered in its Update as Unity's input module does them
        // (that frame's LateUpdate follows them).
        internal static void SendPointerEvents(Action events) { pointerEvents.Add(events); }

        static void RunPointerEvents()
        {
            var events = pointerEvents.ToArray();
            pointerEvents.Clear();
            foreach (var e in events)
            {
                try { e(); }
                catch (Exception x) { Debug.LogException(x); }
            }
        }

        // Rendering draws nothing; it only tells each renderer whether it was seen, and the scripts on its object when
        // that changed (OnBecameVisible / OnBecameInvisible), as Unity does after the cameras render.
        static void Render()
        {
            for (int i = 0; i < components.Count; i++)
            {
                var r = components[i] as Renderer;
                if (r == null || r.destroyed || r.drawn == r.seen) continue;
                r.seen = !r.seen;
                foreach (var c in r.gameObject_.components.ToArray())
                    if (!c.destroyed && c is MonoBehaviour) SendMessage(c, r.seen ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }

        static void Compact()
        {
            if (!compactDue) return;
            compactDue = false;
            gameObjects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        static void Quit()
        {
            quit = true;
            foreach (var c in components.ToArray()) if (!c.destroyed && c is MonoBehaviour) SendMessage(c, "OnApplicationQuit");
            DestroyAll();
            Compact();
        }

        // Tears the world down as Unity unloads the scenes at quit, one after another, the last loaded first (the
        // scenes loaded beside the first one lean on what it holds, such as the event system): a scene's objects are
        // all deactivated first (OnDisable), then destroyed tree by tree (OnDestroy); the prefabs and assets they
        // reference are still there meanwhile, and go last.
        static void DestroyAll()
        {
            var scenes = new List<SceneData>();
            foreach (var go in gameObjects)
                if (!go.destroyed && !go.sceneData.isAsset && !scenes.Contains(go.sceneData)) scenes.Add(go.sceneData);
            scenes.Reverse();
            foreach (var scene in scenes)
            {
                var roots = scene.roots.FindAll(go => !go.destroyed);
                var all = new List<GameObject>();
                foreach (var root in roots) CollectTree(root, all);
                Deactivate(all);
                foreach (var root in roots)
                    if (!root.destroyed) DestroyTree(root);
            }
            foreach (var go in gameObjects.ToArray())
                if (!go.destroyed && go.transform_.parentTransform == null) DestroyTree(go);
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (var c in components.ToArray())
                if (!c.destroyed && c.enableCalled && c is MonoBehaviour) SendMessage(c, message, arg, 1);
        }

        internal static void Reset()
        {
            // The world is torn down as unloading would do it (OnDisable, OnDestroy), so that the game's static
            // state kept by objects (singletons) is let go before the next run starts.
            DestroyAll();
            foreach (var go in gameObjects) go.destroyed = true;
            foreach (var c in components) c.destroyed = true;
            gameObjects.Clear();
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            pointerEvents.Clear();
            destroyQueue.Clear();
            deferred.Clear();
            deferredSet.Clear();
            deferDepth = 0;
            quit = false;
            Time.Reset();
            Input.Reset();
            Cursor.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            QualitySettings.Reset();
            Screen.Reset();
            Resources.Reset();
            SceneManager.Reset();
            if (OnReset != null) OnReset();
        }
    }
}
