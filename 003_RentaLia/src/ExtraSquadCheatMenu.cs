/*
 * Debug panel actions that grant the player either one break box of a chosen rarity or one
 * additional-ball reward the player does not own yet. After granting a ball, the open extra-squad
 * menu is refreshed so the ball appears in it. Ball rewards are loaded on the first call and
 * cached.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.ExceptionServices;

public class ExtraSquadCheatMenu : MonoBehaviour
{
    public GameObject breakBoxPanel;
    /// <summary>
    /// Stays null until the first AddBallReward call fills it.
    /// </summary>
    private List<BreakBoxRewardAdditionalBall> balls;
    public void TogglePanel()
    {
        breakBoxPanel.SetActive(!breakBoxPanel.activeSelf);
    }

    public void AddBoxCommon()
    {
        AddWithRarity(BreakBoxCurrency.RarityTier.Rarity.COMMON);
    }
    public void AddBoxUnCommon()
    {
        AddWithRarity(BreakBoxCurrency.RarityTier.Rarity.UNCOMMON);
    }
    public void AddBoxRare()
    {
        AddWithRarity(BreakBoxCurrency.RarityTier.Rarity.RARE);
    }
    public void AddBoxEpic()
    {
        AddWithRarity(BreakBoxCurrency.RarityTier.Rarity.EPIC);
    }

    public void AddBallReward()
    {
        if(balls == null) {
            List<UniqueIDRef> ballsRefs = DataManager.Instance.GetIDsByType<BreakBoxRewardAdditionalBall>();
            balls = DataManager.Instance.LoadObjectsSYNC<BreakBoxRewardAdditionalBall>(ballsRefs);
        }

        List<BreakBoxRewardAdditionalBall> candidates = new List<BreakBoxRewardAdditionalBall>();

        foreach(BreakBoxRewardAdditionalBall b in balls) {
            // Only rewards with zero in the inventory qualify, so repeated calls hand out
            // different balls until none are left, and then the method does nothing.
            if( PlayerInventory.Instance.GetItemAmount(b.gameObject) == 0 ) {
                candidates.Add(b);
            }
        }

        if(candidates.Count > 0) {
            // Random.Range with int bounds excludes the upper bound, so with 3 candidates the
            // index is 0, 1 or 2.
            PlayerInventory.Instance.AddItem(candidates[UnityEngine.Random.Range(0, candidates.Count)].gameObject, 1);
        
            ExtraSquadMenu m = FindObjectOfType<ExtraSquadMenu>();
            if (m != null)
            {
                m.Refresh();
            }
        }
    }

  
    void AddWithRarity(BreakBoxCurrency.RarityTier.Rarity r)
    {
        BreakBoxCurrency.AddAmount(1, r);
    }
}
