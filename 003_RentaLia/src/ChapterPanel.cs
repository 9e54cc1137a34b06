/*
 * Shows one chapter as a selectable card. Init fills in the title, icon, stars and progress and
 * switches between the locked and unlocked look. SetOvelayGrey dims the card, and pointer events
 * select it, or hand long drags to the parent scroller. Whether the play button's SquishButton is
 * enabled both follows the locked state and decides what a tap does.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class ChapterPanel : BasicButton, IDragHandler
{
    public TextMeshProUGUI titleLabel;
    public FontColour titleLockedColour;
    public FontColour titleUnlockedColour;
    public AutoImage levelImage;
    public Image[] stars;
    public TextMeshProUGUI starsRequired;
    public TextMeshProUGUI levelsComplete;
    public GameObject playButton;
    public Sprite panelSprite;
    public Sprite panelGrey;

    public GameObject[] lockedObjects;
    public GameObject[] unlockedObjects;

    Chapter chapter;
    [LocalizedTerm]
    public string chapterNumberTerm;
    /// <summary>
    /// Shared by every panel and fetched from the translation only while it is empty, so later
    /// panels reuse the first result.
    /// </summary>
    static string chapterNumberString;

    public void Init(int chapterNumber, Chapter c)
    {
        // The visuals are rebuilt only when a different chapter is passed; calling again with the
        // same one changes nothing.
        var changed = (chapter != c);
        chapter = c;
        if (string.IsNullOrEmpty(chapterNumberString))
        {
            chapterNumberString = LocalizationManager.GetTermTranslation(chapterNumberTerm);
        }
        if (changed)
        {
            titleLabel.text = chapterNumberString.Replace("{0}", chapterNumber.ToString());
            if (chapter != null)
            {
                levelImage.SetSprite(chapter.chapterIcon);
                starsRequired.text = chapter.starsRequired.ToString();
                var totalEarned = chapter.EarnedStarsInChapter();
                var maxToEarn = chapter.TotalStarsInChapter();
                var levelsPlayed = chapter.LevelsPlayedInChapter();
                var totalLevels = chapter.levelRefs.Count;
                levelsComplete.text = levelsPlayed.ToString() + "/" + totalLevels.ToString();
                var fraction = (float)totalEarned / (float)maxToEarn;
                // Maps the earned share of stars onto three slots and truncates: 20 of 30 gives
                // 0.67 × 3 = 2.0, so two stars; 29 of 30 gives 2.9, still two; only a full score
                // shows three.
                var totalToShow = (int)(fraction * 3f);
                for (var i = 0; i < stars.Length; i++)
                {
                    stars[i].gameObject.SetActive(i < totalToShow);
                }
            }
            // Locked is always true for a null chapter, so the branch that reads
            // chapter.panelSprites below runs only when a chapter is set.
            var locked = Locked();
            playButton.GetComponent<SquishButton>().enabled = !locked;
            titleLabel.GetComponent<TextColour>().SetColour(locked ? titleLockedColour : titleUnlockedColour);
            var autoimages = GetComponentsInChildren<AutoImage>(true);
            foreach (var img in autoimages)
            {
                // The panel's own image swaps between the grey sprite and the chapter's first
                // sprite; child images are greyscaled instead.
                if(img.gameObject != gameObject){
                  img.SetGreyscale(locked);
                }else{
                  img.Image.sprite = locked ? panelGrey : chapter.panelSprites[0];
                }
            }
            foreach (var obj in lockedObjects)
            {
                obj.SetActive(locked);
            }
            foreach (var obj in unlockedObjects)
            {
                obj.SetActive(!locked);
            }
        }
    }

    bool Locked()
    {
			// Outside play mode only a missing chapter counts as locked; in play mode a chapter is
			// open when it is owned or when the stored AllLevels value is non-zero.
			return chapter == null || (!PlayerInventory.Instance.HasItem(chapter) && Application.isPlaying &&
					SecPlayerPrefs.SecurePlayerPrefs.GetInt ("AllLevels", 0) == 0);
    }

    public void SetOvelayGrey(float grey)
    {
        Color col = Color.white;
        col.r *= grey;
        col.g *= grey;
        col.b *= grey;

        // The play button works only on an unlocked panel at nearly full brightness; for example,
        // grey 0.9 leaves it disabled.
        playButton.GetComponent<SquishButton>().enabled = !Locked() && grey >= 0.95f;

        Image[] imgs = GetComponentsInChildren<Image>();
        foreach (Image i in imgs)
            i.color = col;

        TextColour[] colors = GetComponentsInChildren<TextColour>();
        foreach (TextColour c in colors)
            c.SetShade(grey);
    }

    public void Play()
    {
        Chapter.CurrentChapter = chapter;
        GetComponentInParent<MenuStateMachine>().ChangeMenu("Level Select", false, null, chapter);
    }

    public void Select()
    {
        // A disabled play button means the panel is locked or dimmed, so a tap scrolls the swipe
        // area to this chapter instead of playing it.
        if (!playButton.GetComponent<SquishButton>().enabled)
            GetComponentInParent<ChapterSwipeArea>().GoToChapter(chapter);
    }

    #region IPointerUpHandler Members

    public override void OnPointerUp(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            if (!data.dragging || (data.pressPosition - data.position).magnitude < DEAD_ZONE)
            {
                Select();
            }
        }
    }

    #endregion

    #region IDragHandler Members

    public void OnDrag(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            if ((data.pressPosition - data.position).magnitude > DEAD_ZONE)
            {
                var scroller = GetComponentInParent<DragHandler>();
                if (scroller != null)
                {
                    // Reassigning pointerDrag makes the event system send the rest of this drag to
                    // the scroller, so it takes over once the pointer moves past DEAD_ZONE.
                    data.pointerDrag = scroller.gameObject;
                    scroller.OnBeginDrag(data);
                }
            }
        }
    }

    #endregion
}
