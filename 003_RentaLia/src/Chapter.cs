using UnityEngine;
using System.Collections.Generic;

[DLCGroupByType]
public class Chapter : PlayerInventoryItemType
{
    /// <summary>
    /// Shared by every Chapter. It is set from outside and stays null until then.
    /// </summary>
    private static Chapter currentChapter = null; // Current Chapter is the Chapter that the game thinks the player is playing.

    // Unity Inspector setup fields
    public int chapterBlockTier; // this is the durability value that blocks need to count towards this chapter. TIER1 == 0,TIER4 == 4
    public AudioClip backgroundMusic;  // The background music we want to play for this chapter.
    [HideInInspector] public List<UniqueIDRef> levelRefs;
    public ChapterTheme chapterTheme;
    public int starsRequired;  // The number of stars that the player needs to access this chapter. The first chapter, this value doesn't mean anything.
    public int[] goldPerStar;  // One star = itemType * 1 gold.  The number of gold we get for earning this star
    public float goldEarnedPerBlock;  // Each x blocks broken, we earn 1 gold.
    public int goldBlockReward; // Players are awarded this much gold for breaking N blocks in a level of this chapter.

    // HUD Chapter panel graphics fields
    public Sprite chapterIcon;
    public Sprite[] panelSprites;

    public int suburbSize;
    public int[] suburbEnergyCost; // The electricity required per Suburb this Chapter


    [Tooltip("Is this a chapter outside of the main game chapters(i.e break box level chapter)")]
    public bool isSpecialChapter; //is the chapter not unlocked through the main game chapters

    public string levelsAssetBundle;

    public static Chapter CurrentChapter
    {
        get
        {
            return currentChapter;
        }
        set
        {
            currentChapter = value;
        }
    }
    /// <summary>
    /// Each level has three stars, so 12 levels give 36.
    /// </summary>
    public int TotalStarsInChapter()
    {
        return levelRefs.Count * 3;
    }

    public int EarnedStarsInChapter()
    {
        int starsEarned = 0;

        foreach (UniqueIDRef levelRef in levelRefs)
        {
            // Levels not in the inventory count as zero stars.
            PlayerInventoryItem playerItem = PlayerInventory.Instance.FindItem(levelRef);
            if (playerItem != null)
                starsEarned += playerItem.ItemType.GetComponent<LevelDataObject>().starsEarned;
        }

        return starsEarned;
    }

    /// <summary>
    /// Counts only levels with at least one star, not levels that are merely owned.
    /// </summary>
    public int LevelsPlayedInChapter()
    {
        int levelsPlayed = 0;

        foreach (UniqueIDRef levelRef in levelRefs)
        {
            PlayerInventoryItem playerItem = PlayerInventory.Instance.FindItem(levelRef);
            if (playerItem != null)
                if(playerItem.ItemType.GetComponent<LevelDataObject>().starsEarned > 0)
                    levelsPlayed++;
        }

        return levelsPlayed;
    }

    public int GetChapterIndex()
    {
        // Uses the first ChapterList id found, and returns -1 when this chapter is not in that
        // list.
        ChapterList list = DataManager.Instance.LoadObjectSYNC<ChapterList>(DataManager.Instance.GetIDsByType<ChapterList>()[0]);
        int chapterIndex = list.chapterRefs.IndexOf(this.GetComponent<UniqueID>());

        return chapterIndex;
    }

    public Chapter GetNextChapter()
    {
        ChapterList list = DataManager.Instance.LoadObjectSYNC<ChapterList>(DataManager.Instance.GetIDsByType<ChapterList>()[0]);
        int chapterIndex = list.chapterRefs.IndexOf(this.GetComponent<UniqueID>());
        // Returns null after the last chapter. A chapter missing from the list gets -1 + 1 = 0,
        // which is the first chapter.
        chapterIndex++;
        if (chapterIndex < list.chapterRefs.Count)
        {
            return DataManager.Instance.LoadObjectSYNC<Chapter>(list.chapterRefs[chapterIndex]);
        }
        return null;
    }

    /// <summary>
    /// Pays only for newly reached stars. With goldPerStar {10, 20, 30}, 1 star already earned and
    /// 3 achieved, the result is 20 + 30 = 50. There is no gold when achieved does not exceed
    /// earned, and goldPerStar needs an entry for each star index.
    /// </summary>
    public int GoldEarned(int starsAlreadyEarned, int starsAchievedInLevel)
    {
        int goldEarned = 0;
        for(int idx = starsAlreadyEarned; idx < starsAchievedInLevel; ++idx)
        {
            goldEarned += goldPerStar[idx];
        }
        return goldEarned;
    }
}

/// <summary>
/// Inventory item requirements used for Chapters
/// </summary>
public class ChapterInventoryRequirements : InventoryItemRequirements
{
    public int starsRequired;

    public override bool AcqusitionRequirementsMet()
    {
        return base.AcqusitionRequirementsMet()
            && LevelDataObject.GetAllStars(false) >= starsRequired;
    }
}
