// Stand-in for the Unity player's main loop: the object registry, the messages (Awake, OnEnable, Start, Update,
// FixedUpdate, LateUpdate, OnDisable, OnDestroy ...), Destroy at the end of the frame, Instantiate, scene loading,
// prefab and scene builders, and a simulated clock (one frame = 1/60 s). Host programs and tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Loop
    {
        public const float FrameTime = 1f / 60f;
        /// <summary>Where logs, scene loads and sounds are printed; null prints nothing.</summary>
        public static TextWriter Output = Console.Out;
        /// <summary>Every log line (type, text).</summary>
        public static event Action<LogType, string> Logged;
        /// <summary>Reports of things a player would see or hear (kind, text): "scene", "sound", ...</summary>
        public static event Action<string, string> Reported;
        public static bool QuitRequested;

        internal static event Action AfterUpdate;
        internal static event Action AfterFixedUpdate;
        internal static event Action BeforeFrame;
        internal static event Action OnReset;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> assetBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(Object obj, float time)> timedDestroy = new List<(Object, float)>();
        static List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
            { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
        static int deferDepth;
        static readonly List<Component> pendingAwake = new List<Component>();
        static string pendingScene;
        internal static bool BuildingAsset;
        internal static string ActiveScene = "";
        internal static int ActiveSceneIndex = -1;
        static readonly List<string> sceneOrder = new List<string>();

        // ---------- registration for hosts and tests ----------
        public static void RegisterScene(string name, Action build) { sceneBuilders[name] = build; if (!sceneOrder.Contains(name)) sceneOrder.Add(name); }
        internal static int SceneIndex(string name) => sceneOrder.IndexOf(name);
        /// <summary>A prefab that Resources.Load and the network layer find by name; built once, on first use.</summary>
        public static void RegisterPrefab(string name, Func<GameObject> build) => assetBuilders[name] = build;
        public static void RegisterLayer(string name, int layer) => layers[name] = layer;
        internal static int LayerOf(string name) => layers.TryGetValue(name, out int l) ? l : -1;

        /// <summary>Builds a GameObject that is an asset (a prefab): it is not in any scene and gets no messages.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            bool was = BuildingAsset;
            BuildingAsset = true;
            try { var go = build(); go.isAsset = true; return go; }
            finally { BuildingAsset = was; }
        }

        public static GameObject LoadAsset(string name)
        {
            if (assets.TryGetValue(name, out var a)) return a;
            if (!assetBuilders.TryGetValue(name, out var build)) return null;
            a = BuildAsset(build);
            a.name = name;
            return assets[name] = a;
        }

        // ---------- the clock ----------
        public static void Step()
        {
            Input.NewFrame();
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledClock += 1.0 / 60.0;
            // Every frame here advances the clocks by exactly 1/60 s, scaled by Time.timeScale and
            // capped at Time.maximumDeltaTime, whatever real time has passed, while Unity measures
            // the real time between frames.
            Time.deltaTime = Math.Min(FrameTime * Time.timeScale, Time.maximumDeltaTime);
            Time.frameTime += Math.Min(Time.timeScale / 60.0, Time.maximumDeltaTime);

            var calls = nextFrame;
            nextFrame = new List<Action>();
            foreach (var a in calls) Guard(a);
            BeforeFrame?.Invoke();

            StartPending();
            while (Time.fixedClock + Time.fixedDeltaTime <= Time.frameTime + 1e-6)
            {
                Time.fixedClock += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    SendAll("FixedUpdate");
                    Guard(() => Physics.Simulate(Time.fixedDeltaTime));
                    AfterFixedUpdate?.Invoke();
                    Coroutines.Resume(Coroutines.Phase.FixedUpdate);
                }
                finally { Time.inFixedStep = false; }
            }
            SendAll("Update");
            Guard(() => AfterUpdate?.Invoke());
            Invokes.Run();
            Coroutines.Resume(Coroutines.Phase.Update);
            SendAll("LateUpdate");
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            EndOfFrame();
        }

        public static void RunFrames(int frames) { for (int i = 0; i < frames && !QuitRequested; i++) Step(); }
        public static void Run(float seconds) => RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4));
        /// <summary>Runs frames until the condition holds or the time is up; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            int frames = (int)Math.Ceiling(maxSeconds / FrameTime);
            for (int i = 0; i < frames; i++) { if (condition()) return true; Step(); }
            return condition();
        }
        /// <summary>Runs the action at the start of the next frame (network and backend answers use this).</summary>
        public static void NextFrame(Action action) => nextFrame.Add(action);

        /// <summary>Sends a message with one argument to every active MonoBehaviour (OnApplicationFocus, OnApplicationPause...).</summary>
        public static void Broadcast(string message, object arg)
        {
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Messages.SendWithArg(mb, message, arg);
        }

        /// <summary>Destroys every object and clears every registry, the clock and the input.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) if (go.Alive) DestroyNow(go);
            objects.Clear(); components.Clear(); pendingDestroy.Clear(); timedDestroy.Clear(); nextFrame.Clear();
            pendingAwake.Clear(); deferDepth = 0; pendingScene = null;
            sceneBuilders.Clear(); sceneOrder.Clear(); assetBuilders.Clear(); assets.Clear();
            ActiveScene = ""; ActiveSceneIndex = -1; QuitRequested = false; BuildingAsset = false;
            Coroutines.Clear(); Invokes.Clear(); Time.Reset(); Input.Reset();
            Object.nextId = 1;
            OnReset?.Invoke();
        }

        // ---------- output ----------
        internal static void Log(LogType type, string text)
        {
            Logged?.Invoke(type, text);
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[warning] " : "[error] ";
            Output?.WriteLine(prefix + text);
        }
        public static void Report(string kind, string text)
        {
            Reported?.Invoke(kind, text);
            Output?.WriteLine($"[{kind}] {text}");
        }
        /// <summary>A handler's target: false for a destroyed Object, whose handlers are skipped.</summary>
        internal static bool Live(object target) => !(target is Object o) || o != null;
        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        // ---------- registry ----------
        internal static void Register(GameObject go) { if (!go.isAsset) objects.Add(go); }
        internal static void Register(Component c) { if (!c.gameObject.isAsset) components.Add(c); }
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => g.Alive && !g.isAsset).ToList();
        internal static IEnumerable<GameObject> Roots() => LiveObjects().Where(g => g.transform.parent == null);
        internal static void MoveRootFirst(GameObject go) { if (objects.Remove(go)) objects.Insert(0, go); }
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactiveAndAssets)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return LiveObjects().Where(g => includeInactiveAndAssets || g.activeInHierarchy).Cast<Object>().ToList();
            var found = components.Where(c => c.Alive && type.IsInstanceOfType(c) && (includeInactiveAndAssets || c.gameObject.activeInHierarchy)).Cast<Object>().ToList();
            if (includeInactiveAndAssets)
                foreach (var a in assets.Values)
                    found.AddRange(a.GetComponentsInChildren<Component>(true).Where(type.IsInstanceOfType));
            return found;
        }

        // ---------- life cycle ----------
        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (deferDepth > 0) { pendingAwake.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (!c.Alive || !c.gameObject.activeInHierarchy) return;
            if (c is Behaviour b)
            {
                if (!b.awoken) { b.awoken = true; Messages.Send(b, "Awake"); }
                if (b.Alive && b.enabledFlag && !b.onEnableCalled && b.gameObject.activeInHierarchy) { b.onEnableCalled = true; Messages.Send(b, "OnEnable"); }
            }
            else Messages.Send(c, "Awake");
        }

        internal static void BeginDefer() => deferDepth++;
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            while (pendingAwake.Count > 0)
            {
                var list = pendingAwake.ToList();
                pendingAwake.Clear();
                foreach (var c in list) Awaken(c);
            }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset) return;
            var affected = new List<GameObject>();
            void Collect(GameObject g) { affected.Add(g); foreach (var ch in g.transform.children.ToList()) if (ch.gameObject.activeSelfFlag) Collect(ch.gameObject); }
            Collect(go);
            if (nowActive)
            {
                if (deferDepth > 0) { foreach (var g in affected) pendingAwake.AddRange(g.components); return; }
                foreach (var g in affected) foreach (var c in g.components.ToList()) Awaken(c);
            }
            else
                foreach (var g in affected)
                    foreach (var c in g.components.ToList())
                        if (c is Behaviour b)
                        {
                            SendDisable(b);
                            if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                        }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (deferDepth > 0) { if (value) pendingAwake.Add(b); return; }
            if (value) Awaken(b);
            else SendDisable(b);
        }

        static void SendDisable(Behaviour b) { if (b.onEnableCalled) { b.onEnableCalled = false; Messages.Send(b, "OnDisable"); } }

        static void StartPending()
        {
            foreach (var c in components.ToList())
                if (c is Behaviour b && !b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Messages.Send(b, "Start");
                }
        }

        static void SendAll(string message)
        {
            foreach (var c in components.ToList())
                if (c is Behaviour b && b.started && b.isActiveAndEnabled) Messages.Send(b, message);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0) timedDestroy.Add((obj, Time.time + t));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void EndOfFrame()
        {
            foreach (var d in timedDestroy.Where(d => d.time <= Time.time).ToList()) { timedDestroy.Remove(d); ScheduleDestroy(d.obj, 0); }
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in list) if (o.Alive) DestroyNow(o);
            }
            Prune();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadSceneNow(s); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                void Collect(GameObject g) { tree.Add(g); foreach (var ch in g.transform.children.ToList()) if (ch.gameObject.Alive) Collect(ch.gameObject); }
                Collect(go);
                var comps = tree.SelectMany(g => g.components).Where(c => !c.destroyed).ToList();
                foreach (var c in comps) Disable(c);
                foreach (var c in comps) if (!c.destroyed) SendOnDestroy(c);
                foreach (var c in comps) c.destroyed = true;
                foreach (var g in tree) g.destroyed = true;
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (obj is Transform t) { if (!t.gameObject.destroyed) DestroyNow(t.gameObject); }
            else if (obj is Component c)
            {
                if (c.destroyed) return;
                Disable(c);
                SendOnDestroy(c);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Disable(Component c)
        {
            if (!(c is Behaviour b)) return;
            SendDisable(b);
            if (b is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb); }
        }

        static void Prune() { objects.RemoveAll(g => !g.Alive); components.RemoveAll(c => !c.Alive); }

        static void SendOnDestroy(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (!(c is Behaviour b) || b.awoken) Messages.Send(c, "OnDestroy");
        }

        // ---------- scenes ----------
        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary>Loads a scene at once: destroys what is not kept across loads, runs its builder, raises sceneLoaded.</summary>
        public static void LoadSceneNow(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var root in Roots().Where(g => !g.keptAcrossLoads).ToList()) DestroyNow(root);
            pendingDestroy.RemoveAll(o => !o.Alive);
            Prune();
            ActiveScene = name;
            ActiveSceneIndex = SceneIndex(name);
            Report("scene", name);
            BeginDefer();
            try { Guard(build); }
            finally { EndDefer(); }
            SceneManager.RaiseSceneLoaded(new Scene(name), LoadSceneMode.Single);
            Broadcast("OnLevelWasLoaded", ActiveSceneIndex);
        }

        // ---------- Instantiate ----------
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original is null || !original.Alive) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serializer.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            BeginDefer();
            try
            {
                GameObject root = CloneTree(srcGo, map);
                root.name = srcGo.name + "(Clone)";
                if (pos.HasValue) { root.transform.localPos = pos.Value; root.transform.localRot = rot ?? Quaternion.identity; }
                if (parent != null) root.transform.SetParent(parent, pos.HasValue || worldStays);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform)) Serializer.CopyFields(sc, pair.Value, map);
                return map[original];
            }
            finally { EndDefer(); }
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            bool was = BuildingAsset;
            BuildingAsset = false;
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            BuildingAsset = was;
            go.tag = src.tag; go.layer = src.layer; go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPos = src.transform.localPos;
            go.transform.localRot = src.transform.localRot;
            go.transform.localScl = src.transform.localScl;
            if (src.transform is RectTransform srt) Serializer.CopyFields(srt, go.transform, map);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                go.Attach(copy);
                map[c] = copy;
                ComponentAdded(copy);
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentT = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }
    }

    /// <summary>Finds and calls engine messages by name: the most derived declaration, private ones too.</summary>
    public static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo Find(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (cache.TryGetValue(key, out var m)) return m;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            cache[key] = m;
            return m;
        }

        public static bool Send(Object target, string name) => Invoke(target, Find(target.GetType(), name, 0), null);

        /// <summary>Calls name(arg) if declared, else name().</summary>
        public static bool SendWithArg(Object target, string name, object arg)
        {
            var m = Find(target.GetType(), name, 1);
            Type p = m?.GetParameters()[0].ParameterType;
            if (m != null && (arg == null ? !p.IsValueType : p.IsInstanceOfType(arg)))
                return Invoke(target, m, new[] { arg });
            return Invoke(target, Find(target.GetType(), name, 0), null);
        }

        internal static bool Invoke(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return false;
            try
            {
                object r = m.Invoke(target, args);
                // Any message method that returns an IEnumerator is started as a coroutine here,
                // whatever its name, while Unity does this only for some messages such as Start
                // and does not run Update or Awake as coroutines.
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.Alive) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }
    }
}
