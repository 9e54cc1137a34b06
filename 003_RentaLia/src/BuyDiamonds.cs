/*
 * Shows the localized price of a diamond bundle in a popup and starts one purchase, or in
 * gotoStore mode sends the player to the diamond store instead. Start resets the attempt guard, so
 * each time the content starts it allows one more attempt. On success OnDismissPopup either
 * switches back through OnSwitchPopup or, after DontUsePopupStack, closes the popup. On failure
 * the popup content is replaced by a PurchaseFailed prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class BuyDiamonds : PopupContent
{
	public Sprite popupImage;
	public Bundle bundle;	//!< The bundle to be purchased
	public bool gotoStore;
	public TextMeshProUGUI priceLabel;    //!< Price of the bundle
	public TextMeshProUGUI storeLabel;
	public UniqueIDRef purchaseFailedRef;
	/// <summary>
	/// Set by the first Purchase call, so repeated taps start at most one purchase or store trip.
	/// </summary>
	private bool attempted;
	/// <summary>
	/// Cleared only by DontUsePopupStack; it decides whether dismissing pops back to other content
	/// or closes the popup.
	/// </summary>
	private bool usePopupStack = true;

	public override void Start()
	{
		base.Start();
		Popup popup = GetComponentInParent<Popup>();
		popup.BackgroundDismiss = true;
		// Touch dismissal stays off here; OnPurchaseFailed turns it on for the failure content.
		popup.TouchDismiss = false;

		priceLabel.text = bundle.GetLocalizedPrice();
		attempted = false;

		// The price text is still set above, but in store mode only the store label is visible.
		if (gotoStore)
		{
			priceLabel.gameObject.SetActive(false);
			storeLabel.gameObject.SetActive(true);
		}
	}

	public override void OnDismissPopup()
	{
		if (usePopupStack)
		{
			GetComponentInParent<Popup>().SwitchPrefab(OnSwitchPopup);
		}
		else
		{
			GetComponentInParent<Popup>().ClosePopup();
		}
	}

	public void DontUsePopupStack()
	{
		usePopupStack = false;
		GetComponentInParent<Popup>().DestroyPrevious();
	}

	public void Purchase()
	{
		if (attempted)
		{
			return;
		}
		attempted = true;

		if (gotoStore)
		{
			StartCoroutine(GoToStore());
		}
		else
		{
			bundle.Purchase(OnPurchase);
		}
	}

	void OnPurchase(bool success)
	{
		if (success)
		{
			OnDismissPopup();
		}
		else
		{
			OnPurchaseFailed();
		}
	}

	void OnSwitchPopup()
	{
		Popup popup = GetComponentInParent<Popup>();
		popup.PopPrefab();
		popup.OpenPopup();
	}

	void OnPurchaseFailed()
	{
		Popup popup = GetComponentInParent<Popup>();
		// Pops this content, opens PurchaseFailed from purchaseFailedRef with fromPopupFlag set,
		// and re-enables the parent GraphicRaycaster.
		popup.PopPrefab();
		var failed = popup.InitPrefab<PurchaseFailed>(purchaseFailedRef);
		failed.fromPopupFlag = true;
		popup.TouchDismiss = true;
		popup.OpenPopup();
		GetComponentInParent<GraphicRaycaster>().enabled = true;
	}

	IEnumerator GoToStore()
	{
		MenuManager manager = GameObject.FindObjectOfType<MenuManager>();
		// With no MenuManager in the scene, the static start menu and its diamonds parameter are
		// set before the menus scene is loaded.
		if (manager == null)
		{
			MenuManager.startingMenu = "Store";
			MenuManager.menuParameters = new object[] { StoreMenu.BundleType.DIAMONDS };
			yield return SceneLoader.Instance.LoadScenes(new UniqueIDRef[] { SceneLoader.Instance.menusScene });
		}
		else
		{
			manager.DiamondBarClick();
			var popup = GetComponentInParent<Popup>();
			popup.ClosePopup();
		}
	}
}
