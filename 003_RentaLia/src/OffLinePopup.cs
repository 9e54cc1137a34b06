/*
 * Popup content for the offline notice, with the same show, hide and cancel flow as the other
 * ad-capable popups. Cancel runs onCancel and dismisses the parent Popup only while that Popup is
 * active. A held ad panel is shown on open and hidden on dismiss. The store switch fills the same
 * Popup with a BuyDiamonds page.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteInEditMode]
public class OffLinePopup : PopupContent
{

    public GameObject adPanelPrefab;
    public Sprite popupImage;
    public float popupImageOffsetY;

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
        // When the Popup is inactive, this check skips both the callback and the dismissal.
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
        // The store page takes over this Popup and its image, and the ad panel is hidden
        // afterwards.
        BuyDiamonds d = p.InitPrefab<BuyDiamonds>(storePopupRef);
        p.popupImage.SetSprite(d.popupImage);
        p.OpenPopup();

        if (adPanel != null)
        {
            adPanel.Hide();
        }
    }
}
