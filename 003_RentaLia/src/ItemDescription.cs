using UnityEngine;

/// <summary>
/// What a popup keeps of an inventory entry: the item object. Built from a PlayerInventoryItem
/// (null stays null).
/// </summary>
public class ItemDescription
{
	public GameObject ItemType;

	public static implicit operator ItemDescription(PlayerInventoryItem item)
	{
		if (item == null)
		{
			return null;
		}
		return new ItemDescription { ItemType = item.ItemType };
	}
}
