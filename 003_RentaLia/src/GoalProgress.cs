using System;

/// <summary>
/// Where the player stands on the level's goal. Saved with the level state, so only the
/// inventory of things found in the level is left out of the save.
/// </summary>
[Serializable]
public class GoalProgress
{
    public int score;
    public int scoreFromRemainingBalls;
    public int goalValue;
    public int goalTotal;
    /// <summary>
    /// 0..1, goalValue over goalTotal.
    /// </summary>
    public float progressTowardGoalPercentage;
    public int starsAchieved;
    public bool starsEarnedByScore;
    public bool playerWon;
    public bool GameOver;

    [NonSerialized]
    public ItemInventory ObtainedInventory;

    public int GetTotalScore()
    {
        return score + scoreFromRemainingBalls;
    }
}
