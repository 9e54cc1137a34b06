/*
 * Popup content that sets the popup's image and quits the application.
 */
using UnityEngine;

public class QuitGame : PopupContent
{
	[SpriteSheetRef]
	public Sprite popupImage;

	public override void Start()
	{
		base.Start();
		Popup popup = GetComponentInParent<Popup>();
		popup.popupImage.SetSprite(popupImage);
	}

	public void Quit()
	{
		Application.Quit();
	}
}
