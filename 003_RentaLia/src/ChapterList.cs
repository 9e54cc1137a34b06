/*
 * Holds the ordered chapter references and repairs chapter and level ownership in the player
 * inventory. CheckChapters walks the chapters forward. It grants each locked chapter whose
 * predecessor is owned, once the player's total stars reach its requirement, along with that
 * chapter's first level. CheckLevels walks backward from the last chapter and fills gaps below the
 * highest owned item, both between chapters and within each chapter's levels.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[DLCGroupByType]
public class ChapterList : MonoBehaviour 
{
    [UniqueIDRefFilter(typeof(Chapter))]
    public List<UniqueIDRef> chapterRefs;

    /// <summary>
    /// This method checks and unlocks chapters after the server login
    /// </summary>
    public void CheckChapters()
    {
        int allEarnedStars = -1;
        List<Chapter> chapters = DataManager.Instance.LoadObjectsSYNC<Chapter>(chapterRefs);
        for (int chapterIndex = 1; chapterIndex < chapters.Count; chapterIndex++)
        {
            if (!PlayerInventory.Instance.HasItem(chapters[chapterIndex].gameObject) &&
                        PlayerInventory.Instance.HasItem(chapters[chapterIndex-1].gameObject))
            {
                // The star total is fetched at most once per call, and only when a chapter
                // actually becomes a candidate; -1 marks it as not yet computed.
                if (allEarnedStars == -1)
                {
                    allEarnedStars = LevelDataObject.GetAllStars(true);
                }

                if (allEarnedStars >= chapters[chapterIndex].starsRequired)
                {
                    PlayerInventory.Instance.AddItem(chapters[chapterIndex].gameObject, 1);
                    LevelDataObject level = DataManager.Instance.LoadObjectSYNC<LevelDataObject>(chapters[chapterIndex].levelRefs[0]);
                    if (!PlayerInventory.Instance.HasItem(level))
                    {
                        PlayerInventory.Instance.AddItem(level.gameObject, 1);
                    }
                    // The event name carries the chapter's position in the list, so unlocking the
                    // third entry logs ChapterUnlock_2.
                    GameMetrics.Instance.LogEvent("ChapterUnlock_" + chapterIndex, new Newtonsoft.Json.Linq.JObject());
                }
            }
        }
    }

    /// <summary>
    /// This method checks and unlocks levels after the server login
    /// </summary>
    public static void CheckLevels()
    {
        bool anyChapterHasEarnedStars = false;
        ChapterList allChapterList = DataManager.Instance.LoadObjectSYNC<ChapterList>(DataManager.Instance.GetIDsByType<ChapterList>()[0]);
        List<Chapter> chapters = DataManager.Instance.LoadObjectsSYNC<Chapter>(allChapterList.chapterRefs);
        for (int chapterIdx = chapters.Count; chapterIdx-- > 0;)
        {
            //check the previous chapter
            if (chapterIdx > 0)
            {
                // The first owned-then-unowned boundary met from the end is taken as the player's
                // frontier and left locked; any boundary found below it is a gap and gets filled.
                // With four chapters where 0 and 2 are owned, index 3 sets the flag, and index 1
                // is then granted.
                if (PlayerInventory.Instance.HasItem(chapters[chapterIdx - 1]) && !PlayerInventory.Instance.HasItem(chapters[chapterIdx]))
                {
                    //if chapter1 got evaluated, dont unlock player anything. Chapter0 could be just DeZyc 
                    //so we wont unlock Chapter1 because the player couldve zyced from chapter0 to 1
                    if (anyChapterHasEarnedStars)
                    {
                        PlayerInventory.Instance.AddItem(chapters[chapterIdx].gameObject, 1);
                    }

                    anyChapterHasEarnedStars = true;
                }
            }

            bool levelHasEarnedStars = false;
            List<LevelDataObject> levels = DataManager.Instance.LoadObjectsSYNC<LevelDataObject>(chapters[chapterIdx].levelRefs);
            // The same frontier rule applies to levels: levelIdx runs from Count-1 down to 1, and
            // this flag starts false for each chapter, while the chapter flag carries across all
            // chapters.
            for (int levelIdx = levels.Count; levelIdx-- > 1;)
            {
                if (PlayerInventory.Instance.HasItem(levels[levelIdx - 1]) && !PlayerInventory.Instance.HasItem(levels[levelIdx]))
                {
                    if (levelHasEarnedStars)
                    {
                        PlayerInventory.Instance.AddItem(levels[levelIdx].gameObject, 1);
                    }

                    levelHasEarnedStars = true;
                }
            }
        }
    }
}
