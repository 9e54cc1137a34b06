using UnityEngine;
/// <summary>
/// Player inventory item for a block that will be graphically displayed to the user
/// </summary>
[DLCGroupByType]
public class PlayerInventoryItemTypeblockMat : MonoBehaviour {
    /// <summary>
    /// type of block this block represents i.e. concrete, wood, glass...
    /// </summary>
    public enum MatType { CONCRETE = 0, EXPLOSIVE, GLASS, STEEL, WOOD, INVINCIBLE }
    /// <summary>
    /// Enum values count up from CONCRETE = 0 in declaration order, so reordering the enum changes
    /// the stored numbers.
    /// </summary>
    public MatType MatTypeValue;

}
