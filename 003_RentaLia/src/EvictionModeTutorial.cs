/*
 * Opens the eviction-mode popup, using one reference both as the popup prefab and as its
 * UnlockDescription content, and shows that description's image.
 */
using UnityEngine;

public class EvictionModeTutorial : InGameTutorial {
	[UniqueIDRefFilter(typeof(UnlockDescription))]
	public UniqueIDRef evictPrefabRef;


	public override void Init ()
	{
		GameObject SM_temp =  Manager.Instance.hud.OpenPopup((GameObject)DataManager.Instance.LoadObjectSYNC(evictPrefabRef, false));
		Popup popup = SM_temp.GetComponent<Popup>();
		UnlockDescription unlockDescription = popup.InitPrefab<UnlockDescription> (evictPrefabRef);
		popup.popupImage.SetSprite (unlockDescription.unlockImage);
		popup.Options (false, true, true);
	}

}
