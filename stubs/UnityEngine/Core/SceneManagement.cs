// Stands in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) over the engine stand-in's scene list.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        Engine.SceneData Data => Engine.SceneByHandle(m_Handle);
        public int handle => m_Handle;
        public string name => Data?.name;
        public string path => Data?.path;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        public bool isDirty => false;
        public int rootCount => Data?.roots.Count ?? 0;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects()
        {
            var d = Data;
            if (d == null) throw new ArgumentException("The scene is invalid.");
            if (!d.isLoaded) throw new ArgumentException("The scene is not loaded.");
            return d.roots.ToArray();
        }
        public void GetRootGameObjects(List<GameObject> r) { r.Clear(); r.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
        static void Raise(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) { var h = sceneLoaded; if (h != null) Raise(() => h(s, m)); }
        internal static void RaiseUnloaded(Scene s) { var h = sceneUnloaded; if (h != null) Raise(() => h(s)); }
        internal static void RaiseActiveChanged(Scene a, Scene b) { var h = activeSceneChanged; if (h != null) Raise(() => h(a, b)); }

        static IEnumerable<Engine.SceneData> Listed => Engine.s_scenes;
        public static int sceneCount => Engine.s_scenes.Count;
        public static int sceneCountInBuildSettings => Engine.SceneCountInBuildSettings;
        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene.handle);
        public static bool SetActiveScene(Scene scene)
        {
            var d = Engine.SceneByHandle(scene.handle);
            if (d == null || !d.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            return Engine.SetActive(d);
        }
        public static Scene GetSceneAt(int index) => new Scene(Engine.s_scenes[index].handle);
        public static Scene GetSceneByName(string name)
        {
            var d = Listed.FirstOrDefault(s => s.name == name || s.path == name);
            return d != null ? new Scene(d.handle) : default;
        }
        public static Scene GetSceneByPath(string path) => GetSceneByName(path);
        public static Scene GetSceneByBuildIndex(int i)
        {
            var d = Listed.FirstOrDefault(s => s.buildIndex == i && i >= 0);
            return d != null ? new Scene(d.handle) : default;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, -1, mode, false);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Engine.QueueLoad(null, sceneBuildIndex, mode, false);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, -1, mode, true);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Engine.QueueLoad(null, sceneBuildIndex, mode, true);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.QueueUnload(Listed.FirstOrDefault(s => s.name == sceneName || s.path == sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Engine.QueueUnload(Listed.FirstOrDefault(s => s.buildIndex == sceneBuildIndex && sceneBuildIndex >= 0));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Engine.QueueUnload(Engine.SceneByHandle(scene.handle));
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => UnloadSceneAsync(scene);
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(sceneName);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = Engine.SceneByHandle(scene.handle);
            if (go == null || d == null || !d.isLoaded) throw new ArgumentException("Scene or GameObject is invalid");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            Engine.MoveToScene(go, d);
        }
    }
}
