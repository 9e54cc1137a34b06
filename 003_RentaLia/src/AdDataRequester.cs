using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdDataRequester : MonoBehaviour
{
	// how often to request and update the mediation data.
	private const int AD_FREQUENCY = (1000 * 60 * 60 * 1); // 1h
	/// <summary>
	/// Starts at the Unix epoch so the first call to requestMediationData always finds the expiry
	/// passed and sends a request.
	/// </summary>
	private static DateTime mediationExpiry = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
	private static Dictionary<string, string> mediationParams = null;
	private static bool requestingMediation = false;
	private static bool userMadePurchase = false;

	public static bool RequestingMediation
	{
		get { return requestingMediation; }
		set { requestingMediation = value; }
	}
	public static bool UserMadePurchase
	{
		get { return userMadePurchase; }
		set { userMadePurchase = value; }
	}
	public static DateTime MediationExpiry
	{
		get { return mediationExpiry; }
	}

	private void Start()
	{
		StartCoroutine(RequestMediation());
	}
	private IEnumerator RequestMediation()
	{
		// we need to requst mediation before we can show ads.
		AdManager.Instance.InitSaveData();
		AdManager.Instance.LoadLocalAdData();
		requestMediationData();

		// The coroutine ends only once RequestingMediation is cleared, which AdSupport does on
		// mediation success or failure.
		while (RequestingMediation)
		{
			yield return null;
		}
	}
	private static Dictionary<string, string> getMediationParams()
	{
		if (mediationParams != null) { updateMediationParams(); }
		return mediationParams;
	}

	public static void requestMediationData(bool forceRequest = false)
	{
		// if its forcing request
		// if this is our first request ever, or if the interval for our mediation data request has passed
		if (DateTime.UtcNow >= mediationExpiry || forceRequest)
		{
			forceRequest = false;
			// just update the expiry date right away as we don't need to block on that.
			mediationExpiry = DateTime.UtcNow.AddMilliseconds(AD_FREQUENCY);
			updateMediationParams();
			RequestingMediation = true;
			String adSegment = "0";
			ads.UnityAdManager.GetMediationData(adSegment, mediationParams, string.Empty, true);
		}
	}

	private static void updateMediationParams()
	{
		if (mediationParams == null)
		{
			mediationParams = new Dictionary<string, string>();
		}
		// The dictionary is rebuilt on every call. Only "lang" carries over from the previous
		// contents, and it defaults to "en" on the first build.
		String language = "en";
		if (mediationParams.ContainsKey("lang"))
		{
			// save the language so we don't send it again, this isnt getting changed
			language = mediationParams["lang"];
		}
		mediationParams.Clear();

		// update iap count in mediation data
		int iap_count = PlayerInventory.Instance.FindItemDataByType<GameOptions>().iap_count;
		mediationParams.Add("iap_count", iap_count.ToString());
		mediationParams.Add("game", "wrecking_crew");
		mediationParams.Add("platform", "android");
		mediationParams.Add("lang", language);
	}
}
