/*
 * Keeps one countdown per unit of this inventory item and removes a unit when a countdown runs
 * out. Each timer starts at durationInMinutes converted to seconds when the item's amount rises.
 * Every frame, Update counts active timers down by unscaled time. A timer at zero or below is
 * marked finished, dropped from the list, and one unit is removed from the player inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

//////////////////////////////////////////////////////////////////

// PlayerInventoryTimedItem - not exactly perfect class name, but would've been better to reuse
[DLCGroupByType]
public class PlayerInventoryTimedItem : PlayerInventoryItemType
{
	public float durationInMinutes;

	private PlayerInventoryItemType itemType;

	[InventorySaveable]
	public List<InvTimer> timers = new List<InvTimer>();

	[System.Serializable]
	public class InvTimer
	{
		public float timeRemaining;
		public bool timerActive;
		public bool finished;
	}
	
	//////////////////////////////////////////////////////////////////

	public PlayerInventoryTimedItem()
		: base()
	{
	}
	
	//////////////////////////////////////////////////////////////////

	public void AddTimer()
	{
		InvTimer t = new InvTimer();
		// Minutes become seconds, so a duration of 2.5 gives 150 seconds.
		t.timeRemaining = durationInMinutes * 60f;
		t.timerActive = true;

		timers.Add(t);
	}

	//////////////////////////////////////////////////////////////////

	private void Update()
	{
		// INFO - using unscaledDeltaTime here as in some circumstances (continue level menu)
		// we're pausing the game, but the timer still needs to run

		for (int i = 0; i < timers.Count; i++)
		{
			if (timers[i].timerActive == false)
				continue;

			// The check runs before the subtraction, so a timer that reaches zero expires on the
			// next frame.
			if (timers[i].timeRemaining <= 0f)
			{
				TimerExpired(timers[i]);

				timers.RemoveAt(i);
				// Steps back so the element that shifted into slot i is not skipped.
				i--;
			}
			else
			{
				timers[i].timeRemaining -= Time.unscaledDeltaTime;
			}
		}
	}

	//////////////////////////////////////////////////////////////////

	private void TimerExpired(InvTimer t)
	{
		t.finished = true;

		// remove ourselves from the inventory
		PlayerInventory.Instance.RemoveItem(gameObject, 1);
	}

	//////////////////////////////////////////////////////////////////

	public override void itemAmountModified(int oldAmount, int newAmount)
	{
		// Only increases add timers, one per added unit. Decreases remove no timers here.
		if (newAmount > oldAmount)
		{
			for (int i = 0; i < newAmount - oldAmount; i++)
				AddTimer();
		}
	}

	//////////////////////////////////////////////////////////////////

	public void AddTimeFromCheat(int minsPassed)
	{
		for (int i = 0; i < timers.Count; i++)
		{
			if (timers[i].timerActive == false)
				continue;

			// Converts the minutes to seconds, so 3 minutes takes 180 seconds off each active
			// timer.
			timers[i].timeRemaining -= 60 * minsPassed;
		}
	}
	
	//////////////////////////////////////////////////////////////////
}
