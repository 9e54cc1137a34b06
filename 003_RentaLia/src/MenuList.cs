/*
 * Slides a highlight object over a list of menu items toward whichever item is selected.
 * SelectMenuListItem notifies the parent IMenuListListener, records where the highlight is now and
 * starts a timer sized to the travel distance. Update eases the highlight along the way each
 * frame, then snaps it onto the target once the timer runs out.
 */
using UnityEngine;

public class MenuList : MonoBehaviour
{

    public float unitLength = 200f;
    public float highlightMoveTime = 0.2f;
    public GameObject highlight;
    public GameObject buttons;
    public GameObject icons;

    private float highlightTotalTime;
    private float highlightMoveTimer;
    private Vector2 highlightedPreviousPos;

    private GameObject highlightTarget;

    private void Update()
    {
        if (highlightMoveTimer > 0)
        {
            highlightMoveTimer -= Time.deltaTime;
            if (highlightMoveTimer <= 0)
            {
                SetHighlightItem(highlightTarget);
            }
            else
            {
                highlight.RectTransform()
                    .anchoredPosition = GetCurrentPos();
            }
        }
        else
        {
            SetHighlightItem(highlightTarget);
        }
    }

    protected void SetHighlightItem(GameObject obj)
    {
        highlightMoveTimer = 0;
        // With the timer at zero, GetCurrentPos yields the target position, since the sine factor
        // is sin(PI/2) = 1.
        highlightTotalTime = highlightMoveTime;
        highlightTarget = obj;
        highlightedPreviousPos = highlightTarget.RectTransform()
            .anchoredPosition;
        highlight.RectTransform().anchoredPosition =
            highlightTarget.RectTransform().anchoredPosition;
    }

    private Vector2 GetCurrentPos()
    {
        Vector2 delta =
            highlightTarget.RectTransform().anchoredPosition -
            highlightedPreviousPos;
        // The sine curve eases out: at half the time left, the factor is sin(PI/4) ≈ 0.707 of the
        // way.
        return highlightedPreviousPos +
            delta *
            Mathf.Sin(
                Mathf.PI * 0.5f * (1 - highlightMoveTimer / highlightTotalTime));
    }

    public void SelectMenuListItem(MenuListItem tab)
    {
        if (tab.gameObject != highlightTarget)
        {
            GetComponentInParent<IMenuListListener>().SelectMenuListItem(
                tab.menuData);
            // Starting from the interpolated position lets a new selection made mid-move continue
            // smoothly instead of jumping.
            highlightedPreviousPos = GetCurrentPos();
            highlightTarget = tab.gameObject;
            // Duration scales with distance; 400 units at unitLength 200 and highlightMoveTime 0.2
            // gives 0.4 s. The 0.01 floor keeps GetCurrentPos from dividing by zero.
            highlightTotalTime = Mathf.Max(0.01f,
                (highlightTarget.RectTransform().anchoredPosition -
                    highlightedPreviousPos).magnitude / unitLength *
                highlightMoveTime);
            highlightMoveTimer = highlightTotalTime;
        }
    }
}
