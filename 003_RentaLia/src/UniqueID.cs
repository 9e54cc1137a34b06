using UnityEngine;

/// <summary>
/// Gives a prefab or asset a stable ID. Saves, inventories and every UniqueIDRef refer to it by this ID.
/// </summary>
public class UniqueID : MonoBehaviour
{
    [UniqueIdentifier]
    public string ID;
}
