/*
 * Wraps the static ads.UnityAdManager plugin for the game. It holds the placement ids and their
 * cooldown lengths. An ad is shown only if no other ad is in progress, the placement is loaded,
 * and its AdManager cooldown timer has run out; dismissing an ad restarts that cooldown. Plugin
 * callbacks are subscribed in Start and removed in OnDestroy, and each handler updates the shared
 * isShowingAd flag before re-raising the event through this class's own static events. The
 * mediation callbacks end AdDataRequester's waiting coroutine by clearing its RequestingMediation
 * flag.
 */
using System;
using UnityCommon.Singleton;
using UnityEngine;

public class AdSupport : MonoBehaviour
{
	#region My Ad Specifications
	/* if you need Android specifics see here: https://unityads.unity3d.com/help/platform-specifics/android */
	/* iOS specifics see here: https://unityads.unity3d.com/help/platform-specifics/ios */
    #endregion

    #region Ad Placements
    //ALL AD PLACEMENT IDS GO HERE
    public const string NEWS_ON_LAUNCH_PLACEMENT = "news_on_launch";
    public const string DOUBLE_COINS_PLACEMENT = "double_coins_video";
    public const string SQUAD_REFILL_PLACEMENT = "squad_refill_video";
    public const string ENERGY_REFILL_PLACEMENT = "energy_refill_video";
	public const string MENU_INTERSTITIAL_PLACEMENT = "menu_interstitial";
	public const string DAILY_BREAKBOX_PLACEMENT = "daily_break_box";
    #endregion

    #region Ad Frequency
    //TIMERS FOR AD COOLDOWN
    private const int NEWS_FREQUENCY = 1000 * 60 * 15; // 15 minutes
    /// <summary>
    /// This and the next two constants multiply by zero and evaluate to 0 ms, so on dismissal the
    /// expiry becomes the current time and TimerExpired is true again at once.
    /// </summary>
    private const int DOUBLE_COINS_FREQUENCY = 1000 * 60 * 0 * 0; // 0 hours
    private const int DAILY_BREAKBOX_FREQUENCY = 1000 * 60 * 0 * 0; // 0 hours
    private const int SQUAD_REFILL_FREQUENCY = 1000 * 60 * 0 * 0; // 0 hours
    private const int ENERGY_REFILL_FREQUENCY = 1000 * 60 * 60 * 8; // 8 hours
	private const int MENU_INTERSTITIAL_FREQUENCY = 1000 * 60 * 60 * 1; // 1 hours
    #endregion

	/// <summary>
	/// Static, so it is shared by all AdSupport instances; it is true from the moment showPlacement
	/// commits until a dismiss or failure handler clears it, and while true it makes showPlacement
	/// return immediately.
	/// </summary>
	private static bool isShowingAd = false;

	/// <summary>
	/// These events are raised only after this class has updated its own state. onAdDidFail fires
	/// for plugin load and show failures, and also when showPlacement refuses a placement that is
	/// missing or still cooling down.
	/// </summary>
	public static event ads.UnityAdManager.AdDidLoadCallback onAdDidLoad;
	public static event ads.UnityAdManager.AdDidLoadCallback onAdDidDismiss;
	public static event ads.UnityAdManager.AdDidLoadCallback onAdDidFail;
	public static event ads.UnityAdManager.AdDidLoadCallback onAdDidShow;

	void Start()
	{
		ads.UnityAdManager.onMediationSucceeded += onMediationSucceeded;
		ads.UnityAdManager.onMediationFailed += onMediationFailed;
		ads.UnityAdManager.onAdDidDismiss += OnAdDidDismiss;
		ads.UnityAdManager.onAdDidFailLoad += OnAdDidFailLoad;
		ads.UnityAdManager.onAdDidFailShow += OnAdDidFailShow;
		ads.UnityAdManager.onAdDidShow += OnAdDidShow;
		ads.UnityAdManager.onAdDidLoad += OnAdDidLoad;
		ads.UnityAdManager.onSendReport += metrics_onSendReport;
	}
	/// <summary>
	/// Removes the same handlers, because the plugin's events are static and would otherwise keep
	/// calling into this destroyed component.
	/// </summary>
	void OnDestroy()
	{
		ads.UnityAdManager.onMediationSucceeded -= onMediationSucceeded;
		ads.UnityAdManager.onMediationFailed -= onMediationFailed;
		ads.UnityAdManager.onAdDidDismiss -= OnAdDidDismiss;
		ads.UnityAdManager.onAdDidFailLoad -= OnAdDidFailLoad;
		ads.UnityAdManager.onAdDidFailShow -= OnAdDidFailShow;
		ads.UnityAdManager.onAdDidShow -= OnAdDidShow;
		ads.UnityAdManager.onAdDidLoad -= OnAdDidLoad;
		ads.UnityAdManager.onSendReport -= metrics_onSendReport;
	}
	/*
	 *	Loads up the ad placement.
	 *	placement - the placement ID you are loading
	 * 	paramsToSend - additional params to send with load
	 */
	public static void loadPlacement(String placement, String paramsToSend = "")
	{
		Debug.Log("loadPlacement");
		if (!ads.UnityAdManager.HasPlacement(placement))
		{
			Debug.Log(placement + " doesn't exist");
			return;
		}
		ads.UnityAdManager.LoadPlacement(placement, paramsToSend);
	}
	/*
	 *	Shows an ad if there is one that is not expired, showPlacement starts the video and loadPlacement starts making the request for an ad.
	 *	@param placement - the placement ID you are loading
	 *	@param paramsToSend - additional params to send with the placement
	 *	@param requiresLoad - whether or not this ad requires a load
	 *	@param requireLoadingIndicator - requires the built in loading indicator
	 */
	public static void showPlacement(String placement, String paramsToSend = "", bool requireLoad = true, Boolean requireLoadingIndicator = false)
	{
		Debug.Log("showPlacement");
		if (isShowingAd)
		{
			return;
		}

		// With requireLoad set, an unloaded placement returns silently without raising
		// onAdDidFail, unlike the cooldown branch below.
		if (requireLoad && !isPlacementLoaded(placement))
		{
			return;
		}

		// The flag is set before the plugin call; the else branch resets it at once because no ad
		// is started there.
		isShowingAd = true;
		// the ad is only shown if the placement exists and its cooldown timer has expired.
		if (ads.UnityAdManager.HasPlacement(placement) &&
			AdManager.Instance.TimerExpired(placement))
		{
			ads.UnityAdManager.ShowPlacement(placement, paramsToSend, requireLoad, requireLoadingIndicator);
		}
		else
		{
			isShowingAd = false;
			onAdDidFail?.Invoke(placement, string.Empty, string.Empty);
		}
	}
	/// <summary>
	/// Returns false for an unknown placement, otherwise whether its cooldown has passed, the same
	/// result as isPlacementExpired; it does not check whether the ad is loaded.
	/// </summary>
	public static Boolean isAdReady(String placement)
	{
		return ads.UnityAdManager.HasPlacement(placement) && AdManager.Instance.TimerExpired(placement);
	}
	public static Boolean isPlacementLoaded(String placement)
	{
		if (!ads.UnityAdManager.HasPlacement(placement))
		{
			return false;
		}
		return ads.UnityAdManager.IsPlacementLoaded(placement);
	}
	public static Boolean isPlacementExpired(String placement)
	{
		if (!ads.UnityAdManager.HasPlacement(placement))
		{
			return false;
		}
		return AdManager.Instance.TimerExpired(placement);
	}
	private void onMediationSucceeded()
	{
		Debug.Log("onMediationSucceeded");
		// Clearing this flag lets AdDataRequester's RequestMediation coroutine leave its wait
		// loop; the menu interstitial is then preloaded only if its cooldown has already run out.
		AdDataRequester.RequestingMediation = false;
		if (isAdReady(MENU_INTERSTITIAL_PLACEMENT))
		{
			AdSupport.loadPlacement(MENU_INTERSTITIAL_PLACEMENT);
		}
	}
	private void onMediationFailed()
	{
		Debug.Log("onMediationFailed");
		AdDataRequester.RequestingMediation = false;
	}

	/// <summary>
	/// Cooldowns start when an ad is dismissed, not when it is shown: a menu interstitial dismissed
	/// now is ready again 3,600,000 ms (1 h) later, and UpdateExpiryTime also writes the timer to
	/// the save file. Placements not listed here get no timer update but still clear isShowingAd.
	/// </summary>
	private void OnAdDidDismiss(string placement, string network, string eventName)
	{
		Debug.Log("onAdDidDismiss " + placement);
		if (placement == NEWS_ON_LAUNCH_PLACEMENT)
		{
			AdManager.Instance.UpdateExpiryTime(placement, NEWS_FREQUENCY);
		}
		else if (placement == DOUBLE_COINS_PLACEMENT)
		{
			AdManager.Instance.UpdateExpiryTime(placement, DOUBLE_COINS_FREQUENCY);
		}
		else if (placement == ENERGY_REFILL_PLACEMENT)
		{
			AdManager.Instance.UpdateExpiryTime(placement, ENERGY_REFILL_FREQUENCY);
		}
		else if (placement == SQUAD_REFILL_PLACEMENT)
		{
			AdManager.Instance.UpdateExpiryTime(placement, SQUAD_REFILL_FREQUENCY);
		}
		else if (placement == MENU_INTERSTITIAL_PLACEMENT)
		{
			AdManager.Instance.UpdateExpiryTime(placement, MENU_INTERSTITIAL_FREQUENCY);
		}
		else if (placement == DAILY_BREAKBOX_PLACEMENT)
		{
			AdManager.Instance.UpdateExpiryTime(placement, DAILY_BREAKBOX_FREQUENCY);
		}
		isShowingAd = false;
		onAdDidDismiss?.Invoke(placement, network, eventName);
	}

	private void OnAdDidShow(string placement, string network, string eventName)
	{
		Debug.Log("onAdDidShow: " + placement + " " + network + " " + eventName);
		isShowingAd = true;
		onAdDidShow?.Invoke(placement, network, eventName);
	}
	private void OnAdDidFailShow(string placement, string network, string eventName)
	{
		Debug.Log("OnAdDidFailShow " + placement);
		isShowingAd = false;
		onAdDidFail?.Invoke(placement, network, eventName);
	}
	/// <summary>
	/// Load and show failures both clear isShowingAd and are merged into the one onAdDidFail event,
	/// so listeners can tell them apart only by the arguments.
	/// </summary>
	private void OnAdDidFailLoad(string placement, string network, string eventName)
	{
		Debug.Log("onAdDidFail " + placement);
		isShowingAd = false;
		onAdDidFail?.Invoke(placement, network, eventName);
	}
	private void OnAdDidLoad(string placement, string network, string eventName)
	{
		Debug.Log("onAdDidLoad " + placement );
		onAdDidLoad?.Invoke(placement, network, eventName);
	}

	// Forwards the ad plugin's reports to game metrics.
	private void metrics_onSendReport(string eventName, string key, string data)
	{
	    // Builds a one-property object: key "placement" with data "menu_interstitial" gives
	    // {"placement":"menu_interstitial"}, which is logged under eventName.
	    Newtonsoft.Json.Linq.JObject jObject = new Newtonsoft.Json.Linq.JObject();
	    Newtonsoft.Json.Linq.JTokenWriter writer = new Newtonsoft.Json.Linq.JTokenWriter(jObject);
	    writer.WritePropertyName(key);
	    writer.WriteValue(data);
	    GameMetrics.Instance.LogEvent(eventName, jObject);
	}
}
