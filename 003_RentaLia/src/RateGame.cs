/*
 * Popup content that sets the popup's image; rating opens the store, and both buttons then
 * dismiss.
 */
using UnityEngine;

public class RateGame : PopupContent
{
	public Sprite popupImage;

	public override void Start()
	{
		base.Start();
		
		Popup popup = GetComponentInParent<Popup>();
		popup.popupImage.SetSprite(popupImage);
	}

	public void RateTheGame()
	{
		WCRateGame.GoToStore();
		OnDismissPopup();
	}

	public void NoThanks()
	{
		OnDismissPopup();
	}
}
