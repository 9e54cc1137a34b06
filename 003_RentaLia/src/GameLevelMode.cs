using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DestructibleStructure;
using LevelSerializer;

/// <summary>
/// Base of the level goals. Begin sets up the goal progress (fresh or restored), listens to
/// destroyed, fallen and loosened blocks and to fired balls, and rolls the level's break boxes.
/// LevelComplete ends the level with its stars and, after the bodies settle, shows the win or
/// lose screen.
/// </summary>
public abstract class GameLevelMode : MonoBehaviour, IBlockDestroyed, IBlockScored
{
	public int OneStarScore;
	public int TwoStarScore;
	public int ThreeStarScore;

	/// <summary>
	/// Chance (0..1) that each break box placed in the level is really there.
	/// </summary>
	public float breakBoxSpawnChance = 0.5f;

	protected HUD hud;
	protected GameObject goalMenu;
	protected GoalProgress goalProgress;
	protected int totalBlocks;
	/// <summary>
	/// Star scores then count the bonus for unthrown crew too.
	/// </summary>
	protected bool newScoringSystem;

	LevelData levelData;
	int blocksDestroyed;
	int maxBlockScore;
	float ballPointsMultiplier = 1f;

	public virtual void Begin(LevelData levelData, SavedLevelStates.AdditionalSaveData saveData, DataGameMode sharedModeData, bool newScoringSystem)
	{
		this.levelData = levelData;
		this.newScoringSystem = newScoringSystem;
		hud = Manager.Instance.hud;
		goalProgress = saveData != null && saveData.currentGoalProgress != null ? saveData.currentGoalProgress : new GoalProgress();
		goalProgress.ObtainedInventory = new GameObject("Obtained Inventory").AddComponent<ItemInventory>();
		goalProgress.ObtainedInventory.transform.SetParent(transform);

		foreach (Block block in FindObjectsOfType<Block>())
		{
			DestructibleTowerBlock towerBlock = block as DestructibleTowerBlock;
			if (block.canBeScored && !(towerBlock && towerBlock.structure && towerBlock.structure.isPlatform))
			{
				totalBlocks++;
				maxBlockScore += ScoreValue(block, true);
			}
		}

		Block.AddBlockDestroyListener(this);
		Block.AddBlockScoredListener(this);
		DestructibleTower.onBlockLoosened += OnBlockLoosened;
		Manager.Instance.onBallFired += OnBallFired;

		if (sharedModeData != null && sharedModeData.goalMenuPrefab != null)
		{
			goalMenu = Instantiate(sharedModeData.goalMenuPrefab, hud.goal.transform, false);
		}
		hud.scoreWidget.Value = goalProgress.score;
		SetStarThresholds(levelData);

		BreakBoxCurrency[] tiers = null;
		foreach (GameLevelBreakBoxObject box in FindObjectsOfType<GameLevelBreakBoxObject>())
		{
			if (tiers == null)
			{
				tiers = levelData.GetBreakBoxTiersForLevel();
			}
			box.Init(breakBoxSpawnChance, tiers);
		}
	}

	protected virtual void OnDestroy()
	{
		Block.RemoveBlockDestroyListener(this);
		Block.RemoveBlockScoredListener(this);
		DestructibleTower.onBlockLoosened -= OnBlockLoosened;
		if (Manager.Instance)
		{
			Manager.Instance.onBallFired -= OnBallFired;
		}
	}

	public virtual List<UniqueIDRef> GetStartingBalls()
	{
		return new List<UniqueIDRef>(Manager.Instance.levelData.GetBalls());
	}

	public virtual bool usesBonusSquadBalls()
	{
		return true;
	}

	/// <summary>
	/// A fixed upgrade level for the stat in this mode, or -1 to use the crew's own.
	/// </summary>
	public virtual int GetBallUpagradeOverride(PlayerThrowable.StatType statType)
	{
		return -1;
	}

	protected virtual bool UsesScore()
	{
		return true;
	}

	protected abstract void SetStarThresholds(LevelData levelData);

	/// <summary>
	/// One star takes oneStarScore, at least 1 so that a winning score rolling up from 0 passes it;
	/// two and three stars a third and two thirds of the way from the goal's share of the blocks'
	/// score to all of it, unless the level overrides them.
	/// </summary>
	protected void SetStarFinalThresholds(LevelData levelData, float goalFraction, int oneStarScore)
	{
		LevelDataObject level = levelData.levelDataObject;
		OneStarScore = Mathf.Max(oneStarScore, 1);
		if (level.overrideStarScore)
		{
			TwoStarScore = level.twoStarScoreOverride;
			ThreeStarScore = level.threeStarScoreOverride;
			return;
		}
		float goalScore = maxBlockScore * goalFraction;
		TwoStarScore = Mathf.RoundToInt(goalScore + (maxBlockScore - goalScore) / 3f);
		ThreeStarScore = Mathf.RoundToInt(goalScore + (maxBlockScore - goalScore) * 2f / 3f);
	}

	/// <summary>
	/// Ends the level: won or lost, bonus for the unthrown crew and stars. With postGameHandling
	/// the win screen (modes with a score) or the lose screen follows once the bodies settle.
	/// </summary>
	protected virtual void LevelComplete(bool win, bool postGameHandling = true)
	{
		bool wasOver = goalProgress.GameOver;
		goalProgress.GameOver = true;
		goalProgress.playerWon = win;
		goalProgress.starsAchieved = 0;
		if (win)
		{
			List<PlayerThrowable> remaining = hud.crewSelect.GetRemainingCrew();
			goalProgress.scoreFromRemainingBalls = 0;
			if (!levelData.levelDataObject.GetEndlessBalls())
			{
				foreach (PlayerThrowable throwable in remaining)
				{
					goalProgress.scoreFromRemainingBalls += throwable.GetScoreForNotShooting();
				}
			}
			goalProgress.starsAchieved = CountStars(remaining.Count);
			if (hud.GoalWidget)
			{
				hud.GoalWidget.Trigger();
			}
		}
		if (postGameHandling && !wasOver)
		{
			StartCoroutine(PostGame(win));
		}
	}

	int CountStars(int ballsLeft)
	{
		LevelDataObject level = levelData.levelDataObject;
		goalProgress.starsEarnedByScore = false;
		if (level.alwaysAwardThreeStars)
		{
			return 3;
		}
		if (level.useOnlyBallsForScore || !UsesScore())
		{
			return ballsLeft >= level.threeStarBallsLeft ? 3 : ballsLeft >= level.twoStarBallsLeft ? 2 : 1;
		}
		goalProgress.starsEarnedByScore = true;
		int score = newScoringSystem ? goalProgress.GetTotalScore() : goalProgress.score;
		return score >= ThreeStarScore ? 3 : score >= TwoStarScore ? 2 : 1;
	}

	IEnumerator PostGame(bool win)
	{
		yield return StartCoroutine(RigidBodyManager.Instance.WaitUntilBodiesStill());
		// Play may have gone on meanwhile (more shots bought).
		if (!goalProgress.GameOver || goalProgress.playerWon != win)
		{
			yield break;
		}
		if (!win)
		{
			hud.GameOverScreen();
		}
		else if (UsesScore())
		{
			hud.VictorScreen();
		}
	}

	protected virtual void OnBallFired(PlayerBall ball, int shotsLeft)
	{
		ballPointsMultiplier = ball.PointsMultiplier;
		if (shotsLeft <= 0)
		{
			StartCoroutine(checkForLoss());
		}
	}

	/// <summary>
	/// Once the crew is used up and the balls and bodies have come to rest, an unmet goal loses.
	/// </summary>
	protected IEnumerator checkForLoss()
	{
		CrewSelect crew = Manager.Instance.hud.crewSelect;
		while (crew.RemainingCrew() > 0 || BallsInPlay())
		{
			yield return null;
		}
		yield return StartCoroutine(RigidBodyManager.Instance.WaitUntilBodiesStill());
		if (!goalProgress.GameOver && crew.RemainingCrew() == 0 && !BallsInPlay())
		{
			LevelComplete(false);
		}
	}

	static bool BallsInPlay()
	{
		foreach (PlayerBall ball in FindObjectsOfType<PlayerBall>())
		{
			Rigidbody body = ball.GetComponent<Rigidbody>();
			if (ball.transform.position.y > -22f && body && body.velocity.magnitude > 0.1f)
			{
				return true;
			}
		}
		return false;
	}

	public virtual void OnBlockDestroyed(Block block, bool zoneDestroyed)
	{
		ScoreBlock(block);
	}

	public virtual void OnBlockHitScoreZone(Block block)
	{
		ScoreBlock(block);
	}

	void ScoreBlock(Block block)
	{
		if (block.canBeScored)
		{
			blocksDestroyed++;
			AddScore(ScoreValue(block, true));
		}
	}

	void OnBlockLoosened(DestructibleTowerBlock block)
	{
		if (block.canBeScored)
		{
			AddScore(ScoreValue(block, false));
		}
	}

	static int ScoreValue(Block block, bool destroyed)
	{
		BlockMaterialType mat = block.blockMat ? block.blockMat.materialObject : null;
		return mat == null ? 0 : destroyed ? mat.scoreValueDestroyed : mat.scoreValueLoosened;
	}

	void AddScore(int value)
	{
		if (UsesScore())
		{
			goalProgress.score += Mathf.RoundToInt(value * ballPointsMultiplier);
			hud.scoreWidget.Value = goalProgress.score;
		}
	}

	public GoalProgress GetGameGoalProgress()
	{
		return goalProgress;
	}

	public int GetBlocksDestroyed()
	{
		return blocksDestroyed;
	}

	/// <summary>
	/// A break box found in the level goes to the level's inventory, awarded on a win.
	/// </summary>
	public void BreakBoxDestroyed(GameLevelBreakBoxObject box)
	{
		goalProgress.ObtainedInventory.AddItem(box.breakBox.gameObject, 1);
	}
}
