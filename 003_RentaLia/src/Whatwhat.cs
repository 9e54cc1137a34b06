/*
 * Popup content offering support: it sets the popup image and both backing halves' sprites.
 * ContactSupport opens the URL held in a localized term, then dismisses.
 */
using UnityEngine;
using I2.Loc;

public class Whatwhat : PopupContent
{
	[LocalizedTerm]
	public string supportURLTerm;

	public Sprite popupImage;

	public Sprite backingSprite;

	public override void Start()
	{
		base.Start();
		Popup popup = GetComponentInParent<Popup>();
		popup.popupImage.SetSprite(popupImage);
		// This requires the popup hierarchy to have Backing/Left and Backing/Right children that
		// carry Image components.
		popup.transform.Find("Popup/Backing/Left").GetComponent<UnityEngine.UI.Image>().sprite = backingSprite;
		popup.transform.Find("Popup/Backing/Right").GetComponent<UnityEngine.UI.Image>().sprite = backingSprite;
	}

	public void ContactSupport()
	{
		Application.OpenURL(LocalizationManager.GetTermTranslation(supportURLTerm));
		OnDismissPopup();
	}

	public void NoThanks()
	{
		OnDismissPopup();
	}
}
