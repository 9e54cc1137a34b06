/*
 * Drives a horizontal carousel of chapter panels that the player swipes or steps through to pick a
 * chapter. Init loads the chapter list, picks the starting chapter and builds a ring of six reused
 * panels. CalculateDrag lays that ring out for a fractional offset of one panel step and, at a
 * full step, rotates the ring and moves the page index. Three inputs feed CalculateDrag: live
 * pointer drags in OnDrag, the eased snap that OnEndDrag starts and Update plays out, and the
 * accelerated multi-page move that GoToChapter starts. While the snap timer or the remaining move
 * distance is nonzero, new drags are ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A positive drag (pointer moving right) steps toward lower chapter indices, and a negative drag
/// steps toward higher ones; every method below keeps this sign convention.
/// </summary>
public class ChapterSwipeArea : DragHandler
{
    /// <summary>
    /// The prefab to display a chapter panel
    /// </summary>
    public GameObject chapterPanelPrefab;

    /// <summary>
    /// Scale of secondary panels (left and right of primary)
    /// </summary>
    public float secondaryScale = 0.9f;

    /// <summary>
    /// Scale of tertiary Panels (left and right edges)
    /// </summary>
    public float tertiaryScale = 0.82f;

    /// <summary>
    /// Amount of black on secondary level panels
    /// </summary>
    public float secondaryGrey = 0.75f;

    /// <summary>
    /// Amount of black on tertiary level panels
    /// </summary>
    public float tertiaryGrey = 0.75f;

    /// <summary>
    /// Offset of primary panel (middle)
    /// </summary>
    public float primaryOffset = 228f;

    /// <summary>
    /// Offset of secondary panel (left and right of middle)
    /// </summary>
    public float secondaryOffset = 215f;

    /// <summary>
    /// Offset of tertiary panel (edges)
    /// </summary>
    public float tertiaryOffset = 408f;

    /// <summary>
    /// Pixel value of 1 panel move 
    /// </summary>
    public float dragUnit = 200f;

    /// <summary>
    /// Time to slide to position after releasing swipe
    /// </summary>
    public float releaseSlideTime = 0.75f;

    /// <summary>
    /// Timer for when slide animation is active
    /// </summary>
    private float releaseSlideTimer;

    /// <summary>
    /// Time to move 1 unit in chapter select
    /// </summary>
    public float moveTime = 0.15f;

    /// <summary>
    /// Timer of the current active slide from selecting chapter
    /// </summary>
    private float moveTimer;

    /// <summary>
    /// Current speed of active slide
    /// </summary>
    private float moveSpeed;

    /// <summary>
    /// Total distance of active slide
    /// </summary>
    private float moveDist;


    /// <summary>
    /// Panel collection
    /// </summary>
    private List<GameObject> panels = new List<GameObject>();

    /// <summary>
    /// Total number of panels to scroll through
    /// </summary>
    private int pages = 20;

    /// <summary>
    /// Current amount of pixels of swipe
    /// </summary>
    private float dragDistance;

    /// <summary>
    /// The main script for initialising and controlling the chapter select area
    /// </summary>
    private ChapterSelect chapSelectMenu;

    /// <summary>
    /// The index of the primary panel (middle)
    /// </summary>
    public int primaryIndex;

    /// <summary>
    /// Index of the chapter panel
    /// </summary>
    private int pageIndex;

    /// <summary>
    /// Chapters in ChapterList order. pageIndex indexes into this list, and Init sets pages to its
    /// Count.
    /// </summary>
    private List<Chapter> chapters;

    /// <summary>
    /// Index of targeted position for select
    /// </summary>
    private int targetPageIndex = -1;
    /// <summary>
    /// Initialise the column of chapters and set current chapter
    /// </summary>
    public void Init(Chapter selectedChapter, ChapterSelect selectedMenu)
    {
        // Uses the first ChapterList ID returned, so an empty result fails at the [0] index.
        ChapterList chapterList =
            DataManager.Instance.LoadObjectSYNC<ChapterList>(
                DataManager.Instance.GetIDsByType<ChapterList>()[0]);

        chapters = DataManager.Instance.LoadObjectsSYNC<Chapter>(chapterList.chapterRefs);

        chapSelectMenu = selectedMenu;

        // If no selected chapter is provided, search in inventory for last played level
        if (selectedChapter == null)
        {
            GameOptions options = PlayerInventory.Instance.FindItemDataByType<GameOptions>();
            string levelID = options.CurrentLevel;
            if (!string.IsNullOrEmpty(levelID))
            {
                UniqueIDRef targetLevel = new UniqueIDRef { ID = levelID };
                foreach (Chapter c in chapters)
                {
                    // Takes the first chapter whose level refs contain the saved current level.
                    if (c.levelRefs.Contains(targetLevel))
                    {
                        selectedChapter = c;
                        break;
                    }
                }
            }

            // If there is still no selected chapter, check for furthest gone
            if (selectedChapter == null)
            {
                // There is no break here, so the last chapter in list order for which the
                // inventory reports HasItem wins.
                foreach (Chapter c in chapters)
                {
                    if (PlayerInventory.Instance.HasItem(c.gameObject))
                        selectedChapter = c;
                }
            }
        }

        // Setup swiping columns
        pages = chapters.Count;
        // Falls back to the first page when nothing was found. selectedChapter stays null in that
        // case and is passed on as null below.
        pageIndex = (selectedChapter == null) ? 0 : chapters.IndexOf(selectedChapter);

        // 6 panels to scroll through, and 3 levels of scales x 2 directions
        for (int i = 0; i < 6; i++)
        {
            // The six panels form a ring: the middle panel, two on each side, and one spare slot
            // that slides in from an edge during a step.
            panels.Add(this.InstantiateX(chapterPanelPrefab, transform));
        }

        // Lays out the ring with no offset, so each panel shows its page before any input arrives.
        CalculateDrag(0);

        chapSelectMenu.selectedChapter = selectedChapter;
        Chapter.CurrentChapter = selectedChapter;
    }

    public void Clean()
    {
        foreach (GameObject panel in panels)
        {
            this.DestroyX(panel);
        }
    }

    /// <summary>
    /// Slide to position after release swipe
    /// </summary>
    private void Update()
    {
        // Snap after release. OnEndDrag set the timer so that the easing curve starts where the
        // finger left off.
        if (releaseSlideTimer > 0)
        {
            releaseSlideTimer -= Time.deltaTime;

            // Snap to n pixels before reaching next panel
            float percentage = dragDistance / dragUnit;

            // dragDistance is cleared on the last frame, but percentage was already read above, so
            // the final call still uses the drag's sign and its side of the half-way point.
            if (releaseSlideTimer <= 0)
            {
                releaseSlideTimer = 0;
                dragDistance = 0;
            }

            // sin rises to 1 as the timer runs out. Past half a panel the offset eases up to ±1,
            // which completes the step in CalculateDrag; at or below half it uses 1 - sin and
            // eases back to 0.
            float sin = Mathf.Sin(Mathf.PI / 2 * (1 - (releaseSlideTimer / releaseSlideTime)));
            CalculateDrag(((Mathf.Abs(percentage) > 0.5f ? sin : 1f - sin)) * Mathf.Sign(percentage));
        }
        else if (moveDist != 0)
        {
            // Multi-page move from GoToChapter. moveDist counts the remaining panel steps, with
            // its sign giving the direction, and shrinks under constant acceleration, then
            // deceleration over the final half step.
            float dTime = Time.deltaTime;

            // Speed cap of one panel per moveTime; for example, 0.15 s gives about 6.67 panels per
            // second.
            float moveAccel = (1f / moveTime);

            // Despite its name, this is the acceleration: the cap divided by 2*moveTime, about
            // 22.2 panels/s² for moveTime 0.15.
            float time = (1f / moveTime) / (moveTime * 2);
            // Within half a step of the target, the acceleration flips to slow the panels down.
            if (Mathf.Abs(moveDist) < 0.5f)
            {
                time = -time;
            }
            float oldMoveDist = moveDist;
            // Subtracts the distance covered this frame, v*dt + a*dt²/2, toward zero whatever the
            // sign of moveDist.
            moveDist -= (moveSpeed * dTime + (0.5f * time * dTime * dTime)) * Mathf.Sign(moveDist);
            moveSpeed += time * dTime;
            // Keeps speed between 0 and the cap. Reaching 0 while decelerating ends the move
            // below.
            moveSpeed = Mathf.Clamp(moveSpeed, 0, moveAccel);

            // End of movement
            if (Mathf.Sign(oldMoveDist) != Mathf.Sign(moveDist) || moveDist == 0 || moveSpeed == 0)
            {
                // Overshooting past zero, landing on it or stalling all finish the move. The last
                // step is still completed below, because moveDist is then 0.
                moveDist = 0;
                moveSpeed = 0;
            }

            // amount exceeds 1 only when this frame crossed a whole-step boundary. For example,
            // going from 1.05 to 0.95 gives 2 - 0.95 = 1.05.
            float amount = Mathf.Ceil(Mathf.Abs(oldMoveDist)) - Mathf.Abs(moveDist);

            if (amount > 1)
            {
                // Finishes the crossed step, so pageIndex and the ring advance before the partial
                // offset is drawn.
                CalculateDrag(1 * Mathf.Sign(oldMoveDist));
            }
            // Draws the part of the current step already travelled; for example, 0.95 remaining
            // gives 0.05. At 0 or any whole number this is a full ±1, which completes a step.
            CalculateDrag((1 - Mathf.Repeat(Mathf.Abs(moveDist), 1)) * Mathf.Sign(oldMoveDist));
        }
    }

    /// <summary>
    /// Ignored while a move is running or when the chapter is already in the middle. A running snap
    /// delays the move, because Update plays the snap first.
    /// </summary>
    public void GoToChapter(Chapter chapter)
    {
        int index = chapters.IndexOf(chapter);
        if(index != pageIndex && moveDist == 0)
        {
            // A positive distance means the target has a lower index. For example, going from page
            // 5 to page 2 gives 3.
            moveDist = pageIndex - index;
        }
    }

    #region DragHandler
    public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // All three drag callbacks ignore input while a snap or move is animating.
        if (releaseSlideTimer == 0 && moveDist == 0)
        {
            dragDistance = 0;
        }
    }

    public override void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (releaseSlideTimer == 0 && moveDist == 0)
        {

            // Snap no faster than n pixels per frame
            float dragSpeed = Mathf.Clamp(eventData.delta.x, -dragUnit, dragUnit);

            // Heavy tension at last pageIndex
            bool overMove = false;

            // On the first page dragging right, or the last page dragging left, the drag is
            // quartered and capped so that dragDistance never passes a third of dragUnit that way.
            // With dragUnit 200, dragDistance 60 and delta 40, the result is min(10, 6.7) = 6.7.
            if ((pageIndex == 0 && dragSpeed > 0) ||
                (pageIndex == pages - 1 && dragSpeed < 0))
            {

                dragSpeed = dragSpeed < 0 ? Mathf.Max(dragSpeed / 4.0f, dragUnit * Mathf.Sign(dragSpeed) / 3.0f - dragDistance) :
                                  Mathf.Min(dragSpeed / 4.0f, dragUnit * Mathf.Sign(dragSpeed) / 3.0f - dragDistance);
                overMove = true;
            }

            // A full panel of travel completes a step. The overshoot is carried into dragSpeed,
            // and dragDistance restarts from zero.
            if (Mathf.Abs(dragDistance + dragSpeed) >= dragUnit)
            {
                CalculateDrag(1 * Mathf.Sign(dragDistance + dragSpeed));
                dragSpeed = (dragDistance + dragSpeed) - (dragUnit * Mathf.Sign(dragDistance + dragSpeed));
                dragDistance = 0;
            }

            // Don't override the drag speed at edges 
            if (!overMove)
            {
                // The step above may have landed on an edge page, so the resistance is applied to
                // the carried remainder unless it was already applied in this event.
                if ((pageIndex == 0 && dragSpeed > 0) ||
                   (pageIndex == pages - 1 && dragSpeed < 0))
                {
                    dragSpeed = dragSpeed < 0 ? Mathf.Max(dragSpeed / 4.0f, dragUnit * Mathf.Sign(dragSpeed) / 3.0f - dragDistance) :
                                      Mathf.Min(dragSpeed / 4.0f, dragUnit * Mathf.Sign(dragSpeed) / 3.0f - dragDistance);
                }
            }

            // Passes the drag to CalculateDrag as a fraction of one step, strictly between -1 and
            // 1.
            if (dragSpeed != 0)
            {
                dragDistance += dragSpeed;
                CalculateDrag(dragDistance / dragUnit);
            }
        }
    }

    public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (releaseSlideTimer == 0 && moveDist == 0)
        {
            // Snap to n pixels away from from next panel
            float percentage = Mathf.Abs(dragDistance / dragUnit);

            // Starts the timer where Update's curve equals the current offset p: sin starts at p
            // when past half, and 1 - sin starts at p otherwise. For example, p 0.75 with
            // releaseSlideTime 0.75 gives about 0.345 s, while p 0 gives 0, so no snap runs.
            releaseSlideTimer = (releaseSlideTime * (1 - ((percentage > 0.5f) ?
                Mathf.Asin(percentage) :
                Mathf.Asin(1 - percentage)) / (Mathf.PI / 2)));
        }
    }
    #endregion

    /// <summary>
    /// Returns null outside the list, so panels beyond either end get no chapter.
    /// </summary>
    private Chapter GetChapter(int index)
    {
        if(index >= 0 && index < chapters.Count)
        {
            return chapters[index];
        }
        return null;
    }

    /// <summary>
    /// Drag the panels to next rotation
    /// </summary>
    private void CalculateDrag(float percent)
    {
        // percent lies in [-1, 1]; a positive value slides the ring right, toward lower pages.
        // Mathf.Sign treats 0 as positive.
        float sign = Mathf.Sign(percent);
        float dir = Mathf.Abs(percent);
        // Maps each half of the step onto 0..1 for the two-phase moves of the inner panels. For
        // example, dir 0.25 and 0.75 both give 0.5, and dir 0.5 gives 1.
        float secondaryOffsetPercent = dir;
        if (secondaryOffsetPercent > 0.5f)
        {
            secondaryOffsetPercent -= 0.5f;
        }
        secondaryOffsetPercent /= 0.5f;

        // Ring slots are taken relative to primaryIndex; adding panels.Count keeps the modulo
        // non-negative.
        int wayLeftIndex = (primaryIndex - 2 + panels.Count) % panels.Count;
        int leftIndex = (primaryIndex - 1 + panels.Count) % panels.Count;
        int middleIndex = primaryIndex;
        int rightIndex = (primaryIndex + 1) % panels.Count;
        int wayRightIndex = (primaryIndex + 2) % panels.Count;
        // With six panels, three away is the same slot in either direction, so it serves as the
        // spare.
        int moveIndex = (primaryIndex + 3) % panels.Count;


        int wayLeftPageIndex = pageIndex - 2;
        int leftPageIndex = pageIndex - 1;
        int middlePageIndex = pageIndex;
        int rightPageIndex = pageIndex + 1;
        int wayRightPageIndex = pageIndex + 2;
        // Negative offsets bring in the page three ahead, and positive offsets bring in the page
        // three behind.
        int movePageIndex = (percent < 0) ? pageIndex + 3 : pageIndex - 3;

        // Panels show 1-based page numbers. Out-of-range pages get a null chapter and are hidden
        // further down.
        panels[wayLeftIndex].GetComponent<ChapterPanel>().Init(wayLeftPageIndex + 1, GetChapter(wayLeftPageIndex));
        panels[leftIndex].GetComponent<ChapterPanel>().Init(leftPageIndex + 1, GetChapter(leftPageIndex));
        panels[middleIndex].GetComponent<ChapterPanel>().Init(middlePageIndex + 1, GetChapter(middlePageIndex));
        panels[rightIndex].GetComponent<ChapterPanel>().Init(rightPageIndex + 1, GetChapter(rightPageIndex));
        panels[wayRightIndex].GetComponent<ChapterPanel>().Init(wayRightPageIndex + 1, GetChapter(wayRightPageIndex));
        panels[moveIndex].GetComponent<ChapterPanel>().Init(movePageIndex + 1, GetChapter(movePageIndex));

        // In the first half of a step, the middle panel moves from the centre to primaryOffset
        // while scale and grey ease from 1 to the secondary values. In the second half it moves on
        // toward secondaryOffset at secondary size.
        if (dir <= 0.5f)
        {
            panels[middleIndex].transform.localPosition = Vector2.right * CalculateOffset(0, primaryOffset, secondaryOffsetPercent * sign);
            panels[middleIndex].transform.localScale = (Vector3)(Vector2.one * (CalculateOffset(1, secondaryScale, secondaryOffsetPercent))) + Vector3.forward;
            panels[middleIndex].GetComponent<ChapterPanel>().SetOvelayGrey(CalculateOffset(1, secondaryGrey, secondaryOffsetPercent));
        }
        else
        {
            panels[middleIndex].transform.localPosition = Vector2.right * CalculateOffset(primaryOffset, secondaryOffset, secondaryOffsetPercent * sign);
            panels[middleIndex].transform.localScale = (Vector3)(Vector2.one * secondaryScale) + Vector3.forward;
            panels[middleIndex].GetComponent<ChapterPanel>().SetOvelayGrey(secondaryGrey);
        }

        // The right panel moves out to the tertiary place when the ring shifts right. When the
        // ring shifts left, it moves toward the centre in two phases, growing to full size. The
        // left-panel block below mirrors this.
        if (percent >= 0)
        {
            panels[rightIndex].transform.localPosition = Vector2.right * CalculateOffset(secondaryOffset, tertiaryOffset, dir);
            panels[rightIndex].transform.localScale = (Vector3)(Vector2.one * CalculateOffset(secondaryScale, tertiaryScale, dir)) + Vector3.forward;
            panels[rightIndex].GetComponent<ChapterPanel>().SetOvelayGrey(CalculateOffset(secondaryGrey, tertiaryGrey, dir));
        }
        else if (dir <= 0.5f)
        {
            panels[rightIndex].transform.localPosition = Vector2.right * CalculateOffset(secondaryOffset, primaryOffset, secondaryOffsetPercent);
            panels[rightIndex].transform.localScale = (Vector3)(Vector2.one * CalculateOffset(secondaryScale, 1, secondaryOffsetPercent)) + Vector3.forward;
            panels[rightIndex].GetComponent<ChapterPanel>().SetOvelayGrey(CalculateOffset(secondaryGrey, 1, secondaryOffsetPercent));
        }
        else
        {
            panels[rightIndex].transform.localPosition = Vector2.right * CalculateOffset(primaryOffset, 0, secondaryOffsetPercent);
            panels[rightIndex].transform.localScale = (Vector3)(Vector2.one * 1) + Vector3.forward;
            panels[rightIndex].GetComponent<ChapterPanel>().SetOvelayGrey(1);
        }

        // Outer panels interpolate between the tertiary and secondary offsets by dir in either
        // direction; only their scale and grey depend on the sign.
        panels[wayRightIndex].transform.localPosition = Vector2.right * CalculateOffset(tertiaryOffset, secondaryOffset, dir);
        if (percent >= 0)
        {
            panels[wayRightIndex].transform.localScale = (Vector3)(Vector2.one * tertiaryScale) + Vector3.forward;
            panels[wayRightIndex].GetComponent<ChapterPanel>().SetOvelayGrey(tertiaryGrey);
        }
        else
        {
            panels[wayRightIndex].transform.localScale = (Vector3)(Vector2.one * CalculateOffset(tertiaryScale, secondaryScale, dir)) + Vector3.forward;
            panels[wayRightIndex].GetComponent<ChapterPanel>().SetOvelayGrey(CalculateOffset(tertiaryGrey, secondaryGrey, dir));
        }

        if (percent >= 0)
        {
            if (dir <= 0.5f)
            {
                panels[leftIndex].transform.localPosition = Vector2.right * CalculateOffset(-secondaryOffset, -primaryOffset, secondaryOffsetPercent);
                panels[leftIndex].transform.localScale = (Vector3)(Vector2.one * CalculateOffset(secondaryScale, 1, secondaryOffsetPercent)) + Vector3.forward;
                panels[leftIndex].GetComponent<ChapterPanel>().SetOvelayGrey(CalculateOffset(secondaryGrey, 1, secondaryOffsetPercent));
            }
            else
            {
                panels[leftIndex].transform.localPosition = Vector2.right * CalculateOffset(-primaryOffset, 0, secondaryOffsetPercent);
                panels[leftIndex].transform.localScale = (Vector3)(Vector2.one * 1) + Vector3.forward;
                panels[leftIndex].GetComponent<ChapterPanel>().SetOvelayGrey(1);
            }
        }
        else
        {
            panels[leftIndex].transform.localPosition = Vector2.right * CalculateOffset(-secondaryOffset, -tertiaryOffset, dir);
            panels[leftIndex].transform.localScale = (Vector3)(Vector2.one * CalculateOffset(secondaryScale, tertiaryScale, dir)) + Vector3.forward;
            panels[leftIndex].GetComponent<ChapterPanel>().SetOvelayGrey(CalculateOffset(secondaryGrey, tertiaryGrey, dir));
        }

        panels[wayLeftIndex].transform.localPosition = Vector2.right * CalculateOffset(-tertiaryOffset, -secondaryOffset, dir);
        if (percent >= 0)
        {
            panels[wayLeftIndex].transform.localScale = (Vector3)(Vector2.one * CalculateOffset(tertiaryScale, secondaryScale, dir)) + Vector3.forward;
            panels[wayLeftIndex].GetComponent<ChapterPanel>().SetOvelayGrey(CalculateOffset(tertiaryGrey, secondaryGrey, dir));
        }
        else
        {
            panels[wayLeftIndex].transform.localScale = (Vector3)(Vector2.one * tertiaryScale) + Vector3.forward;
            panels[wayLeftIndex].GetComponent<ChapterPanel>().SetOvelayGrey(tertiaryGrey);
        }

        // The spare slides in from the side opposite the movement. For example, percent -0.5
        // places it at +204 with the default tertiaryOffset.
        panels[moveIndex].transform.localPosition = Vector2.right * CalculateOffset(0, tertiaryOffset, -percent);
        panels[moveIndex].transform.localScale = (Vector3)(Vector2.one * tertiaryScale) + Vector3.forward;
        panels[moveIndex].GetComponent<ChapterPanel>().SetOvelayGrey(tertiaryGrey);

        panels[wayLeftIndex].SetActive(wayLeftPageIndex >= 0 && wayLeftPageIndex < pages);
        panels[leftIndex].SetActive(leftPageIndex >= 0 && leftPageIndex < pages);
        panels[middleIndex].SetActive(true);
        panels[rightIndex].SetActive(rightPageIndex >= 0 && rightPageIndex < pages);
        panels[wayRightIndex].SetActive(wayRightPageIndex >= 0 && wayRightPageIndex < pages);
        // The spare is shown only past half a step, and only if its page exists.
        panels[moveIndex].SetActive(movePageIndex >= 0 && movePageIndex < pages && dir > 0.5f);

        // Orders the panels among their siblings. At rest the middle panel is last; past half a
        // step, the panel heading for the centre is last.
        if (dir <= 0.5f)
        {
            panels[moveIndex].transform.SetSiblingIndex(0);
            panels[wayLeftIndex].transform.SetSiblingIndex(1);
            panels[wayRightIndex].transform.SetSiblingIndex(2);

            panels[leftIndex].transform.SetSiblingIndex(3);
            panels[rightIndex].transform.SetSiblingIndex(4);

            panels[middleIndex].transform.SetSiblingIndex(5);
        }
        else if (Mathf.Sign(percent) < 0)
        {
            panels[wayLeftIndex].transform.SetSiblingIndex(0);
            panels[leftIndex].transform.SetSiblingIndex(1);
            panels[moveIndex].transform.SetSiblingIndex(2);

            panels[middleIndex].transform.SetSiblingIndex(3);
            panels[wayRightIndex].transform.SetSiblingIndex(4);

            panels[rightIndex].transform.SetSiblingIndex(5);
        }
        else
        {
            panels[wayRightIndex].transform.SetSiblingIndex(0);
            panels[moveIndex].transform.SetSiblingIndex(1);
            panels[rightIndex].transform.SetSiblingIndex(2);

            panels[wayLeftIndex].transform.SetSiblingIndex(3);
            panels[middleIndex].transform.SetSiblingIndex(4);

            panels[leftIndex].transform.SetSiblingIndex(5);

        }

        // On a full step, primaryIndex rotates one slot against the sign and pageIndex follows.
        // This call's layout used the old indices, and the next call draws around the new middle.
        // For example, percent 1 from primaryIndex 0 gives (0 - 1 + 6) % 6 = 5.
        if (dir == 1)
        {
            // End slide
            int originIndex = primaryIndex;
            primaryIndex = (primaryIndex - (int)sign + panels.Count) % panels.Count;

            pageIndex -= (int)sign;
            if (originIndex != primaryIndex)
            {
                chapSelectMenu.selectedChapter = GetChapter(pageIndex);
            }
        }
    }

    /// <summary>
    /// Interpolates from start to end by |t|, then gives the result the sign of t, so positive
    /// offsets serve both sides. For example, (0, 228, -0.5) gives -114.
    /// </summary>
    private float CalculateOffset(float start, float end, float t)
    {
        return ((start + ((end - start) * Mathf.Abs(t))) * Mathf.Sign(t));
    }
}
