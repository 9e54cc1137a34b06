using System;
using QuadaLor;

/// <summary>
/// The game's local notifications, handed to the SOLVEDEX notification manager under the
/// "energy" category. Nothing happens without a manager in the scene.
/// </summary>
public static class WCNotifications
{
	const string EnergyCategory = "energy";

	/// <summary>
	/// Schedules the "energy is full" notification for the given time from now.
	/// </summary>
	public static void ScheduleEnergyNotification(TimeSpan delay)
	{
		SOLVEDEXNotificationManager manager = InitializedManager();
		if (manager)
		{
			manager.scheduleLocalNotification(DateTime.Now + delay, EnergyCategory, "Energy full", "Your energy is full. Come back and play!", "Energy full");
		}
	}

	/// <summary>
	/// Only needed while notifications are on: turning them off already cancelled every queued
	/// one.
	/// </summary>
	public static void CancelEnergyNotification()
	{
		SOLVEDEXNotificationManager manager = InitializedManager();
		if (manager && manager.isAllowingNotifications)
		{
			manager.cancelFutureLocalNotifications(EnergyCategory);
		}
	}

	/// <summary>
	/// Starts the scene's manager as the game starts (Bootup), so the queue saved by an earlier
	/// session is loaded before a resume syncs it or anything is scheduled or cancelled.
	/// </summary>
	public static void Init()
	{
		InitializedManager();
	}

	/// <summary>
	/// The scene's manager, started if it is not yet. Its save is per device; init runs once.
	/// </summary>
	static SOLVEDEXNotificationManager InitializedManager()
	{
		SOLVEDEXNotificationManager manager = SOLVEDEXNotificationManager.Instance;
		if (manager)
		{
			manager.init(Device.getDeviceId());
		}
		return manager;
	}
}
