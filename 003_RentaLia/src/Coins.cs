/*
 * Static access to the coin amount and ID through the last Coins object to wake; no call works
 * before one has.
 */
using UnityEngine;

public class Coins : CurrencyBase {
	static private Coins instance;
	
	private void Awake() {
		instance = this;
	}
	
	static public void AdjustCoins(int amount) {
		instance.AddAmount(amount);
	}
	
	static public int GetCoins() {
		return instance.GetAmount();
	}

	static public UniqueIDRef GetRef() {
		return instance.GetComponent<UniqueID>();
	}		
}
