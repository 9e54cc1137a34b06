/*
 * Goal bar that also shows a text count of the form amount/goal, such as 3/10.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BreakBoxChestGoal : GoalBar {

	public TextMeshProUGUI amountLabel;
	public AutoImage boxIcon;

	private int evictTotal;

	public override void SetGoal (int goal)
	{
		// The total is stored before SetAmount(0), because the label reads it.
		base.SetGoal (goal);
		evictTotal = goal;
		SetAmount (0);

	}

	public override void SetAmount( int amount )
	{
		base.SetAmount (amount);
		amountLabel.text = amount.ToString() + "/" + evictTotal;
	}

}
