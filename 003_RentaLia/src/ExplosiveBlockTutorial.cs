/*
 * Opens the shared unlock popup for an explosive block. It shows the inspector-set icon and the
 * upper-cased translation of blockName, then logs a fixed analytics event.
 */
using UnityEngine;
using I2.Loc;
using Newtonsoft.Json.Linq;

public class ExplosiveBlockTutorial : InGameTutorial{
	public Sprite icon;

	[LocalizedTerm]
	public string blockName;


	[UniqueIDRefFilter(typeof(UnlockDescription))]
	public UniqueIDRef unlockBlockPrefabRef;

	public override void Init ()
	{
		GameObject temp = Manager.Instance.hud.OpenPopup ((GameObject)DataManager.Instance.LoadObjectSYNC(Manager.Instance.hud.popupRef, false));
		Popup popup = temp.GetComponent<Popup> ();
		UnlockDescription unlockBlockDescription = popup.InitPrefab<UnlockDescription>(unlockBlockPrefabRef);
		popup.popupImage.SetSprite (icon);
		// blockName holds a localization term, not display text, so it is translated first.
		unlockBlockDescription.label.text = LocalizationManager.GetTermTranslation (blockName).ToUpper ();

		popup.Options (false, true, true);

		GameMetrics.Instance.LogEvent ("ExplosiveBlockTutorial", new JObject());
	}
}
