/*
 * Describes a reward that upgrades one level feature. GetCurrentStatUpgrades collects the rewards
 * of this kind held in the inventory and sets each one's amount from its inventory stack count
 * before returning them.
 */
using UnityEngine;
using System.Collections.Generic;

[DLCGroupByType] // @dlc packaging
public class BreakBoxRewardEnviromentStat : BreakBoxRewardPowerUp
{
    public enum EnviromentFeature
    {
        GUEST_CAPSULE,
        CREW_CAPSULE,
        GOLD_BLOCK,
        BREAK_BOX,
        WIND_RESISTANCE
    }
    public EnviromentFeature featureType;

    /// <summary>
    /// Not serialized. The value is current only after GetCurrentStatUpgrades has refreshed it.
    /// </summary>
    [System.NonSerialized]
    public int amount;

    public static List<BreakBoxRewardEnviromentStat> GetCurrentStatUpgrades()
    {
        List<BreakBoxRewardEnviromentStat> statUpgrades = PlayerInventory.Instance.FindItemsByType<BreakBoxRewardEnviromentStat>();

        foreach (BreakBoxRewardEnviromentStat stat in statUpgrades)
        {
            stat.amount = PlayerInventory.Instance.GetItemAmount(stat.gameObject);
        }

        return statUpgrades;
    }
}
