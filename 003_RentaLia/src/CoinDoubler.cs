/*
 * Currency type that adds nothing to the shared currency base.
 */
using UnityEngine;

public class CoinDoubler : CurrencyBase
{
	
}
