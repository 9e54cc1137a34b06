/*
 * Decides whether a thrown ball is upgraded enough to break a block: the ball's type picks a
 * threshold list, the block's material and tier pick an entry in it, and an entry of zero or less
 * always passes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class BlockTierConfig : ScriptableObject
{
    [Serializable]
    public class ballSetting
    {
        public List<int> minPowerRequired;
    }

    public float densityIncrement = 1f;
    public float adherenceIncriment = 1f;

    [HideInInspector]
    public List<ballSetting> materialBreakThresholds = new List<ballSetting>();

    /// <summary>
    /// -1 marks the count of material ids as not yet computed; it is filled on the first call and
    /// shared by every instance.
    /// </summary>
    private static int numberOfMats = -1;

    public bool exceedsRequiredUpgradeThreshold(BlockMaterial mat, PlayerThrowable ball)
    {
        if (numberOfMats == -1)
            numberOfMats = Enum.GetNames(typeof(BlockMaterial.BlockMaterialId)).Length;

        int idx = (int)ball.type;
        var matData = materialBreakThresholds[idx];
        // Entries run tier by tier, each tier spanning every material id; with five ids, material
        // 2 at tier 1 reads index 2 + 1*5 = 7.
        int minRequired = matData.minPowerRequired[(int)mat.materialObject.matId + mat.matTier * numberOfMats];

        if (minRequired <= 0)
            return true;
        return minRequired <= ball.GetUpgardeTicks(true, PlayerThrowable.StatType.POWER);
    }

}
