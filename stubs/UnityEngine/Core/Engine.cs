// Stand-in-only control of the engine: frame loop, time, object registry, scenes, bundles, input; driven by the host and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class SceneData
        {
            public string name, path, bundle;
            public int handle;
            public bool isLoaded;
            public Action build;
            public readonly List<GameObject> roots = new List<GameObject>();
        }
        sealed class SceneDef { public string name, bundle; public Action build; }
        sealed class InvokeEntry { public MonoBehaviour mb; public string method; public float at; }
        sealed class PendingOp { public AsyncOperation op; public Action run; }

        /// Time one Step advances, in seconds.
        public static float FrameTime = 1f / 30f;
        /// Raised at the start of each frame, before any script runs.
        public static event Action FrameStarted;
        /// Raised by Reset so other stand-ins clear their own state (subscribers are kept).
        public static event Action Resetting;
        public static Action<LogType, string> LogHandler = DefaultLog;
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data");
        public static string StreamingAssetsPath = Path.Combine(Path.GetTempPath(), "unity-standin-streaming");
        public static string LastOpenedUrl;
        public static bool QuitRequested;

        static readonly List<Component> s_components = new List<Component>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        static readonly List<(Object obj, float at)> s_destroys = new List<(Object, float)>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<PendingOp> s_ops = new List<PendingOp>();
        static readonly Dictionary<string, SceneDef> s_sceneDefs = new Dictionary<string, SceneDef>(StringComparer.Ordinal);
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        static readonly Dictionary<int, SceneData> s_allScenes = new Dictionary<int, SceneData>();
        internal static readonly Dictionary<string, Object[]> s_bundleStore = new Dictionary<string, Object[]>();
        internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
        static SceneData s_active, s_ddol, s_building;
        static int s_nextSceneHandle;

        static void DefaultLog(LogType t, string msg) => Console.WriteLine(t == LogType.Log ? msg : $"[{t}] {msg}");

        static Engine() { Reset(); }

        /// Clears every object, scene, bundle, coroutine, timer and input state; leaves one empty untitled scene active.
        public static void Reset()
        {
            foreach (var c in s_components) { c.m_destroyed = true; if (c.m_go != null) c.m_go.m_destroyed = true; }
            foreach (var s in s_scriptables) s.m_destroyed = true;
            foreach (var s in s_allScenes.Values) foreach (var g in s.roots) foreach (var o in g.Tree(true)) o.m_destroyed = true;
            s_components.Clear(); s_behaviours.Clear(); s_scriptables.Clear(); s_destroys.Clear(); s_invokes.Clear(); s_ops.Clear();
            s_sceneDefs.Clear(); s_scenes.Clear(); s_allScenes.Clear(); s_bundleStore.Clear(); s_resources.Clear();
            AssetBundle.s_loaded.Clear();
            Coroutines.s_all.Clear();
            s_ddol = s_building = null;
            s_nextSceneHandle = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Unload();
            // The generator gets the fixed seed 12345 on every Reset, so random sequences repeat
            // from run to run; Unity seeds it differently each time the player starts.
            Random.InitState(12345);
            LastOpenedUrl = null; QuitRequested = false;
            Application.targetFrameRate = -1;
            s_active = NewSceneData("Untitled", null);
            s_active.isLoaded = true;
            s_scenes.Add(s_active);
            Resetting?.Invoke();
        }

        /// Runs one frame: fixed steps, Start, Update, coroutines, Invokes, LateUpdate, end of frame, pending Destroys.
        public static void Step()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            Safe(FrameStarted);
            RunOps();
            RunStarts();
            // Each fixed step here runs only Start, FixedUpdate and fixed-update coroutines; Unity
            // also simulates physics and sends trigger and collision messages in its fixed step.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && Time.fixedDeltaTime > 0f)
            {
                Time.AdvanceFixed();
                Time.inFixedTimeStep = true;
                RunStarts();
                Broadcast("FixedUpdate");
                Coroutines.Resume(Coroutines.Wait.Fixed);
                Time.inFixedTimeStep = false;
            }
            RunStarts();
            Broadcast("Update");
            Coroutines.Resume(Coroutines.Wait.NextFrame);
            RunInvokes();
            Broadcast("LateUpdate");
            Coroutines.Resume(Coroutines.Wait.EndOfFrame);
            RunDestroys();
        }
        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }
        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !cond(); i++) Step();
            return cond();
        }

        static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
                try { d(); } catch (Exception e) { Debug.LogException(e); }
        }

        static MonoBehaviour[] LiveBehaviours() => s_behaviours.ToArray();
        static void RunStarts()
        {
            foreach (var mb in LiveBehaviours())
                if (!mb.m_started && mb.m_enableCalled && !mb.m_destroyed) { mb.m_started = true; Lifecycle.Call(mb, "Start"); }
        }
        static void Broadcast(string msg)
        {
            foreach (var mb in LiveBehaviours())
                if (mb.m_started && mb.m_enableCalled && !mb.m_destroyed) Lifecycle.Call(mb, msg);
        }

        /// Sends OnApplicationPause(paused) to every active script, as when the app goes to or returns from background.
        public static void Pause(bool paused)
        {
            foreach (var mb in LiveBehaviours()) if (mb.m_go != null && mb.m_go.IsLiveActive) Lifecycle.Call(mb, "OnApplicationPause", paused, true);
        }
        /// Sends OnApplicationQuit to every active script and marks the app as quitting.
        public static void Quit()
        {
            foreach (var mb in LiveBehaviours()) if (mb.m_go != null && mb.m_go.IsLiveActive) Lifecycle.Call(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        /// A GameObject asset: in no scene, never receives lifecycle calls; Instantiate makes live copies.
        public static GameObject NewPrefab(string name) => new GameObject(name, true, typeof(Transform));
        public static void AddBundle(string bundleName, params Object[] assets)
        {
            s_bundleStore[bundleName] = s_bundleStore.TryGetValue(bundleName, out var old) ? old.Concat(assets).ToArray() : assets;
        }
        /// Registers a loadable scene; a null or empty bundleName puts it in the build settings.
        public static void AddScene(string bundleName, string sceneName, Action build)
        {
            var d = new SceneDef { name = sceneName, bundle = string.IsNullOrEmpty(bundleName) ? null : bundleName, build = build };
            s_sceneDefs[sceneName] = d;
        }
        public static void AddResource(string path, Object obj) => s_resources[path] = obj;
        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);

        internal static void Register(Component c)
        {
            s_components.Add(c);
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
        }
        internal static void Register(ScriptableObject s) => s_scriptables.Add(s);

        internal static IEnumerable<GameObject> LoadedRoots() =>
            s_scenes.Where(s => s.isLoaded).Concat(s_ddol != null ? new[] { s_ddol } : new SceneData[0]).SelectMany(s => s.roots.ToArray());

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return LoadedRoots().SelectMany(r => r.Tree(includeInactive)).Where(g => !g.m_destroyed).Cast<Object>().ToArray();
            if (typeof(Transform).IsAssignableFrom(type))
                return LoadedRoots().SelectMany(r => r.Tree(includeInactive)).Select(g => g.transform).Where(t => type.IsInstanceOfType(t)).Cast<Object>().ToArray();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return s_scriptables.Where(s => !s.m_destroyed && type.IsInstanceOfType(s)).Cast<Object>().ToArray();
            return s_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c) && c.m_go != null && c.m_go.IsLive && c.m_go.m_scene.isLoaded
                && (includeInactive || c.m_go.activeInHierarchy)).Cast<Object>().ToArray();
        }

        internal static void ScheduleDestroy(Object o, float delay) => s_destroys.Add((o, Time.time + delay));
        static void RunDestroys()
        {
            var due = s_destroys.Where(d => d.at <= Time.time).ToArray();
            foreach (var d in due) s_destroys.Remove(d);
            foreach (var d in due) DestroyNow(d.obj);
            s_components.RemoveAll(c => c.m_destroyed);
            s_behaviours.RemoveAll(c => c.m_destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            switch (o)
            {
                case GameObject g:
                    var tree = g.Tree(true).ToArray();
                    foreach (var x in tree) foreach (var c in x.m_components.ToArray()) BeforeDestroy(c, false);
                    foreach (var x in tree) foreach (var c in x.m_components.ToArray()) BeforeDestroy(c, true);
                    var t = g.transform;
                    if (t.m_parent != null) t.m_parent.m_children.Remove(t);
                    else g.m_scene?.roots.Remove(g);
                    foreach (var x in tree)
                    {
                        foreach (var c in x.m_components) c.m_destroyed = true;
                        x.m_destroyed = true;
                    }
                    break;
                case Component comp:
                    BeforeDestroy(comp, false);
                    BeforeDestroy(comp, true);
                    comp.m_go?.m_components.Remove(comp);
                    comp.m_destroyed = true;
                    break;
                case ScriptableObject so:
                    Lifecycle.Call(so, "OnDisable");
                    Lifecycle.Call(so, "OnDestroy");
                    so.m_destroyed = true;
                    s_scriptables.Remove(so);
                    break;
                default:
                    o.m_destroyed = true;
                    break;
            }
        }
        static void BeforeDestroy(Component c, bool destroyPhase)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed) return;
            if (!destroyPhase)
            {
                if (mb.m_enableCalled) { mb.m_enableCalled = false; Lifecycle.Call(mb, "OnDisable"); }
                Coroutines.Stop(mb, _ => true);
                CancelInvoke(mb);
            }
            else if (mb.m_awoken) Lifecycle.Call(mb, "OnDestroy");
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time) => s_invokes.Add(new InvokeEntry { mb = mb, method = method, at = Time.time + time });
        static void CancelInvoke(MonoBehaviour mb) => s_invokes.RemoveAll(i => i.mb == (object)mb);
        static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(i) || i.at > Time.time) continue;
                if (!Object.Alive(i.mb)) { s_invokes.Remove(i); continue; }
                s_invokes.Remove(i);
                if (!Lifecycle.Call(i.mb, i.method)) Debug.LogError($"Trying to Invoke method: {i.mb.GetType().Name}.{i.method} couldn't be called.");
            }
        }

        // ---- scenes ----
        static SceneData NewSceneData(string name, string bundle)
        {
            // Handles count up from 1 and every path is built as Assets/Scenes/<name>.unity,
            // whereas in Unity a scene's path is wherever its scene asset actually lies.
            var s = new SceneData { name = name, bundle = bundle, handle = ++s_nextSceneHandle, path = $"Assets/Scenes/{name}.unity" };
            s_allScenes[s.handle] = s;
            return s;
        }
        internal static SceneData SceneByHandle(int h) => s_allScenes.TryGetValue(h, out var s) ? s : null;
        internal static SceneData SceneForNewObjects() => s_building ?? s_active;
        internal static SceneData DontDestroyScene()
        {
            if (s_ddol == null) { s_ddol = NewSceneData("DontDestroyOnLoad", null); s_ddol.isLoaded = true; s_ddol.path = ""; }
            return s_ddol;
        }
        internal static IEnumerable<string> ScenePathsOfBundle(string bundle) => s_sceneDefs.Values.Where(d => d.bundle == bundle).Select(d => $"Assets/Scenes/{d.name}.unity");

        internal static void MoveToScene(GameObject g, SceneData s)
        {
            if (g.m_scene == s) return;
            bool was = g.IsLiveActive;
            g.m_scene?.roots.Remove(g);
            s.roots.Add(g);
            foreach (var x in g.Tree(true)) x.m_scene = s;
            if (was != g.IsLiveActive) Lifecycle.RefreshTree(g);
        }

        internal static bool SetActive(SceneData s)
        {
            if (s == null || !s.isLoaded || s == s_ddol) return false;
            s_active = s;
            return true;
        }

        static SceneDef FindDef(string nameOrPath)
        {
            if (nameOrPath == null) return null;
            var n = Path.GetFileNameWithoutExtension(nameOrPath);
            return s_sceneDefs.TryGetValue(n, out var d) ? d : s_sceneDefs.Values.FirstOrDefault(x => string.Equals(x.name, n, StringComparison.OrdinalIgnoreCase));
        }

        internal static AsyncOperation QueueLoad(string nameOrPath, LoadSceneMode mode)
        {
            var def = FindDef(nameOrPath);
            if (def == null || (def.bundle != null && !AssetBundle.s_loaded.ContainsKey(def.bundle)))
            {
                Debug.LogError($"Scene '{nameOrPath}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                return null;
            }
            var sd = NewSceneData(def.name, def.bundle);
            sd.build = def.build;
            s_scenes.Add(sd);
            var op = new AsyncOperation();
            // The whole load runs in RunOps at the start of the next Step, in one go; Unity may
            // spread an asynchronous load over several frames.
            s_ops.Add(new PendingOp { op = op, run = () => LoadNow(sd, mode) });
            return op;
        }

        internal static AsyncOperation QueueUnload(SceneData s)
        {
            if (s == null || !s_scenes.Contains(s) || s == s_ddol) { Debug.LogError("Scene to unload is invalid"); return null; }
            if (s_scenes.Count(x => x.isLoaded) <= 1 && s.isLoaded) { Debug.LogError("Unloading the last loaded scene is not supported."); return null; }
            var op = new AsyncOperation();
            s_ops.Add(new PendingOp { op = op, run = () => UnloadNow(s) });
            return op;
        }

        internal static void AddPending(AsyncOperation op, Action run) => s_ops.Add(new PendingOp { op = op, run = run });

        static void RunOps()
        {
            foreach (var p in s_ops.ToArray())
            {
                s_ops.Remove(p);
                try { p.run(); } catch (Exception e) { Debug.LogException(e); }
                p.op.SetDone();
            }
        }

        static void LoadNow(SceneData sd, LoadSceneMode mode)
        {
            if (!s_scenes.Contains(sd)) return;
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_scenes.ToArray()) if (s != sd) UnloadNow(s, false);
            var prev = s_building;
            s_building = sd;
            try { sd.build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_building = prev; }
            sd.isLoaded = true;
            if (mode == LoadSceneMode.Single) { SetActive(sd); Time.levelLoadTime = Time.time; }
            foreach (var r in sd.roots.ToArray()) if (!r.m_destroyed && r.m_scene == sd) Lifecycle.RefreshTree(r);
        }

        static void UnloadNow(SceneData s, bool pickNext = true)
        {
            if (!s_scenes.Contains(s)) return;
            foreach (var r in s.roots.ToArray()) DestroyNow(r);
            s_scenes.Remove(s);
            s.isLoaded = false;
            if (s_active == s && pickNext)
            {
                var next = s_scenes.FirstOrDefault(x => x.isLoaded);
                if (next != null) SetActive(next); else s_active = s;
            }
        }
    }
}
