using UnityEngine;

/// <summary>
/// an item that can be collected by the player and viewed in the inventory
/// </summary>
[DLCGroupByType]
public class PlayerInventoryItemType : MonoBehaviour {
    public string DisplayName;
    public string DisplayDescription;

    [Tooltip("if checked, object is allowed to exist in the inventory with a value of 0 instead of being removed")]
    public bool AllowZero;


    public int MaxAmount = int.MaxValue;
    /// <summary>
    /// Compares the UniqueID components by Unity object identity, not by their ID strings.
    /// </summary>
    public bool IsSameItemType(PlayerInventoryItemType other)
    {
        return (gameObject.GetComponent<UniqueID>() == other.GetComponent<UniqueID>());
    }

    public bool IsSameItemType(GameObject other)
    {
        return (gameObject.GetComponent<UniqueID>() == other.GetComponent<UniqueID>());
    }


    /// <summary>
    /// A hook for amount changes. The base version does nothing.
    /// </summary>
    public virtual void itemAmountModified(int oldAmount, int newAmount)
    {
    }

}
