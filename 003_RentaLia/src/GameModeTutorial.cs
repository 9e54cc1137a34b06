/*
 * Picks a popup by the exact runtime type of the current game mode and opens the shared popup with
 * that mode's description, auto-dismissing after TUTORIAL_TIME seconds. Eviction mode shows no
 * popup here; it only logs a one-time analytics event.
 */
using UnityEngine;
using I2.Loc;
using Newtonsoft.Json.Linq;

public class GameModeTutorial : MonoBehaviour{
	protected const float TUTORIAL_TIME = 8;

	public UniqueIDRef cleanSlateModeRef;
	public UniqueIDRef evictionModeRef;
	public UniqueIDRef breakBoxModeRef;
	public UniqueIDRef bigBreakBoxModeRef;

	public void ShowGameMode(){
		// GetType() equality matches only these exact classes, so a subclass of any mode falls
		// through and shows nothing.
		if (Manager.Instance.gameMode.GetType () == typeof(GameLevelModeCleanSlate)) {
			ShowGameMode (cleanSlateModeRef, TUTORIAL_TIME);
		} else if (Manager.Instance.gameMode.GetType () == typeof(GameLevelModeEviction)) {
			if (!PlayerInventory.Instance.FindItemDataByType<GameOptions> ().EvicModeUnlocked_event) {
				bool didLog = GameMetrics.Instance.LogEvent ("EvictionModeUnlocked", new JObject ());

				// The flag is set only when logging succeeds, so a failed log is tried again the
				// next time this runs.
				if (didLog) {
					PlayerInventory.Instance.FindItemDataByType<GameOptions> ().EvicModeUnlocked_event = true;
				}
			}
		} else if (Manager.Instance.gameMode.GetType () == typeof(GameLevelModeBreakBox)) {
			ShowGameMode (breakBoxModeRef, TUTORIAL_TIME);
		} else if (Manager.Instance.gameMode.GetType () == typeof(GameLevelModeBigBreakBox)) {
			ShowGameMode (bigBreakBoxModeRef, TUTORIAL_TIME);
		}
	}

	void ShowGameMode(UniqueIDRef gameModeRef, float dismissTime){
		GameObject temp = Manager.Instance.hud.OpenPopup ((GameObject)DataManager.Instance.LoadObjectSYNC(Manager.Instance.hud.popupRef, false));
		Popup popup = temp.GetComponent<Popup> ();
		UnlockDescription description = popup.InitPrefab<UnlockDescription>(gameModeRef);

		popup.popupImage.SetSprite (description.unlockImage);
		popup.dismissTime = dismissTime;

		popup.Options (false, true, true);
	}
}
