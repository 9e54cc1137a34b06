/*
 * Fills a stats panel for one of two kinds of item: a player block, whose upgradeable stat is its
 * frequency, or a wind resistance item, whose stat is its wind value. Init or InitWind must run
 * first, because it sets which of block and windResistance is non-null. SetBuyButton,
 * PurchaseUpgrade and SyncUpgradesWithUI then take the block branch when block is set and the wind
 * branch when it is null. The displayed level lives in the active StatWidget's BaseValue, which is
 * copied to and from the item's saved upgrade count.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class BlockStatsPanel : MonoBehaviour
{
    public BlockDisplay blockDisplay;
    public TextMeshProUGUI nameLabel;
    public Image statsHighlight;
    public StatWidget windStat;
    public StatWidget frequencyStat;
    public StatDescription statDescription;
    [LocalizedTerm]
    public string tooltipTitleTerm;
    [LocalizedTerm]
    public string tooltipDescTerm;
    public AudioClip upgradeSound;
    /// <summary>
    /// Set by Init and cleared by InitWind; null selects the wind branch in every method below.
    /// </summary>
    private PlayerBlock block;
    private WindResistance windResistance;
    /// <summary>
    /// True when the shown item counts as owned; it decides the greyscale, the name shown, whether
    /// a price is offered and the locked text.
    /// </summary>
    private bool unlocked = false;

    public Sprite windImage;
    [LocalizedTerm]
    public string questionMarksTerm;

    [LocalizedTerm]
    public string lockedTerm;
    [LocalizedTerm]
    public string lockedDescTerm;

    /// <summary>
    /// Shows the frequency widget for the given block and hides the wind widget, then sets the
    /// image, labels, level and price. A block counts as unlocked if the inventory holds at least
    /// one, or always when not in play mode.
    /// </summary>
    public void Init(PlayerBlock b)
    {
        frequencyStat.gameObject.SetActive(true);
        windStat.gameObject.SetActive(false);

        block = b;
        windResistance = null;
        unlocked = PlayerInventory.Instance.GetItemAmount(block.gameObject) > 0 || !Application.isPlaying;
        // Break blocks ignore inventory: their unlocked state comes only from the lockout check.
        if (block.blockType == PlayerBlock.BlockType.BREAK_BLOCK)
        {
            if (BreakBoxLockOutChecker.IsLockedOut())
            {
                unlocked = false;
            }
            else
            {
                unlocked = true;
            }
        }
        BlockImages images = DataManager.Instance.LoadObjectSYNC<BlockImages>(block.blockImagesRef);
        blockDisplay.SetImage(images.image);
        // outImage takes inImage's scale from before this call, and only then is inImage rescaled
        // for the new block.
        blockDisplay.outImage.transform.localScale = blockDisplay.inImage.transform.localScale;
        blockDisplay.inImage.transform.localScale = new Vector3(block.blockImagesScale, block.blockImagesScale, 1);
        blockDisplay.inImage.Image.color = unlocked ? Color.white : Color.black;

        // For a locked block the title is replaced further down, so this value survives only when
        // unlocked.
        statDescription.titleLabel.text = frequencyStat.GetTitle().ToUpper();
        statDescription.statIcon.sprite = frequencyStat.icon.sprite;
        nameLabel.text = unlocked ? block.GetBlockName() : I2.Loc.LocalizationManager.GetTermTranslation(questionMarksTerm);

        frequencyStat.BaseValue = block.frequencyUpgrade;
        // Finds the power-up linked to the block in the inventory; this is null if the player does
        // not hold one.
        frequencyStat.SetActivePowerupBuff(GetPowerUpForBlock(block.powerUpRef));

        // Must run after BaseValue is set, because the price shown depends on the current level.
        SetBuyButton();

        var images2 = frequencyStat.GetComponentsInChildren<AutoImage>(true);
        foreach(var im in images2)
        {
            im.SetGreyscale(!unlocked);
        }
        frequencyStat.icon.gameObject.SetActive(unlocked);
        // Comes after the normal labels are filled so that the locked texts overwrite them.
        if (!unlocked)
        {
            statDescription.titleLabel.text = I2.Loc.LocalizationManager.GetTermTranslation(lockedTerm).ToUpper();
            statDescription.destriptionLabel.text = I2.Loc.LocalizationManager.GetTermTranslation(lockedDescTerm).ToUpper();
        }
        else
        {
            statDescription.destriptionLabel.text = block.GetBlockUpgradeDesc().ToUpper();
        }
    }
    /// <summary>
    /// Returns the power-up component of the inventory item that matches the reference, or null
    /// when no such item exists.
    /// </summary>
    private BreakBoxRewardEnviromentStat GetPowerUpForBlock(UniqueIDRef powerUpRef)
    {
        PlayerInventoryItem item = PlayerInventory.Instance.FindItem(powerUpRef);
        if (item == null)
        {
            return null;
        }
        return item.ItemType.GetComponent<BreakBoxRewardEnviromentStat>();
    }

    /// <summary>
    /// Does the same as Init for a wind resistance item, with the widgets swapped. Owned means the
    /// inventory has the item, or always when not in play mode.
    /// </summary>
    public void InitWind(WindResistance resistance)
    {
        frequencyStat.gameObject.SetActive(false);
        windStat.gameObject.SetActive(true);
        block = null;
        windResistance = resistance;
        unlocked = PlayerInventory.Instance.HasItem(resistance.gameObject) || !Application.isPlaying;

        blockDisplay.SetImage(windImage);
        blockDisplay.outImage.transform.localScale = blockDisplay.inImage.transform.localScale;
        blockDisplay.inImage.transform.localScale = new Vector3(1,1, 1);
        blockDisplay.inImage.Image.color = unlocked ? Color.white : Color.black;

        statDescription.titleLabel.text = windStat.GetTitle().ToUpper();
        statDescription.destriptionLabel.text = windStat.GetDescription().ToUpper();
        statDescription.statIcon.sprite = windStat.icon.sprite;
        // Reads the title label set a few lines above, so these two steps must stay in this order.
        nameLabel.text = unlocked ?  statDescription.titleLabel.text : I2.Loc.LocalizationManager.GetTermTranslation(questionMarksTerm);

        windStat.BaseValue = windResistance.windUpgrade;
        windStat.SetActivePowerupBuff(GetPowerUpForBlock(windResistance.powerUpRef));

        SetBuyButton();

        var images = windStat.GetComponentsInChildren<AutoImage>(true);
        foreach (var im in images)
        {
            im.SetGreyscale(!unlocked);
        }
        windStat.icon.gameObject.SetActive(unlocked);
        if (!unlocked)
        {
            statDescription.titleLabel.text = I2.Loc.LocalizationManager.GetTermTranslation(lockedTerm).ToUpper();
            statDescription.destriptionLabel.text = I2.Loc.LocalizationManager.GetTermTranslation(lockedDescTerm).ToUpper();
        }
    }

    /// <summary>
    /// Sets both widgets to level 5, which SetBuyButton treats as the cap.
    /// </summary>
    public void Clean()
    {
        blockDisplay.Clean();
        frequencyStat.BaseValue = 5;
        windStat.BaseValue = 5;
    }

    /// <summary>
    /// Shows the price only when the item is unlocked and its level is below 5. The level is used
    /// as the index into the price list, so level 2 shows entry 2, the cost of reaching level 3.
    /// Each list therefore needs entries 0 to 4.
    /// </summary>
    private void SetBuyButton()
    {
        if (block != null)
        {
            bool available = unlocked && frequencyStat.BaseValue < 5;
            statDescription.priceLabel.transform.parent.gameObject.SetActive(available);
            if (available)
            {
                Price purchaseCost = block.upgradesData.frequencyUpgradePrices[frequencyStat.BaseValue];
                statDescription.priceLabel.text = purchaseCost.amount.ToString();
                CurrencyBase currency = purchaseCost.GetCurrency();
                statDescription.priceIcon.SetSprite(currency.icon);
            }
        }
        else
        {
            bool available = unlocked && windStat.BaseValue < 5;
            statDescription.priceLabel.transform.parent.gameObject.SetActive(available);
            if (available)
            {
                Price purchaseCost = windResistance.upgradesData.windUpgradePrices[windStat.BaseValue];
                statDescription.priceLabel.text = purchaseCost.amount.ToString();
                CurrencyBase currency = purchaseCost.GetCurrency();
                statDescription.priceIcon.SetSprite(currency.icon);
            }
        }
    }

    /// <summary>
    /// Looks up the price at the current level without checking the cap itself, since only
    /// SetBuyButton compares against 5. On a successful purchase it adds one level, mirrors it into
    /// the widget, recalculates max energy, plays the sound and refreshes the price. On failure it
    /// switches the parent menu to the coin store.
    /// </summary>
    public void PurchaseUpgrade()
    {
        if (block != null)
        {
            Price purchaseCost = block.upgradesData.frequencyUpgradePrices[frequencyStat.BaseValue];
            if (purchaseCost.Purchase())
            {
                block.frequencyUpgrade++;
                frequencyStat.BaseValue = block.frequencyUpgrade;
                Energy.CalculateMax();
                AudioManager.Instance.PlaySound(upgradeSound, 0f);
                SetBuyButton();
            }
            else
            {
                Debug.Log("I AM PO");
                GetComponentInParent<MenuState>().ChangeMenu("Store", false, StoreMenu.BundleType.COINS);
            }
        }
        else
        {
            Price purchaseCost = windResistance.upgradesData.windUpgradePrices[windStat.BaseValue];
            if (purchaseCost.Purchase())
            {
                windResistance.windUpgrade++;
                windStat.BaseValue = windResistance.windUpgrade;
                Energy.CalculateMax();
                AudioManager.Instance.PlaySound(upgradeSound, 0f);
                SetBuyButton();
            }
            else
            {
                Debug.Log("I AM PO");
                GetComponentInParent<MenuState>().ChangeMenu("Store", false, StoreMenu.BundleType.COINS);
            }
        }
    }
    /// <summary>
    /// Writes the widget's level back into the item's saved upgrade count and recalculates max
    /// energy, which is the reverse of the copy that Init and InitWind make.
    /// </summary>
    public void SyncUpgradesWithUI()
    {
        if (block != null)
        {
            block.frequencyUpgrade = frequencyStat.BaseValue;
            Energy.CalculateMax();
        }
        else
        {
            windResistance.windUpgrade = windStat.BaseValue;
            Energy.CalculateMax();
        }
    }

    public void ShowTooltip(Transform onObject)
    {
        TooltipHandler.Instance.ShowTooltip(onObject.position, tooltipTitleTerm, tooltipDescTerm);
    }
}
