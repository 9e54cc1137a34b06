/*
 * Game mode for the big break box level, drawing its shots from the player's BigBreakBoxData. Each
 * fired ball spends a daily character before an extra one, and destroyed blocks write goal
 * progress back to that data. On a win, rewards are granted and shown before the game quits; on a
 * loss, a fail popup opens.
 */
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using LevelSerializer;

public class GameLevelModeBigBreakBox : GameLevelModeCleanSlate
{
	const int ballsPerDay = 2;

	BigBreakBoxData breakBoxData;
	PlayerThrowable ballForLevel;
	DataGameModeBigBreakBox bigBoxMode;

	protected override bool UsesScore()
	{
		return false;
	}

	public override bool usesBonusSquadBalls()
	{
		return false;
	}

	public override void Begin(LevelData levelData, SavedLevelStates.AdditionalSaveData saveData, DataGameMode sharedModeData, bool useNewScoreSystem)
	{
		base.Begin (levelData, saveData, sharedModeData, useNewScoreSystem);

		bigBoxMode = sharedModeData.GetComponent<DataGameModeBigBreakBox>();

		// The data lives on the inventory item type, so character counts spent here persist
		// through the inventory.
		var inventoryItem = PlayerInventory.Instance.FindItem(bigBoxMode.BigBreakBoxDataref);
		breakBoxData = inventoryItem.ItemType.GetComponent<BigBreakBoxData>();

		goalProgress.GameOver = false;

		StartCoroutine(checkForLoss());

		// Score is unused in this mode, so its widget is hidden.
		hud.scoreWidget.gameObject.SetActive (false);

		var balls = Manager.Instance.levelData.levelDataObject.ballRefs;
		if (balls.Count > 0) {
			ballForLevel = DataManager.Instance.LoadObjectSYNC<PlayerThrowable> (balls [0]);
		}
	}

	/// <summary>
	/// One copy of the level's first ball per available character; 2 daily plus 2 extra gives four.
	/// With no characters the list is empty.
	/// </summary>
	public override List<UniqueIDRef> GetStartingBalls ()
	{
		var refs = Manager.Instance.levelData.GetBalls();
		var result = new List<UniqueIDRef> ();

		for (var i = 0; i < breakBoxData.AvailableCharacters; ++i) {
			result.Add (refs[0]);
		}
		for (var i = 0; i < breakBoxData.AvailableExtraCharacters; ++i) {
			result.Add (refs[0]);
		}
		return result;
	}

	protected override void OnBallFired( PlayerBall ball, int shotsLeft ) {
		base.OnBallFired (ball, shotsLeft);
		// Daily characters are spent first, then extra ones.
		if (breakBoxData.AvailableCharacters > 0) {
			breakBoxData.AvailableCharacters--;
		}
		else if (breakBoxData.AvailableExtraCharacters > 0) {
			breakBoxData.AvailableExtraCharacters--;
		}
	}

	protected override void LevelComplete( bool win, bool postGameHandling = true )
	{
		// Post-game handling is turned off because this mode shows its own reward UI or fail
		// popup.
		base.LevelComplete (win, false);

		if( win )
		{
			// Removing before adding keeps repeated wins from registering the handler twice.
			UIBreakBoxRewards.OnCompleted -= OnRewardsCardComplete;
			UIBreakBoxRewards.OnCompleted += OnRewardsCardComplete;

			var mode = DataManager.Instance.LoadObjectSYNC<DataGameModeBigBreakBox>(Manager.Instance.levelData.levelDataObject.GameMode);
			// Rewards are generated at the EPIC tier and added to the inventory before the UI is
			// shown after a 4-second delay.
			var rewards = mode.rewardData.GenerateRewardsForBox(BreakBoxCurrency.RarityTier.Rarity.EPIC, false);
			foreach (var reward in rewards) {
				var rewardItem = DataManager.Instance.LoadObjectSYNC<PlayerInventoryItemType>(reward.inventoryItemRef);
				PlayerInventory.Instance.AddItem( rewardItem, reward.numberToReward );
			}

			GameMetrics.Instance.LogEvent ("BigBreakBoxComplete", new JObject ());

			//  Delay showing the UI a bit until side modals try to show.
			StartCoroutine( UIBreakBoxRewards.ShowUiForRewards (true, rewards, 4f));
		}
		else
		{
			var newPopupGameObject = Manager.Instance.hud.OpenPopup( DataManager.Instance.LoadObjectSYNC(Manager.Instance.hud.popupRef, false) as GameObject);
			var popup = newPopupGameObject.GetComponent<Popup>();
			var bigBreakBoxFailPopup = popup.InitPrefab<BigBreakBoxFailPopup>(bigBoxMode.loseUiPrefabRef);
			popup.Options( false, false, false );
			bigBreakBoxFailPopup.SetMainImage( popup.popupImage );
		}
	}

	void OnRewardsCardComplete() {
		//  This level is only played from the main world map.
		Manager.Instance.QuitGame (true);
	}

	public PlayerThrowable GetBallUsedForLevel()
	{
		return ballForLevel;
	}

	protected override void blockDestroy(DestructibleStructure.Block block, bool zoneDestroyed)
	{
		base.blockDestroy (block, zoneDestroyed);

		// Mirrors the goal percentage into the saved data, and forces it to 1 on a win so
		// IsCompleted holds.
		breakBoxData.CurrentProgress = GetGameGoalProgress().progressTowardGoalPercentage;
		if (GetGameGoalProgress().playerWon)
			breakBoxData.CurrentProgress = 1;
	}
}
