using UnityEngine;

/// <summary>
/// Opens the store page so the player can rate the game
/// </summary>
public class WCRateGame
{
	//  RATE GAME
	public static void GoToStore()
	{
		// Passes the Apple app identifier so the store page for this game is opened.
		RateGameUtil.GoToStore(WCPlatform.AppleAppID);
	}
}
