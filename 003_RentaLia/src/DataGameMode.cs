using UnityEngine;

/// <summary>
/// Shared settings of a game mode, referenced by LevelDataObject.GameMode. A level scene may
/// carry its own configured mode; otherwise the level controller instantiates gameModePrefab.
/// </summary>
[DLCGroupByType]
public class DataGameMode : MonoBehaviour
{
    public GameLevelMode gameModePrefab;

    /// <summary>
    /// Goal widget placed under the HUD's goal area when the mode starts; optional.
    /// </summary>
    public GameObject goalMenuPrefab;

    /// <summary>
    /// The saved level state to restore and keep saving, or null when the mode saves nothing.
    /// </summary>
    public virtual string GetLevelIdToLoad()
    {
        return null;
    }
}
