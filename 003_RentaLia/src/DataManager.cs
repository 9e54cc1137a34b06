using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The asset database. Bundles are read by name from the content folder (StreamingAssets). Every
/// prefab in a loaded bundle that carries a UniqueID is indexed by that ID, and every scene by its
/// name and path, so UniqueIDRefs resolve to them. Created on first use and kept across scene loads.
/// </summary>
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// The bundle whose TextAsset lists the content's bundles (a JSON array of DataAssetBundleInfo).
    /// </summary>
    public const string BootBundleName = "boot";
    private const string CachedManifestKey = "DataBundleManifest";

    private static DataManager instance;

    public static DataManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DataManager>();
                if (instance == null)
                {
                    instance = new GameObject("DataManager").AddComponent<DataManager>();
                }
            }
            return instance;
        }
    }

    public class LoadAssetBundleResponse : CustomYieldInstruction
    {
        internal AssetBundleCreateRequest request;
        internal bool done;

        public override bool keepWaiting
        {
            get { return !done; }
        }

        /// <summary>
        /// True while the bundle is still being fetched from the content source.
        /// </summary>
        public bool isDownloading
        {
            get { return request != null && !done; }
        }
    }

    /// <summary>
    /// Resolves once no bundle load is in flight, so an object whose bundle is still loading is found.
    /// </summary>
    public class LoadObjectRequest : CustomYieldInstruction
    {
        private readonly DataManager owner;
        private readonly UniqueIDRef id;
        private bool resolved;
        private Object obj;

        internal LoadObjectRequest(DataManager owner, UniqueIDRef id)
        {
            this.owner = owner;
            this.id = id;
        }

        public Object Obj
        {
            get { Resolve(); return obj; }
        }

        public override bool keepWaiting
        {
            get { Resolve(); return !resolved; }
        }

        private void Resolve()
        {
            if (!resolved && owner.loading.Count == 0)
            {
                obj = owner.Find(id);
                resolved = true;
            }
        }
    }

    private readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
    private readonly Dictionary<string, LoadAssetBundleResponse> loading = new Dictionary<string, LoadAssetBundleResponse>();
    private readonly Dictionary<string, List<string>> bundleKeys = new Dictionary<string, List<string>>();
    private readonly Dictionary<string, Object> objects = new Dictionary<string, Object>();
    private readonly List<string> objectOrder = new List<string>();
    private readonly Dictionary<string, string> sceneNames = new Dictionary<string, string>();
    private readonly Dictionary<Type, List<UniqueIDRef>> typeIndex = new Dictionary<Type, List<UniqueIDRef>>();

    /// <summary>
    /// True once bundles are loaded and none is still loading, so the ID index is complete.
    /// </summary>
    public bool IsReady
    {
        get { return bundles.Count > 0 && loading.Count == 0; }
    }

    private static string ContentPath(string bundleName)
    {
        return Application.streamingAssetsPath + "/" + bundleName;
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Reads the bundle manifest the content source offers; calls back with null when there is none.
    /// </summary>
    public IEnumerator FetchManifest(Action<List<DataAssetBundleInfo>> onDone)
    {
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(ContentPath(BootBundleName));
        yield return request;
        AssetBundle boot = request.assetBundle;
        List<DataAssetBundleInfo> manifest = null;
        if (boot != null)
        {
            foreach (Object asset in boot.LoadAllAssets())
            {
                TextAsset text = asset as TextAsset;
                if (text != null)
                {
                    manifest = JsonConvert.DeserializeObject<List<DataAssetBundleInfo>>(text.text);
                }
            }
            boot.Unload(false);
        }
        onDone(manifest);
    }

    /// <summary>
    /// The manifest of the content this device runs on, kept in the player prefs. Null before the first boot.
    /// </summary>
    public static List<DataAssetBundleInfo> CachedManifest
    {
        get
        {
            string json = PlayerPrefs.GetString(CachedManifestKey, string.Empty);
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<DataAssetBundleInfo>>(json);
        }
        set
        {
            if (value == null)
            {
                PlayerPrefs.DeleteKey(CachedManifestKey);
            }
            else
            {
                PlayerPrefs.SetString(CachedManifestKey, JsonConvert.SerializeObject(value));
            }
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Fetches the content manifest; on first boot it becomes the cached one.
    /// </summary>
    public IEnumerator DownloadBootBundle()
    {
        List<DataAssetBundleInfo> offered = null;
        yield return StartCoroutine(FetchManifest(m => offered = m));
        if (offered != null && CachedManifest == null)
        {
            CachedManifest = offered;
        }
    }

    /// <summary>
    /// Starts loading a bundle and indexing its objects. A bundle already loaded or loading answers at once.
    /// preloadAssets asks for every asset up front; this store always loads them all to index them.
    /// </summary>
    public LoadAssetBundleResponse LoadBundleEx(string bundleName, bool preloadAssets = false)
    {
        LoadAssetBundleResponse response;
        if (loading.TryGetValue(bundleName, out response))
        {
            return response;
        }
        response = new LoadAssetBundleResponse();
        if (bundles.ContainsKey(bundleName))
        {
            response.done = true;
            return response;
        }
        loading[bundleName] = response;
        response.request = AssetBundle.LoadFromFileAsync(ContentPath(bundleName));
        StartCoroutine(FinishBundleLoad(bundleName, response));
        return response;
    }

    public IEnumerator LoadBundle(string bundleName)
    {
        yield return LoadBundleEx(bundleName);
    }

    private IEnumerator FinishBundleLoad(string bundleName, LoadAssetBundleResponse response)
    {
        yield return response.request;
        AssetBundle bundle = response.request.assetBundle;
        if (bundle == null)
        {
            Debug.LogError("DataManager: could not load bundle " + bundleName);
        }
        else
        {
            bundles[bundleName] = bundle;
            Index(bundleName, bundle);
        }
        loading.Remove(bundleName);
        response.done = true;
    }

    private void Index(string bundleName, AssetBundle bundle)
    {
        List<string> keys = new List<string>();
        foreach (Object asset in bundle.LoadAllAssets())
        {
            GameObject go = asset as GameObject;
            UniqueID uid = go != null ? go.GetComponent<UniqueID>() : null;
            if (uid == null || string.IsNullOrEmpty(uid.ID))
            {
                continue;
            }
            if (!objects.ContainsKey(uid.ID))
            {
                objectOrder.Add(uid.ID);
            }
            objects[uid.ID] = go;
            keys.Add(uid.ID);
        }
        foreach (string path in bundle.GetAllScenePaths())
        {
            string sceneName = Path.GetFileNameWithoutExtension(path);
            sceneNames[path] = sceneName;
            sceneNames[sceneName] = sceneName;
            keys.Add(path);
            keys.Add(sceneName);
        }
        bundleKeys[bundleName] = keys;
        typeIndex.Clear();
    }

    /// <summary>
    /// Unloads a bundle and drops its objects and scenes from the index. Objects already made from it stay.
    /// </summary>
    public void UnloadBundle(string bundleName)
    {
        AssetBundle bundle;
        if (!bundles.TryGetValue(bundleName, out bundle))
        {
            return;
        }
        foreach (string key in bundleKeys[bundleName])
        {
            if (objects.Remove(key))
            {
                objectOrder.Remove(key);
            }
            sceneNames.Remove(key);
        }
        bundleKeys.Remove(bundleName);
        bundles.Remove(bundleName);
        typeIndex.Clear();
        bundle.Unload(false);
    }

    public void UnloadAllBundles()
    {
        foreach (string bundleName in new List<string>(bundles.Keys))
        {
            UnloadBundle(bundleName);
        }
    }

    private Object Find(UniqueIDRef id)
    {
        Object obj = null;
        if (!string.IsNullOrEmpty(id.ID))
        {
            objects.TryGetValue(id.ID, out obj);
        }
        return obj;
    }

    /// <summary>
    /// Every indexed ID whose object has a T (subclasses included), in load order.
    /// </summary>
    public List<UniqueIDRef> GetIDsByType<T>()
    {
        List<UniqueIDRef> ids;
        if (!typeIndex.TryGetValue(typeof(T), out ids))
        {
            ids = new List<UniqueIDRef>();
            foreach (string id in objectOrder)
            {
                if (AsType(objects[id], typeof(T)) != null)
                {
                    ids.Add(new UniqueIDRef { ID = id });
                }
            }
            typeIndex[typeof(T)] = ids;
        }
        return new List<UniqueIDRef>(ids);
    }

    private static object AsType(Object obj, Type type)
    {
        if (obj == null || type.IsInstanceOfType(obj))
        {
            return obj;
        }
        GameObject go = obj as GameObject;
        return go != null ? go.GetComponent(type) : null;
    }

    public Object LoadObjectSYNC(UniqueIDRef id, bool warnIfMissing = true)
    {
        Object obj = Find(id);
        if (obj == null && warnIfMissing)
        {
            Debug.LogWarning("DataManager: no object with ID " + id);
        }
        return obj;
    }

    public T LoadObjectSYNC<T>(UniqueIDRef id) where T : class
    {
        return AsType(Find(id), typeof(T)) as T;
    }

    /// <summary>
    /// One result per ref, in order; null where a ref does not resolve.
    /// </summary>
    public List<T> LoadObjectsSYNC<T>(List<UniqueIDRef> ids) where T : class
    {
        List<T> result = new List<T>(ids.Count);
        foreach (UniqueIDRef id in ids)
        {
            result.Add(LoadObjectSYNC<T>(id));
        }
        return result;
    }

    /// <summary>
    /// Returns null for an ID that is unknown while no bundle is loading.
    /// </summary>
    public LoadObjectRequest LoadObject(UniqueIDRef id, bool downloadIfNeeded)
    {
        if (loading.Count == 0 && Find(id) == null)
        {
            return null;
        }
        return new LoadObjectRequest(this, id);
    }

    /// <summary>
    /// The name of a scene in a loaded bundle, by ID (its name or path); null if unknown.
    /// </summary>
    public string GetSceneName(UniqueIDRef scene)
    {
        string sceneName = null;
        if (!string.IsNullOrEmpty(scene.ID))
        {
            sceneNames.TryGetValue(scene.ID, out sceneName);
        }
        return sceneName;
    }

    public IEnumerator LoadScene(UniqueIDRef scene, bool additive)
    {
        string sceneName = GetSceneName(scene);
        if (sceneName == null)
        {
            Debug.LogError("DataManager: no scene with ID " + scene);
            yield break;
        }
        yield return SceneManager.LoadSceneAsync(sceneName, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
    }
}
