// Stands in for UnityEngine.AssetBundle (+requests) and Caching: an in-memory store filled by Engine.AddBundle / Engine.AddScene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static readonly Dictionary<string, AssetBundle> s_loaded = new Dictionary<string, AssetBundle>();
        Object[] m_assets;
        bool m_unloaded;

        static AssetBundle Open(string bundleName, string shown)
        {
            if (bundleName == null || !Engine.s_bundleStore.TryGetValue(bundleName, out var assets))
            {
                Debug.LogError($"Unable to open archive file: {shown}");
                return null;
            }
            if (s_loaded.ContainsKey(bundleName))
            {
                Debug.LogError($"The AssetBundle '{shown}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var b = new AssetBundle { name = bundleName, m_assets = assets };
            s_loaded[bundleName] = b;
            return b;
        }

        /// <summary>
        /// Only the file name is looked up, so any directory gives the same bundle, unlike Unity,
        /// which reads the given path.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => Open(path == null ? null : Path.GetFileName(path), path);
        /// <summary>
        /// The CRC is ignored, where Unity fails the load on a mismatch.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path);
        /// <summary>
        /// The offset is ignored too, while Unity starts reading the file there.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) => LoadFromFile(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => Later(() => LoadFromFile(path));
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => LoadFromFileAsync(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) => LoadFromFileAsync(path);
        static AssetBundleCreateRequest Later(Func<AssetBundle> f)
        {
            var r = new AssetBundleCreateRequest();
            Engine.AddPending(r, () => r.m_bundle = f());
            return r;
        }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_loaded.Values.ToArray();


        static bool NameMatches(Object a, string n)
        {
            if (!Alive(a) || n == null) return false;
            return string.Equals(a.name, n, StringComparison.OrdinalIgnoreCase) || string.Equals(a.name, Path.GetFileNameWithoutExtension(n), StringComparison.OrdinalIgnoreCase);
        }
        static bool Fits(Object a, Type t) => t.IsInstanceOfType(a) || (a is GameObject g && typeof(Component).IsAssignableFrom(t) && g.GetComponent(t) != null);
        static Object As(Object a, Type t) => t.IsInstanceOfType(a) ? a : ((GameObject)a).GetComponent(t);
        Object[] Assets { get { if (m_unloaded) throw new InvalidOperationException("AssetBundle has been unloaded."); return m_assets; } }

        /// Lower-case names of the assets, as the engine lists asset paths.
        public string[] GetAllScenePaths() => Engine.ScenePathsOfBundle(name).ToArray();
        public bool Contains(string n) => Assets.Any(a => NameMatches(a, n));
        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
        public Object[] LoadAllAssets(Type type) => Assets.Where(a => Alive(a) && Fits(a, type)).Select(a => As(a, type)).ToArray();
        /// <summary>
        /// The flag is ignored, while Unity with true also destroys the objects loaded from the
        /// bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_unloaded) return;
            m_unloaded = true;
            if (s_loaded.TryGetValue(name, out var b) && b == this) s_loaded.Remove(name);
            m_destroyed = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object[] m_all = new Object[0];
        public Object asset => m_all.FirstOrDefault();
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_bundle;
        public AssetBundle assetBundle => m_bundle;
    }

    public static class Caching
    {
        public static bool ClearCache() => true;
        public static bool ready => true;
    }
}
