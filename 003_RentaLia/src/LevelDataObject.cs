using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// SpawnMinBlocks placements are guaranteed. SpawnMaxBlocks minus SpawnMinBlocks more are each
/// rolled by chance.
/// </summary>
[System.Serializable]
public abstract class SpecialBlockConfig
{

    [HideInInspector]
    public PlayerBlock.BlockType specialBlockType;
    public int SpawnMinBlocks;
    public int SpawnMaxBlocks;

    public abstract Type GetScriptType();
    public abstract float GetAdherence();
    public abstract BlockLook GetLook();
}


[DLCGroupByType]
public class LevelDataObject : PlayerInventoryItemType
{
    /// <summary>
    /// the level scene that will be loaded when playing this level, if this is not set then the TestLevel.unity scene will be loaded
    /// </summary>
    [UniqueIDRefFilter(typeof(UnityEngine.SceneManagement.Scene))]
    public UniqueIDRef levelScene;

    /// <summary>
    /// if this enabled all materials in this level with be the corresponding tier for this chapter
    /// </summary>
    [Tooltip("if this enabled all materials in this level with be the corresponding tier for this chapter")]
    public bool OverrideTierData = false;

    /// <summary>
    /// the internal level designed par score for this level used for the analytics
    /// </summary>
    public int LevelPar = 0;
    public bool overrideStarScore = false;
    public int twoStarScoreOverride = 0;
    public int threeStarScoreOverride = 0;
    public bool alwaysAwardThreeStars = false;
    public bool useOnlyBallsForScore = false;

    public int twoStarBallsLeft;
    public int threeStarBallsLeft;

    /// <summary>
    /// The game mode that this level will be in, default value of null means the default settings will be applied
    /// </summary>
    [UniqueIDRefFilter(typeof(DataGameMode))]
    public UniqueIDRef GameMode;
    public CrewCapsuleConfig crewCapsuleConfig;
    public GuestCapsuleConfig guestCapsuleConfig;
    public GoldBlockConfig goldBlockConfig;
    public bool EndlessBalls = false;
    /// <summary>
    /// the tutorial objects to be loaded before the level is loaded
    /// </summary>
    [UniqueIDRefFilter(typeof(InGameTutorial))]
    public UniqueIDRef[] tutorialObjectsRef;

    /// <summary>
    /// This needs to move out into its own testing class
    /// </summary>
    public bool forceDragOverlay;

    /// <summary>
    /// The balls that are available to use in this level
    /// </summary>
    public List<UniqueIDRef> ballRefs = new List<UniqueIDRef>();
    /// <summary>
    /// the number of stars earned for this level, 0-3; this information will be saved to the inventory
    /// </summary>
    [InventorySaveable]
    public int starsEarned = 0;
    /// <summary>
    /// the high score earned on this level, this information will be saved to the inventory
    /// </summary>
    [InventorySaveable]
    public long highScore = 0;

    public bool unavailable = false;

    public bool GetEndlessBalls() {
        GoToUpgradeTutorial gotoUpgradeTut = Manager.Instance.hud.gotoUpgradeTutorialPrefab;
        // The upgrade tutorial level, found by name, never has endless balls while that tutorial
        // is valid.
        if (gameObject.name.Contains(gotoUpgradeTut.tutorialLevelName) && gotoUpgradeTut.IsValid()) {
            return false;
        }
        return EndlessBalls;
    }
    public int SuburbIndex {
        get {
            // Guards against dividing by zero.
            if (Chapter.CurrentChapter.suburbSize == 0) {
                return 0;
            }
            // Each suburbSize levels forms one suburb, clamped to the last cost entry. Example:
            // suburbSize 5 with 3 costs gives level 12 -> 2 and level 17 -> min(3, 2) = 2.
            return Mathf.Min(GetLevelIndex() / Chapter.CurrentChapter.suburbSize, Chapter.CurrentChapter.suburbEnergyCost.Length - 1);
        }
    }

    public bool Unavailable {
        get {
            // Levels flagged unavailable become playable when the "AllLevels" preference is
            // non-zero.
            return unavailable && (SecPlayerPrefs.SecurePlayerPrefs.GetInt("AllLevels", 0) == 0);
        }
    }

    /// <summary>
    /// records the high score and star score for this level
    /// </summary>
    /// <param name="score"></param>
    /// <param name="stars"></param>
    public void RecordScore(int score, int stars)
    {        
        // Scores and stars only ever increase. A worse result never lowers them.
        if (score > highScore)
            highScore = score;
        if (stars > starsEarned)
            starsEarned = stars;
    }

    /// <summary>
    /// -1 means not computed yet.
    /// </summary>
    static int allStars = -1;

    public static int GetAllStars(bool force = false)
    {
        // The total is cached. Stars recorded later are not included until this is called with
        // force set to true.
        if (allStars == -1 || force)
        {
            List<LevelDataObject> allLevels = PlayerInventory.Instance.FindItemsByType<LevelDataObject>();
            allStars = 0;
            foreach (LevelDataObject level in allLevels)
            {
                allStars += level.starsEarned;
            }
        }

        return allStars;
    }

    public Chapter GetChapterSlowAndShouldNotBeUsedExecptInEditorTestingStuff()
    {
        if (Application.isPlaying)
            return Chapter.CurrentChapter;

        return Chapter.CurrentChapter;

    }

    /// <summary>
    /// gets the index of this level in the chapter
    /// </summary>
    /// <returns>the level index</returns>
    public int GetLevelIndex()
    {
        Chapter ch = Chapter.CurrentChapter;
        UniqueID id = GetComponent<UniqueID>();
        // IndexOf returns -1 for a level that is not in the current chapter. The clamp turns that
        // into 0, so such a level acts as the first one.
        return Mathf.Max(0, ch.levelRefs.IndexOf(id));
    }

    /// <summary>
    /// Gets the next level in the chapter (not alway the next level in terms of index becuase levels can be skipped)
    /// </summary>
    /// <returns>the next level nl</returns>
    public LevelDataObject GetNextLevel()
    {
        Chapter ch = Chapter.CurrentChapter;
        int index = GetLevelIndex();
        index++;
        // Returns null at the end of the chapter, and also when the next level is unavailable. It
        // does not search further ahead.
        if (index < ch.levelRefs.Count)
        {

            LevelDataObject ret = DataManager.Instance.LoadObjectSYNC<LevelDataObject>(ch.levelRefs[index]);
            return ret.Unavailable ? null : ret;
        }
        return null;
    }

    public int GetEnergyCost() {
        // SuburbIndex keeps this in range only if suburbEnergyCost has at least one entry.
        return Chapter.CurrentChapter.suburbEnergyCost[SuburbIndex];
    }

    /// <summary>
    /// The gold config always applies. Crew and guest configs apply only when EndlessBalls is
    /// false; this reads the field, not GetEndlessBalls.
    /// </summary>
    public void SetSpecialBlocks(LevelData leveldata, List<PlayerBlock> blockData, List<DestructibleStructure.DestructibleTowerBlock> visibleBlocks, List<DestructibleStructure.DestructibleTowerBlock> randomVisibleBlocks) {
        List<SpecialBlockConfig> blockConfigs = new List<SpecialBlockConfig>() { goldBlockConfig };

        if (!EndlessBalls)
        {
            blockConfigs.Add(crewCapsuleConfig);
            blockConfigs.Add(guestCapsuleConfig);
        }

        if (blockConfigs.Count > 0)
        {
            for (int blockConfigs_index = 0; blockConfigs_index < blockConfigs.Count; blockConfigs_index++)
            {
                PlayerBlock playerBlockState = null;
                foreach (PlayerBlock playerBlock in blockData)
                {
                    if (playerBlock.blockType == blockConfigs[blockConfigs_index].specialBlockType)
                    {
                        // There is no break here, so the last matching block type in blockData
                        // wins. A config with no match is skipped.
                        playerBlockState = playerBlock;
                    }
                }
                if (!playerBlockState)
                {
                    continue;
                }

                SpecialBlockConfigInstance instance = new SpecialBlockConfigInstance()
                {
                    specialBlockType = blockConfigs[blockConfigs_index].specialBlockType,
                    SpawnMinBlocks = blockConfigs[blockConfigs_index].SpawnMinBlocks,
                    SpawnMaxBlocks = blockConfigs[blockConfigs_index].SpawnMaxBlocks,
                    levelData = leveldata
                };
                // Receivers on the level may change the min and max values before any blocks are
                // placed.
                leveldata.SendMessage("OnModifySpecialBlockSpawnValues", instance, SendMessageOptions.DontRequireReceiver);

                int minBlocks = instance.SpawnMinBlocks;
                int maxBlocks = instance.SpawnMaxBlocks;
                // Guaranteed placements draw from visibleBlocks. This throws once that list is
                // empty.
                for (int blocksSpawned = 0; blocksSpawned < minBlocks; blocksSpawned++)
                {
                    if (visibleBlocks.Count <= 0)
                    {
                        throw new Exception("Attempted to place minimum special blocks for type \"" + blockConfigs[blockConfigs_index].specialBlockType + "\" but no blocks were available");
                    }
                    else
                    {
                        int index = UnityEngine.Random.Range(0, visibleBlocks.Count);
                        visibleBlocks[index].GetComponent<BlockMaterial>().AddSpecialBlock(blockConfigs[blockConfigs_index]);
                        // Each chosen block is removed from both lists, so no block gets two
                        // special configs.
                        randomVisibleBlocks.Remove(visibleBlocks[index]);
                        visibleBlocks.RemoveAt(index);
                    }
                }
                // If max is below min, this is negative and no random rolls happen.
                int randomBlocks = maxBlocks - minBlocks;
                for (int visibleBlocks_index = 0; visibleBlocks_index < randomBlocks; visibleBlocks_index++)
                {
                    // Each roll succeeds with the block's frequency. Example: min 1, max 4,
                    // frequency 0.25 gives 1 guaranteed block plus 3 rolls, about 0.75 extra on
                    // average.
                    if (playerBlockState.GetFrequency(true) >= UnityEngine.Random.value)
                    {
                        if (randomVisibleBlocks.Count <= 0)
                        {
                            throw new Exception("Attempted to place a random special blocks for type \"" + blockConfigs[blockConfigs_index].specialBlockType + "\" but no blocks were available");
                        }
                        else
                        {
                            int index = UnityEngine.Random.Range(0, randomVisibleBlocks.Count);
                            randomVisibleBlocks[index].GetComponent<BlockMaterial>().AddSpecialBlock(blockConfigs[blockConfigs_index]);
                            visibleBlocks.Remove(randomVisibleBlocks[index]);
                            randomVisibleBlocks.RemoveAt(index);
                        }
                    }
                }
            }
        }
    }
}
