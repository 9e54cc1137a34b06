/// <summary>
/// Serializable record holding a name and a hash, both plain strings.
/// </summary>
[System.Serializable]
public class DataAssetBundleInfo
{
	public string name;
	public string hash;
}
