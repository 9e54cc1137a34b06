/*
 * Popup content that asks the player whether to apply an update. Yes calls DLCChecker.ApplyUpdate,
 * and No goes through Cancel, which runs the onCancel callback and then dismisses the parent
 * Popup. When an ad panel is held, opening the popup shows it and dismissing hides it after the
 * base dismissal. The store switch builds a BuyDiamonds page from storePopupRef inside the same
 * parent Popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteInEditMode]
public class DLCUpdatePopup : PopupContent
{

    public GameObject adPanelPrefab;
    public Sprite popupImage;

    public Price energyPrice;

    // popup prefabs
    public UniqueIDRef storePopupRef;

    public AutoImage icon;
    public TMPro.TextMeshProUGUI label;

    public UnityAction onConfirm;
    public UnityAction onWatchAd;
    public UnityAction onCancel;

    private WatchAdPanel adPanel;

    public bool refillShots;

    public override void Start()
    {
        base.Start();
    }

    public override void OnPopupOpen()
    {
        if (adPanel != null)
        {
            adPanel.Show();
        }
    }

    public override void OnDismissPopup()
    {
        base.OnDismissPopup();
        if (adPanel != null)
        {
            adPanel.Hide();
        }
    }

    public void Cancel()
    {
        Popup p = GetComponentInParent<Popup>();
        // If the parent Popup is not active, Cancel does nothing, so neither onCancel nor
        // DismissPopup runs.
        if (p.Active)
        {
            if (onCancel != null)
            {
                onCancel();
            }
            p.DismissPopup();
        }
    }

    private void OnSwitchPopup()
    {
        Popup p = GetComponentInParent<Popup>();
        BuyDiamonds d = p.InitPrefab<BuyDiamonds>(storePopupRef);
        // The store page reuses this Popup frame, so its sprite is copied onto the frame before
        // OpenPopup shows it.
        p.popupImage.SetSprite(d.popupImage);
        p.OpenPopup();

        if (adPanel != null)
        {
            adPanel.Hide();
        }
    }
	public void OnChoiceUpdateYes()
	{
		// Yes leaves the popup open and hands the work to DLCChecker.ApplyUpdate.
		DLCChecker.ApplyUpdate();
	}
     public void OnChoiceUpdateNo()
    {
        Cancel();
    }
}
