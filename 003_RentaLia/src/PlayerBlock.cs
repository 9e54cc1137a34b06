/*
 * Holds a block's upgrade settings and its saved frequency upgrade count. It turns that count,
 * plus any power-up items held, into a frequency value, and resolves block references from the
 * inventory or from loaded data.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[DLCGroupByType]
public class PlayerBlock : MonoBehaviour
{
    public enum BlockType
    {
        CREW_CAPSULE,
        GUEST_CAPSULE,
        GOLD,
        BREAK_BLOCK
    }

    public UpgradesData upgradesData;

    [UniqueIDRefFilter(typeof(BreakBoxRewardEnviromentStat))]
    public UniqueIDRef powerUpRef;

    public BlockType blockType = BlockType.CREW_CAPSULE;
    
    [UniqueIDRefFilter(typeof(BlockImages))]
    public UniqueIDRef blockImagesRef;
    [LocalizedTerm] public string blockNameTerm;

    [LocalizedTerm] public string blockUpgradeDesc;
    
    public float frequencyMin = 0f;
    public float frequencyMax = 0f;
    [InventorySaveable]
    public int frequencyUpgrade = 0;

    public float blockImagesScale = 1f;

    /// <summary>
    /// Maps the level linearly onto the range from frequencyMin to frequencyMax. For example, min
    /// 2, max 6, upgradeMax 5 and level 2 give 2 + 4 × 0.4 = 3.6. Power-up items add to the level
    /// before the mapping, and the result is not clamped, so it can go past frequencyMax.
    /// </summary>
    public float GetFrequency(bool usePowerUps)
    {
        int fu = frequencyUpgrade;
        if (usePowerUps && powerUpRef.ID != null)
        {
            fu += PlayerInventory.Instance.GetItemAmount(powerUpRef);
        }
        float frequency = frequencyMin + (frequencyMax - frequencyMin) * ((float)fu / (float)upgradesData.upgradeMax);
        return frequency;
    }

    public string GetBlockName()
    {
        return I2.Loc.LocalizationManager.GetTermTranslation(blockNameTerm, false);
    }

    public string GetBlockUpgradeDesc()
    {
        return I2.Loc.LocalizationManager.GetTermTranslation(blockUpgradeDesc, false);
    }

    /// <summary>
    /// Uses the component on the matching inventory item when one exists, and otherwise loads the
    /// block from data.
    /// </summary>
    public static PlayerBlock GetBlock(UniqueIDRef id)
    {
        PlayerBlock block = null;
        PlayerInventoryItem item = PlayerInventory.Instance.FindItem(id);
        if (item != null)
        {
            block = item.ItemType.GetComponent<PlayerBlock>();
        }
        else
        {
            block = DataManager.Instance.LoadObjectSYNC<PlayerBlock>(id);
        }

        return block;
    }

    /// <summary>
    /// Null results are skipped, so the list can be shorter than ids and its positions may not line
    /// up with theirs.
    /// </summary>
    public static List<PlayerBlock> GetBlocks(List<UniqueIDRef> ids)
    {
        List<PlayerBlock> blocks = new List<PlayerBlock>();
        foreach (UniqueIDRef id in ids)
        {
            PlayerBlock block = GetBlock(id);

            if (block != null)
            {
                blocks.Add(block);
            }
        }

        return blocks;
    }
}
