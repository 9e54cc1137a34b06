/*
 * Side menu that lists the player's additional-ball rewards. The first entry of the sorted list
 * goes into the nextSquad slot, which is always visible, and up to squadListMaxSize more rows are
 * instantiated under squadList, with the panel's height sized to fit them. Start waits until the
 * inventory has loaded before the first Refresh. ToggleCollapseList drives the Animator and
 * reports the open or closed state to the power-up tray.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class ExtraSquadMenu : MonoBehaviour {
    public PowerUpTray powerUpTray;
    public int squadListMaxSize = 3;
    public ExtraSquadUIEntry extraSquadMenuPrefab;
    public ExtraSquadUIEntry nextSquad;
    public Transform squadList;
    public float entrybuffer;
    Animator anim;
    /// <summary>
    /// Starts collapsed, and only ToggleCollapseList flips it.
    /// </summary>
    bool collapsed = true;

    List<BreakBoxRewardAdditionalBall> ballList;


    IEnumerator Start()
    {
        anim = GetComponent<Animator>();
        yield return new WaitUntil(() => PlayerInventory.Instance.hasInventoryBeenLoaded);
        Refresh();
    }

    public void ToggleCollapseList()
    {
        // Opening needs more than one ball, because the first ball is already shown in nextSquad;
        // closing is always allowed. The tray is notified even when neither branch runs.
        if (collapsed && ballList.Count > 1)
        {
            anim.SetTrigger("In");
            collapsed = !collapsed;
            
        }
        else if(!collapsed)
        {
            anim.SetTrigger("Out");
            collapsed = !collapsed;
        }
        powerUpTray.ChildMenuStateChange(gameObject, !collapsed);
    }

    public void Refresh()
    {
        ballList = BreakBoxRewardAdditionalBall.GetSortedList();

        // nextSquad is taken out of the tray's non-collapse list here and added back at the end of
        // a refresh that finds balls; when there are none, it stays out of that list.
        if(nextSquad != null)
            powerUpTray.NonCollapseList.Remove(nextSquad.gameObject);

        for (int i = 0; i < squadList.transform.childCount; ++i)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same during the
            // loop and every old row is visited.
            Destroy(squadList.GetChild(i).gameObject);
        }

       
        if(ballList.Count == 0)
        {
            nextSquad.gameObject.SetActive(false);
            return;
        }


        nextSquad.gameObject.SetActive(true);
        nextSquad.Init(ballList[0]);

        // One ball is already shown in nextSquad, so the list holds the rest, up to the cap: 6
        // balls with a cap of 3 give 3 rows, and 2 balls give 1 row.
        int renderedSquad = Mathf.Min(squadListMaxSize, ballList.Count - 1);

        float entryHeight = extraSquadMenuPrefab.GetComponent<RectTransform>().rect.height;
        float deltaHeight = entrybuffer + entryHeight ;

        for (int i = 0; i < renderedSquad; ++i)
        {
            ExtraSquadUIEntry e = Instantiate(extraSquadMenuPrefab, squadList);
            e.Init(ballList[i + 1]);
        }

        Vector2 rectSize = GetComponent<RectTransform>().sizeDelta;
        // The height is one buffer-plus-entry step per row, plus a trailing buffer: an entryHeight
        // of 100, an entrybuffer of 10 and 3 rows give 330.
        rectSize.y = deltaHeight * renderedSquad + entrybuffer;
        GetComponent<RectTransform>().sizeDelta = rectSize;

        // The button that opens the list responds only when there are extra rows to show.
        nextSquad.transform.parent.GetComponent<SquishButton>().enabled = (renderedSquad > 0);

        if (nextSquad.gameObject)
            powerUpTray.NonCollapseList.Add(nextSquad.gameObject);
    }
}
