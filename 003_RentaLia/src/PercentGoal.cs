/*
 * Percent goal bar. The goal marker sits at goal percent of the fill width. Each frame the fill
 * follows the ValueRoller's displayed value, with particles playing while it rolls.
 */
using UnityEngine;

public class PercentGoal : GoalBar
{
	public FillBar fillBar;
	public ParticleSystem barParticles;
	public RectTransform goalPosition;

	public override void SetGoal(int goal)
	{
		base.SetGoal(goal);

		// A goal of 75 on a 400-wide bar puts the marker at x 300.
		goalPosition.anchoredPosition = Vector2.right * (fillBar.RectTransform().rect.width * (goal / 100f));
	}

	public override void SetAmount(int amount)
	{
		base.SetAmount(amount);

		GetComponent<ValueRoller>().Value = amount;
	}

	public void Update()
	{
		ValueRoller goalRoller = GetComponent<ValueRoller>();

		// The displayed value is a percent, so 50 fills half the bar.
		float percent = goalRoller.DisplayValue / 100f;
		fillBar.SetPercent(percent);

		if (goalRoller.IsRolling())
		{
			barParticles.Play(true);
		}
		else if (barParticles.isPlaying)
		{
			barParticles.Stop(true);
		}
	}
}
