/*
 * Tracks a weekly big break box level and the characters the player may spend on it, measured
 * against the estimated server time. Start loads the chapter; after that, Update waits for the
 * weekly window to run out while the Menus scene is loaded and then calls SetNextLevel to move to
 * the next level in the chapter. Characters come from a daily grant of two plus extra characters
 * added by refills and rewards.
 */
using UnityEngine;
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

[DLCGroupByType]
public class BigBreakBoxData : MonoBehaviour
{
	public UniqueIDRef freeBigBoxReloadPowerup;
	[InventorySaveable]
	public DateTime CurrentBreakboxStartTime;
	[InventorySaveable]
	public DateTime NewDailyCharacterLastTime;

	[InventorySaveable]
	public int AvailableCharacters;
	[InventorySaveable]
	public int AvailableExtraCharacters;
	
	[InventorySaveable]
	public UniqueIDRef CurrentBreakBoxLevel;

	[UniqueIDRefFilter(typeof(Chapter))]
	public UniqueIDRef BigBreakBoxChapterRef;

	[InventorySaveable]
	public float CurrentProgress = 0;

	[InventorySaveable]
	public int NumRefillsPurchased;

	/// <summary>
	/// Daily and extra characters together; PurchaseSquadRefill only allows a refill when this is
	/// zero.
	/// </summary>
	public int TotalAvailableCharacters {
		get {
			return AvailableCharacters + AvailableExtraCharacters;
		}
	}

	/// <summary>
	/// A seven-day window counted from the weekly start, clamped at zero. Example: a start of
	/// Sunday 00:00 and a server time of Wednesday 12:00 leave 3.5 days.
	/// </summary>
	public TimeSpan TimeLeft
	{
		get {
			var timeSinceBreakBoxStart = WCGameServer.Instance.CurentEstimatedServerTime - CurrentBreakboxStartTime;
			var timeLeft = new TimeSpan(7, 0, 0, 0)- timeSinceBreakBoxStart;
			if( timeLeft.Ticks < 0)
				return new TimeSpan( 0 );
			return timeLeft;
		}
	}

	/// <summary>
	/// True once at least one whole day has passed since the stored midnight, so a stamp of today's
	/// 00:00 becomes ready at the next midnight.
	/// </summary>
	public bool HasNewDailyCharactersReady
	{
		get{ 
			return (WCGameServer.Instance.CurentEstimatedServerTime - NewDailyCharacterLastTime).Days > 0;
		}
	}

	/// <summary>
	/// Twenty-four hours minus the time since the stored midnight, clamped at zero; at 18:00 this
	/// gives 6 hours.
	/// </summary>
	public TimeSpan TimeToNewDailyCharactersReady
	{
		get{
			var timeLeft = new TimeSpan(24, 0, 0) - (WCGameServer.Instance.CurentEstimatedServerTime - NewDailyCharacterLastTime);
			if( timeLeft.Ticks < 0)
				return new TimeSpan( 0 );
			return timeLeft;
		}
	}

	public void FeatureUnlocked()
	{
		GainNewDailyCharacters(true);
		ResetDailyCharacterTime ();
	}

	/// <summary>
	/// Sets the daily count to two rather than adding to it, and resets the refill price. Extra
	/// characters are left untouched.
	/// </summary>
	public void GainNewDailyCharacters( bool ignoreTimer = false)
	{
		if (HasNewDailyCharactersReady || ignoreTimer)
		{
			ResetDailyCharacterTime();
			AvailableCharacters = 2;
			NumRefillsPurchased = 0;
		}
	}

	void ResetDailyCharacterTime()
	{
		//  Reset to most recent midnight. That way if user finds this at like 23:50 when it refreshes 10 mins later
		//  they will be able to actually see there is a kitty there
		NewDailyCharacterLastTime = WCGameServer.Instance.CurentEstimatedServerTime;
		// Strips hours, minutes and seconds, so 23:50:20 becomes 00:00:00 of the same day;
		// fractions of a second are kept.
		NewDailyCharacterLastTime = NewDailyCharacterLastTime.Subtract(new TimeSpan(NewDailyCharacterLastTime.Hour, NewDailyCharacterLastTime.Minute, NewDailyCharacterLastTime.Second));
	}

	public void SetNextLevel( UniqueIDRef levelRef)
	{
		var levelData = DataManager.Instance.LoadObjectSYNC<LevelDataObject>(levelRef);
		CurrentBreakBoxLevel = levelRef;
		// The next statement subtracts the day of week and time of day. Example: Wednesday
		// 14:30:15 minus 3 days 14:30:15 gives Sunday 00:00:00, which puts TimeLeft back above
		// zero and keeps Update from advancing again.
		CurrentBreakboxStartTime = WCGameServer.Instance.CurentEstimatedServerTime;
		
		//  Reset to most recent (sunday) start of week.
		CurrentBreakboxStartTime = CurrentBreakboxStartTime.Subtract(new TimeSpan((int)CurrentBreakboxStartTime.DayOfWeek, CurrentBreakboxStartTime.Hour, CurrentBreakboxStartTime.Minute, CurrentBreakboxStartTime.Second));
		
		AvailableCharacters = 2;
		ResetDailyCharacterTime ();

		CurrentProgress = 0;

		//  It's possible this level loaded before so just make sure it's cleared out
		var modeData = DataManager.Instance.LoadObjectSYNC<DataGameMode>(levelData.GameMode);
		var levelId = modeData.GetLevelIdToLoad();
		LevelSerializer.SavedLevelStates.Instance.ClearLevelSaveData( levelId );
	}

	public bool IsCompleted
	{
		get {
			return CurrentProgress >= 1;
		}
	}

	public void Completed()
	{
	}

	/// <summary>
	/// Stamping today's midnight means GainNewDailyCharacters will not refill until the next
	/// midnight.
	/// </summary>
	public void OnPlayBigBreakBoxLevel()
	{
		//  This is a special case. if they go to a level then don't complete it we want to
		//  unlock the next box
		//  So the only way they can play a new BigBreakBox is after the char timer is done
		ResetDailyCharacterTime ();
	}

	/// <summary>
	/// Runs as a coroutine so the chapter is only loaded after DataManager reports ready; until
	/// then Update returns early.
	/// </summary>
	IEnumerator Start()
	{
		//  Pre-load the chapter for the big break box
		yield return DataManager.Instance.IsReady;
		bigBreakBoxChapter = DataManager.Instance.LoadObjectSYNC<Chapter>(BigBreakBoxChapterRef);

	}

	public void Update()
	{
		if (bigBreakBoxChapter == null)
			return;

		if (TimeLeft.Ticks == 0 && IsInMenu)
		{
			if (bigBreakBoxChapter.levelRefs.Count == 0)
				return;

			UniqueIDRef nextLevel;
			// If the current level is not in the chapter, the index stays 0 and the first level is
			// picked. If it is the last level, i + 1 equals Count and wraps below.
			if (CurrentBreakBoxLevel) {
				var nextLevelIndex = 0;
				for (var i = 0; i < bigBreakBoxChapter.levelRefs.Count; ++i) {
					if (bigBreakBoxChapter.levelRefs[i] == CurrentBreakBoxLevel) {
						nextLevelIndex = i + 1;
						break;
					}
				}
				
				if (nextLevelIndex == bigBreakBoxChapter.levelRefs.Count)
				{
					//  We're at the end of the chapter reels
					//  - for now we're just looping back to level 1 again
					nextLevelIndex = 0;
				}
				
				nextLevel = bigBreakBoxChapter.levelRefs[nextLevelIndex];
			}
			else {
				nextLevel = bigBreakBoxChapter.levelRefs[0];
			}
			
			SetNextLevel(nextLevel);
		}
	}

	/// <summary>
	/// Level rotation only happens while the Menus scene is loaded.
	/// </summary>
	bool IsInMenu{ get {
			return SceneManager.GetSceneByName ("Menus").isLoaded;
		} 
	}

	Chapter bigBreakBoxChapter;


	public int GetCurrentSquadRefillPrice()
	{
		// Starts at 50 and rises by 10 per paid refill; after two paid refills the price is 70.
		// The count resets with the daily grant.
		return 50 + NumRefillsPurchased * 10;
	}

	public bool HasFreeRefill() 
	{
		return PlayerInventory.Instance.GetItemAmount(freeBigBoxReloadPowerup) > 0; 
	}

	/// <summary>
	/// A free refill item is spent before diamonds and does not raise the price. Either path adds
	/// two extra characters; with too few diamonds, nothing changes and false is returned.
	/// </summary>
	public bool PurchaseSquadRefill()
	{
		if (TotalAvailableCharacters != 0)
			return false; 

		var diamonds = GetCurrentSquadRefillPrice();
		var refill = false;
		if (HasFreeRefill ())
		{
			PlayerInventory.Instance.RemoveItem (freeBigBoxReloadPowerup, 1);
			refill = true;
		}
		else if (Diamonds.GetDiamonds () >= diamonds)
		{
			Diamonds.AdjustDiamonds (-diamonds);
			NumRefillsPurchased++;
			
			refill = true;
			// The event is built after the diamonds are deducted, so the remaining values reflect
			// the purchase.
			var data = new JObject ();
			var jsonWriter = new JTokenWriter (data);
			jsonWriter.WritePropertyName ("diamonds_spent");
			jsonWriter.WriteValue (diamonds);
			jsonWriter.WritePropertyName ("max_level");
			GameMetrics.Instance.getHighestLevelUnlocked (jsonWriter);
			jsonWriter.WritePropertyName ("remaining_diamonds");
			jsonWriter.WriteValue (Diamonds.GetDiamonds ());
			jsonWriter.WritePropertyName ("remaining_coins");
			jsonWriter.WriteValue (Coins.GetCoins ());
			jsonWriter.WritePropertyName ("remaining_energy");
			jsonWriter.WriteValue (Energy.GetEnergy ());

			GameMetrics.Instance.LogEvent ("diamonds_spent_extra_truns_break_box", data);
		}

		if (refill)
		{
			AvailableExtraCharacters+=2;
			return true;
		}

		return false;
	}

	public void GainFreeCharacter(int numberToReward)
	{
		AvailableExtraCharacters += numberToReward;
	}

	public LevelDataObject GetCurrentLevelObject()
	{
		return DataManager.Instance.LoadObjectSYNC<LevelDataObject>(CurrentBreakBoxLevel);
	}
}
