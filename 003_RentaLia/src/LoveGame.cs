/*
 * Popup content asking whether the player enjoys the game. HeckNo passes the parent Popup a
 * callback that loads Whatwhat content, and HeckYes one that loads RateGame content; each callback
 * then reopens the popup.
 */
using UnityEngine;

public class LoveGame : PopupContent
{
	public Sprite popupImage;

	public UniqueIDRef whatWhatRef;
	public UniqueIDRef rateGameRef;

	public override void Start()
	{
		base.Start();

		Popup popup = GetComponentInParent<Popup>();
		popup.popupImage.SetSprite(popupImage);
	}

	public void HeckNo()
	{
		Popup popup = GetComponentInParent<Popup>();
		popup.SwitchPrefab(ShowWhatWhat);
	}

	public void HeckYes()
	{
		Popup popup = GetComponentInParent<Popup>();
		popup.SwitchPrefab(ShowRateGame);
	}

	void ShowWhatWhat()
	{
		Popup popup = GetComponentInParent<Popup>();
		popup.InitPrefab<Whatwhat>(whatWhatRef);
		popup.OpenPopup();
	}

	void ShowRateGame()
	{
		Popup popup = GetComponentInParent<Popup>();
		popup.InitPrefab<RateGame>(rateGameRef);
		popup.OpenPopup();
	}
}
