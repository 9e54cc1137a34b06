/*
 * Shows a currency's amount as text, as a rolling value, as a fill bar, or as any mix of these.
 * Start waits frame by frame for a ready inventory, subscribes to its changes and resolves the
 * currency. After that, a change to any currency item or to the maximum refreshes the display, and
 * the fill bar follows the roller's displayed value each frame.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class SyncInventoryAmount : MonoBehaviour
{
	public TextMeshProUGUI amountLabel;
	public bool autoUpdate = true;

	public ValueRoller valueRoller;
	public FillBar fillBar;

	[UniqueIDRefFilter(typeof(CurrencyBase))]
	public UniqueIDRef inventoryItemRef;

	[Tooltip("When this is enabled, it will update the value using all currency items for the selected type")]
	public bool useCurrencyAggregate;
	public bool showMax;

	[HideInInspector]
	public bool updateFlag = true;

	CurrencyBase currency;
	int currentAmount;
	int currentMax;
	
	IEnumerator Start()
	{
		do
		{
			yield return null;	
		}while(PlayerInventory.Instance == null || !PlayerInventory.Instance.IsReadyToUse);
		
		PlayerInventory.Instance.onInventoryModified += InventoryModified;

		GetCurrencyRefs();
		SetAmount();
	}

	/// <summary>
	/// Unsubscribes so the inventory stops calling back into a destroyed component.
	/// </summary>
	void OnDestroy()
	{
		if(PlayerInventory.Instance)
		{
			PlayerInventory.Instance.onInventoryModified -= InventoryModified;
		}
	}

	int GetCurrencyAmount()
	{
		if(useCurrencyAggregate)
		{
			return currency.GetAggregateAmount();
		}
		else
		{
			return currency.GetAmount();
		}
	}

	void Update()
	{
		// Does nothing until Start has resolved the currency.
		if(currency == null) return;

		if(autoUpdate)
		{
			// Catches changes to the maximum, which may arrive without any inventory event.
			if(currentMax != currency.GetMaxAmount())
			{
				SetAmount();
			}
		}
		
		// When both are present, the bar tracks the roller's displayed value rather than the
		// target amount.
		if(updateFlag)
			if(valueRoller != null && fillBar != null)
				fillBar.SetPercent((float)valueRoller.DisplayValue/(float)currency.GetMaxAmount());
	}
	
	void SetAmount()
	{		
		currentAmount = GetCurrencyAmount();
		currentMax = currency.GetMaxAmount();
		
		if(amountLabel != null)
		{
			amountLabel.text = currentAmount.ToString();
		}
		
		if(valueRoller != null)
		{
			valueRoller.Value = currentAmount;
			if(showMax)
				valueRoller.SetPostfix("/"+currentMax);
		}
		else if(fillBar != null)
		{
			fillBar.SetPercent((float)currentAmount/(float)currentMax);
		}
	}
	
	void InventoryModified(PlayerInventoryItem itemModification, int deltaQuantity, int previousAmount)
	{
		// A change to any currency item triggers a refresh, not only a change to this one.
		if(autoUpdate && itemModification.ItemType.GetComponent<CurrencyBase>())
		{
			SetAmount();
		}
	}
	
	void GetCurrencyRefs()
	{
		PlayerInventoryItem item = PlayerInventory.Instance.FindItem(inventoryItemRef);
		currency = item.ItemType.GetComponent<CurrencyBase>();
	}
}
