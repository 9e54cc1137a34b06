/*
 * Runs the mode in which the player breaks reward boxes paid for with box currency. Begin matches
 * each placed box to the first currency the inventory still holds, spends one unit of it and sets
 * the goal to the number of boxes filled. Each broken box generates and grants its rewards and
 * updates the counters. When every box is broken, the level completes and the reward cards are
 * shown, and after that the completion is logged and the game quits.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json.Linq;

public class GameLevelModeBreakBox : GameLevelMode
{
    private List<BreakBoxRewardsConfig.Reward> obtainedBreakBoxRewards;
    private BreakBoxChestGoal goalBarDisplay;

    private TextMeshProUGUI UICardsCollectedTextLabel;

    private int InitalTotalBreakBoxes;
    private int BreakBoxesBrokenCount;

    protected override bool UsesScore()
    {
        return false;
    }

    public override bool usesBonusSquadBalls()
    {
        return false;
    }

    /// <summary>
    /// Forces DAMAGE_OUTPUT to 1 and returns -1 for every other stat.
    /// </summary>
    public override int GetBallUpagradeOverride(PlayerThrowable.StatType statType)
    {
        if (statType == PlayerThrowable.StatType.DAMAGE_OUTPUT)
        {
            return 1;
        }
        return -1;
    }

    protected override void SetStarThresholds(LevelData levelData)
    {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIBreakBoxRewards.OnCompleted -= OnRewardsCardComplete;
    }

    public override List<UniqueIDRef> GetStartingBalls()
    {
        // Starts with every throwable known to the data manager.
        return DataManager.Instance.GetIDsByType<PlayerThrowable>();
    }

    public override void Begin(LevelData levelData, LevelSerializer.SavedLevelStates.AdditionalSaveData saveData, DataGameMode sharedModeData, bool newScoringSystem)
    {
        base.Begin(levelData, saveData, sharedModeData, newScoringSystem);

        obtainedBreakBoxRewards = new List<BreakBoxRewardsConfig.Reward>();

        // get all the break boxes
        List<BreakBoxCurrency> breakBoxCurrencyList = new List<BreakBoxCurrency>();
        PlayerInventory.Instance.FindItemsByType<BreakBoxCurrency>(breakBoxCurrencyList);

        InitalTotalBreakBoxes = 0;
        BreakBoxesBrokenCount = 0;

        // Initialize the bye box box model/rewards
        GameLevelBreakBoxReward[] boxList = FindObjectsOfType<GameLevelBreakBoxReward>();
        // Each box that is filled spends one currency unit through RemoveItem. Boxes for which
        // GetNextRarity finds nothing are destroyed and not counted toward the goal.
        for (int i = 0; i < boxList.Length; i++)
        {
            BreakBoxCurrency rarity = GetNextRarity(breakBoxCurrencyList);

            if(rarity == null)
            {
                Destroy(boxList[i].gameObject);
                continue;
            }

            InitalTotalBreakBoxes++;
            boxList[i].Init(rarity.rarity);
            PlayerInventory.Instance.RemoveItem(rarity.gameObject, 1);
        }

        hud.scoreWidget.gameObject.SetActive(false);

        // Initialize the goal bar
        UICardsCollectedTextLabel = (goalMenu.transform.Find("ImageCards/TextNum").GetComponent<TextMeshProUGUI>());
        UICardsCollectedTextLabel.text = "0";

        goalBarDisplay = goalMenu.GetComponentInChildren<BreakBoxChestGoal>();
        goalBarDisplay.SetAmount(BreakBoxesBrokenCount);
        goalBarDisplay.SetGoal(InitalTotalBreakBoxes);
    }
  
    public void AcuireRewardsForBox(GameLevelBreakBoxReward rewardBox)
    {
        // Always passes true for a regular box, so rewards marked FromBigBoxOnly never drop in
        // this mode.
        List<BreakBoxRewardsConfig.Reward> listOfRewards = rewardBox.rewardsConfig.GenerateRewardsForBox(rewardBox.rarity.rarityId, true);

        foreach (BreakBoxRewardsConfig.Reward r in listOfRewards)
        {
            r.RewardToPlayer();
            obtainedBreakBoxRewards.Add(r);
        }

        BreakBoxesBrokenCount++;
        // The label shows the number of rewards collected, not the number of boxes broken.
        UICardsCollectedTextLabel.text = "" + obtainedBreakBoxRewards.Count;
        goalBarDisplay.SetAmount(BreakBoxesBrokenCount);

        AudioManager.Instance.PlaySound(rewardBox.rarity.boxDestructionSound);

        if (BreakBoxesBrokenCount >= InitalTotalBreakBoxes)
        {
            LevelComplete(true);

            // Unsubscribing first keeps exactly one handler, even if this branch runs more than
            // once.
            UIBreakBoxRewards.OnCompleted -= OnRewardsCardComplete;
            UIBreakBoxRewards.OnCompleted += OnRewardsCardComplete;
            StartCoroutine(UIBreakBoxRewards.ShowUiForRewards(false, obtainedBreakBoxRewards));
        }
    }

    void OnRewardsCardComplete()
    {
        JObject jData = new JObject();
        jData.Add("InitalTotalBreakBoxes", InitalTotalBreakBoxes);
        jData.Add("BreakBoxesBrokenCount", BreakBoxesBrokenCount);
        GameMetrics.Instance.LogEvent("BreakBoxComplete", jData);
        Manager.Instance.QuitGame(true);
    }

    /// <summary>
    /// Each box is marked rewarded first, so its later destruction callback grants nothing again.
    /// </summary>
    public void AcuireAllRewardsInLevel()
    {
        GameLevelBreakBoxReward[] boxList = FindObjectsOfType<GameLevelBreakBoxReward>();

        foreach (GameLevelBreakBoxReward boxReward in boxList)
        {
            boxReward.rewarded = true;
            AcuireRewardsForBox(boxReward);
        }
    }

    /// <summary>
    /// Returns the first currency, in list order, whose amount is positive, or null when none has
    /// any left.
    /// </summary>
    BreakBoxCurrency GetNextRarity(List<BreakBoxCurrency> inventoryCurrency)
    {
        for (int i = 0; i < inventoryCurrency.Count; i++)
        {
            if (inventoryCurrency[i].GetAmount() > 0)
            {
                return inventoryCurrency[i];
            }
        }
        return null;
    }
}
