/*
 * Inspector-set configuration for scoring, upgrade thresholds and ranges, and a Price array per
 * stat. StatsPanel indexes the wind, luck, power and special arrays by current upgrade count.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class UpgradesData : MonoBehaviour
{
    public int scoreForNotShooting;

    public int[] upgradeThresholds;
    public int upgradeScoreIncrease;
    public int upgradeMax;
    public int upgradeEnergyIncrease;
    public Price[] windUpgradePrices;
    public Price[] luckUpgradePrices;
    public Price[] powerUpgradePrices;
    public Price[] specialUpgradePrices;
    public Price[] frequencyUpgradePrices;

    public float ballWindResistanceMin;
    public float ballWindResistanceMax;

    /// <summary>
    /// The points multiplier range defaults to 1 through 2.
    /// </summary>
    public float ballPointsMultiplierMin = 1;
    public float ballPointsMultiplierMax = 2;
}
