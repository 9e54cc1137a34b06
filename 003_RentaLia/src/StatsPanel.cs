/*
 * Shows one crew member's four upgradeable stats, a highlight that slides between them, and the
 * purchase of the next upgrade level. Init must run first, because it sets the throwable, the
 * active buff list and the locked state that the other methods read. Update eases the highlight
 * toward a target chosen by HighlightStat, and SetHighlightStat then fills in the description and
 * price. PurchaseUpgrade charges the price, increments the stat on both the throwable and its
 * widget, refreshes the view and logs a metrics event. If payment fails, it opens the coins store
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using Newtonsoft.Json.Linq;

public class StatsPanel : MonoBehaviour
{
    public CrewImageScene crewImageScene;
    public TextMeshProUGUI nameLabel;
    public Image statsHighlight;
    public GameObject statsBase;
    public StatWidget windStat;
    public StatWidget luckStat;
    public StatWidget powerStat;
    public StatWidget specialStat;

    public StatDescription statDescription;

    public float highlightMoveTime;
    private float highlightMoveTimer = 0;

    private StatWidget highlightedStat;
    private StatWidget highlightTarget;

    private PlayerThrowable throwable;

    public Material silhouetteMaterial;

    private bool unlocked;

    [LocalizedTerm]
    public string tooltipTitleTerm;
    [LocalizedTerm]
    public string tooltipDescTerm;

    public AudioClip upgradeSound;

    [LocalizedTerm]
    public string questionMarksTerm;
    [LocalizedTerm]
    public string lockedTerm;
    [LocalizedTerm]
    public string lockedDescTerm;

    /// <summary>
    /// firstInit is true only while no throwable has been set, so the select sound plays when
    /// switching crew but not when the panel first opens. Outside play mode, every crew member
    /// counts as unlocked.
    /// </summary>
    public void Init(PlayerThrowable t)
    {
        bool firstInit = throwable == null;
        throwable = t;

        // The buffs must be loaded before the GetPowerUpValue calls below.
        activeBuffs = BreakBoxRewardBallStat.GetCurrentStatUpgrades();

        unlocked = PlayerInventory.Instance.HasItem(t.gameObject) || !Application.isPlaying;

        crewImageScene.ShowCrew(throwable.GetCharacterModel());
        nameLabel.text = unlocked ? throwable.GetCrewName() : LocalizationManager.GetTermTranslation(questionMarksTerm);

        if (!unlocked)
        {
            crewImageScene.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial = silhouetteMaterial;
        }

        windStat.BaseValue = throwable.windUpgrades;
        luckStat.BaseValue = throwable.luckUpgrades;
        luckStat.SetActivePowerupBuff(GetPowerUpValue(throwable.type, PlayerThrowable.StatType.LUCK));
        powerStat.BaseValue = throwable.powerUpgrades;
        powerStat.SetActivePowerupBuff(GetPowerUpValue(throwable.type, PlayerThrowable.StatType.POWER));
        specialStat.BaseValue = throwable.specialUpgrades;
        specialStat.SetActivePowerupBuff(GetPowerUpValue(throwable.type, PlayerThrowable.StatType.POINT_BOOST));

        // Power is the default highlight, and this call also notifies UpgradeTutorial.
        SetHighlightStat(powerStat);

        AutoImage[] autoImages = statsBase.GetComponentsInChildren<AutoImage>();
        foreach (AutoImage ai in autoImages)
        {
            ai.SetGreyscale(!unlocked);
        }

        windStat.icon.gameObject.SetActive(unlocked);
        luckStat.icon.gameObject.SetActive(unlocked);
        powerStat.icon.gameObject.SetActive(unlocked);
        specialStat.icon.gameObject.SetActive(unlocked);
        statsHighlight.gameObject.SetActive(unlocked);

        // This runs after SetHighlightStat, so it overwrites the stat text with the locked title
        // and description.
        if (!unlocked)
        {
            statDescription.titleLabel.text = LocalizationManager.GetTermTranslation(lockedTerm).ToUpper();
            statDescription.destriptionLabel.text = LocalizationManager.GetTermTranslation(lockedDescTerm).ToUpper();
        }

        if (!firstInit)
        {
            AudioManager.Instance.PlaySound(throwable.selectSound, 0f);
        }
    }

    List<BreakBoxRewardBallStat> activeBuffs;

    /// <summary>
    /// Returns the first buff matching both ball type and stat type, or null. StatWidget treats
    /// null as no buff.
    /// </summary>
    BreakBoxRewardBallStat GetPowerUpValue(
        PlayerThrowable.BallType ballT,
        PlayerThrowable.StatType statT)
    {
        foreach (BreakBoxRewardBallStat buff in activeBuffs)
        {
            if (buff.ballType == ballT && buff.effectsStatType == statT)
            {
                return buff;
            }
        }
        return null;
    }

    public void Clean()
    {
        windStat.BaseValue = 5;
        luckStat.BaseValue = 5;
        powerStat.BaseValue = 5;
        specialStat.BaseValue = 5;
        crewImageScene.Clean();
    }

    /// <summary>
    /// The timer counts down from highlightMoveTime, with progress p = 1 - timer/time and an eased
    /// position of sin(pi/2*p) of the distance. Example: a time of 0.4 and a timer of 0.2 give
    /// p=0.5, so the highlight sits about 0.707 of the way. highlightedStat keeps the start widget
    /// until the timer reaches zero, when the highlight snaps to the target.
    /// </summary>
    void Update()
    {
        if (highlightMoveTimer > 0)
        {
            highlightMoveTimer -= Time.deltaTime;
            if (highlightMoveTimer <= 0)
            {
                highlightMoveTimer = 0;
                SetHighlightStat(highlightTarget);
            }
            else
            {
                statsHighlight.RectTransform().anchoredPosition = highlightedStat.RectTransform().anchoredPosition +
                    ((highlightTarget.RectTransform().anchoredPosition - highlightedStat.RectTransform().anchoredPosition) *
                    Mathf.Sin((Mathf.PI / 2) * (1 - (highlightMoveTimer / highlightMoveTime))));
            }
        }
    }

    void SetHighlightStat(StatWidget widget)
    {
        UpgradeTutorial.PowerStatSelected();

        highlightedStat = widget;
        statsHighlight.RectTransform().anchoredPosition = highlightedStat.RectTransform().anchoredPosition;
        statDescription.titleLabel.text = highlightedStat.GetTitle().ToUpper();
        statDescription.destriptionLabel.text = highlightedStat.GetDescription().ToUpper();
        statDescription.statIcon.sprite = highlightedStat.icon.sprite;

        // The price is shown only for unlocked crew with fewer than 5 upgrades. This keeps the
        // BaseValue index into the price arrays within 0 to 4.
        bool hasMoreLevels = unlocked && highlightedStat.BaseValue < 5;

        statDescription.priceLabel.transform.parent.gameObject.SetActive(hasMoreLevels);
        if (hasMoreLevels)
        {
            Price statPrice = GetPriceFromWidget(highlightedStat);
            statDescription.priceLabel.text = statPrice.amount.ToString();
            CurrencyBase statPriceCurrency = statPrice.GetCurrency();
            statDescription.priceIcon.SetSprite(statPriceCurrency.icon);
        }
    }

    /// <summary>
    /// Clicks are ignored mid-slide or on locked crew, so the target cannot change during an
    /// animation.
    /// </summary>
    public void HighlightStat(StatWidget widget)
    {
        if (highlightMoveTimer == 0 && unlocked)
        {
            highlightTarget = widget;
            highlightMoveTimer = highlightMoveTime;
        }
    }

    /// <summary>
    /// The next level's price is the array entry at the current count; for example, a BaseValue of
    /// 2 picks the third price. Widgets other than the four stats get null.
    /// </summary>
    Price GetPriceFromWidget(StatWidget widget)
    {
        if (widget == windStat) return throwable.upgradesData.windUpgradePrices[widget.BaseValue];
        if (widget == luckStat) return throwable.upgradesData.luckUpgradePrices[widget.BaseValue];
        if (widget == powerStat) return throwable.upgradesData.powerUpgradePrices[widget.BaseValue];
        if (widget == specialStat) return throwable.upgradesData.specialUpgradePrices[widget.BaseValue];

        return null;
    }

    public void PurchaseUpgrade()
    {
        Price statPrice = GetPriceFromWidget(highlightedStat);
        // Purchase is always attempted first, and a failed payment still counts as success while
        // the tutorial is active.
        bool success = statPrice.Purchase() || UpgradeTutorial.Active(false);
        if (success)
        {
            if (highlightedStat == windStat)
            {
                throwable.windUpgrades++;
                highlightedStat.BaseValue = throwable.windUpgrades;
                crewImageScene.Upgrade("Wind Resist");
            }
            else if (highlightedStat == luckStat)
            {
                throwable.luckUpgrades++;
                highlightedStat.BaseValue = throwable.luckUpgrades;
                crewImageScene.Upgrade("Bounce Up");
            }
            else if (highlightedStat == powerStat)
            {
                throwable.powerUpgrades++;
                highlightedStat.BaseValue = throwable.powerUpgrades;
                crewImageScene.Upgrade("Power Up");
                UpgradeTutorial.UpgradedPower();
            }
            else if (highlightedStat == specialStat)
            {
                throwable.specialUpgrades++;
                highlightedStat.BaseValue = throwable.specialUpgrades;
                crewImageScene.Upgrade("Value Up");
            }

            // Running this again refreshes the price for the new level, or hides it once the count
            // reaches 5.
            SetHighlightStat(highlightedStat);

            AudioManager.Instance.PlaySound(upgradeSound, 0f);

            // Each property name is followed by exactly one value; GameMetrics writes the
            // max_level value into the same writer. The payload is built after the increment, so
            // upgrade_level is the new level and the balances are after spending.
            JObject eventParams = new JObject();
            JTokenWriter jsonWriter = new JTokenWriter(eventParams);
            jsonWriter.WritePropertyName("coins_spent");
            jsonWriter.WriteValue(statPrice.amount);
            jsonWriter.WritePropertyName("max_level");
            GameMetrics.Instance.getHighestLevelUnlocked(jsonWriter);
            jsonWriter.WritePropertyName("upgrade_purchased");
            jsonWriter.WriteValue(highlightedStat.titleTerm);
            jsonWriter.WritePropertyName("upgrade_level");
            jsonWriter.WriteValue(highlightedStat.BaseValue);
            jsonWriter.WritePropertyName("upgrade_ball_type");
            jsonWriter.WriteValue((object)throwable.playerballPrefab.type);
            jsonWriter.WritePropertyName("remaining_diamonds");
            jsonWriter.WriteValue(Diamonds.GetDiamonds());
            jsonWriter.WritePropertyName("remaining_coins");
            jsonWriter.WriteValue(Coins.GetCoins());
            jsonWriter.WritePropertyName("remaining_energy");
            jsonWriter.WriteValue(Energy.GetEnergy());

            GameMetrics.Instance.LogEvent("coins_spent_upgrade", eventParams);
        }
        else
        {
            Debug.Log("I AM PO");
            // When payment fails, the menu switches to the coins section of the store.
            GetComponentInParent<MenuState>().ChangeMenu("Store", false, StoreMenu.BundleType.COINS);
        }
    }

    /// <summary>
    /// Copies the widget values back onto the throwable, the reverse of the assignment made in
    /// Init.
    /// </summary>
    public void SyncUpgradesWithUI()
    {
        throwable.windUpgrades = windStat.BaseValue;
        throwable.luckUpgrades = luckStat.BaseValue;
        throwable.powerUpgrades = powerStat.BaseValue;
        throwable.specialUpgrades = specialStat.BaseValue;
    }

    public void ShowTooltip(Transform onObject)
    {
        TooltipHandler.Instance.ShowTooltip(onObject.position, tooltipTitleTerm, tooltipDescTerm);
    }
}
