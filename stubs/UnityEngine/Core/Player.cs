// Stand-in for the Unity engine's player: scenes, assets, the frame loop, simulated time and the main-thread SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        // Simulated seconds one frame takes.
        public static float frameTime = 1f / 60f;

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<(string path, Object asset)> resources = new List<(string, Object)>();
        static List<GameObject> objects = new List<GameObject>();
        static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static List<Object> destroyQueue = new List<Object>();
        static (string name, AsyncOperation op)? pendingLoad;
        static readonly List<string> sceneNames = new List<string> { null };
        static readonly FrameContext context = new FrameContext();
        // The main thread's context: the host acts on the game under it, as Unity's input runs inside the frame loop.
        public static SynchronizationContext mainThreadContext => context;
        static string firstScene;
        static int loading;
        static bool started;
        internal static int makingAssets;
        internal static int sceneHandle;
        // Set when the game calls Application.Quit.
        public static bool hasQuit { get; internal set; }

        public static void AddScene(string name, Action build)
        {
            firstScene ??= name;
            scenes[name] = build;
        }

        // Every GameObject made inside make is an asset (a prefab): outside every scene, only cloned.
        public static T Asset<T>(Func<T> make)
        {
            makingAssets++;
            try { return make(); }
            finally { makingAssets--; }
        }

        public static void AddResource(string path, Object asset) => resources.Add((path, asset));
        internal static IEnumerable<T> Resources<T>(string path, bool all) where T : Object =>
            resources.Where(r => r.path == path || all && (path == "" || r.path.StartsWith(path.TrimEnd('/') + "/")))
                .Select(r => r.asset as T ?? (r.asset is GameObject g ? g.GetComponent<T>() : null)).Where(a => a != null);

        // Installs the main-thread context, runs [RuntimeInitializeOnLoadMethod]s and loads the scene
        // (the first one registered when none is named).
        public static void Start(string scene = null)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.mainThread = Thread.CurrentThread;
            started = true;
            // Only the BeforeSceneLoad and AfterSceneLoad passes run here, while Unity also runs
            // its earlier load types (such as SubsystemRegistration and AfterAssembliesLoaded)
            // before these.
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            Load(scene ?? firstScene);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Frame()
        {
            if (!started) throw new InvalidOperationException("Player.Start first");
            SynchronizationContext.SetSynchronizationContext(context);
            Time.frameCount++;
            Time.unscaledDeltaTime = frameTime;
            Time.deltaTime = frameTime * Time.timeScale;
            Time.timeAsDouble += Time.deltaTime;
            Time.unscaledTimeAsDouble += frameTime;
            RunStarts();
            // Fixed steps repeat until fixed time catches up with the scaled frame time, with no
            // cap like Unity's Time.maximumDeltaTime. With a large timeScale, one frame can run
            // many FixedUpdates.
            while (Time.fixedTimeAsDouble + Time.fixedDeltaTime <= Time.frameTimeAsDouble + 1e-9)
            {
                Time.fixedTimeAsDouble += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Each("FixedUpdate");
                    if (Physics.autoSimulation) Physics.Simulate(Time.fixedDeltaTime);
                }
                finally { Time.inFixedStep = false; }
            }
            Each("Update");
            context.Run();
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                foreach (Coroutine c in mb.coroutines.ToList())
                    if (!c.done && !mb.destroyed && mb.gameObject.activeInHierarchy && c.Ready()) c.Step();
            Each("LateUpdate");
            EndOfFrame();
        }

        // Runs frames until the simulated (unscaled) time has advanced by seconds.
        public static void Run(float seconds)
        {
            double end = Time.unscaledTimeAsDouble + seconds - 1e-9;
            while (Time.unscaledTimeAsDouble < end) Frame();
        }

        // Forgets every object, scene, asset and resource, and the time: a fresh player.
        public static void Reset()
        {
            if (started) Each("OnApplicationQuit");
            loading++;
            foreach (GameObject g in Roots().ToList()) DestroyNow(g);
            objects = new List<GameObject>();
            firstScene = null;
            startQueue = new List<MonoBehaviour>();
            destroyQueue = new List<Object>();
            scenes.Clear();
            resources.Clear();
            sceneNames.RemoveRange(1, sceneNames.Count - 1);
            pendingLoad = null;
            loading = makingAssets = sceneHandle = 0;
            started = hasQuit = false;
            context.Clear();
            Time.Reset();
            Random.Reset();
            Physics.autoSimulation = true;
        }

        static void RunInitializers(RuntimeInitializeLoadType type)
        {
            try { Assembly.Load("Assembly-CSharp"); } catch (System.IO.IOException) { }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
                foreach (Type t in a.GetTypes())
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == type) m.Invoke(null, null);
            }
        }

        internal static void Load(string name, AsyncOperation op = null)
        {
            if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException($"Scene '{name}' is not registered");
            foreach (GameObject g in Roots().Where(g => !g.keep).ToList()) DestroyNow(g);
            sceneNames.Add(name);
            sceneHandle = sceneNames.Count - 1;
            loading++;
            try { build(); }
            finally { loading--; }
            foreach (GameObject g in Roots().Where(g => g.sceneHandle == sceneHandle).ToList())
                if (!g.destroyed && g.activeSelf) Activate(g);
            if (op != null) op.isDone = true;
        }

        internal static void LoadLater(string name, AsyncOperation op) => pendingLoad = (name, op);
        internal static string SceneName(GameObject g)
        {
            GameObject root = g.transform.root.gameObject;
            return g.isAsset ? null : root.keep ? "DontDestroyOnLoad" : sceneNames[root.sceneHandle];
        }

        internal static void Add(GameObject g)
        {
            g.sceneHandle = sceneHandle;
            if (!g.isAsset) objects.Add(g);
        }

        internal static IEnumerable<GameObject> Roots() => objects.Where(g => !g.destroyed && g.transform?.parent == null);
        internal static int RootIndex(GameObject g) => Roots().ToList().IndexOf(g);

        internal static IEnumerable<T> Live<T>() =>
            objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.Where(c => !c.destroyed).OfType<T>()).ToList();

        static List<MonoBehaviour> Behaviours() => Live<MonoBehaviour>().Where(b => b.started && b.enabledFlag).ToList();

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.destroyed && mb.enabledFlag && mb.gameObject.activeInHierarchy) mb.Message(message);
        }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (mb.started || mb.startQueued) return;
            mb.startQueued = true;
            startQueue.Add(mb);
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var q = startQueue;
                startQueue = new List<MonoBehaviour>();
                foreach (MonoBehaviour mb in q)
                {
                    mb.startQueued = false;
                    // An object destroyed before its first frame (e.g. in Awake) never starts.
                    if (mb.destroyed || mb.started || !mb.isActiveAndEnabled || DestroyDue(mb)) continue;
                    mb.started = true;
                    mb.Message("Start");
                }
            }
        }

        // A new component (AddComponent): Awake and OnEnable at once when its object is active.
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && !c.gameObject.isAsset && loading == 0 && c.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                mb.Message("Awake");
                Enable(mb);
            }
        }

        // A new tree (Instantiate): Awake and OnEnable on its active objects.
        internal static void ActivateNew(GameObject g)
        {
            if (g != null && !g.isAsset && loading == 0 && g.activeInHierarchy) Activate(g);
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (g.isAsset || loading > 0 || g.destroyed) return;
            bool now = g.activeInHierarchy;
            if (!was && now) Activate(g);
            else if (was && !now) Deactivate(g);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.enabledFlag || mb.live || !mb.gameObject.activeInHierarchy) return;
            mb.live = true;
            QueueStart(mb);
            mb.Message("OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.live) return;
            mb.live = false;
            mb.Message("OnDisable");
        }

        static void Activate(GameObject g)
        {
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed || !g.activeInHierarchy) continue;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    mb.Message("Awake");
                }
                Enable(mb);
            }
            foreach (Transform c in g.transform.children.ToList())
                if (c.gameObject.activeSelf && g.activeInHierarchy) Activate(c.gameObject);
        }

        static void Deactivate(GameObject g)
        {
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
            {
                Disable(mb);
                mb.StopAllCoroutines();
            }
            foreach (Transform c in g.transform.children.ToList()) Deactivate(c.gameObject);
        }

        internal static void ScheduleDestroy(Object obj) => destroyQueue.Add(obj);

        static bool DestroyDue(MonoBehaviour mb)
        {
            if (destroyQueue.Contains(mb)) return true;
            for (Transform t = mb.transform; t != null; t = t.parentT)
                if (destroyQueue.Contains(t.gameObject)) return true;
            return false;
        }

        static void EndOfFrame()
        {
            var due = destroyQueue;
            destroyQueue = new List<Object>();
            foreach (Object o in due) if (!o.destroyed) DestroyNow(o);
            if (pendingLoad is var (name, op))
            {
                pendingLoad = null;
                Load(name, op);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject g)
            {
                if (g.activeInHierarchy && !g.isAsset) Deactivate(g);
                g.transform.parentT?.children.RemoveRef(g.transform);
                g.transform.parentT = null;
                Destroyed(g);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                    if (mb.awoken) mb.Message("OnDestroy");
                }
                c.gameObject.components.RemoveRef(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Destroyed(GameObject g)
        {
            foreach (Transform c in g.transform.children.ToList()) Destroyed(c.gameObject);
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                if (mb.awoken && !mb.destroyed) mb.Message("OnDestroy");
            foreach (Component c in g.components) c.destroyed = true;
            g.destroyed = true;
            objects.RemoveRef(g);
        }

        // Runs await continuations on the frame loop; those posted from other threads wait for the next frame.
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback d, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            internal Thread mainThread;

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;

            internal void Run()
            {
                int n = queue.Count;
                while (n-- > 0 && queue.TryDequeue(out var item))
                {
                    try { item.d(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            internal void Clear() { while (queue.TryDequeue(out _)) { } }
        }
    }

    public static class Time
    {
        internal static bool inFixedStep;
        static float frameDelta;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime { get => inFixedStep ? fixedDeltaTime : frameDelta; internal set => frameDelta = value; }
        public static float unscaledDeltaTime { get; internal set; }
        // Inside FixedUpdate the time is that of the fixed step, as in Unity.
        public static double timeAsDouble { get => inFixedStep ? fixedTimeAsDouble : frameTimeAsDouble; internal set => frameTimeAsDouble = value; }
        public static float time => (float)timeAsDouble;
        internal static double fixedTimeAsDouble, frameTimeAsDouble;
        internal static double unscaledTimeAsDouble;
        /// <summary>
        /// This counts the simulated unscaled time that Player.Frame adds, frameTime per frame. It
        /// is not wall-clock time since startup, as it is in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTimeAsDouble;
        public static double realtimeSinceStartupAsDouble => unscaledTimeAsDouble;

        internal static void Reset()
        {
            frameCount = 0;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
            frameDelta = 0;
            unscaledDeltaTime = 0;
            frameTimeAsDouble = fixedTimeAsDouble = unscaledTimeAsDouble = 0;
        }
    }
}
