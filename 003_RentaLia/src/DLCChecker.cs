using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Compares the bundle manifest the content source offers with the cached one. Applying an update
/// drops the cached content and boots the game again, which loads every bundle afresh.
/// </summary>
public static class DLCChecker
{
    private static List<DataAssetBundleInfo> offeredManifest;
    private static bool lastResultHasUpdate;

    public static IEnumerator DoCheckForDLC(MonoBehaviour host)
    {
        lastResultHasUpdate = false;
        List<DataAssetBundleInfo> offered = null;
        yield return host.StartCoroutine(DataManager.Instance.FetchManifest(m => offered = m));
        offeredManifest = offered;
        List<DataAssetBundleInfo> cached = DataManager.CachedManifest;
        // With nothing cached yet (first boot) there is nothing stale to replace.
        lastResultHasUpdate = offered != null && cached != null && !SameContent(offered, cached);
    }

    public static bool LastResultHasUpdate()
    {
        return lastResultHasUpdate;
    }

    public static void ApplyUpdate()
    {
        Caching.ClearCache();
        DataManager.Instance.UnloadAllBundles();
        if (offeredManifest != null)
        {
            DataManager.CachedManifest = offeredManifest;
        }
        lastResultHasUpdate = false;
        SceneManager.LoadScene("bootup");
    }

    private static bool SameContent(List<DataAssetBundleInfo> a, List<DataAssetBundleInfo> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }
        Dictionary<string, string> hashes = new Dictionary<string, string>();
        foreach (DataAssetBundleInfo info in b)
        {
            hashes[info.name] = info.hash;
        }
        foreach (DataAssetBundleInfo info in a)
        {
            string hash;
            if (!hashes.TryGetValue(info.name, out hash) || hash != info.hash)
            {
                return false;
            }
        }
        return true;
    }
}
