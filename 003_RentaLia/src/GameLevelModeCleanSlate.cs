/*
 * A level mode that is won by destroying a set percentage of scorable blocks, either by breaking
 * them or by knocking them into a score zone. Begin sets the block total for a fresh run and shows
 * the goal on the HUD. Each scored block then adds one to the progress, recomputes the fraction,
 * refreshes the widget and checks for the win.
 */
using UnityEngine;

public class GameLevelModeCleanSlate : GameLevelMode
{
    public float percentageToWin = 100f;

    public  override void Begin(LevelData levelData, LevelSerializer.SavedLevelStates.AdditionalSaveData saveData, DataGameMode sharedModeData, bool newScoringSystem)
    {
        base.Begin(levelData, saveData, sharedModeData, newScoringSystem);

        // Saved progress keeps its own goal total; the total and the clamp of percentageToWin
        // apply only to a fresh start.
        if (saveData == null || saveData.currentGoalProgress == null)
        {
            goalProgress.goalTotal = totalBlocks;
            percentageToWin = Mathf.Clamp(percentageToWin, 0f, 100f);
        }

        hud.InitPercentGoal();
        hud.GoalWidget.SetGoal((int)percentageToWin);
        // Progress is stored as a 0 to 1 fraction, so it is scaled by 100 and truncated for
        // display.
        hud.GoalWidget.SetAmount((int)(goalProgress.progressTowardGoalPercentage * 100f));
    }

    public override void OnBlockDestroyed(DestructibleStructure.Block block, bool zoneDestroyed)
    {
        base.OnBlockDestroyed(block, zoneDestroyed);

        if (block.canBeScored)
        {
            blockDestroy(block, true);
        }
    }

    public override void OnBlockHitScoreZone(DestructibleStructure.Block block)
    {
        base.OnBlockHitScoreZone(block);

        if (block.canBeScored)
        {
            blockDestroy(block, true);
        }
    }

    protected virtual void blockDestroy (DestructibleStructure.Block block, bool zoneDestroyed)
    {
        goalProgress.goalValue++;
        // For example, 30 of 120 blocks gives 0.25, and the widget shows 25.
        goalProgress.progressTowardGoalPercentage = (float)goalProgress.goalValue / goalProgress.goalTotal;

        if (hud)
        {
            hud.GoalWidget.SetAmount((int)(goalProgress.progressTowardGoalPercentage * 100f));
        }

        // Win
        if (!goalProgress.GameOver && goalProgress.progressTowardGoalPercentage >= percentageToWin / 100f)
        {
            LevelComplete(true, true);
        }
    }

    protected override void SetStarThresholds(LevelData levelData)
    {
        // The win percentage is passed as a fraction, matching the progress value.
        SetStarFinalThresholds(levelData, percentageToWin / 100, 0);
    }
}
