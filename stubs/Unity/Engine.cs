// Stand-in for Unity's player loop: life cycle by method name, coroutines, Invoke, Instantiate/Destroy,
// scene loading through builders the host registers, and the frame driver the host calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>
    /// Drives a simulated player loop that the host steps by calling Frame or Run. Each frame
    /// processes scene loads and pending work, then calls Start on behaviours that have not
    /// started. It then runs fixed steps with Physics2D, Update, due Invoke calls, coroutines,
    /// LateUpdate, end-of-frame coroutines, finished async operations and due destroys. Life-cycle
    /// methods are found by name through reflection and cached per type, name and argument count,
    /// and an exception thrown by one is logged rather than passed on. Objects made while the
    /// building flag is set, such as prefabs and clones still being copied, are marked as assets
    /// and are neither woken nor updated until Clone clears that mark. Reset drops all objects,
    /// queues and timers together.
    /// </summary>
    public static class Engine {
        internal static bool building;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<(AsyncOperation op, Action<AsyncOperation> then)> waiting = new List<(AsyncOperation, Action<AsyncOperation>)>();
        internal static readonly List<Func<bool>> pendingWork = new List<Func<bool>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static float frameTime = 1f / 60f;
        static bool inFrame;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at; }

        internal static void Register(GameObject go) {
            go.sceneValue = SceneManager.GetActiveScene();
            if (building) go.sceneValue = SceneManager.buildingScene;
            objects.Add(go);
        }
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();
        public static string PathOf(GameObject g) => g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

        /// <summary>Builds a prefab (an asset: never awake, never updated) with the given builder.</summary>
        public static T Prefab<T>(Func<T> build) where T : Object {
            bool was = building;
            building = true;
            try {
                T o = build();
                if (o is GameObject go) MarkAsset(go);
                else if (o is Component c) MarkAsset(c.gameObject);
                return o;
            } finally { building = was; }
        }
        static void MarkAsset(GameObject go) {
            go.isAsset = true;
            foreach (Transform c in go.transform) MarkAsset(c.gameObject);
        }

        // ---- messages by name
        internal static MethodInfo Find(Type type, string name, int args) {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args);
            return methods[key] = m;
        }
        internal static object Invoke(object target, MethodInfo m, object[] args) {
            try {
                return m.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
        internal static void CallIfPresent(object target, string name) {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m != null) Invoke(target, m, null);
        }
        internal static void Call(MonoBehaviour mb, string name) {
            MethodInfo m = Find(mb.GetType(), name, 0);
            if (m == null) return;
            object r = Invoke(mb, m, null);
            if (r is IEnumerator e && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
        }
        /// <summary>Calls a method by name with one argument or none, as SendMessage does.</summary>
        public static bool CallMessage(object target, string name, object value) {
            MethodInfo m = Find(target.GetType(), name, 1);
            if (m != null) {
                object arg = value;
                Type pt = m.GetParameters()[0].ParameterType;
                if (arg != null && !pt.IsInstanceOfType(arg) && arg is IConvertible) arg = Convert.ChangeType(arg, pt);
                object r = Invoke(target, m, new[] { arg });
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
                return true;
            }
            m = Find(target.GetType(), name, 0);
            if (m == null) return false;
            object r0 = Invoke(target, m, null);
            if (r0 is IEnumerator e0 && target is MonoBehaviour mb0) StartCoroutine(mb0, e0);
            return true;
        }

        // ---- activation
        internal static void Wake(Component c) {
            if (!(c is MonoBehaviour mb) || c.destroyed) return;
            if (!mb.awoken) {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }
        internal static void ActivateTree(GameObject go) {
            if (building || go.isAsset || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) if (go.activeInHierarchy) Wake(c);
            foreach (Transform child in go.transform) ActivateTree(child.gameObject);
        }
        internal static void DeactivateTree(GameObject go) {
            if (building || go.isAsset) return;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled) Call(mb, "OnDisable");
            StopCoroutines(co => co.owner != null && co.owner.gameObject == go);
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) DeactivateTree(child.gameObject);
        }

        // ---- Instantiate
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool activate = true) {
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            bool was = building;
            building = true;
            GameObject copy;
            try {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                if (source.transform is RectTransform rs && copy.transform is RectTransform rc) {
                    rc.sizeDelta = rs.sizeDelta; rc.anchorMin = rs.anchorMin; rc.anchorMax = rs.anchorMax; rc.pivot = rs.pivot;
                    rc.offsetMin = rs.offsetMin; rc.offsetMax = rs.offsetMax;
                }
                if (parent != null) {
                    copy.transform.SetParent(parent, worldPositionStays);
                    if (!worldPositionStays) {
                        copy.transform.localPosition = source.transform.localPosition;
                        copy.transform.localRotation = source.transform.localRotation;
                        copy.transform.localScale = source.transform.localScale;
                    }
                }
                if (parent == null || !parent.gameObject.isAsset) ClearAsset(copy, was ? SceneManager.buildingScene : SceneManager.GetActiveScene());
            } finally { building = was; }
            if (activate) ActivateTree(copy);
            return original is Component ? map[original] : copy;
        }
        static void ClearAsset(GameObject go, Scene scene) {
            go.isAsset = false;
            if (go.transform.parent == null) go.sceneValue = scene;
            else go.sceneValue = go.transform.parent.gameObject.scene;
            foreach (Transform c in go.transform) ClearAsset(c.gameObject, scene);
        }
        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name, source.transform is RectTransform) { tag = source.tag, layer = source.layer };
            copy.activeSelfValue = source.activeSelf;
            copy.isAsset = true;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed) {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.gameObject = copy;
                    copy.components.Add(cc);
                    map[c] = cc;
                }
            foreach (Transform child in source.transform) {
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transform.parentValue = copy.transform;
                copy.transform.children.Add(cg.transform);
            }
            return copy;
        }
        static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    bool engineState = t.Assembly == typeof(Object).Assembly;
                    if (!engineState && (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
                    if (engineState && (f.Name == "_gameObject" || f.Name == "awoken" || f.Name == "started" || f.Name == "destroyed")) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }
        static object CopyValue(object v, Dictionary<Object, Object> map) {
            switch (v) {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) list.Add(CopyValue(e, map));
                    return list;
                case Events.UnityEventBase ev: return ev.CloneFor(map);
            }
            Type t = v.GetType();
            if (t.IsValueType || !t.IsSerializable || t.Assembly == typeof(object).Assembly) return v;
            object copy = JsonFields.Create(t);
            CopyFields(v, copy, map);
            return copy;
        }

        // ---- Destroy
        internal static void QueueDestroy(Object obj, float at) => destroyQueue.Add((obj, at));
        internal static void DestroyNow(Object obj) {
            if (!obj) return;
            if (obj is GameObject go) {
                if (go.activeInHierarchy) DeactivateTree(go);
                DestroyTree(go);
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
            } else if (obj is Component c) {
                if (c is MonoBehaviour mb && mb.awoken) {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                StopCoroutines(co => co.owner == c);
                invokes.RemoveAll(i => i.owner == c);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            } else obj.destroyed = true;
        }
        static void DestroyTree(GameObject go) {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToList()) {
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                c.destroyed = true;
            }
            StopCoroutines(co => co.owner != null && co.owner.gameObject == go);
            invokes.RemoveAll(i => i.owner.gameObject == go);
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var co = new Coroutine { owner = owner, routine = routine };
            if (routine == null) return co;
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutines(Predicate<Coroutine> which) {
            foreach (Coroutine c in coroutines.Where(c => which(c)).ToList()) {
                c.done = true;
                coroutines.Remove(c);
            }
        }
        static void Step(Coroutine co) {
            co.waitFor = null;
            while (!co.done) {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e);
                    moved = false;
                    co.stack.Clear();
                }
                if (co.done) return;
                if (!moved) {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0) {
                        co.done = true;
                        coroutines.Remove(co);
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = y;
                // Between frames (the host's input) is the coming frame's: the coroutine resumes in the frame after it.
                co.resumeFrame = Time.frameCount + (inFrame ? 1 : 2);
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }
        static bool Ready(Coroutine co, bool endOfFrame) {
            switch (co.waitFor) {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= co.resumeAt;
                case AsyncOperation op: return !endOfFrame && op.isDone && Time.frameCount >= co.resumeFrame;
                case Coroutine other: return !endOfFrame && other.done;
                case CustomYieldInstruction cy: return !endOfFrame && !cy.keepWaiting;
                default: return !endOfFrame && Time.frameCount >= co.resumeFrame;
            }
        }
        static void RunCoroutines(bool endOfFrame) {
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && Ready(co, endOfFrame)) Step(co);
        }
        internal static void WhenDone(AsyncOperation op, Action<AsyncOperation> then) => waiting.Add((op, then));

        // ---- the frame
        static List<MonoBehaviour> Behaviours() =>
            LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.enabled && m.awoken).ToList();

        /// <summary>Runs one frame: scene loads, Start, fixed steps, Update, coroutines, Invoke, LateUpdate, end of frame.</summary>
        public static void Frame() {
            inFrame = true;
            SceneManager.ProcessLoads();
            foreach (Func<bool> work in pendingWork.ToList()) if (work()) pendingWork.Remove(work);
            // Game time advances by the fixed frameTime, scaled by Time.timeScale, on every frame,
            // not by measured wall-clock time as in Unity; at the default 1/60 and a time scale of
            // 1, sixty frames move Time.time forward by one second.
            float dt = frameTime * Time.timeScale;
            Time.frameCount++;
            RunStarts();
            Time.fixedDeltaTimeAccumulator += dt;
            while (Time.fixedDeltaTimeAccumulator >= Time.fixedDeltaTime) {
                Time.fixedDeltaTimeAccumulator -= Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Behaviours()) if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = dt;
            Time.time += dt;
            Input.BeginFrame();
            RunStarts();
            foreach (MonoBehaviour mb in Behaviours()) if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "Update");
            foreach (Invocation inv in invokes.Where(i => Time.time >= i.at).ToList()) {
                invokes.Remove(inv);
                if (inv.owner && inv.owner.gameObject.activeInHierarchy) CallMessage(inv.owner, inv.method, null);
            }
            RunCoroutines(false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "LateUpdate");
            RunCoroutines(true);
            foreach (var w in waiting.Where(w => w.op.isDone).ToList()) {
                waiting.Remove(w);
                w.then(w.op);
            }
            foreach (var d in destroyQueue.Where(d => Time.time >= d.at).ToList()) {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            Input.EndFrame();
            inFrame = false;
        }
        static void RunStarts() {
            for (List<MonoBehaviour> pending; (pending = Behaviours().Where(m => !m.started).ToList()).Count > 0;)
                foreach (MonoBehaviour mb in pending) {
                    mb.started = true;
                    if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "Start");
                }
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds) {
            int frames = Math.Max(1, (int)Math.Round(seconds / frameTime));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Destroys every object and forgets all scenes, coroutines and timers (a new player process).</summary>
        public static void Reset() {
            foreach (GameObject go in objects.ToList()) {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            waiting.Clear();
            pendingWork.Clear();
            SceneManager.ResetScenes();
            Time.ResetClock();
            Input.Release();
            Physics2D.Reset();
        }
    }
}
