/*
 * A clickable stat row that draws its upgrade count as ticks. Base upgrades fill the first slots
 * with one sprite, an active power-up buff fills the following slots with another, and any buff
 * ticks beyond the last slot appear as a "+N" badge. Setting BaseValue or the buff redraws the
 * ticks. A click or tick selection plays a sound and asks the parent StatsPanel to highlight this
 * stat.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using TMPro;

public class StatWidget : BasicButton
{
    public Image icon;
    public Transform ticks;
    public Sprite iconTickBase;
    public Sprite iconTickPowerUp;
    public GameObject extraPowerUpTickPrefab;

    [LocalizedTerm]
    public string titleTerm;
    [LocalizedTerm]
    public string descriptionTerm;

    public AudioClip clickSound;

    private bool cheatBuild = false;

    private GameObject extraTicksIcon;

    private int baseValue;
    /// <summary>
    /// The setter redraws immediately, so assigning the value is enough to update the display.
    /// </summary>
    public int BaseValue
    {
        get { return baseValue; }
        set { baseValue = value; RefreshTickIcons(); }
    }

    public void CheatsOn()
    {
        cheatBuild = true;
    }

    public BreakBoxRewardPowerUp activeReward;

    public void SetActivePowerupBuff(BreakBoxRewardPowerUp activeReward)
    {
        this.activeReward = activeReward;
        RefreshTickIcons();
    }

    /// <summary>
    /// Each child of ticks is one slot, and its first child holds the Image. Example: 5 slots,
    /// baseValue 3 and a buff amount of 4 give slots 0 to 2 the base sprite and slots 3 to 4 the
    /// power-up sprite. extraTicks is then 3+4-5=2, so a "+2" badge is attached to the last slot.
    /// While the object is inactive nothing is drawn, so values set then show only after a later
    /// change.
    /// </summary>
    void RefreshTickIcons()
    {
        if (!gameObject.activeSelf) return;

        // The old badge is removed first so that repeated refreshes never stack badges.
        if (extraTicksIcon)
        {
            Destroy(extraTicksIcon);
        }

        for (int i = 0; i < ticks.childCount; i++)
        {
            if (i < baseValue)
            {
                ticks.GetChild(i).GetChild(0).GetComponent<Image>().sprite = iconTickBase;
                ticks.GetChild(i).GetChild(0).GetComponent<Image>().enabled = true;
            }
            else if (activeReward != null
                && i < baseValue + activeReward.GetAmount())
            {
                ticks.GetChild(i).GetChild(0).GetComponent<Image>().sprite = iconTickPowerUp;
                ticks.GetChild(i).GetChild(0).GetComponent<Image>().enabled = true;
            }
            else
            {
                ticks.GetChild(i).GetChild(0).GetComponent<Image>().enabled = false;
            }
        }

        int extraTicks = 0;
        if (activeReward != null)
        {
            extraTicks = baseValue + activeReward.GetAmount() - ticks.childCount;
        }
        if (extraTicks > 0)
        {
            extraTicksIcon = Instantiate(extraPowerUpTickPrefab, ticks.GetChild(ticks.childCount - 1));
            extraTicksIcon.GetComponentInChildren<TextMeshProUGUI>().text = "+" + extraTicks;
        }
    }

    /// <summary>
    /// Only pointers accepted by ValidPointer trigger the highlight.
    /// </summary>
    public override void OnPointerClick(PointerEventData data)
    {
        if (ValidPointer(data))
        {
            HighlightStat();
        }
    }

    void HighlightStat()
    {
        AudioManager.Instance.PlaySound(clickSound, 0f);

        StatsPanel panel = GetComponentInParent<StatsPanel>();
        if (panel != null)
        {
            panel.HighlightStat(this);
        }
    }

    public string GetTitle() { return LocalizationManager.GetTermTranslation(titleTerm, false); }
    public string GetDescription() { return LocalizationManager.GetTermTranslation(descriptionTerm, false); }

    /// <summary>
    /// The tick passed in is not used; selecting any tick highlights the whole stat.
    /// </summary>
    public void TickSelected(Transform tick)
    {
        HighlightStat();
    }
}
