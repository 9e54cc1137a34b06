/*
 * Popup body for a failed purchase that sets the parent popup's image; on dismissal it either
 * closes normally or, when fromPopupFlag is set, has the popup switch prefab.
 */
using UnityEngine;
using UnityEngine.Events;

public class PurchaseFailed : PopupContent 
{
	[SpriteSheetRef]
	public Sprite 	popupImage;

	[HideInInspector]
	public bool 	fromPopupFlag;

	public override void Start ()
	{
		base.Start();

		Popup popup = GetComponentInParent<Popup>();
		popup.popupImage.SetSprite(this.popupImage);
	}

	public override void OnDismissPopup()
	{
		if (fromPopupFlag)
		{
			GetComponentInParent<Popup>().SwitchPrefab(new UnityAction(OnSwitchPopup));
		}
		else
		{
			base.OnDismissPopup();
		}
	}

	void OnSwitchPopup()
	{
		Popup popup = GetComponentInParent<Popup>();

		// After the switch, the current prefab is popped and the popup reopened.
		popup.PopPrefab();
		popup.OpenPopup();
	}
}
