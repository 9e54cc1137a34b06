/*
 * Offers, inside a popup, to refill energy or, with refillShots set, to buy extra shots for
 * energyPrice. Start shows the price icon and amount, may add a WatchAdPanel to the popup, hides
 * the HUD, and shows free or paid labels depending on whether the player holds a free-refill
 * reward item. BuyButton either spends such an item (shots mode only) or charges the price, logs a
 * metric event, runs onConfirm and dismisses; when the price cannot be paid it switches the popup
 * to the BuyDiamonds content. Cancel runs onCancel and dismisses, and a watched ad dismisses and
 * runs onWatchAd once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Newtonsoft.Json.Linq;

/// <summary>
/// Start also runs in the editor. The ad button is offered in the menus too; in a level, not while
/// the squad-assist flag is set.
/// </summary>
[ExecuteInEditMode]
public class RefillEnergy : PopupContent
{
	public GameObject adPanelPrefab;
	public Sprite popupImage;
	public Price energyPrice;
	public UniqueIDRef storePopupRef;
    public UniqueIDRef freeRefillRewardItemRef;
    public GameObject freeRestartLabels;
    public GameObject paidRestartLabels;
    public AutoImage icon;
	public TextMeshProUGUI label;
	public TextMeshProUGUI playOnLabel;
	/// <summary>
	/// The three callbacks are optional; each is checked for null before it is invoked, and
	/// onWatchAd is cleared after its single call.
	/// </summary>
	public UnityAction onConfirm;       //!< Actions to take when refilled/confirmed
	public UnityAction onWatchAd;       //!< Actions to take when ad is seen
	public UnityAction onCancel;        //!< Actions to take when 'no' is pressed
	/// <summary>
	/// Created at most once in Start; OnPopupOpen shows it again, while dismissing or switching to
	/// the store hides it.
	/// </summary>
	private WatchAdPanel adPanel;
    /// <summary>
    /// When true, BuyButton may use a free-refill item instead of paying, does not fill energy, and
    /// logs the extra-turns event rather than the energy event.
    /// </summary>
    public bool refillShots = false;

	public override void Start()
	{
		base.Start();
		icon.SetSprite(energyPrice.GetCurrency().icon);
		// The label shows the raw price amount, for example an amount of 20 displays as "20".
		label.text = energyPrice.amount.ToString();
		Popup popup = GetComponentInParent<Popup>();
		popup.popupImage.SetSprite(popupImage);

		// The adPanel null check stops a repeated Start from creating a second panel.
		if ((adPanelPrefab != null) && (Manager.Instance == null || !Manager.Instance.hasSquadAssistFlag) && (adPanel == null))
		{
			// Show ad button
			GameObject adButton = Instantiate(adPanelPrefab, popup.transform, false);
			adPanel = adButton.GetComponent<WatchAdPanel>();
			adPanel.onWatchAction = this.OnWatchAd;
			adPanel.Show();
		}

		var hud = GetComponentInParent<HUD>();
		if (hud != null)
		{
			hud.ShowHUD(false);
            hud.ShowStoreButtons(true);
		}
        // Both label groups must be assigned; exactly one is shown, the free one when at least one
        // free-refill reward item is held.
        if (paidRestartLabels && freeRestartLabels)
        {
            if (PlayerInventory.Instance.GetItemAmount(freeRefillRewardItemRef) > 0)
            {
                freeRestartLabels.SetActive(true);
                paidRestartLabels.SetActive(false);
            }
            else
            {
                freeRestartLabels.SetActive(false);
                paidRestartLabels.SetActive(true);
            }
        }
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

	// Attempts to buy the item
	public void BuyButton()
	{
		Popup popup = GetComponentInParent<Popup>();
		// Presses while the popup is not Active are ignored; Cancel uses the same guard.
		if (popup.Active)
		{
            bool purchaseSuccessfull = false;
            // With one or more free-refill items in shots mode, one item is removed and counts as
            // a successful purchase, and the price is not charged.
            if (refillShots && PlayerInventory.Instance.GetItemAmount(freeRefillRewardItemRef) > 0)
            {
                purchaseSuccessfull = true;
                PlayerInventory.Instance.RemoveItem(freeRefillRewardItemRef, 1);
            }
            else
            {
                purchaseSuccessfull = energyPrice.Purchase();
            }
            
            if (purchaseSuccessfull)
			{
                if (refillShots)
                {
                    //new metric "diamonds spent on shots/refills"
                    JObject param = new JObject();
					// The writer appends properties to param in order; each property name is
					// followed by one value, written either here or by the GameMetrics helper.
					var param_write = new Newtonsoft.Json.Linq.JTokenWriter(param);
                    param_write.WritePropertyName("diamonds_spent");
					param_write.WriteValue(energyPrice.amount);
					param_write.WritePropertyName("max_level");
                    GameMetrics.Instance.getHighestLevelUnlocked(param_write);
					param_write.WritePropertyName("current_level");
					// This branch reads the level data and hash from Manager.Instance, so it
					// expects a running level; the energy branch logs no level fields.
					GameMetrics.Instance.getCurrentLevel(param_write, Manager.Instance.levelData);
					param_write.WritePropertyName("level_hash");
					param_write.WriteValue(Manager.Instance.levelHash);
                    param_write.WritePropertyName("remaining_diamonds");
                    param_write.WriteValue(Diamonds.GetDiamonds());
                    param_write.WritePropertyName("remaining_coins");
                    param_write.WriteValue(Coins.GetCoins());
                    param_write.WritePropertyName("remaining_energy");
                    param_write.WriteValue(Energy.GetEnergy());
                    GameMetrics.Instance.LogEvent("diamonds_spent_extra_turns", param);
                }
                else
                {
                    int cur_shots = Energy.GetEnergy();
                    // Energy is filled only in this branch, and remaining_energy below is read
                    // after filling.
                    Energy.FillEnergy();
                    //new metric "diamonds spent on shots/refills"
                    JObject param = new JObject();
                    var param_write = new Newtonsoft.Json.Linq.JTokenWriter(param);
                    param_write.WritePropertyName("diamonds_spent");
                    param_write.WriteValue(energyPrice.amount);
                    param_write.WritePropertyName("max_level");
                    GameMetrics.Instance.getHighestLevelUnlocked(param_write);
                    param_write.WritePropertyName("remaining_diamonds");
                    param_write.WriteValue(Diamonds.GetDiamonds());
                    param_write.WritePropertyName("remaining_coins");
                    param_write.WriteValue(Coins.GetCoins());
                    param_write.WritePropertyName("remaining_energy");
                    param_write.WriteValue(Energy.GetEnergy());
                    GameMetrics.Instance.LogEvent("diamonds_spent_energy", param);
                }
                

				// onConfirm runs before OnDismissPopup.
				if (onConfirm != null)
				{
					onConfirm();
				}
				OnDismissPopup();
			}
			else
			{
				// Payment failed, so the content is swapped to the diamond store through
				// OnSwitchPopup.
				popup.SwitchPrefab(OnSwitchPopup);
			}
		}
	}

	// Cancels the popup
	public void Cancel()
	{
		Popup popup = GetComponentInParent<Popup>();
		if (popup.Active)
		{
			if (onCancel != null)
			{
				onCancel();
			}
			popup.DismissPopup();
		}
	}

	// Switches the popup to the BuyDiamonds prefab
	void OnSwitchPopup()
	{
		Popup popup = GetComponentInParent<Popup>();
		// The store content's own popup image replaces this one's; the ad panel is hidden because
		// it sits on the popup, not on the swapped content.
		var buyDiamonds = popup.InitPrefab<BuyDiamonds>(storePopupRef);
		popup.popupImage.SetSprite(buyDiamonds.popupImage);
		popup.OpenPopup();
		if (adPanel != null)
		{
			adPanel.Hide();
		}
	}

	// Is called when the ad has been seen
	void OnWatchAd()
	{
		// Dismisses first, then runs and clears onWatchAd, so a later ad completion triggers no
		// further callback.
		OnDismissPopup();
		if (onWatchAd != null)
		{
			onWatchAd();
			onWatchAd = null;
		}
	}
}
