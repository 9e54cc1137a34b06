/*
 * Popup body that sets the parent popup's image and, on Go, runs the menu's diamond bar click
 * before dismissing.
 */
using UnityEngine;

public class GoToDiamonds : PopupContent 
{
	[SpriteSheetRef]
	public Sprite popupImage;

	public override void Start ()
	{      
		base.Start();

		Popup popup = GetComponentInParent<Popup>();
		popup.popupImage.SetSprite(this.popupImage);
	}

	public void Go()
	{
		GetComponentInParent<MenuManager>().DiamondBarClick();

		OnDismissPopup();
	}
}
