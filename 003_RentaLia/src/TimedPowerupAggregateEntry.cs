/*
 * Groups several TimedPowerupEntry rows into one stack. Init reparents them under this object and
 * takes them out of the layout. DOTween then slides them to stacked offsets when the group is
 * collapsed, or into a full column when it is expanded. While the group is stacked, the last entry
 * shows the group's count. Each frame, while the parent menu is open, destroyed entries are
 * dropped, the LayoutElement height follows the first entry's offset, and the object destroys
 * itself once the group is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class TimedPowerupAggregateEntry : MonoBehaviour {
    BuffBarMenu parentMenu;
    PlayerInventoryItem invItem;
    PlayerInventoryTimedItem invItemType;

    RectTransform rect;
    public float spacingOffset;
    public float animationDuration;
    public AnimationCurve animCurve;
    public List<TimedPowerupEntry> representsAggregate;

    Button collapseButton;
    /// <summary>
    /// True means stacked; Init sets it and ToggleCollapse flips it.
    /// </summary>
    bool listCollapsed;

    LayoutElement layoutElement;

    // Use this for initialization
    void Awake()
    {
        collapseButton = GetComponent<Button>();
        rect = GetComponent<RectTransform>();
        layoutElement = GetComponent<LayoutElement>();
    }

    public void Init(BuffBarMenu parentMenu, List<TimedPowerupEntry> representsAggregate)
    {
        this.parentMenu = parentMenu;
        this.representsAggregate = representsAggregate;

        for (int i = 0; i < representsAggregate.Count; ++i)
        {
            // Sibling order follows list order, so the last entry is drawn on top. ignoreLayout
            // lets the tweens place the rows without the layout group overriding them.
            representsAggregate[i].transform.SetParent(transform);
            representsAggregate[i].transform.SetSiblingIndex(i);
            representsAggregate[i].isChildOfAggregate = true;
            representsAggregate[i].GetComponent<LayoutElement>().ignoreLayout = true;
        }

        listCollapsed = true;
        collapseButton.enabled = true;
        CalculatePositions();
    }

    public void ToggleCollapse()
    {
        listCollapsed = !listCollapsed;

        CalculatePositions();
    }

    void CalculatePositions()
    {

        if (listCollapsed)
        {
            for (int i = 0; i < representsAggregate.Count; ++i)
            {

                Tweener t;
                // Stacked offsets: with two entries, index 0 sits at -15 and index 1 at 0. With
                // three or more, index 0 sits at -30, index 1 at -15 and the rest at 0, so two
                // entries peek out below the top one. A lone entry gets -30.
                if ((representsAggregate.Count == 2 && i == 0) || (i == 1 && representsAggregate.Count > 2))
                {
                    t = representsAggregate[i].transform.DOLocalMoveY(-15, animationDuration);
                    t.SetEase(animCurve);
                }
                else if (i == 0)
                {
                    t = representsAggregate[i].transform.DOLocalMoveY(-30, animationDuration);
                    t.SetEase(animCurve);
                }
                else
                {
                    t = representsAggregate[i].transform.DOLocalMoveY(0, animationDuration);
                    t.SetEase(animCurve);
                }
            }
        }
        else
        {
            for (int i = 0; i < representsAggregate.Count; ++i)
            {
                // When expanded, the last entry stays at 0 and each earlier entry sits one row
                // lower: 3 entries with a spacingOffset of 7 give y values of -320, -160 and 0.
                representsAggregate[i].transform.DOLocalMoveY(((representsAggregate.Count - i - 1)) * (-153f - spacingOffset), animationDuration);
            }
        }

        
        if (listCollapsed)
        {
            // The last entry shows the group count while stacked and 1 while expanded.
            representsAggregate[(representsAggregate.Count - 1)].SetToAggregateAmount(representsAggregate.Count);
        }
        else
        {
            representsAggregate[(representsAggregate.Count - 1)].SetToIndividualAmount();
        }
    }


    void Update()
    {
        // Nothing runs while the parent menu is collapsed, including removing dead entries and
        // destroying this object.
        if (parentMenu.collapsed)
        {
            return;
        }

        if(representsAggregate != null && representsAggregate.Count > 0)
        {
            bool resortedPowerups = false;

            for (int i = 0; i < representsAggregate.Count; ++i)
            {
                if(representsAggregate[i] == null)
                {
                    // Rows destroyed by their own timer compare equal to null under Unity's object
                    // equality. The index steps back so that the element shifted into slot i is
                    // checked as well.
                    representsAggregate.RemoveAt(i);
                    resortedPowerups = true;
                    --i;
                }
            }

            if (representsAggregate.Count > 0)
            {
                if (resortedPowerups)
                    CalculatePositions();

                // Update height of the aggregate
                float preSetHeight = layoutElement.minHeight;
                // The height is the first entry's distance from zero plus one row of 153, read
                // while its tween runs, so the height grows during the animation: expanded with 3
                // entries and a spacing of 7, it ends at 320 + 153 = 473.
                layoutElement.minHeight = Mathf.Abs(representsAggregate[0].transform.localPosition.y) + 153;
                layoutElement.flexibleHeight = Mathf.Abs(representsAggregate[0].transform.localPosition.y) + 153;
                layoutElement.preferredHeight = Mathf.Abs(representsAggregate[0].transform.localPosition.y) + 153;

                // The layout is rebuilt only when the height has changed by more than 0.01, not on
                // every frame.
                if (Mathf.Abs(preSetHeight - layoutElement.minHeight) > 0.01f)
                {
                    LayoutRebuilder.MarkLayoutForRebuild(rect);
                }
            }
        }


        // Once all entries are gone, the group removes itself.
        if (representsAggregate.Count == 0)
            Destroy(gameObject);
    }
}
