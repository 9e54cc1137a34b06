/*
 * Names the ball type and stat that this reward upgrades. GetCurrentStatUpgrades returns the
 * rewards of this kind that the player's inventory holds, found by the inventory's type search.
 */
using UnityEngine;
using System.Collections.Generic;

[DLCGroupByType] // @dlc packaging
public class BreakBoxRewardBallStat : BreakBoxRewardPowerUp
{
    public PlayerThrowable.BallType ballType;
    public PlayerThrowable.StatType effectsStatType;

    public static List<BreakBoxRewardBallStat> GetCurrentStatUpgrades()
    {
        List<BreakBoxRewardBallStat> statUpgrades = PlayerInventory.Instance.FindItemsByType<BreakBoxRewardBallStat>();

        return statUpgrades;
    }
}
