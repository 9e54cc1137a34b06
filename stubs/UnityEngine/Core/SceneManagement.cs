// Stands in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) over the engine stand-in's scene list.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    [Serializable]
    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        Engine.SceneData Data => Engine.SceneByHandle(m_Handle);
        public int handle => m_Handle;
        public string name => Data?.name;
        public bool isLoaded => Data?.isLoaded ?? false;
        public bool IsValid() => Data != null;
    }

    public static class SceneManager
    {
        static IEnumerable<Engine.SceneData> Listed => Engine.s_scenes;
        public static bool SetActiveScene(Scene scene)
        {
            var d = Engine.SceneByHandle(scene.handle);
            if (d == null || !d.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            return Engine.SetActive(d);
        }
        public static Scene GetSceneByName(string name)
        {
            var d = Listed.FirstOrDefault(s => s.name == name || s.path == name);
            return d != null ? new Scene(d.handle) : default;
        }

        public static void LoadScene(string sceneName) => Engine.QueueLoad(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.QueueUnload(Listed.FirstOrDefault(s => s.name == sceneName || s.path == sceneName));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = Engine.SceneByHandle(scene.handle);
            if (go == null || d == null || !d.isLoaded) throw new ArgumentException("Scene or GameObject is invalid");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            Engine.MoveToScene(go, d);
        }
    }
}
