/*
 * Shows the unlock popup for a crew member: the throwable is found in the inventory, and the
 * shared popup is opened with its large icon and upper-cased crew name. The HUD is then told to
 * unlock that crew, and an analytics event is logged.
 */
using UnityEngine;
using I2.Loc;
using Newtonsoft.Json.Linq;

public class CharacterUnlockTutorial : InGameTutorial{
	[UniqueIDRefFilter(typeof(PlayerThrowable))]
	public UniqueIDRef throwableRef;

	[UniqueIDRefFilter(typeof(UnlockDescription))]
	public UniqueIDRef unlockCrewPrefabRef;

	public override void Init ()
	{
		PlayerThrowable throwable = PlayerInventory.Instance.FindItem (throwableRef).ItemType.GetComponent <PlayerThrowable>();

		GameObject temp = Manager.Instance.hud.OpenPopup ((GameObject)DataManager.Instance.LoadObjectSYNC(Manager.Instance.hud.popupRef, false));
		Popup popup = temp.GetComponent<Popup> ();
		UnlockDescription unlockCrewDescription = popup.InitPrefab<UnlockDescription>(unlockCrewPrefabRef);

		unlockCrewDescription.label.text = throwable.GetCrewName ().ToUpper ();

		popup.popupImage.SetSprite (throwable.iconLarge);

		Manager.Instance.hud.UnlockCrew (throwable, null, false);

		popup.Options (false, true, true);

		// Spaces are stripped after lowercasing, so "Iron Ball" logs "CharacterUnlock_ironball".
		GameMetrics.Instance.LogEvent ("CharacterUnlock_" + throwable.GetCrewName().ToLower().Replace(" ", string.Empty), new JObject ());
	}
}
