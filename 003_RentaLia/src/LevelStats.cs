/*
 * Collects statistics while a level is played and sends them as one JSON metrics event. Each
 * startShot closes the previous shot, crediting it the score gained since the last closed shot,
 * and firstCollision tags the open shot with the name of what the ball hit first. Counter methods
 * record available and collected special blocks, view-mode entries and awarded energy.
 * sendLevelMetrics closes the last open shot, writes these values with level, goal, wind and
 * inventory data into a JObject, logs it and hands it to GameMetrics.LogEvent. No method here
 * resets the counters or the shot list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class LevelStats : MonoBehaviour
{
    /// <summary>
    /// Closed shots in the order they were closed; only endShot adds to this list.
    /// </summary>
    public List<ShotData> shots = new List<ShotData>();

    /// <summary>
    /// Collected counts, reported next to the matching available totals below.
    /// </summary>
    private int goldBlocks;
    private int crewCapsules;
    private int guestCapsules;

    /// <summary>
    /// Available counts, raised once per addSpecialBlock call of the matching type.
    /// </summary>
    private int totalGoldBlocks;
    private int totalCrewCapsules;
    private int totalGuestCapsules;
    private int enteredViewModeCount;
    private int energyEarned;
    /// <summary>
    /// The shot still open; null until the first startShot.
    /// </summary>
    private ShotData currentShot;
    /// <summary>
    /// Total score at the moment the last shot was closed. Example: totals of 120 and then 300 at
    /// two closings give shot scores of 120 and 180.
    /// </summary>
    private int previousScore;
    /// <summary>
    /// When set, this list is reported instead of the remainingCrew argument of sendLevelMetrics.
    /// </summary>
    private List<PlayerThrowable> remainingShots;


    public class ShotData
    {
        public int score;
        public string type;
        public bool complete;
        /// <summary>
        /// Stays "none" unless firstCollision recognises what the ball hit.
        /// </summary>
        public string firstBlock = "none";
    }

    /// <summary>
    /// currentScore is the running total, so it closes the previous shot first and credits that
    /// shot with the score gained up to now.
    /// </summary>
    public void startShot(PlayerThrowable.BallType type, int currentScore)
    {
        endShot(currentScore);

        currentShot = new ShotData();
        currentShot.type = type.ToString();
    }
    /// <summary>
    /// The complete flag stops a shot from being added twice, so a later call finds nothing to
    /// close. Before the first shot, currentShot is null and nothing is recorded, and previousScore
    /// stays 0.
    /// </summary>
    private void endShot(int currentScore)
    {
        if (currentShot != null && !currentShot.complete)
        {
            currentShot.score = currentScore - previousScore;
            currentShot.complete = true;
            previousScore = currentScore;
            shots.Add(currentShot);
        }
    }

    /// <summary>
    /// For a tower, the block is looked up from the other collider of the first contact. If that
    /// lookup fails, firstBlock keeps its value. Any other object is only logged.
    /// </summary>
    public void firstCollision(Collision collision)
    {
        if (collision.gameObject.GetComponent<DestructibleStructure.DestructibleTower>() != null)
        {
            DestructibleStructure.DestructibleTowerBlock firstHitBlock;
            if (ComponentCacher.GetDestructibleTowerBlock(ComponentCacher.UnityObj2ID(collision.contacts[0].otherCollider.gameObject), out firstHitBlock))
            {
                currentShot.firstBlock = firstHitBlock.name;
            }
        }
        else if (collision.gameObject.GetComponent<DestructibleStructure.LooseBlock>() != null)
        {
            currentShot.firstBlock = collision.gameObject.name;
        }
        else if (collision.gameObject.GetComponent<GameLevelEvictionCharacter>() != null)
        {
            // For an eviction character, the name of the object behind its evictT is recorded, not
            // the character's own name.
            currentShot.firstBlock = collision.gameObject.GetComponent<GameLevelEvictionCharacter>().evictT.gameObject.name;
        }
        else
        {
            Debug.Log("First Collision was not recorded " + collision.gameObject.name);
        }
    }

    /// <summary>
    /// Block types other than these three are not counted.
    /// </summary>
    public void addSpecialBlock(SpecialBlockConfig config)
    {
        if (config.specialBlockType == PlayerBlock.BlockType.GOLD)
        {
            totalGoldBlocks = totalGoldBlocks + 1;
        }
        else if (config.specialBlockType == PlayerBlock.BlockType.CREW_CAPSULE)
        {
            totalCrewCapsules = totalCrewCapsules + 1;
        }
        else if (config.specialBlockType == PlayerBlock.BlockType.GUEST_CAPSULE)
        {
            totalGuestCapsules = totalGuestCapsules + 1;
        }
    }

    public void crewCollected(bool isGuest)
    {
        if (isGuest)
        {
            guestCapsules = guestCapsules + 1;
        }
        else
        {
            crewCapsules = crewCapsules + 1;
        }
    }

    public void goldBlockCollected()
    {
        goldBlocks = goldBlocks + 1;
    }

    public void enteredViewMode()
    {
        enteredViewModeCount++;
    }

    public void setEnergyEarned(int energy)
    {
        energyEarned = energy;
    }

    /// <summary>
    /// Stores the list reference, so changes made to that list afterwards still show in the report.
    /// </summary>
    public void setRemainingShots(List<PlayerThrowable> shots)
    {
        remainingShots = shots;
    }

    /// <summary>
    /// Builds and sends the level report; it first closes any open shot at the current total score
    /// so the last shot appears in the shots array.
    /// </summary>
    public void sendLevelMetrics(string eventName, LevelData levelData, GameLevelMode mode, List<PlayerThrowable> remainingCrew, Vector3 windDirection)
    {
        endShot(mode.GetGameGoalProgress().GetTotalScore());

        // Wind strength is 0 when the level has no wind template.
        float windStrength = levelData.windTemplate != null ? levelData.windTemplate.windDefinition.windStrenth : 0;
        // GroupBy is deferred, so the list is read only when the remaining_shots loop runs. Equal
        // entries share a group, and each group becomes one entry with its count.
        var groupedShots = remainingShots != null ? remainingShots.GroupBy(i => i) : remainingCrew.GroupBy(i => i);

        GameMetrics.MetricsLevelData highestData = GameMetrics.Instance.getHighestLevelUnlockedData();
        GameMetrics.MetricsLevelData currentData = GameMetrics.Instance.getCurrentLevelData(levelData);


        var jObject = new JObject();
        // The writer fills jObject directly, so top-level properties are written without an
        // opening WriteStartObject.
        var writer = new JTokenWriter(jObject);
        writer.WritePropertyName("max_level");
        writer.WriteStartObject();
        writer.WritePropertyName("chapter");
        writer.WriteValue(highestData.chapter);
        writer.WritePropertyName("chapter_name");
        writer.WriteValue(highestData.chapterName);
        writer.WritePropertyName("level");
        writer.WriteValue(highestData.level);
        writer.WritePropertyName("id");
        writer.WriteValue(highestData.uniqueId);
        writer.WriteEndObject();
        writer.WritePropertyName("current_level");
        writer.WriteStartObject();
        writer.WritePropertyName("chapter");
        writer.WriteValue(currentData.chapter);
        writer.WritePropertyName("chapter_name");
        writer.WriteValue(currentData.chapterName);
        writer.WritePropertyName("level");
        writer.WriteValue(currentData.level);
        writer.WritePropertyName("id");
        writer.WriteValue(currentData.uniqueId);
        writer.WritePropertyName("hr_id");
        writer.WriteValue(currentData.HR_ID);
        writer.WriteEndObject();
        writer.WritePropertyName("level_hash");
        // Level hash and star targets come from Manager.Instance rather than from the mode
        // argument.
        writer.WriteValue(Manager.Instance.levelHash);
        writer.WritePropertyName("target_score_one_star");
        writer.WriteValue(Manager.Instance.gameMode.OneStarScore);
        writer.WritePropertyName("target_score_two_star");
        writer.WriteValue(Manager.Instance.gameMode.TwoStarScore);
        writer.WritePropertyName("target_score_three_star");
        writer.WriteValue(Manager.Instance.gameMode.ThreeStarScore);
        writer.WritePropertyName("wind_strength");
        writer.WriteValue(windStrength);
        writer.WritePropertyName("wind_direction");
        writer.WriteStartObject();
        writer.WritePropertyName("x");
        writer.WriteValue(windDirection.x);
        writer.WritePropertyName("y");
        writer.WriteValue(windDirection.y);
        writer.WritePropertyName("z");
        writer.WriteValue(windDirection.z);
        writer.WriteEndObject();
        writer.WritePropertyName("goal_target");
        writer.WriteValue(mode.GetGameGoalProgress().goalTotal);
        writer.WritePropertyName("goal_percentage_complete");
        writer.WriteValue(mode.GetGameGoalProgress().progressTowardGoalPercentage);
        writer.WritePropertyName("entered_view_mode");
        writer.WriteValue(enteredViewModeCount);
        writer.WritePropertyName("gold_blocks_available");
        writer.WriteValue(totalGoldBlocks);
        writer.WritePropertyName("gold_block_acquired");
        writer.WriteValue(goldBlocks);
        writer.WritePropertyName("crew_capsules_available");
        writer.WriteValue(totalCrewCapsules);
        writer.WritePropertyName("crew_capsules_acquired");
        writer.WriteValue(crewCapsules);
        writer.WritePropertyName("guest_capsules_available");
        writer.WriteValue(totalGuestCapsules);
        writer.WritePropertyName("guest_capsules_acquired");
        writer.WriteValue(guestCapsules);
        writer.WritePropertyName("score");
        writer.WriteValue(mode.GetGameGoalProgress().GetTotalScore());
        writer.WritePropertyName("shots");
        writer.WriteStartArray();
        // Each entry's damage is that shot's score difference, not a running total.
        foreach (ShotData shot in shots)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("ball_type");
            writer.WriteValue(shot.type);
            writer.WritePropertyName("first_block");
            writer.WriteValue(shot.firstBlock);
            writer.WritePropertyName("damage");
            writer.WriteValue(shot.score);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WritePropertyName("remaining_shots");
        writer.WriteStartArray();
        foreach (var group in groupedShots)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("ball_type");
            writer.WriteValue(group.Key.type.ToString());
            writer.WritePropertyName("num");
            // With endless balls num is the string "infinite" instead of a number, so its JSON
            // type depends on the level.
            if (levelData.levelDataObject.GetEndlessBalls())
            {
                writer.WriteValue("infinite");
            }
            else
            {
                writer.WriteValue(group.Count());
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
         writer.WritePropertyName("remaining_energy");
            // Remaining energy is read from the player inventory and sent whether or not the
            // player won.
            writer.WriteValue(PlayerInventory.Instance.GetItemAmount(InventoryTypes.instance.energy));
        // Award fields are written only when the player won, so losing reports omit them.
        if (mode.GetGameGoalProgress().playerWon)
        {
            writer.WritePropertyName("energy_awarded");
            writer.WriteValue(energyEarned);
            writer.WritePropertyName("gold_awarded");
            writer.WriteValue(mode.GetGameGoalProgress().ObtainedInventory.GetItemAmount(InventoryTypes.instance.gold));
            writer.WritePropertyName("stars_earned");
            writer.WriteValue(mode.GetGameGoalProgress().starsAchieved);
        }
        // The same JObject is logged and then passed to the metrics service.
        Debug.Log("Level-stats " + eventName + " " + jObject);
        GameMetrics.Instance.LogEvent(eventName, jObject);
    }
}
