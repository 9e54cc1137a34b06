using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityIAP;

/// <summary>
/// A store offer. Bundles with a productID are sold for real money through UnityIAPHandler and are
/// paid out in OnPuchase; the others are paid with price. Either way the player gets every reward.
/// </summary>
[DLCGroupByType]
public class Bundle : MonoBehaviour
{
	public Sprite background;
	public Sprite bundleImage;
	public Sprite CardIcon;
	public float bundleImageScale = 1f;

	public Localize TopDescText;
	public Localize ShortTopDescText;
	public int TopDescTextExtraRows;
	public Color TextThemeColour = Color.white;

	public Price[] rewards = new Price[0];
	public Price price;
	public string productID;

	public GameObject panelPrefab;
	public GameObject PrePurchasePopup;

	/// <summary>
	/// How long the starter pack runs once StartTimer is called.
	/// </summary>
	public float availableHours = 48f;

	/// <summary>
	/// Store purchases waiting for the store's answer, by product. Kept static because the handler
	/// may pay out through another copy of this bundle.
	/// </summary>
	static Dictionary<string, Action<bool>> pendingPurchases = new Dictionary<string, Action<bool>>();

	/// <summary>
	/// onDone gets true once the rewards are given. A store purchase answers later, from
	/// OnPuchase, and not at all if the store never starts it.
	/// </summary>
	public void Purchase(Action<bool> onDone)
	{
		if (!string.IsNullOrEmpty(productID))
		{
			pendingPurchases[productID] = onDone;
			UnityIAPHandler.Instance.BuyProductID(productID);
			return;
		}

		bool success = price.Purchase();
		if (success)
		{
			GiveRewards();
		}
		if (onDone != null)
		{
			onDone(success);
		}
	}

	/// <summary>
	/// Called by UnityIAPHandler for a verified purchase, a restore, or a failure of this bundle's
	/// product.
	/// </summary>
	public void OnPuchase(PurchaseArgs args)
	{
		if (!args.failure)
		{
			GiveRewards();
		}

		Action<bool> onDone;
		if (pendingPurchases.TryGetValue(productID, out onDone))
		{
			pendingPurchases.Remove(productID);
			if (onDone != null)
			{
				onDone(!args.failure);
			}
		}
	}

	void GiveRewards()
	{
		foreach (Price reward in rewards)
		{
			reward.Receive();
		}
	}

	/// <summary>
	/// Empty until the store has loaded its products.
	/// </summary>
	public string GetLocalizedPrice()
	{
		Product product = UnityIAPHandler.Instance.GetProduct(productID);
		if (product == null)
		{
			return string.Empty;
		}
		return product.metadata.localizedPriceString;
	}

	/// <summary>
	/// The starter pack (the offer whose panel shows StarterPackDisplay) runs only until the end
	/// StartTimer set. Any offer is gone once one of its rewards is held at its MaxAmount, as a
	/// one-time item (a coin doubler) is after its purchase.
	/// </summary>
	public bool IsAvailable()
	{
		if (panelPrefab != null && panelPrefab.GetComponent<StarterPackDisplay>() != null)
		{
			long endTicks = PlayerInventory.Instance.FindItemDataByType<GameOptions>().StarterPackAvailableTimeSpan;
			if (new DateTime(endTicks) <= GlobalTimer.Instance.Now())
			{
				return false;
			}
		}

		foreach (Price reward in rewards)
		{
			CurrencyBase currency = reward.GetCurrency();
			if (currency.GetAmount() >= currency.MaxAmount)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Starts the limited-time offer: it ends availableHours from now. A timer started before
	/// keeps its end.
	/// </summary>
	public void StartTimer()
	{
		GameOptions options = PlayerInventory.Instance.FindItemDataByType<GameOptions>();
		if (options.StarterPackAvailableTimeSpan == 0)
		{
			options.StarterPackAvailableTimeSpan = GlobalTimer.Instance.Now().AddHours(availableHours).Ticks;
		}
	}
}
