/*
 * Eviction goal bar that shows "amount/total" and a robot icon whose sprite depends on difficulty,
 * on top of the base GoalBar throb.
 */
using UnityEngine;
using TMPro;

public class EvictGoal : GoalBar
{
	public TextMeshProUGUI amountLabel;
	public AutoImage evictIcon;
	public Sprite greenRobotSprite;
	public Sprite blueRobotSprite;

	int evictTotal;

	public void SetDifficulty(bool hard)
	{
		evictIcon.SetSprite(hard ? blueRobotSprite : greenRobotSprite);
	}

	public override void SetGoal(int goal)
	{
		base.SetGoal(goal);

		evictTotal = goal;

		// Resetting to 0 refreshes the label to "0/goal" as soon as the total changes.
		SetAmount(0);
	}

	public override void SetAmount(int amount)
	{
		base.SetAmount(amount);

		amountLabel.text = amount + "/" + evictTotal;
	}
}
