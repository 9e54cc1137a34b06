/*
 * Counts eviction targets knocked out toward the level goal and wins once all are out. Begin runs
 * the base setup, takes the goal total from the targets found, shows the goal on the HUD and then
 * subscribes to evictions; OnDestroy unsubscribes.
 */
using UnityEngine;
using LevelSerializer;

/// <summary>
/// Eviction goal: every eviction robot in the level must be knocked out.
/// </summary>
public class GameLevelModeEviction : GameLevelMode
{
	EvictGoal goal;

	public override void Begin(LevelData levelData, SavedLevelStates.AdditionalSaveData saveData, DataGameMode sharedModeData, bool newScoringSystem)
	{
		base.Begin(levelData, saveData, sharedModeData, newScoringSystem);

		GameLevelEvictionTarget[] targets = FindObjectsOfType<GameLevelEvictionTarget>();
		// Restored progress keeps its saved total, so only a fresh start counts the targets.
		if (saveData == null || saveData.currentGoalProgress == null)
		{
			goalProgress.goalTotal = targets.Length;
		}

		// Robots the ball alone cannot evict make the level hard.
		bool hard = false;
		foreach (GameLevelEvictionTarget target in targets)
		{
			hard |= !target.canBallDestroy;
		}

		hud.InitEvictGoal();
		goal = hud.goal.GetComponentInChildren<EvictGoal>();
		goal.SetDifficulty(hard);
		goal.SetGoal(goalProgress.goalTotal);
		goal.SetAmount(goalProgress.goalValue);

		GameLevelEvictionTarget.onEvicted += OnTargetEvicted;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		GameLevelEvictionTarget.onEvicted -= OnTargetEvicted;
	}

	void OnTargetEvicted(GameLevelEvictionTarget target)
	{
		goalProgress.goalValue++;
		goalProgress.progressTowardGoalPercentage = (float)goalProgress.goalValue / goalProgress.goalTotal;
		goal.SetAmount(goalProgress.goalValue);

		// GameOver stops a later eviction from ending the level again.
		if (!goalProgress.GameOver && goalProgress.goalValue >= goalProgress.goalTotal)
		{
			LevelComplete(true);
		}
	}

	protected override void SetStarThresholds(LevelData levelData)
	{
		// With no goal share, two stars need a third of the full block score and three stars two
		// thirds; one star needs a score of 1.
		SetStarFinalThresholds(levelData, 0f, 0);
	}
}
