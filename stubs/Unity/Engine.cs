// Stand-in for Unity (headless): the engine's inside — object registry, scenes, messages by
// reflection, coroutines, Invoke timers, end-of-frame destruction, cloning, the frame loop and the
// main-thread SynchronizationContext. Not Unity API: internal, driven through HeadlessHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class SceneData { public string name; public int handle; public bool isLoaded = true; }
        sealed class Timer { public MonoBehaviour owner; public string method; public float next, rate; }
        sealed class SceneOp { public string name; public SceneManagement.LoadSceneMode mode; public bool unload; public AsyncOperation op; }

        static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene, ddolScene, buildingScene;
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, GameObject> addressables = new Dictionary<string, GameObject>();
        static readonly List<SceneOp> sceneOps = new List<SceneOp>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> delayedDestroys = new List<(Object, float)>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly List<AsyncOperation> completeNextFrame = new List<AsyncOperation>();
        static readonly object postLock = new object();
        static List<Action> posted = new List<Action>();
        static int buildDepth, sceneHandles, generation;
        internal static bool prefabBuild;
        internal static float time;
        internal static int frameCount;
        static readonly Stopwatch wall = Stopwatch.StartNew();

        /// <summary>True while the host builds a scene or prefab (or an Instantiate is cloning): the inspector's time.</summary>
        internal static bool Building => buildDepth > 0 || prefabBuild;

        #region Registry
        internal static void Register(GameObject go)
        {
            go.isPrefab = prefabBuild;
            if (!prefabBuild) go.ownScene = buildingScene ?? ActiveScene();
            all.Add(go);
        }
        internal static SceneData ActiveScene()
        {
            if (activeScene == null) { activeScene = new SceneData { name = "", handle = ++sceneHandles }; scenes.Add(activeScene); }
            return activeScene;
        }
        internal static IEnumerable<GameObject> LiveObjects() => all.Where(g => !g.destroyed && !g.isPrefab).ToList();
        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.children.ToList()) foreach (var g in Subtree(c.gameObject)) yield return g;
        }
        internal static IEnumerable<GameObject> Roots() =>
            scenes.SelectMany(s => all.Where(g => !g.destroyed && !g.isPrefab && g.transform.parentT == null && g.ownScene == s)).ToList();
        static IEnumerable<MonoBehaviour> Behaviours() =>
            all.Where(g => !g.destroyed && !g.isPrefab).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => !m.destroyed).ToList();
        #endregion

        #region Messages
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message if the behaviour has it; an IEnumerator result runs as a coroutine; exceptions are logged.</summary>
        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            var m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            var args = m.GetParameters().Length == 1 ? new[] { arg } : null;
            object result = null;
            OnLoop(() => { result = m.Invoke(mb, args); });
            if (result is IEnumerator e) StartCoroutine(mb, e);
        }

        /// <summary>Runs script code with the loop's SynchronizationContext installed; logs what it throws.</summary>
        internal static void OnLoop(Action work)
        {
            var previous = SynchronizationContext.Current;
            bool install = !(previous is LoopContext);
            if (install) SynchronizationContext.SetSynchronizationContext(new LoopContext(generation));
            try { work(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
            finally { if (install) SynchronizationContext.SetSynchronizationContext(previous); }
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && !mb.onEnableCalled) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.gameObject.isPrefab) return;
            if (buildDepth > 0) pendingAwake.Add(mb);
            else if (c.gameObject.activeInHierarchy) Awaken(mb);
        }

        internal static void BeginBuild() => buildDepth++;
        internal static void EndBuild()
        {
            if (--buildDepth > 0) return;
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var mb in list) if (!mb.destroyed && mb.gameObject.activeInHierarchy) Awaken(mb);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfFlag == value) return;
            bool was = go.activeInHierarchy;
            go.activeSelfFlag = value;
            HierarchyChanged(go, was);
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            if (go.isPrefab || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now && !wasActive)
                foreach (var g in Subtree(go).Where(g => g.activeInHierarchy))
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                    {
                        if (!g.activeInHierarchy) break;
                        if (!mb.awoken) { if (buildDepth > 0) { if (!pendingAwake.Contains(mb)) pendingAwake.Add(mb); } else Awaken(mb); }
                        else if (mb.enabled && !mb.onEnableCalled && !mb.destroyed) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
                    }
            else if (!now && wasActive)
                foreach (var g in Subtree(go))
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                    {
                        StopCoroutines(mb, c => true);
                        if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                    }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed || mb.gameObject.isPrefab) return;
            if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
            else if (!mb.enabled && mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
        }

        internal static void SendToAll(string message)
        {
            foreach (var mb in Behaviours().Where(m => m.awoken)) Send(mb, message);
        }
        #endregion

        #region Coroutines and timers
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; break; }
                var top = c.stack.Peek();
                bool moved = false, threw = true;
                OnLoop(() => { moved = top.MoveNext(); threw = false; });
                if (threw) c.done = true; // an exception ends the coroutine (logged)
                if (c.done) break; // or it was stopped from inside
                if (!moved) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is YieldInstruction)) { c.stack.Push(nested); continue; }
                c.wait = y; c.waitStart = time; c.waitFrame = frameCount;
                return;
            }
            coroutines.Remove(c);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case WaitForSeconds w: return frameCount > c.waitFrame && time >= c.waitStart + w.seconds - 1e-5f;
                default: return frameCount > c.waitFrame;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (Ready(c)) Advance(c);
            }
        }

        internal static void AddTimer(MonoBehaviour owner, string method, float delay, float rate)
        {
            if (FindMethod(owner.GetType(), method) == null) { Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{method} couldn't be called."); return; }
            timers.Add(new Timer { owner = owner, method = method, next = time + delay, rate = rate });
        }
        internal static void CancelTimers(MonoBehaviour owner, string method) => timers.RemoveAll(t => t.owner == (object)owner && (method == null || t.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => timers.Any(t => t.owner == (object)owner && t.method == method);

        static void RunTimers()
        {
            foreach (var t in timers.ToList())
            {
                if (t.owner.destroyed) { timers.Remove(t); continue; }
                if (time + 1e-5f < t.next || !timers.Contains(t)) continue;
                if (t.rate <= 0) timers.Remove(t); else t.next += t.rate;
                Send(t.owner, t.method);
            }
        }
        #endregion

        #region Destruction
        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            if (obj is Transform tr)
            {
                Debug.LogError($"Can't destroy Transform component of '{tr.name}'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
                return;
            }
            if (delay > 0) { delayedDestroys.Add((obj, time + delay)); return; }
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }

        /// <summary>Every OnDisable/OnDestroy of the batch runs before any of it counts as destroyed.</summary>
        internal static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                var objects = new List<Object>();
                foreach (var o in batch)
                {
                    if (o.destroyed) continue;
                    if (o is GameObject go) foreach (var g in Subtree(go)) { objects.Add(g); objects.AddRange(g.components); }
                    else objects.Add(o);
                }
                objects = objects.Distinct().Where(o => !o.destroyed).ToList();
                foreach (var mb in objects.OfType<MonoBehaviour>().Where(m => !m.gameObject.isPrefab))
                {
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                foreach (var o in objects)
                {
                    o.destroyed = true;
                    if (o is MonoBehaviour mb) { StopCoroutines(mb, c => true); CancelTimers(mb, null); }
                    // By reference: Equals treats any two destroyed objects as equal (both "null").
                    if (o is GameObject g) { g.transform.parentT?.children.RemoveAll(x => ReferenceEquals(x, g.transform)); all.RemoveAll(x => ReferenceEquals(x, g)); }
                    else if (o is Component c && !(c is Transform)) c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
                }
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go.isPrefab) return;
            if (go.transform.parentT != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (ddolScene == null) { ddolScene = new SceneData { name = "DontDestroyOnLoad", handle = ++sceneHandles }; scenes.Add(ddolScene); }
            go.ownScene = ddolScene;
        }
        #endregion

        #region Cloning (Instantiate)
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { var copy = original.ShallowCopy(); copy.name = original.name + "(Clone)"; return copy; }
            BeginBuild();
            try
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var root = CloneTree(src, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map, 0);
                root.name = src.name + "(Clone)";
                var t = root.transform;
                if (parent != null)
                {
                    root.ownScene = null;
                    t.parentT = parent; parent.children.Add(t);
                    if (worldSpace && position == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
                }
                else if (position == null) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
                if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
                return map[original] as Object;
            }
            finally { EndBuild(); }
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { activeSelfFlag = src.activeSelfFlag, tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = go.AddComponentInternal(c.GetType());
                map[c] = copy;
                if (copy is MonoBehaviour mb && !go.isPrefab) pendingAwake.Add(mb);
            }
            foreach (var child in src.transform.children.Where(c => !c.destroyed))
            {
                var cc = CloneTree(child.gameObject, map).transform;
                cc.parentT = go.transform; go.transform.children.Add(cc);
            }
            return go;
        }

        /// <summary>Copies the fields Unity serializes (public or [SerializeField], not static/readonly/[NonSerialized]).</summary>
        internal static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!Serializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in list) l.Add(CopyValue(x, map, depth));
                    return l;
                case Events.UnityEventBase ev: return ev.CloneFor(map);
            }
            if (v.GetType().IsValueType) return v;
            if (depth >= 10) return null;
            var copy = v.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(v.GetType(), true) : RuntimeHelpers.GetUninitializedObject(v.GetType());
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        /// <summary>A persistent listener of a cloned UnityEvent: a target inside the clone is pointed at its copy (closures too).</summary>
        internal static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            object target = d.Target, mapped = target;
            if (target is Object o) mapped = map.TryGetValue(o, out var m) ? m : o;
            else if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                mapped = RuntimeHelpers.GetUninitializedObject(target.GetType());
                foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var value = f.GetValue(target);
                    f.SetValue(mapped, value is Object vo && map.TryGetValue(vo, out var vm) ? vm : value);
                }
            }
            return ReferenceEquals(mapped, target) ? d : Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
        }
        #endregion

        #region Scenes
        internal static AsyncOperation QueueSceneOp(string name, SceneManagement.LoadSceneMode mode, bool unload)
        {
            if (!unload && (name == null || !builders.ContainsKey(name)))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            if (unload && !scenes.Any(s => s.name == name && s != ddolScene) && !sceneOps.Any(o => !o.unload && o.name == name)) return null;
            var op = new AsyncOperation();
            sceneOps.Add(new SceneOp { name = name, mode = mode, unload = unload, op = op });
            return op;
        }

        static void ApplySceneOps()
        {
            var ops = sceneOps.ToList();
            sceneOps.Clear();
            foreach (var o in ops)
            {
                if (o.unload) Unload(scenes.FirstOrDefault(s => s.name == o.name && s != ddolScene));
                else LoadNow(o.name, o.mode);
                o.op.Complete();
            }
        }

        internal static void LoadNow(string name, SceneManagement.LoadSceneMode mode)
        {
            if (mode == SceneManagement.LoadSceneMode.Single)
            {
                foreach (var s in scenes.Where(s => s != ddolScene).ToList()) DestroySceneObjects(s);
                scenes.RemoveAll(s => s != ddolScene);
            }
            var scene = new SceneData { name = name, handle = ++sceneHandles };
            scenes.Add(scene);
            if (mode == SceneManagement.LoadSceneMode.Single || activeScene == null) activeScene = scene;
            var previous = buildingScene;
            buildingScene = scene;
            BeginBuild();
            try { OnLoop(builders[name]); }
            finally { buildingScene = previous; EndBuild(); }
        }

        static void Unload(SceneData s)
        {
            if (s == null) return;
            if (scenes.Count(x => x != ddolScene) <= 1) { Debug.LogWarning("Unloading the last loaded scene " + s.name + ", is not supported."); return; }
            DestroySceneObjects(s);
            scenes.Remove(s);
            s.isLoaded = false;
            if (activeScene == s) activeScene = scenes.FirstOrDefault(x => x != ddolScene);
        }

        static void DestroySceneObjects(SceneData s)
        {
            foreach (var g in all.Where(g => !g.destroyed && !g.isPrefab && g.transform.parentT == null && g.ownScene == s).ToList()) Destroy(g, 0);
            FlushDestroys();
            s.isLoaded = false;
        }
        #endregion

        #region Frame loop
        internal sealed class LoopContext : SynchronizationContext
        {
            readonly int gen;
            public LoopContext(int gen) { this.gen = gen; }
            public override void Post(SendOrPostCallback d, object state) => PostWork(gen, () => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current is LoopContext) { d(state); return; }
                using var done = new ManualResetEventSlim();
                PostWork(gen, () => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        internal static void PostWork(int gen, Action work)
        {
            lock (postLock) if (gen == generation) posted.Add(work);
        }
        internal static void Post(Action work) { lock (postLock) posted.Add(work); }
        internal static void CompleteNextFrame(AsyncOperation op) => completeNextFrame.Add(op);

        internal static void Frame()
        {
            long startTicks = wall.ElapsedTicks;
            OnLoop(() =>
            {
                frameCount++;
                Time.deltaTime = HeadlessHost.FrameDelta;
                time += HeadlessHost.FrameDelta;
                Input.BeginFrame();
                List<Action> work;
                lock (postLock) { work = posted; posted = new List<Action>(); }
                foreach (var w in work) OnLoop(w);
                foreach (var op in completeNextFrame.ToList()) { completeNextFrame.Remove(op); op.Complete(); }
                ApplySceneOps();
                foreach (var mb in Behaviours().Where(m => m.awoken && !m.started && m.enabled && m.gameObject.activeInHierarchy))
                    if (!mb.destroyed && !mb.started && mb.enabled && mb.gameObject.activeInHierarchy) { mb.started = true; Send(mb, "Start"); }
                foreach (var mb in Behaviours().Where(m => m.started))
                    if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "Update");
                RunCoroutines();
                RunTimers();
                foreach (var d in delayedDestroys.Where(d => d.at <= time + 1e-5f).ToList()) { delayedDestroys.Remove(d); Destroy(d.obj, 0); }
                FlushDestroys();
            });
            if (HeadlessHost.RealTime)
            {
                double left = HeadlessHost.FrameDelta - (wall.ElapsedTicks - startTicks) / (double)Stopwatch.Frequency;
                if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }
        }

        internal static void Reset()
        {
            foreach (var g in Roots()) Destroy(g, 0);
            OnLoop(FlushDestroys);
            foreach (var g in all) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            all.Clear(); scenes.Clear(); builders.Clear(); addressables.Clear(); sceneOps.Clear(); coroutines.Clear();
            timers.Clear(); destroyQueue.Clear(); delayedDestroys.Clear(); pendingAwake.Clear(); completeNextFrame.Clear();
            lock (postLock) { posted.Clear(); generation++; }
            activeScene = ddolScene = buildingScene = null;
            buildDepth = 0; prefabBuild = false; time = 0; frameCount = 0; Time.deltaTime = 0;
            Input.ResetAll(); PlayerPrefs.DeleteAll();
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None; AudioListener.volume = 1f;
        }
        #endregion
    }
}
