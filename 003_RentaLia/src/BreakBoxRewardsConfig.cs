/*
 * Generates the rewards for a broken box. The four serialized tiers are copied once into a static
 * array sorted by weight. The box's own tier gives one guaranteed roll, plus a second roll when
 * the upgrade item is owned. Each random slot then picks a tier by weighted roll and draws one
 * reward uniformly from that tier's valid currency and power-up entries.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BreakBoxRewardsConfig : MonoBehaviour
{
    public int durationOfPowerUps = 30;
    
    // currency is awarded to player permantely if he already has it, or if its unique and we already have them all then the reward is void
    [System.Serializable]
    public class Reward
    {
        /// <summary>
        /// Not serialized. RollRewardForRarity stamps this value on each pick, and because the same
        /// Reward object is returned every time, it carries the tier of its most recent roll.
        /// </summary>
        [System.NonSerialized][HideInInspector()]
        public BreakBoxCurrency.RarityTier.Rarity rarityId;

        public string text;
        [UniqueIDRefFilter(typeof(PlayerInventoryItemType))]
        public UniqueIDRef inventoryItemRef;
        public bool unique;
        public bool FromBigBoxOnly;
        public bool FromRegularBoxOnly;
        public int  numberToReward = 1;
     
        public void RewardToPlayer()
        {
            // Loads the item synchronously. Power-up items go through AwardToUser so that
            // subclasses can change how they are granted, and all other items are added to the
            // inventory directly.
            PlayerInventoryItemType item = DataManager.Instance.LoadObjectSYNC<PlayerInventoryItemType>(inventoryItemRef);
			Debug.Log ("REWARDING " + item.gameObject.name + ", AMOUNT  = " + numberToReward + ", RARITY = " + rarityId);

            BreakBoxRewardPowerUp itemPowerUp = item.GetComponent<BreakBoxRewardPowerUp>();
            if(itemPowerUp)
            {
                itemPowerUp.AwardToUser(numberToReward);
            }
            else
            {
                PlayerInventory.Instance.AddItem(item, numberToReward);
            }
        }
    }

    [System.Serializable]
    public struct RewardRarity
    {
        /// <summary>
        /// Filled in by SortRarities, not by serialization.
        /// </summary>
        [System.NonSerialized][HideInInspector()]
        public BreakBoxCurrency.RarityTier.Rarity rarityId;

        [Tooltip("This is the number of rewards given by a box of this rarity exluding the guaranteed on")]
        public int numberOfRandomRewards;
        /// <summary>
        /// A relative weight. Weights need not sum to 100, because rolls range over totalRarity,
        /// the sum of all four weights.
        /// </summary>
        public float rewardChance;
        public List<Reward> CurrencyRewards;
        public List<Reward> PowerUpRewards;
    }

    public RewardRarity CommonRewards;
    public RewardRarity UncommonRewards;
    public RewardRarity RareRewards;
    public RewardRarity EpicRewards;

    /// <summary>
    /// Static and built only once, so the first config that calls SortRarities fixes the tiers and
    /// totalRarity for every instance afterwards.
    /// </summary>
    private static RewardRarity[] sortedRarities;

    public GameObject BetterBreakBoxesUpgrade;

    private static float totalRarity;
    /// <summary>
    /// Rolls that find no valid reward return null and are dropped, so the list can be shorter than
    /// expected. The same Reward object can appear more than once.
    /// </summary>
    public List<Reward> GenerateRewardsForBox(BreakBoxCurrency.RarityTier.Rarity rarityOfBox, bool fromRegularBox)
    {
        SortRarities();

        RewardRarity tierOfBox = GetRewardsForRarity(rarityOfBox);

        List<Reward> rewards = new List<Reward>();
        
        // static rewards (dependant on box quality only)
        Reward guaranteedReward = RollRewardForRarity(tierOfBox, fromRegularBox);
        if(guaranteedReward != null)
        {
            rewards.Add(guaranteedReward);
        }
        if(PlayerInventory.Instance.HasItem(BetterBreakBoxesUpgrade))
        {
            Reward upgradeReward = RollRewardForRarity(tierOfBox, fromRegularBox);
            if(upgradeReward != null)
            {
                rewards.Add(upgradeReward);
            }
        }

        // itterate amount of random rewards to aquire x of them
        for(int i = 0; i < tierOfBox.numberOfRandomRewards; i++)
        {
            // roll to determine the rarity of the prize i am about to get. IE 30% of a BRONZE rewrd
            float rewardTier = UnityEngine.Random.Range(0.0f, totalRarity);
            // Example: with weights 10, 20, 30 and 40 (total 100), a roll of 25 passes the running
            // sums 10 and 30 and lands in the weight-20 tier.
            RewardRarity myRewardRarity = GetRewardTierForRoll(rewardTier);
            Reward rewardGot = RollRewardForRarity(myRewardRarity, fromRegularBox);
            if(rewardGot != null)
            {
                rewards.Add(rewardGot);
            }
        }

        return rewards;
    }

    /// <summary>
    /// Pools the tier's currency and power-up lists, keeps only the entries valid for this player
    /// and box, and picks one uniformly.
    /// </summary>
    Reward RollRewardForRarity(RewardRarity rewardList, bool fromRegularBox)
    {
        List<Reward> validRewards = new List<Reward>();

        foreach(Reward r in rewardList.CurrencyRewards)
        {
            if(isValidRewardForPlayer(r, fromRegularBox))
            {
                validRewards.Add(r);
            }
        }

        foreach(Reward r in rewardList.PowerUpRewards)
        {
            if(isValidRewardForPlayer(r, fromRegularBox))
            {
                validRewards.Add(r);
            }
        }

        if(validRewards.Count > 0)
        {
            // The integer overload of Random.Range excludes the upper bound, so the index is
            // always within validRewards.
            int myRandomPrize = UnityEngine.Random.Range(0, validRewards.Count);
            Reward rewardGot = validRewards[myRandomPrize];
            rewardGot.rarityId = rewardList.rarityId;
            return rewardGot;
        }
        else 
        {
            return null;
        }
    }

    /// <summary>
    /// Walks the tiers in ascending weight order, adding up weights until the running sum reaches
    /// the roll. If no sum reaches it, the last tier, which has the highest weight, is returned.
    /// </summary>
    RewardRarity GetRewardTierForRoll(float roll)
    {
        float percentTotal = 0.0f;
        for(int i = 0; i < sortedRarities.Length; i++)
        {
            percentTotal += sortedRarities[i].rewardChance;
			if(roll <= percentTotal)
            {
                return sortedRarities[i];
            }
        }

        return sortedRarities[sortedRarities.Length - 1];
    }

    /// <summary>
    /// An unknown rarity falls back to sortedRarities[0]. That is the lowest-weight tier, which is
    /// not necessarily COMMON.
    /// </summary>
    RewardRarity GetRewardsForRarity(BreakBoxCurrency.RarityTier.Rarity rarity)
    {
        foreach(RewardRarity rarityTier in sortedRarities)
        {
            if(rarityTier.rarityId == rarity)
            {
                return rarityTier;
            }
        }
        return sortedRarities[0];
    }

    /// <summary>
    /// Rewards marked for big boxes are rejected for regular boxes, and the reverse. A unique
    /// reward is rejected as soon as the player holds at least one.
    /// </summary>
    bool isValidRewardForPlayer(Reward r, bool fromRegularBox)
    {
        if(fromRegularBox && r.FromBigBoxOnly)
        {
            return false;
        }

        if(!fromRegularBox && r.FromRegularBoxOnly)
        {
            return false;
        }

        // calling GetItemAmount instead of HasItem because this gets us the size of the stack. Cheaper for a swift return
        if(r.unique && PlayerInventory.Instance.GetItemAmount(r.inventoryItemRef) > 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sorts by rewardChance, ascending.
    /// </summary>
    public class RewardRarityCompare : System.Collections.Generic.IComparer<RewardRarity>
    {
        public int Compare(RewardRarity x, RewardRarity y)
        {
            if (x.rewardChance < y.rewardChance)
            {
                return -1;
            }
            else if (x.rewardChance > y.rewardChance)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// RewardRarity is a struct, so the tiers are copied here. Later changes to CommonRewards and
    /// the other tier fields are not seen, but the Reward lists inside are shared references.
    /// </summary>
    void SortRarities()
    {
        if (sortedRarities == null)
        {
            sortedRarities = new RewardRarity[4];
            sortedRarities[0] = CommonRewards;
            sortedRarities[0].rarityId = BreakBoxCurrency.RarityTier.Rarity.COMMON;
            sortedRarities[1] = UncommonRewards;
            sortedRarities[1].rarityId = BreakBoxCurrency.RarityTier.Rarity.UNCOMMON;
            sortedRarities[2] = RareRewards;
            sortedRarities[2].rarityId = BreakBoxCurrency.RarityTier.Rarity.RARE;
            sortedRarities[3] = EpicRewards;
            sortedRarities[3].rarityId = BreakBoxCurrency.RarityTier.Rarity.EPIC;
            // Sorting puts the lowest weight first. GetRewardTierForRoll scans from that end, and
            // GetRewardsForRarity falls back to it.
            Array.Sort(sortedRarities, new RewardRarityCompare());

            totalRarity = 0f;
            foreach (RewardRarity rarity in sortedRarities)
            {
                totalRarity += rarity.rewardChance;
            }
        }
    }
}
