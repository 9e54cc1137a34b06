/*
 * Keeps one static instance, set in Awake, so static calls can adjust, read or identify the
 * diamond balance without holding a reference.
 */
using UnityEngine;

public class Diamonds : CurrencyBase {
	static private Diamonds instance;
	
	private void Awake() {
		instance = this;
	}
	
	static public void AdjustDiamonds(int amount) {
		instance.AddAmount(amount);
	}
	
	static public int GetDiamonds() {
		return instance.GetAmount();
	}

	static public UniqueIDRef GetRef() {
		return instance.GetComponent<UniqueID>();
	}		
}
