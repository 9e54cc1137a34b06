/*
 * Keeps a static list of the live additional-ball rewards, shared by all instances and ordered by
 * a saved index. Start adds an instance if it is not already listed, and OnDestroy removes it.
 * OnAddToInventory sorts the list, appends this instance and renumbers every entry so that
 * indexInList equals its position. GetSortedList sorts that same list by those indices and returns
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[DLCGroupByType] // @dlc packaging
public class BreakBoxRewardAdditionalBall : BreakBoxRewardPowerUp
{
    [UniqueIDRefFilter(typeof(PlayerThrowable))]
    public UniqueIDRef throwableRef;

    public int amount = 1;

    /// <summary>
    /// Saved with the inventory. It stays -1 until OnAddToInventory renumbers the list.
    /// </summary>
    [InventorySaveable]
    [HideInInspector]
    public int indexInList = -1;
    private static List<BreakBoxRewardAdditionalBall> ballList;

    public static List<BreakBoxRewardAdditionalBall> GetSortedList()
    {
        if (ballList == null)
        {
            ballList = new List<BreakBoxRewardAdditionalBall>();
        }
        // Sorts the shared list in place and returns the same instance, so every caller sees one
        // list.
        ballList.Sort(new ExtraBallCompare());
        return ballList;
    }

    public void OnAddToInventory(int amount)
    {
        if (ballList == null)
        {
            ballList = new List<BreakBoxRewardAdditionalBall>();
        }

        ballList.Sort(new ExtraBallCompare());

        ballList.Add(this);

        // Numbers the entries from 0. With three entries, their indexInList values become 0, 1 and
        // 2.
        for (int i = 0; i < ballList.Count; i++)
        {
            ballList[i].indexInList = i;
        }
    }

    void OnDestroy()
    {
        if (ballList != null)
        {
            ballList.Remove(this);
        }
    }

    void Start()
    {
        if (ballList == null)
        {
            ballList = new List<BreakBoxRewardAdditionalBall>();
        }

        if (!ballList.Contains(this))
        {
            ballList.Add(this);
        }
    }

    /// <summary>
    /// Orders entries by indexInList, ascending. Equal indices compare as 0, and List.Sort is not
    /// stable, so their relative order can change between sorts.
    /// </summary>
    public class ExtraBallCompare : IComparer<BreakBoxRewardAdditionalBall>
    {
        public int Compare(BreakBoxRewardAdditionalBall x, BreakBoxRewardAdditionalBall y)
        {
            if (x.indexInList < y.indexInList)
            {
                return -1;
            }
            else if (x.indexInList > y.indexInList)
            {
                return 1;
            }
            return 0;
        }
    }
}
