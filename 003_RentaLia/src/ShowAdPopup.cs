/*
 * Yes/no popup content that asks whether to show an ad. Confirm and Cancel each run their own
 * optional callback and then dismiss the parent Popup, but only while that Popup is active.
 * OnChoiceYes and OnChoiceNo are the button entry points that route to them. A held WatchAdPanel
 * follows the popup, shown on open and hidden on dismiss. The store switch loads a BuyDiamonds
 * page into the same Popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteInEditMode]
public class ShowAdPopup : PopupContent
{

    public GameObject adPanelPrefab;
    public Sprite popupImage;

    public Price energyPrice;

    // popup prefabs
    public UniqueIDRef storePopupRef;

    public AutoImage icon;
    public TMPro.TextMeshProUGUI label;

    public UnityAction onConfirm;
    public UnityAction onCancel;

    private WatchAdPanel adPanel;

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

    public void Confirm()
    {
        Popup p = GetComponentInParent<Popup>();

        // The Active check means a second tap after dismissal has begun does not fire onConfirm
        // again.
        if (p.Active)
        {
            if (onConfirm != null)
            {
                // The callback runs before DismissPopup, so it acts while the popup is still up.
                onConfirm();
            }
            p.DismissPopup();
        }
    }

    public void Cancel()
    {
        Popup p = GetComponentInParent<Popup>();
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
        // This replaces the content of the same parent Popup rather than opening a new one.
        BuyDiamonds d = p.InitPrefab<BuyDiamonds>(storePopupRef);
        p.popupImage.SetSprite(d.popupImage);
        p.OpenPopup();

        if (adPanel != null)
        {
            adPanel.Hide();
        }
    }
    // the options for the ShowAdPopup.cs

    public void OnChoiceYes()
    {
        // Logs every Yes press before confirming.
        Debug.Log("ShowAdPopup");
        Confirm();
    }
    public void OnChoiceNo()
    {
        Cancel();
    }
}
