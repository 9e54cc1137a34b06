using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// One crew member: the ball it is thrown as, its looks and its saved upgrade levels.
/// </summary>
[DLCGroupByType]
public class PlayerThrowable : PlayerInventoryItemType
{
    /// <summary>
    /// Values index per-type arrays (tier thresholds, buff icons, unlock speeds), so keep the order.
    /// </summary>
    public enum BallType
    {
        DEFAULT,
        DRILL,
        EXPLOSIVE,
        PUSH_THROUGH,
        CLUSTER
    }

    public enum StatType
    {
        POWER,
        LUCK,
        POINT_BOOST,
        DAMAGE_OUTPUT,
        WIND
    }

    /// <summary>
    /// Named crew members, as ball types so they compare with type.
    /// </summary>
    public static class ThrowableType
    {
        public const BallType Gunk = BallType.CLUSTER;
    }

    public BallType type = BallType.DEFAULT;
    public bool isGuestBall;

    public UpgradesData upgradesData;
    public PlayerBall playerballPrefab;

    public Sprite icon;
    public Sprite iconLarge;
    public AudioClip selectSound;

    [LocalizedTerm] public string crewNameTerm;

    [InventorySaveable]
    public int windUpgrades = 0;
    [InventorySaveable]
    public int luckUpgrades = 0;
    [InventorySaveable]
    public int powerUpgrades = 0;
    [InventorySaveable]
    public int specialUpgrades = 0;

    public bool IsUnlocked
    {
        get { return PlayerInventory.Instance.HasItem(gameObject); }
    }

    /// <summary>
    /// The model lives on this object beside the throwable.
    /// </summary>
    public CharacterModel GetCharacterModel()
    {
        return GetComponent<CharacterModel>();
    }

    public string GetCrewName()
    {
        return LocalizationManager.GetTermTranslation(crewNameTerm, false);
    }

    /// <summary>
    /// The level of a stat. With power-ups, each owned unit of a matching ball-stat buff adds one
    /// level, so the total can pass upgradeMax. A level mode that fixes the stat (override 0 or
    /// more) replaces the whole result.
    /// </summary>
    public int GetUpgardeTicks(bool usePowerups, StatType stat)
    {
        if (Manager.Instance != null && Manager.Instance.gameMode != null)
        {
            int fixedTicks = Manager.Instance.gameMode.GetBallUpagradeOverride(stat);
            if (fixedTicks >= 0)
            {
                return fixedTicks;
            }
        }

        int ticks = 0;
        switch (stat)
        {
            case StatType.POWER:
            case StatType.DAMAGE_OUTPUT:
                ticks = powerUpgrades;
                break;
            case StatType.LUCK:
                ticks = luckUpgrades;
                break;
            case StatType.POINT_BOOST:
                ticks = specialUpgrades;
                break;
            case StatType.WIND:
                ticks = windUpgrades;
                break;
        }

        if (usePowerups)
        {
            foreach (BreakBoxRewardBallStat buff in BreakBoxRewardBallStat.GetCurrentStatUpgrades())
            {
                if (buff.ballType == type && buff.effectsStatType == stat)
                {
                    ticks += PlayerInventory.Instance.GetItemAmount(buff.gameObject);
                }
            }
        }

        return ticks;
    }

    /// <summary>
    /// Bonus for a crew member left unthrown: the base score plus upgradeScoreIncrease for every
    /// threshold that the lowest of its four stats has reached. Thresholds {2,5} with stats
    /// 3,4,5,6 give one increase.
    /// </summary>
    public int GetScoreForNotShooting()
    {
        int lowestUpgrade = Mathf.Min(Mathf.Min(windUpgrades, luckUpgrades), Mathf.Min(powerUpgrades, specialUpgrades));
        int reached = 0;
        foreach (int threshold in upgradesData.upgradeThresholds)
        {
            if (lowestUpgrade >= threshold)
            {
                reached++;
            }
        }

        return upgradesData.scoreForNotShooting + upgradesData.upgradeScoreIncrease * reached;
    }

    public static PlayerThrowable GetThrowable(UniqueIDRef id)
    {
        PlayerThrowable throwable = null;
        // The inventory copy holds the saved upgrades, so it is preferred over the loaded asset.
        PlayerInventoryItem item = PlayerInventory.Instance.FindItem(id);
        if (item != null)
        {
            throwable = item.ItemType.GetComponent<PlayerThrowable>();
        }
        else
        {
            throwable = DataManager.Instance.LoadObjectSYNC<PlayerThrowable>(id);
        }

        return throwable;
    }

    /// <summary>
    /// Ids that resolve to nothing are dropped.
    /// </summary>
    public static List<PlayerThrowable> GetThrowables(List<UniqueIDRef> ids)
    {
        List<PlayerThrowable> throwables = new List<PlayerThrowable>();
        foreach (UniqueIDRef id in ids)
        {
            PlayerThrowable throwable = GetThrowable(id);

            if (throwable != null)
            {
                throwables.Add(throwable);
            }
        }

        return throwables;
    }
}
