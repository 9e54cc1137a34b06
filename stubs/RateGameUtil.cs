// Stands in for the store-rating helper: opens the game's store page.
using UnityEngine;

public static class RateGameUtil
{
    /// <summary>On Android the Play Store page of this app; elsewhere the App Store page of appleAppId.</summary>
    public static void GoToStore(string appleAppId)
    {
        if (Application.platform == RuntimePlatform.Android)
            Application.OpenURL("market://details?id=" + Application.identifier);
        else
            Application.OpenURL("itms-apps://itunes.apple.com/app/id" + appleAppId);
    }
}
