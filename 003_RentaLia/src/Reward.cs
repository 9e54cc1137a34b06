/*
 * Holds the UI parts of one reward entry; SetBreakBoxIconPosition moves the icon to the break-box
 * anchor's anchored position.
 */
using UnityEngine;

public class Reward : MonoBehaviour {
	public Sprite breakBoxBacking;
	public Sprite energyBacking;

	public RectTransform breakBoxAnchor;

	public GameObject AmountObj;
	public AutoImage backing;
	public ValueRoller amount;
	public AutoImage icon;
	public AutoImage currencyIcon;

	public void SetBreakBoxIconPosition(){
		icon.RectTransform ().anchoredPosition = breakBoxAnchor.anchoredPosition;
	}
}
