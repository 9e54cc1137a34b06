/*
 * Tracks the player's energy, refilling one unit per minutesPerEnergy minutes of estimated server
 * time until the maximum is reached. The maximum is the base plus a bonus worked out once the
 * inventory is ready, from the lowest upgrade level across all player blocks and wind resistance.
 * The nested EnergyTimer keeps the refill start time in the GameOptions inventory data, so a
 * running refill is restored by its constructor. Update turns elapsed time into energy and moves
 * that start forward. AddAmount starts the timer and schedules the energy notification while
 * energy is below the maximum, and clears both once it is not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SecPlayerPrefs;
public class Energy : CurrencyBase 
{
	public int baseMaxAmount;
	public int minutesPerEnergy = 3;
	public UniqueIDRef windResistanceRef;

	int maxAmount;
	/// <summary>
	/// Refers to the nested Energy.EnergyTimer, not the MonoBehaviour of the same name, because C#
	/// resolves the nested type first.
	/// </summary>
	EnergyTimer energyTimer;

	/// <summary>
	/// Looked up through the player inventory on each access, so the static helpers act on the
	/// Energy component of the inventory's energy item rather than on whichever object runs them.
	/// </summary>
	private static Energy instance
	{
		get 
		{
			return PlayerInventory.Instance.FindItem(PlayerInventory.Instance.GetComponent<InventoryTypes>().energy).ItemType.GetComponent<Energy>();
		}
	}

	private void Start()
	{
		energyTimer = new EnergyTimer();
		// maxAmount stays 0 until this coroutine finishes, and Update skips refills while it is 0.
		CalculateMax();
		energyTimer.Init();
	}

	public static void CalculateMax()
	{
		// Runs on the inventory's Energy instance, so the result lands there even when this is
		// called from elsewhere.
		instance.StartCoroutine(instance.WaitCalculateMax());
	}

	IEnumerator WaitCalculateMax()
	{
		while(!PlayerInventory.Instance.IsReadyToUse)
		{
			yield return null;
		}

		int increase = 0;

		List<UniqueIDRef> ids = DataManager.Instance.GetIDsByType<PlayerBlock>();
		List<PlayerBlock> playerBlocks = PlayerInventory.Instance.FindItemsByType<PlayerBlock>();
		
		PlayerInventoryItem item = PlayerInventory.Instance.FindItem(windResistanceRef); 

		// The bonus applies only when every known player block is owned and the wind resistance
		// item exists; otherwise increase stays 0.
		if(ids.Count == playerBlocks.Count && playerBlocks.Count > 0 && item != null)
		{
			int totalUpgrades = 0;

			// Starting at 100 makes any level above 100 count as 100.
			int lowestUpgrade = 100;
			foreach (PlayerBlock block in playerBlocks)
				lowestUpgrade = Mathf.Min(lowestUpgrade, block.frequencyUpgrade);

	        WindResistance windResistance = item.ItemType.GetComponent<WindResistance>();
			lowestUpgrade = Mathf.Min(lowestUpgrade, windResistance.windUpgrade);

			int[] upgradeThresholds = playerBlocks[0].upgradesData.upgradeThresholds;
			// Counts the thresholds reached by the lowest level, using the first block's data for
			// all blocks. With thresholds 2, 4 and 6 and a lowest level of 5, two are met and the
			// bonus is twice upgradeEnergyIncrease.
			foreach(int threshold in upgradeThresholds)
			{
				if(lowestUpgrade >= threshold)
				{
					totalUpgrades++;
				}		
			}

			increase = playerBlocks[0].upgradesData.upgradeEnergyIncrease * totalUpgrades;				
		}		
		
		instance.maxAmount = instance.baseMaxAmount + increase;
	}

	public override void AddAmount(int amount)
	{
		// With endless energy on, the requested amount is replaced by the gap between the maximum
		// and the reported amount.
		if(SecurePlayerPrefs.GetInt("EndlessEnergy", 0) == 1)
		{
			amount = GetMaxAmount() - GetAmount();
		}
		base.AddAmount(amount);
		// Below the maximum, Init starts the timer only if it is not already running, so a refill
		// in progress keeps its start time; at or above it, the timer and the pending notification
		// are dropped.
		if(GetAmount() < GetMaxAmount())
		{
			energyTimer.Init();
			
			int energyToWait = GetMaxAmount() - GetAmount();
			// With 4 missing and 3 minutes each, the notification is scheduled 12 minutes after
			// the timer start, counted from now; a start still waiting for server time is now.
			DateTime nextEnergy = energyTimer.startDateTime.AddMinutes(energyToWait * minutesPerEnergy);
			WCNotifications.ScheduleEnergyNotification(nextEnergy - (energyTimer.Active() ? energyTimer.Now() : energyTimer.startDateTime));
		}
		else
		{
			energyTimer.Clear();
			WCNotifications.CancelEnergyNotification();
		}
	}	
	
	public override int GetAmount()
	{
		// Endless energy reports the maximum regardless of the stored amount.
		if(SecurePlayerPrefs.GetInt("EndlessEnergy", 0) == 1)
		{
			return GetMaxEnergy();
		}
		return base.GetAmount();
	}
	
	public static void AdjustEnergy(int amount) 
	{
		instance.AddAmount(amount);
	}
	
	public static int GetEnergy() 
	{
		return instance.GetAmount();
	}
	
	public override int GetMaxAmount() 
	{
		return maxAmount;
	}

	public static int GetMaxEnergy() 
	{
		return instance.GetMaxAmount();
	}

	public static void FillEnergy() 
	{
		// Max with 0 keeps an over-full balance from being lowered to the maximum.
		AdjustEnergy(Mathf.Max(0, GetMaxEnergy() - GetEnergy()));
	}

    public string GetTime() {
		// Shows the time elapsed since the timer start, as whole minutes and zero-padded seconds.
		if(energyTimer.Active())
		{
			return string.Empty + energyTimer.Minutes() + ":" + energyTimer.Seconds().ToString("00");
		}
		return "0:00";
    }
		
    public string GetRemainingTimeString() 
	{
		// Counts down to the next unit. At 1 minute 20 seconds elapsed with 3 minutes per unit,
		// seconds becomes 40 and minutes drops from 2 to 1, giving 1:40; at exactly 1:00 elapsed
		// it gives 2:00. Without server time a placeholder is shown.
		if(energyTimer.Active())
		{
			if(WCGameServer.Instance.IsTimeStateOk)
			{
				int seconds = (60 - energyTimer.Seconds()) % 60;
				int minutes = minutesPerEnergy - energyTimer.Minutes();
				if(seconds != 0)
					minutes--;

				return string.Empty + minutes + ":" + seconds.ToString("00");
			}
			else
				return "- : --";
		}
		return "0:00";
	}
	
	public static string GetRemainingTime()
	{
		// Returns empty when there is nothing to count down; the top-level EnergyTimer hides its
		// tab on an empty string.
		if(instance != null)
		{
			if(instance.energyTimer.Active() && instance.GetAmount() < instance.GetMaxAmount())
			{
				return instance.GetRemainingTimeString();
			}
		}

		return string.Empty;
	}
	
	private void Update()
	{
        energyTimer.update();
		
		// Refills wait for a running timer, a computed maximum and a known server time.
		if(energyTimer.Active() && maxAmount > 0 && WCGameServer.Instance.IsTimeStateOk)
		{
            // For example, 7 minutes elapsed at 3 minutes per unit gives 2 units and moves the
            // start 6 minutes forward.
            int energyToAdd = energyTimer.Minutes() / minutesPerEnergy;
            // Only the minutes of whole energies are used up, so the rest counts toward the next.
            float minutesPassed = energyToAdd * minutesPerEnergy;
            // Quick mode counts the seconds part instead of minutes, so units arrive every
            // minutesPerEnergy seconds; 7 seconds at 3 gives 2 units and moves the start by 0.1
            // minutes.
            if (SecurePlayerPrefs.GetInt("QuickEnergy", 0) == 1)
            {
                energyToAdd = energyTimer.Seconds() / minutesPerEnergy;
                minutesPassed = energyToAdd * minutesPerEnergy / 60.0f;
            }
            
			if(energyToAdd > 0)
			{
				Debug.Log("GIVE ENERGY FROM TIME PASS NOW: now=" + energyTimer.Now() + " minutesPassed=" + minutesPassed); 
				// The start moves forward even when the balance is full, while the addition is
				// clamped to the room left below the maximum.
				energyTimer.AddMinutes(minutesPassed);
				energyToAdd = Mathf.Min(energyToAdd, GetMaxAmount() - GetAmount());
				AddAmount(Mathf.Max(energyToAdd, 0));
			}
		}

	}

	static public UniqueIDRef GetRef() {
		return instance.GetComponent<UniqueID>();
	}		

	/// <summary>
	/// A value of 0 ticks in GameOptions.energy_time means no refill is running; any other value is
	/// restored as the start time.
	/// </summary>
	public class EnergyTimer
	{
		public DateTime startDateTime;
		bool activeFlag = false;
		bool delayedInit = false;

		public EnergyTimer()
		{
			long tick = PlayerInventory.Instance.FindItemDataByType<GameOptions>().energy_time;
			if(tick != 0)
			{
				startDateTime = new DateTime(tick);
				activeFlag = true;
			}
		}

		public void Init()
		{
			if(!activeFlag)
			{
                // Without server time the start is deferred, and update retries Init once the time
                // becomes available.
                if (!WCGameServer.Instance.IsTimeStateOk)
				{
					delayedInit = true;
				}
				else
				{
					delayedInit = false;
					startDateTime = Now();
					activeFlag = true;
					PlayerInventory.Instance.FindItemDataByType<GameOptions>().energy_time = startDateTime.Ticks;
				}
			}
		}

		public DateTime Now()
		{
			return WCGameServer.Instance.CurentEstimatedServerTime;
		}

		/// <summary>
		/// Whole minutes since the start, or 0 without GlobalTimer or server time.
		/// </summary>
		public int Minutes()
		{
			if(GlobalTimer.Instance && WCGameServer.Instance.IsTimeStateOk)
			{
				TimeSpan timePassed = Now() - startDateTime;
				return (int)timePassed.TotalMinutes;
			}
			return 0;
		}

        /// <summary>
        /// Returns only the seconds part of the elapsed time, from 0 to 59, not the total number of
        /// seconds.
        /// </summary>
        public int Seconds()
        {
            if (GlobalTimer.Instance && WCGameServer.Instance.IsTimeStateOk)
            {
                TimeSpan timePassed = Now() - startDateTime;
                return timePassed.Seconds;
            }
            return 0;
        }

		public void AddMinutes(float minutesPassed)
		{
			startDateTime = startDateTime.AddMinutes(minutesPassed);
			PlayerInventory.Instance.FindItemDataByType<GameOptions>().energy_time = startDateTime.Ticks;
		}

		public void Clear()
		{
			activeFlag = false;
			PlayerInventory.Instance.FindItemDataByType<GameOptions>().energy_time = 0;
		}

		public bool Active()
		{
			return activeFlag;  
		}
		
		public void update()
		{
            if (delayedInit && WCGameServer.Instance.IsTimeStateOk)
            {
				delayedInit = false;
				Init();
			}

            // A start later than the current estimated time is pulled back to now, so elapsed time
            // then counts up from zero rather than below it.
            if (WCGameServer.Instance.IsTimeStateOk && activeFlag && startDateTime > Now())
            {
				startDateTime = Now();
				PlayerInventory.Instance.FindItemDataByType<GameOptions>().energy_time = startDateTime.Ticks;
			}
		}
	}	
}
