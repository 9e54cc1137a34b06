using System.Collections.Generic;
using UnityEngine;

#region Break box currency

/// <summary>
/// The various different kinds of break boxes.
/// </summary>
[DLCGroupByType]
public class BreakBoxCurrency : CurrencyBase
{
	[System.Serializable]
	public struct RarityTier
	{
		public enum Rarity
		{
			COMMON = 0,
			UNCOMMON = 1,
			RARE = 2,
			EPIC = 3
		}

		public Rarity rarityId;

		/// <summary>
		/// The percentage to spawn.
		/// </summary>
		public float percentageToSpawn;
		public GameObject modelPrefab;

		public Sprite hudIcon;
		public Sprite hudIconLg;
		public GameObject hiLightPrefab;


		/// <summary>
		/// What you get when you destroy a break box in a normal level (does not have to be a reward).
		/// </summary>
		public GameObject InLevelImpact;

		/// <summary>
		/// What you get when you destroy a break box in a break box level (does not have to be a reward).
		/// </summary>
		public GameObject InBreakBoxLevelImpact;

		public AudioClip boxDestructionSound;

		public float sizeScale;
	}

	/// <summary>
	/// Comparer for break box rarities (sorting).
	/// </summary>
	public class RarityCompare : IComparer<BreakBoxCurrency>
	{
		/// <summary>
		/// Sorts rarer boxes first, by lower spawn percentage; equal percentages compare as equal.
		/// </summary>
		public int Compare(BreakBoxCurrency x, BreakBoxCurrency y)
		{
			if (x.rarity.percentageToSpawn < y.rarity.percentageToSpawn)
			{
				return -1;
			}
			else if (x.rarity.percentageToSpawn > y.rarity.percentageToSpawn)
			{
				return 1;
			}

			return 0;
		}
	}

	public RarityTier rarity;

	/// <summary>
	/// Cache of inventory break box items, filled lazily on first access.
	/// </summary>
	static List<BreakBoxCurrency> currency_ = null;

	static List<BreakBoxCurrency> currency {
		get {
            if(currency_ == null) {
				ResetCurrencyRefs();
			}
            return currency_;
		}
    }

	/// <summary>
	/// Rebuilds the cache from the inventory; call this after the inventory's items change.
	/// </summary>
	public static void ResetCurrencyRefs() {
		currency_ = new List<BreakBoxCurrency>();
        PlayerInventory.Instance.FindItemsByType<BreakBoxCurrency>(currency_);
    }

	public static void AddAmount(int amount, RarityTier.Rarity rarity)
	{
		// Adds to every item with this rarity, so duplicate tiers each get the amount.
		foreach(BreakBoxCurrency c in currency)
		{
			if(c.rarity.rarityId == rarity)
			{
				c.AddAmount(amount);
			}
		}
	}

	/// <summary>
	/// Returns the first matching tier's amount, or 0 when no item has that rarity.
	/// </summary>
	public static int GetAmount(RarityTier.Rarity rarity)
	{
		foreach(BreakBoxCurrency c in currency)
		{
			if(c.rarity.rarityId == rarity)
			{
				return c.GetAmount();
			}
		}

		return 0;
	}

	/// <summary>
	/// Sums all tiers, e.g. 3 common plus 1 epic gives 4.
	/// </summary>
	public static int GetTotalBreakBoxes() 
	{
		int ret = 0;
		foreach (BreakBoxCurrency c in currency)
		{
			ret += c.GetAmount();
		}
		return ret;
	}

	public override int GetAggregateAmount()
	{
		return GetTotalBreakBoxes();
	}
}

#endregion
