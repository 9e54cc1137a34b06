// Stands in for UnityEngine.ScriptableObject and Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            var t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null);
            return t != null ? CreateInstance(t) : null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            if (type.Assembly != typeof(Object).Assembly) Clone.FillDefaults(so);
            Created(so);
            return so;
        }
        internal static void Created(ScriptableObject so)
        {
            Engine.Register(so);
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
        }
    }

    public static class Resources
    {
        static bool Fits(Object o, Type t) => Object.Alive(o) && (t.IsInstanceOfType(o) || (o is GameObject g && typeof(Component).IsAssignableFrom(t) && g.GetComponent(t) != null));
        static Object As(Object o, Type t) => t.IsInstanceOfType(o) ? o : ((GameObject)o).GetComponent(t);

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type) => Engine.s_resources.TryGetValue(path, out var o) && Fits(o, type) ? As(o, type) : null;
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            var pre = path.TrimEnd('/');
            return Engine.s_resources.Where(p => (pre.Length == 0 || p.Key == pre || p.Key.StartsWith(pre + "/")) && Fits(p.Value, type)).Select(p => As(p.Value, type)).ToArray();
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest();
            Engine.AddPending(r, () => r.m_asset = Load(path, type));
            return r;
        }
        /// <summary>
        /// Nothing is unloaded here and the returned operation is already finished, whereas Unity
        /// unloads the assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset => m_asset;
    }
}
