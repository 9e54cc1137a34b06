/*
 * Fills a pre-purchase popup from a Bundle and runs its purchase. OnPrePurchaseItem stores the
 * bundle in currentBundle and writes the title, card, price and reward-chance texts.
 * OnPurchaseButton later buys that stored bundle, so OnPrePurchaseItem must run first. OnPurchase
 * closes the enclosing Popup. On failure it opens the diamonds popup when the price is valid, or a
 * failure popup otherwise. On success it reinitializes the store page if the bundle is no longer
 * available.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using I2.Loc;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class BreakBoxPrePurchasePopup : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI priceText;

    [Header("ItemRequirementScrollView")]
    public Image MainItemPurchasingImage;
    public TextMeshProUGUI MainItemCardName;
    public Image MainItemCardImage;

    [Header("Rewards Percentages")]
    public TextMeshProUGUI PercentageEpic;
    public TextMeshProUGUI PercentageRare;
    public TextMeshProUGUI PercentageUnCommon;
    public TextMeshProUGUI PercentageCommon;

    [UniqueIDRefFilter(typeof(BreakBoxRewardsConfig))]
    public UniqueIDRef BreakBoxRewardDataRef;

    private Bundle currentBundle;

    private void Start()
    {

    }

    private void Update()
    {
    }

    private void OnPrePurchaseItem(Bundle bundle)
    {
        currentBundle = bundle;
        MainItemPurchasingImage.sprite = bundle.bundleImage;
        // The theme colour becomes an RGBA hex rich-text tag around the translated short
        // description, followed by the translated break-box term in white.
        titleText.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(bundle.TextThemeColour) + ">" + LocalizationManager.GetTermTranslation(bundle.ShortTopDescText.Term) + " <color=\"white\">" + LocalizationManager.GetTermTranslation("BREAK_BOX");
        MainItemCardName.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(bundle.TextThemeColour) + ">" + LocalizationManager.GetTermTranslation(bundle.ShortTopDescText.Term);
        MainItemCardImage.sprite = bundle.CardIcon;
        priceText.text = bundle.price.amount.ToString();
        // Loaded synchronously, so the config is ready before the percentage texts below read it.
        BreakBoxRewardsConfig data = DataManager.Instance.LoadObjectSYNC<BreakBoxRewardsConfig>(BreakBoxRewardDataRef);

        // Chances are fractions, and the int cast truncates, so a chance of 0.125 is shown as
        // "12%".
        PercentageCommon.text = (int)(data.CommonRewards.rewardChance * 100) + "%";
        PercentageUnCommon.text = (int)(data.UncommonRewards.rewardChance * 100) + "%";
        PercentageRare.text = (int)(data.RareRewards.rewardChance * 100) + "%";
        PercentageEpic.text = (int)(data.EpicRewards.rewardChance * 100) + "%";
    }

    public void OnPurchaseButton()
    {
        currentBundle.Purchase(OnPurchase);
    }

    private void OnPurchase(bool success)
    {
        GetComponentInParent<Popup>().DismissPopup();
        if (!success)
        {
            if (currentBundle.price.Valid())
            {
                GetComponentInParent<MenuManager>().GoToDiamondsPopup();
            }
            else
            {
                GetComponentInParent<MenuManager>().PurchaseFailedPopup();
            }
        }
        else
        {
            if (!currentBundle.IsAvailable())
            {
                GetComponentInParent<StoreMenu>().ReInitPage();
            }
        }
    }

    public void OnPopupOpen() {}
    public void OnPopupClose() {}
}
