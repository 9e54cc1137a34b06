/*
 * One row of the timed power-up bar. Init picks the icons from the power-up's kind and from the
 * parent menu. Update rewrites the remaining-time text from the timer each frame while the parent
 * menu is open, and destroys the row when the time runs out. The {0} templates are captured in
 * Awake so that the amount and time texts can be filled again later. EntryCompare orders rows
 * first by a grouping of power-ups and then by remaining time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;

public class TimedPowerupEntry : MonoBehaviour
{
    public Sprite[] ballStatIcons;
    public Sprite envFreqStatIcon;
    public Sprite[] enviromentIcon;
    public Vector2[] enviromentIconSizes;
    public Image EffectedObjectIcon;
    public Image EffectedStatIcon;
    public TextMeshProUGUI amountText;
    public TextMeshProUGUI timeText;
    public BreakBoxRewardPowerUp powerUp;
    public Transform statEntry;

    /// <summary>
    /// Set by TimedPowerupAggregateEntry.Init when this row is moved into a group.
    /// </summary>
    public bool isChildOfAggregate;
    /// <summary>
    /// Update treats timeRemaining as seconds and divides it by 60 for the shown value.
    /// </summary>
    public PlayerInventoryTimedItem.InvTimer timer;

    BuffBarMenu parentMenu;
    PlayerInventoryItem invItem;
    PlayerInventoryTimedItem invItemType;
    string originalTimerText;
    string originalAmount;

    RectTransform rect;


    // Use this for initialization
    void Awake () {
        // Captured before any Replace, so SetToAggregateAmount and SetToIndividualAmount always
        // start from the unfilled template.
        originalAmount = amountText.text;
        originalTimerText = timeText.text;
    }


    public void Init(BuffBarMenu parentMenu, BreakBoxRewardPowerUp powerUp, PlayerInventoryTimedItem.InvTimer timer)
    {
        this.timer = timer;
        this.powerUp = powerUp;
        this.parentMenu = parentMenu;

        PlayerInventory.Instance.FindItem(powerUp.gameObject);
        invItem = PlayerInventory.Instance.FindItem(powerUp.gameObject);
        invItemType = invItem.ItemType.GetComponent<PlayerInventoryTimedItem>();

        // Replaces on the live text rather than on originalAmount; the result is the same text
        // that SetToIndividualAmount produces.
        amountText.text = amountText.text.Replace("{0}", "1");

        // The type check is an exact match, so subclasses of these types match neither branch and
        // keep the prefab's icons.
        if (powerUp.GetType() == typeof(BreakBoxRewardBallStat))
        {
            BreakBoxRewardBallStat b = powerUp as BreakBoxRewardBallStat;

            // Enum values index directly into the icon arrays, so those arrays must be ordered the
            // same way as the enums.
            EffectedObjectIcon.sprite = parentMenu.ballIcons[(int)b.ballType];
            EffectedStatIcon.sprite = ballStatIcons[(int)b.effectsStatType];
            EffectedStatIcon.transform.localScale = new Vector3(1f, 1f, 0);
        }
        else if (powerUp.GetType() == typeof(BreakBoxRewardEnviromentStat))
        {
            BreakBoxRewardEnviromentStat e = powerUp as BreakBoxRewardEnviromentStat;

            EffectedObjectIcon.sprite = enviromentIcon[(int)e.featureType];
            EffectedStatIcon.sprite = envFreqStatIcon;

            // Environment icons also take a per-feature size from the parallel enviromentIconSizes
            // array.
            EffectedObjectIcon.RectTransform().sizeDelta = enviromentIconSizes[(int)e.featureType];
        }
    }

    public void SetToAggregateAmount(int amount)
    {
        amountText.text = originalAmount.Replace("{0}", amount.ToString());
    }

    public void SetToIndividualAmount()
    {
        amountText.text = originalAmount.Replace("{0}", "1");
    }
    // Update is called once per frame
    void Update () {
        if (!parentMenu.collapsed)
        {
            // With 100 seconds left, this shows 2. With 29 seconds left, it rounds to 0, and the
            // else branch shows "0." followed by 29.
            int roundedTime = Mathf.RoundToInt(timer.timeRemaining / 60);

            if (roundedTime > 0)
            {
                timeText.text = originalTimerText.Replace("{0}", roundedTime.ToString());
            }
            else
            {
                timeText.text = originalTimerText.Replace("{0}", "0." + Mathf.RoundToInt(timer.timeRemaining).ToString());
            }
        

            // A destroyed row then reads as null in TimedPowerupAggregateEntry, which drops it on
            // its next Update.
            if (timer.timeRemaining <= 0)
            {
                Destroy(gameObject);
            }
        }
	}

    /// <summary>
    /// Power-ups at a higher index in orderPowerUps sort first; ties fall back to putting the
    /// longest remaining time first.
    /// </summary>
    public class EntryCompare : IComparer<TimedPowerupEntry>
    {
        List<BreakBoxRewardPowerUp> orderPowerUps;

        /// <summary>
        /// Builds a list without duplicates. Each ball-stat power-up is inserted just before the
        /// first listed ball-stat for the same ball type, so power-ups for one ball end up next to
        /// each other; anything else is appended. For example, A (ball 1), B (environment) and C
        /// (ball 1) give C, A, B.
        /// </summary>
        public EntryCompare(List<BreakBoxRewardPowerUp> activePowerupTypes)
        {
            orderPowerUps = new List<BreakBoxRewardPowerUp>();

            for (int i = 0; i < activePowerupTypes.Count; ++i)
            {
                if (!orderPowerUps.Contains(activePowerupTypes[i]))
                {
                    bool isInserted = false;

                    if(activePowerupTypes[i].GetType() == typeof(BreakBoxRewardBallStat))
                    {
                        BreakBoxRewardBallStat b = activePowerupTypes[i] as BreakBoxRewardBallStat;

                        for (int j = 0; j < orderPowerUps.Count; ++j)
                        {
                            if (orderPowerUps[j].GetType() == typeof(BreakBoxRewardBallStat))
                            {
                                if(b.ballType == (orderPowerUps[j] as BreakBoxRewardBallStat).ballType)
                                {
                                    orderPowerUps.Insert(j, activePowerupTypes[i]);
                                    isInserted = true;
                                    break;
                                }
                            }
                        }
                    }

                    if(!isInserted)
                    {
                        orderPowerUps.Add(activePowerupTypes[i]);
                    }
                }
            }
        }

        public int Compare(TimedPowerupEntry x, TimedPowerupEntry y)
        {
            if(orderPowerUps != null)
            {
                int xIndex = orderPowerUps.IndexOf(x.powerUp);
                int yIndex = orderPowerUps.IndexOf(y.powerUp);

                // If either power-up is missing from the order, only the remaining time decides.
                // With the order C, A, B, the entry for B sorts first.
                if(xIndex != -1 && yIndex != -1)
                {
                    if (xIndex > yIndex)
                        return -1;
                    else if (xIndex < yIndex)
                        return 1;
                }
            }

            // For the same power-up or for unknown ones, more time remaining comes first.
            if (x.timer.timeRemaining > y.timer.timeRemaining)
                return -1;
            else if (x.timer.timeRemaining < y.timer.timeRemaining)
                return 1;
            else
                return 0;
        }
    }
}
