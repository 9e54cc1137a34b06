/*
 * Opens itself as a popup and logs an event. GoToMenus sends the player to the Crew Upgrades menu
 * with the loaded upgrade tutorial, and IsValid reports whether the chosen throwable is still
 * unupgraded.
 */
using UnityEngine;

public class GoToUpgradeTutorial : InGameTutorial{
	[UniqueIDRefFilter(typeof(PlayerThrowable))]
	public UniqueIDRef throwableToUpgrade;

	[UniqueIDRefFilter(typeof(UpgradeTutorial))]
	public UniqueIDRef upgradeTutorialRef;

	[HideInInspector]
	public string tutorialLevelName = "WreckingCrew_W001_L037";

	public override void Init ()
	{
		Manager.Instance.hud.OpenPopup (this.gameObject);

		GameMetrics.Instance.LogEvent ("UpgradeTutorial", new Newtonsoft.Json.Linq.JObject ());
	}

	public void GoToMenus(){
		MenuManager.loadLastMenuOnStart = false;
		MenuStateMachine.RememberCurrentMenu = false;
		MenuManager.startingMenu = "Crew Upgrades";
		MenuManager.menuParameters = new object[]{DataManager.Instance.LoadObjectSYNC(upgradeTutorialRef, false)};

		Manager.Instance.BackToMainMenu ();
	}

	public bool IsValid(){
		PlayerThrowable pt = PlayerThrowable.GetThrowable (throwableToUpgrade);

		// True only while the throwable has no power upgrades: 0 gives true, 1 gives false.
		return pt.powerUpgrades == 0;
	}
}
