/*
 * Shows one store bundle and handles buying it. Init fills in the background, an optional top
 * description, the first reward's currency and amount, and the bundle image. It then shows either
 * a store price, for products with an ID, or an in-game currency price, and replaces any overlay
 * with the bundle's panel prefab. Purchase either opens the bundle's pre-purchase popup or starts
 * the purchase. OnPurchase then picks a popup on failure, or rebuilds the store page once the
 * bundle is no longer available.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class StorePanel : MonoBehaviour, IPanelComponent 
{
	public AutoImage background;
	public AutoImage currencyIcon;
	public TextMeshProUGUI currencyAmount;
	public AutoImage bundleImage;
	
	public TextMeshProUGUI priceLabel;
	public GameObject priceCurrency;

	public TextMeshProUGUI topDescLabel;

	GameObject overlay;
	Bundle bundle;
	float topDescBaseHeight;
	
	public bool Init(params object[] parameters)
	{
		// The first parameter must be a Bundle, or the cast throws.
		bundle = (Bundle)parameters[0];
		
		background.SetSprite(bundle.background);
		
		if(topDescLabel)
		{
			// Reactivated first, because an earlier bundle may have hidden it on this reused
			// panel.
			topDescLabel.transform.parent.gameObject.SetActive(true);

			if(bundle.TopDescText) 
				topDescLabel.text = LocalizationManager.GetTermTranslation(bundle.TopDescText.Term);
			else 
				topDescLabel.transform.parent.gameObject.SetActive(false);

			// This adds 20 units per extra row to the height the box had before any rows were
			// added, so a reused panel does not grow again. For example, 2 rows add 40.
			if (topDescBaseHeight == 0)
				topDescBaseHeight = topDescLabel.transform.parent.GetComponent<RectTransform>().rect.height;
			topDescLabel.transform.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, topDescBaseHeight + bundle.TopDescTextExtraRows * 20);
		}

		// The reward display is shown only when the first reward's currency has an icon.
		currencyIcon.transform.parent.gameObject.SetActive(bundle.rewards.Length > 0 && bundle.rewards[0].GetCurrency().icon != null);
		if(bundle.rewards.Length > 0 && bundle.rewards[0].GetCurrency().icon)
		{
			currencyIcon.SetSprite(bundle.rewards[0].GetCurrency().icon);
			currencyAmount.text = bundle.rewards[0].amount.ToString();
		}
		
		bundleImage.SetSprite(bundle.bundleImage);
		bundleImage.GetComponent<RectTransform>().localScale = new Vector3(bundle.bundleImageScale, bundle.bundleImageScale, 1);
		
		// A product ID means a store purchase shown with its localized price; without one, the
		// in-game currency price is shown instead.
		if(!string.IsNullOrEmpty(bundle.productID))
		{
			priceLabel.gameObject.SetActive(true);
			priceCurrency.SetActive(false);
			priceLabel.text = bundle.GetLocalizedPrice();
		}
		else
		{
			priceLabel.gameObject.SetActive(false);
			priceCurrency.SetActive(true);
			
			CurrencyBase priceCurrencyBase = bundle.price.GetCurrency();
			if (priceCurrencyBase.icon != null) {		
				priceCurrency.GetComponentInChildren<AutoImage>().SetSprite(priceCurrencyBase.iconLarge);
				priceCurrency.GetComponentInChildren<Image>().transform.localScale = new Vector3(0.5f, 0.5f, 1f);
				priceCurrency.GetComponentInChildren<TextMeshProUGUI>().text = bundle.price.amount.ToString();
			}
		}
		
		// The previous bundle's overlay is removed before a new one is made, so a reused panel
		// keeps at most one.
		if(overlay)
		{
			this.DestroyX(overlay);
		}
		if(bundle.panelPrefab != null)
		{
			overlay = this.InstantiateX(bundle.panelPrefab, transform);
			overlay.transform.localPosition = Vector3.zero;
			overlay.transform.localRotation = Quaternion.identity;
			StarterPackDisplay packDisplay = overlay.GetComponent<StarterPackDisplay>();
			if(packDisplay)
			{
				packDisplay.bundle = bundle;
			}
		}
				
		// Always reports success.
		return true;
	}
	
	public void Purchase()
	{
		if(bundle.PrePurchasePopup)
		{
			GetComponentInParent<MenuManager>().ShowPrePurchasePopup(bundle, bundle.PrePurchasePopup);
		}
		else
		{
			bundle.Purchase(OnPurchase);			
		}
	}

	void OnPurchase(bool success)
	{
		if(!success)
		{
			// A failure with a positive in-game price leads to the diamonds popup; any other
			// failure shows the generic failure popup.
			if(bundle.price.Valid())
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
			// The page is rebuilt only when the bought bundle is no longer available.
			if(!bundle.IsAvailable())
			{
				GetComponentInParent<StoreMenu>().ReInitPage();
			}
		}
	}
}
