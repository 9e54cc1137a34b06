/*
 * Options overlay. Start plays a sound and blocks touches under the "Options" key until MenuIn
 * lifts the block. Close plays the out sound and fires "Out", and MenuOut destroys the object.
 * Account management saves player state and enables restore while the auth overlay is open.
 * MoreGames builds a localized URL once the advertising ID arrives.
 */
using UnityEngine;
using I2.Loc;
using UnityIAP;
using ads;

public class OptionsMenu : MonoBehaviour
{
    public AudioClip menuIn;
    public AudioClip menuOut;
    public GameObject creditsPrefab;

    [LocalizedTerm]
    public string supportURLTerm, moreGamesURLTerm;

    void Start()
    {
        AudioManager.Instance.PlaySound(menuIn);
        GetComponentInParent<TouchScreen>().Screen(true, "Options");
    }

    public void MenuIn()
    {
        GetComponentInParent<TouchScreen>().Screen(false, "Options");
    }

    public void MenuOut()
    {
        Destroy(gameObject);
    }

    public void Credits()
    {
        Instantiate(creditsPrefab, transform, false);
    }
        
    static void authCleanUp()
    {
        // Unhooks itself, so each overlay session runs this cleanup once and turns player restore
        // back off.
        AuthClientPlugin.Instance.OnFinished -= finishFunc;
        WCGameServer.Instance.AllowPlayerRestore = false;
    }

    /// <summary>
    /// A single static delegate instance lets the same handler be both added and removed. A fresh
    /// lambda on each call could not be unsubscribed.
    /// </summary>
    static AuthClientPlugin.OnFinishedDelegate finishFunc = () => {
        authCleanUp();
    };

    public void UIAccountManagement()
    {
        // NOTE We want to save the players state before showing the overlay
        // Since creating a token could go disabled, and we don't want to lose
        // whatever progress the player has

        WCGameServer.Instance.SavePlayerState();
        // Hooked before the overlay is shown so its finish event is not missed.
        AuthClientPlugin.Instance.OnFinished += finishFunc;
        WCGameServer.Instance.AllowPlayerRestore = true;
        AuthClientPlugin.Instance.ShowOverlay();
    }

    public void Support()
    {
        Application.OpenURL(LocalizationManager.GetTermTranslation(supportURLTerm));
    }

    public void RestorePurchases()
    {
        UnityIAPHandler.Instance.RestorePurchases();
    }

    public void Close()
    {
        AudioManager.Instance.PlaySound(menuOut);
        GetComponent<Animator>().SetTrigger("Out");
    }

    public void MoreGames()
    {
        Application.RequestAdvertisingIdentifierAsync(OnAdvertisingID);
    }

    void OnAdvertisingID(string advertisingId, bool trackingEnabled, string errorMessage)
    {
        if (string.IsNullOrEmpty(errorMessage))
        {
            string platformString = string.Empty;
            // Only Android and iOS build a URL; any other platform returns without opening
            // anything.
            switch (Application.platform) 
            {
                case RuntimePlatform.Android:
                    platformString = "android";
                    break;                
                case RuntimePlatform.IPhonePlayer:
                    platformString = "ios";
                    break;
                default:
                    return;
            }

            string moreGamesURL = LocalizationManager.GetTermTranslation(moreGamesURLTerm);
            // Placeholders in the translated template are replaced with the platform, a fixed
            // source tag and the advertising ID.
            moreGamesURL = moreGamesURL.Replace("[PLATFORM]", platformString);
            moreGamesURL = moreGamesURL.Replace("[SOURCE]", "wrecking_crew");
            moreGamesURL = moreGamesURL.Replace("[AD_ID]", advertisingId);

            Application.OpenURL(moreGamesURL);

        }
        else
        {
            Debug.Log("Error getting Advertising ID: " + advertisingId + " " + trackingEnabled + " " + errorMessage);
        }
    }
}
