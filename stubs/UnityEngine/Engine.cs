// Stand-in for the Unity player loop: keeps the scene's objects, calls the lifecycle methods by
// reflection as Unity does, runs coroutines, frames and time, destroys and scene loads.
// The host (play/, tests) registers scenes and calls Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int steppedFrame;
        internal bool done;
    }

    public static class Engine {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Queue<KeyValuePair<int, Action>> mainThread = new Queue<KeyValuePair<int, Action>>();
        static List<Component> deferredAwake;
        internal static int suppress;   // lifecycle calls wait while a copy is being built
        static string pendingScene;

        /// <summary>Called by the tween stand-in once a frame after the coroutines.</summary>
        public static event Action<float, float> TweenUpdate;
        /// <summary>Called by Reset, for the stand-ins that keep state of their own (tweens).</summary>
        public static event Action Resetting;
        /// <summary>Called once a frame after the destroys, before a scene load (the host's input).</summary>
        public static event Action EndOfFrame;

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }
        public static string ActiveScene { get; private set; } = "";

        /// <summary>Runs an action on the main thread during the next frame (HTTP completions).</summary>
        public static void Post(Action action) { lock (mainThread) mainThread.Enqueue(new KeyValuePair<int, Action>(Time.frameCount, action)); }

        /// <summary>Destroys every object and forgets all state: a new start of the player.</summary>
        public static void Reset() {
            Resetting?.Invoke();
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            objects.Clear(); started.Clear(); awoken.Clear(); coroutines.Clear(); toDestroy.Clear();
            lock (mainThread) mainThread.Clear();
            pendingScene = null;
            Time.Reset();
        }

        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToList(); }
        public static IEnumerable<GameObject> Roots() { return SceneObjects().Where(g => g.transform.parent == null); }
        internal static void Register(GameObject go) { objects.Add(go); }

        // ---- lifecycle ----
        static MethodInfo FindMethod(Type type, string name) {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) return m;
            }
            return null;
        }
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static MethodInfo Method(Type type, string name) {
            var key = new KeyValuePair<Type, string>(type, name);
            if (!methodCache.TryGetValue(key, out MethodInfo m)) methodCache[key] = m = FindMethod(type, name);
            return m;
        }

        /// <summary>Calls a message method (Awake, Update, OnMouseDown, ...) if the component has one; exceptions are logged.</summary>
        public static object Call(Component c, string name, object arg = null) {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return null;
            try {
                return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Sends OnApplicationPause to every active component, as Unity does when the app leaves or comes back to the screen.</summary>
        public static void Pause(bool paused) {
            foreach (MonoBehaviour mb in Roots().SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>()).ToList()) Call(mb, "OnApplicationPause", paused);
        }

        internal static void ComponentAdded(Component c) {
            if (!(c is MonoBehaviour) || c.gameObject.isAsset || suppress > 0) return;
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c) {
            if (deferredAwake != null) { if (!deferredAwake.Contains(c)) deferredAwake.Add(c); return; }
            if (!awoken.Contains(c)) {
                awoken.Add(c);
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static List<GameObject> ActiveSubtree(GameObject go) {
            var list = new List<GameObject>();
            if (go.isAsset) return list;
            void Walk(Transform t) {
                if (!t.gameObject.activeInHierarchy) return;
                list.Add(t.gameObject);
                foreach (Transform child in t.children) Walk(child);
            }
            Walk(go.transform);
            return list;
        }

        internal static void ActiveChanged(GameObject go, List<GameObject> before) {
            if (go.isAsset || suppress > 0) return;
            List<GameObject> after = ActiveSubtree(go);
            foreach (GameObject g in before.Where(g => !after.Contains(g)))
                foreach (Component c in g.components.ToList())
                    if (c is MonoBehaviour mb) {
                        foreach (Coroutine co in mb.coroutines) co.done = true;
                        mb.coroutines.Clear();
                        if (mb.enabled && awoken.Contains(c)) Call(c, "OnDisable");
                    }
            foreach (GameObject g in after.Where(g => !before.Contains(g)))
                foreach (Component c in g.components.ToList())
                    if (c is MonoBehaviour && g.activeInHierarchy) Wake(c);
        }

        internal static void EnabledChanged(Behaviour b) {
            if (!(b is MonoBehaviour)) return;
            if (b.enabled) Wake(b);
            else if (awoken.Contains(b)) Call(b, "OnDisable");
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay) {
            toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj) {
            if (obj.destroyed) return;
            if (obj is GameObject go) {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                bool wasActive = go.activeInHierarchy;
                foreach (Component c in go.components.ToList()) DestroyComponent(c, wasActive);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c && !(obj is Transform)) {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool wasActive) {
            if (c is MonoBehaviour mb && !c.gameObject.isAsset) {
                foreach (Coroutine co in mb.coroutines) co.done = true;
                if (wasActive && mb.enabled && awoken.Contains(c)) Call(c, "OnDisable");
                if (awoken.Contains(c)) Call(c, "OnDestroy");
                awoken.Remove(c);
                started.Remove(c);
            }
            c.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            owner.coroutines.Add(co);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static bool Ready(Coroutine co, bool endOfFrame) {
            object w = co.waitingOn;
            // WaitForEndOfFrame resumes in the pass after LateUpdate, with no rendering step
            // before it. In Unity it resumes after the frame has been drawn.
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w == null) return co.steppedFrame < Time.frameCount;
            if (w is Coroutine other) return other.done;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return true;
        }

        static void Step(Coroutine co) {
            while (!co.done && co.stack.Count > 0) {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; co.stack.Clear(); }
                if (!moved) { if (co.stack.Count > 0) co.stack.Pop(); co.waitingOn = null; continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                co.steppedFrame = Time.frameCount;
                return;
            }
            co.done = true;
            co.owner.coroutines.Remove(co);
        }

        static void RunCoroutines(bool endOfFrame) {
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && !co.owner.destroyed && Ready(co, endOfFrame)) Step(co);
            coroutines.RemoveAll(co => co.done || co.owner.destroyed);
        }

        // ---- frames ----
        /// <summary>Runs one frame of dt seconds of game time (before timeScale).</summary>
        public static void Frame(float dt) {
            Time.Advance(dt);
            var live = objects.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour mb in live)
                if (!started.Contains(mb) && mb.isActiveAndEnabled && awoken.Contains(mb)) { started.Add(mb); Call(mb, "Start"); }
            foreach (MonoBehaviour mb in live) if (mb.isActiveAndEnabled && started.Contains(mb)) Call(mb, "Update");
            RunCoroutines(false);
            TweenUpdate?.Invoke(Time.deltaTime, Time.unscaledDeltaTime);
            while (true) {
                Action a;
                lock (mainThread) {
                    if (mainThread.Count == 0 || mainThread.Peek().Key >= Time.frameCount) break;
                    a = mainThread.Dequeue().Value;
                }
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (MonoBehaviour mb in live) if (mb.isActiveAndEnabled && started.Contains(mb)) Call(mb, "LateUpdate");
            RunCoroutines(true);
            foreach (var d in toDestroy.Where(d => d.Value <= Time.time).ToList()) {
                toDestroy.Remove(d);
                DestroyNow(d.Key);
            }
            EndOfFrame?.Invoke();
            if (pendingScene != null) LoadNow();
        }

        // ---- scenes ----
        internal static void LoadScene(string name) {
            // An unregistered name throws here, whereas Unity logs this as an error instead of
            // throwing.
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            pendingScene = name;
        }

        /// <summary>Loads a registered scene at once (the host's first scene).</summary>
        public static void LoadNow(string name = null) {
            name = name ?? pendingScene;
            pendingScene = null;
            foreach (GameObject root in Roots().Where(g => !g.keepOnLoad).ToList()) DestroyNow(root);
            ActiveScene = name;
            Time.SceneLoaded();
            deferredAwake = new List<Component>();
            try { scenes[name](); }
            finally {
                List<Component> wake = deferredAwake;
                deferredAwake = null;
                foreach (Component c in wake) if (!c.destroyed && c.gameObject.activeInHierarchy) Wake(c);
            }
        }
    }
}
