using UnityEngine;

/// <summary>
/// An inventory item counted as an amount (coins, diamonds, energy, break boxes). The amount lives
/// in the PlayerInventory entry that shares this object's UniqueID, so the calls work on the data
/// prefab and on its inventory copy alike.
/// </summary>
public class CurrencyBase : PlayerInventoryItemType
{
	public Sprite icon;
	public Sprite iconLarge;

	/// <summary>
	/// Negative amounts spend. The inventory clamps the result to 0..MaxAmount.
	/// </summary>
	public virtual void AddAmount(int amount)
	{
		PlayerInventory.Instance.AddItem(gameObject, amount);
	}

	public virtual int GetAmount()
	{
		return PlayerInventory.Instance.GetItemAmount(gameObject);
	}

	public virtual int GetMaxAmount()
	{
		return MaxAmount;
	}

	/// <summary>
	/// The amount over every item of this kind; a plain currency has just its own.
	/// </summary>
	public virtual int GetAggregateAmount()
	{
		return GetAmount();
	}

	/// <summary>
	/// The inventory copy is preferred; a currency the player has never held comes from the data.
	/// </summary>
	public static CurrencyBase GetCurrency(UniqueIDRef id)
	{
		PlayerInventoryItem item = PlayerInventory.Instance.FindItem(id);
		if (item != null)
		{
			return item.ItemType.GetComponent<CurrencyBase>();
		}
		return DataManager.Instance.LoadObjectSYNC<CurrencyBase>(id);
	}
}
