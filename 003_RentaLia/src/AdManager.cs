using System;
using UnityCommon;
using UnityCommon.Singleton;
using UnityCommon.Util;
using UnityEngine;
using javax.json;

/**
* Manages the locally saved ad timer data.
*/
public class AdManager : SingletonBehaviour<AdManager>
{
	// Save file constants
	const string PLAYER_PACK_NAME = "playerState";
	const string PLAYER_FOLDER_NAME = "player";
	const string SAVE_FILE_NAME = "localAdData.sav";
	const string LOCAL_AD_DATA = "local_ad_data";
	static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
	/// <summary>
	/// LoadLocalAdData replaces this object when a save exists. Every change made through
	/// UpdateExpiryTime is written straight to disk.
	/// </summary>
	LocalAdData localAdData;

    private static JsonBuilderFactory JsonFactory = new JsonBuilderFactory();

	public AdManager()
	{
		localAdData = new LocalAdData();
	}
	public LocalAdData LocalAdData
	{
		get
		{
			return localAdData;
		}
	}
	public static DateTime Epoch
	{
		get { return epoch; }
	}
	/**
     * Initializes our save data
     */
	public void InitSaveData()
	{
		// AdDataRequester calls this before LoadLocalAdData, so the "playerState" pack and its
		// save-path driver exist before the file is read.
		FileSystem savePlayerPack = VFS.GetFileSystem(PLAYER_PACK_NAME, true);
		if (savePlayerPack == null)
		{
			// Create a FileSystem to store save data.
			savePlayerPack = new FileSystem();
			VFS.AddFileSystem(PLAYER_PACK_NAME, savePlayerPack);
		}

		RawFileSystemDriver saveHddDriver = new RawFileSystemDriver(Utils.GetSavePath(string.Format("{0}/", PLAYER_PACK_NAME), true, false));
		if (!savePlayerPack.contains(saveHddDriver))
		{
			savePlayerPack.addDriver(saveHddDriver);
		}
	}
	public bool TimerExpired(String placement)
	{
		// An unknown placement counts as not expired, so no ad is offered for it.
		if (!ads.UnityAdManager.HasPlacement(placement))
		{
			Debug.Log("AdManager: " + placement + " doesn't exist");
			return false;
		}
		// LocalAdData returns the epoch for a placement with no stored time, so a placement that
		// has never been dismissed is available at once.
		if (localAdData.getTime(placement) == epoch)
		{
			// Expected behavior.
			return true;
		}
		return DateTime.UtcNow >= localAdData.getTime(placement);
	}
	/**
     * Update the expiry time of the timer.
	 * @key - id of the timer
	 * @frequencyInMS frequency is in milliseconds
     */
	public void UpdateExpiryTime(String placement, int frequencyInMS)
	{
		// Example: a frequency of 900000 ms at 12:00 UTC gives an expiry of 12:15. A frequency of
		// 0 makes the placement available again right away. Saving here keeps cooldowns across
		// restarts.
		localAdData.modifyTime(placement, DateTime.UtcNow.AddMilliseconds(frequencyInMS));
		SaveLocalAdData();
	}
	/**
     * Loads Local Ad Data.
     */
	public void LoadLocalAdData()
	{
		String savedJsonString = VFS.LoadStringFromFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME);
		// if the save file doesn't exist just return
		// nothing to load
		if (savedJsonString == null)
		{
			return;
		}
		
		JsonReader jsonReader = JsonReader.createReader(savedJsonString);
		JsonObject jsonObject = jsonReader.readObject();
		// A save without the "local_ad_data" key resets to empty data.
		if (true == jsonObject.containsKey(LOCAL_AD_DATA))
		{
			localAdData = new LocalAdData(jsonObject.getJsonObject(LOCAL_AD_DATA));
		}
		else 
		{
			localAdData = new LocalAdData();
		}

	}
	public void SaveLocalAdData()
	{
		JsonObjectBuilder jsonObjectBuilder = JsonFactory.createObjectBuilder();
		jsonObjectBuilder.add(LOCAL_AD_DATA, localAdData.toJson());
		// The file holds a single object of the form {"local_ad_data": <LocalAdData.toJson()>}.
		VFS.SaveStringToFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME, jsonObjectBuilder.build().toString());
	}
}
