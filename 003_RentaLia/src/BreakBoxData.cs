/*
 * Holds two persisted values: the last collection time and an unlock flag.
 */
using UnityEngine;
using System;

[DLCGroupByType]
public class BreakBoxData : MonoBehaviour {

	[InventorySaveable]
	public DateTime StateTimeLastCollected;

	[InventorySaveable]
	public bool HasUserUnlockedBreakBox;
}
