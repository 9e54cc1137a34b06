/*
 * Pairs an amount with a currency reference: Purchase deducts it only when CanPurchase finds
 * enough balance, Receive adds it, and Valid requires a positive amount.
 */
using UnityEngine;
using System;

[Serializable]
public class Price {
	public int amount;
	
	[UniqueIDRefFilter(typeof(CurrencyBase))]
	public UniqueIDRef currencyRef;
	
	public bool Purchase() {
		CurrencyBase priceCurrency = GetCurrency();
		
		// With a price of 50 and a balance of 40, nothing is deducted and false is returned.
		if (CanPurchase()) {
			priceCurrency.AddAmount(-amount);
			return true;
		}
		
		return false;
	}
	
	public bool CanPurchase() {
		CurrencyBase priceCurrency = GetCurrency();
		
		return priceCurrency.GetAmount() >= amount;
	}
	
	public void Receive() {
		CurrencyBase priceCurrency = GetCurrency();
		priceCurrency.AddAmount(amount);
	}
	
	public CurrencyBase GetCurrency() {
		return CurrencyBase.GetCurrency(currencyRef);
	}
	
	public bool Valid() {
		return amount > 0;
	}
}
