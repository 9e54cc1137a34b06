using UnityEngine;
using UnityEngine.UI;
using TMPro;

[ExecuteInEditMode]
public class BigBreakBoxGetMoreShotsPopup : PopupContent
{

    public Sprite popupImage;

    // popup prefabs
    public UniqueIDRef storePopupRef;
    public UniqueIDRef BigBreakBoxDataRef;

    //update the price on the more shots buttons
    public TextMeshProUGUI TextObjForPrice;

    // get more shots buttons
    public GameObject freeTextObj;
    public GameObject priceTextObj;

    private BigBreakBoxData breakBoxData;

    /// <summary>
    /// Runs once when the popup starts, so the free or price label reflects the refill state at
    /// that moment and is not refreshed later.
    /// </summary>
    public override void Start()
    {
        base.Start();
        // get the big break box data from the player inventory
        breakBoxData = PlayerInventory.Instance.FindItem(BigBreakBoxDataRef).ItemType.GetComponent <BigBreakBoxData>();
        // if there are free refills, show the free button, otherwise get the price data from the break box data
        if (breakBoxData.HasFreeRefill())
        {
            freeTextObj.SetActive(true);
            priceTextObj.SetActive(false);
        }
        else
        {
            freeTextObj.SetActive(false);
            priceTextObj.SetActive(true);
            // The price shown is whatever the current squad refill costs when the popup starts.
            TextObjForPrice.text = breakBoxData.GetCurrentSquadRefillPrice().ToString();
        }
    }

    public void OnGetMoreShots()
    {
        // When the purchase succeeds, this popup is dismissed before trying to enter the level.
        if (breakBoxData.PurchaseSquadRefill())
        {
            OnDismissPopup();

            GetComponentInParent<MenuManager>().AttemptToGoToBigBreakBoxLevel();
        }
        else
        {
            // load a pop-up to get diamonds
            Popup p = GetComponentInParent<Popup>();
            // When the purchase fails, the same popup host swaps its content to the diamond store
            // instead of stacking a new popup.
            p.SwitchPrefab(OnSwitchPopup);
        }
    }

    private void OnSwitchPopup()
    {
        Popup p = GetComponentInParent<Popup>();
        BuyDiamonds d = p.InitPrefab<BuyDiamonds>(storePopupRef);
        // Opens the store directly and keeps it off the popup stack, so closing it does not return
        // to this popup.
        d.gotoStore = true;
        d.DontUsePopupStack();
        p.popupImage.SetSprite(d.popupImage);
        p.OpenPopup();
    }
}
