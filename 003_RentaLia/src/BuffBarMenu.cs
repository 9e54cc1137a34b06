using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


/// <summary>
/// Serves as the top level handler for this feature.
/// Resposible for:
/// 
/// **Toggling the bar in and out through the animator.
/// 
/// **Listing the TimedPowerups from the inventory and dropping consumed ones.
/// 
/// 
/// </summary>
public class BuffBarMenu : MonoBehaviour
{
    public TimedPowerupAggregateEntry aggregatePrefab;
    public TimedPowerupEntry powerUpPrefab;
    public PowerUpTray pTray;
    public Animator anim;
    public Transform listSpawnPoint;
    public VerticalLayoutGroup layoutGroup;
    public GameObject noBuffsLabel;
    public float entrybuffer;

    [HideInInspector] public Sprite[] ballIcons;

    public bool collapsed = true;

    private List<TimedPowerupEntry> topLevelEntries = new List<TimedPowerupEntry>();

    /// <summary>
    /// Icons are indexed by BallType's integer value, so the array is sized from the enum count.
    /// Refresh waits until data and inventory are loaded.
    /// </summary>
    private IEnumerator Start()
    {
        anim = GetComponent<Animator>();

        yield return new WaitUntil(() => DataManager.Instance.IsReady);
        yield return new WaitUntil(() => PlayerInventory.Instance.hasInventoryBeenLoaded);

        ballIcons = new Sprite[Enum.GetValues(typeof(PlayerThrowable.BallType)).Length];
        
        var ids = DataManager.Instance.GetIDsByType<PlayerThrowable>();
        foreach(var id in ids)
        {
            var req = DataManager.Instance.LoadObject(id, false);
            yield return req;

            var throwableObj = req.Obj as GameObject;
            var trowable = throwableObj.GetComponent<PlayerThrowable>();
            // A type whose value reaches or passes the enum count would fall outside this array.
            ballIcons[((int)trowable.type)] = trowable.icon;
        }

        Refresh();
    }

    /// <summary>
    /// Destroyed entries compare equal to null in Unity, so consumed power-ups drop out here.
    /// Stepping the index back keeps the next entry from being skipped.
    /// </summary>
    public void Update()
    {
        // Clean-up Consumed Powerups
        for (int i = 0; i < topLevelEntries.Count; i++)
        {
            if (topLevelEntries[i] == null)
            {
                topLevelEntries.RemoveAt(i);
                i--;
            }
        }

        // SetActive is only called when the label's state actually differs from whether the list
        // is empty.
        if ((topLevelEntries.Count == 0) != noBuffsLabel.activeSelf)
        {
            noBuffsLabel.SetActive(topLevelEntries.Count == 0);
        }
    }

    public void ToggleCollapseList()
    {
        if (collapsed == true)
        {
            anim.SetTrigger("In");
            collapsed = !collapsed;
        }
        else if (collapsed == false)
        {
            anim.SetTrigger("Out");
            collapsed = !collapsed;
        }

        // The tray is told the new state after the flip, so true means the bar is open.
        pTray.ChildMenuStateChange(gameObject, !collapsed);
    }

    public void Refresh()
    {
        var inventoryRewards = PlayerInventory.Instance.FindItemsByType<BreakBoxRewardPowerUp>();
        for (int i = 0; i < inventoryRewards.Count; i++)
        {
            // Only rewards that carry timers are listed. Stepping the index back after removal
            // keeps the next reward from being skipped.
            if (inventoryRewards[i].GetComponent<PlayerInventoryTimedItem>() == null)
            {
                inventoryRewards.RemoveAt(i);
                i--;
            }
        }

        for (int i = 0; i < listSpawnPoint.transform.childCount; i++)
        {
            Destroy(listSpawnPoint.GetChild(i).gameObject);
        }

        // With nothing to show the old topLevelEntries are kept; Update prunes them once the
        // destroyed children read as null.
        if (inventoryRewards.Count == 0)
        {
            return;
        }

        //loop through all powerups
        //loop through all timers
        //sort them
        //group, if possible.


        topLevelEntries = new List<TimedPowerupEntry>();
        for (int i = 0; i < inventoryRewards.Count; i++)
        {
            PlayerInventoryTimedItem timedData = inventoryRewards[i].GetComponent<PlayerInventoryTimedItem>();
            for (int j = 0; j < timedData.timers.Count; j++)
            {
                // One entry is made per timer, so a power-up with three timers gives three entries
                // before grouping.
                TimedPowerupEntry temp = Instantiate(powerUpPrefab, listSpawnPoint);
                temp.Init(this, inventoryRewards[i], timedData.timers[j]);
                topLevelEntries.Add(temp);
            }
        }

        GroupAndCollapseList(topLevelEntries);

        SetWindowSize(topLevelEntries);
    }

    private void SetWindowSize(List<TimedPowerupEntry> items)
    {
        float height = 0;
        for(int i = 0; i < items.Count; i++)
        {
            height += items[i].GetComponent<RectTransform>().sizeDelta.y;
        }
        
        var size = listSpawnPoint.GetComponent<RectTransform>().sizeDelta;
        // Spacing is added once for each item plus two more. For example, 3 items of height 50
        // with spacing 10 give 150 + 50 = 200.
        size.y = height + (layoutGroup.spacing * (items.Count + 2)); //for some reason we don't  get a spacing between the title and the rest of the stuff

        listSpawnPoint.GetComponent<RectTransform>().sizeDelta = size;
    }

    public void RecalculateListSize()
    {
        SetWindowSize(topLevelEntries);
    }

    /// <summary>
    /// Will group List together if there are multiple of the same type
    /// </summary>
    private void GroupAndCollapseList(List<TimedPowerupEntry> activeRewards)
    {
        // The distinct power-ups, in first-seen order, are handed to the comparer.
        List<BreakBoxRewardPowerUp> tempList = new List<BreakBoxRewardPowerUp>();

        foreach (var entry in activeRewards)
        {
            if (tempList.Contains(entry.powerUp) == false)
            {
                tempList.Add(entry.powerUp);
            }
        }
        
        TimedPowerupEntry.EntryCompare compare = new TimedPowerupEntry.EntryCompare(tempList);
        activeRewards.Sort(compare);

        TimedPowerupEntry prevItem = null;
        List<TimedPowerupEntry> duplicateItems = new List<TimedPowerupEntry>();

        int sliblingIdx = 0;
        for (int i = 0; i < activeRewards.Count; i++)
        {
            activeRewards[i].transform.SetSiblingIndex(sliblingIdx); //We do this again, as sorting the list changes the order of objects under the parent but the prefab just created in init isn't updated to the correct place.
            sliblingIdx++;

            // A group closes when the power-up changes or at the last entry. The last entry joins
            // the group first when it shares its power-up.
            if ((prevItem != null && prevItem.powerUp != activeRewards[i].powerUp) || i == activeRewards.Count - 1)
            {
                if (i == activeRewards.Count - 1 && prevItem != null && prevItem.powerUp == activeRewards[i].powerUp)
                {
                    duplicateItems.Add(activeRewards[i]);
                }

                if (duplicateItems.Count < 2) //we don't have multiples, we don't need to worry.
                {
                    duplicateItems.Clear();
                }
                else
                {
                    TimedPowerupAggregateEntry go = Instantiate(aggregatePrefab, listSpawnPoint);
                    go.Init(this, duplicateItems);
                    // The aggregate takes the slot of the group's first member, and the sibling
                    // counter drops back so the group counts as one position.
                    go.transform.SetSiblingIndex(sliblingIdx - duplicateItems.Count);// Attach the bundled rewards in the same position as the last item
                    sliblingIdx = sliblingIdx - duplicateItems.Count + 1;
                    
                    duplicateItems = new List<TimedPowerupEntry>();
                }
            }

            // The current entry starts or extends the running group after any earlier group has
            // been closed.
            duplicateItems.Add(activeRewards[i]);
            prevItem = activeRewards[i];
        }
    }
}
