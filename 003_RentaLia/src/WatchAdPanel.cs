/*
 * Panel that offers a rewarded ad for a placement. Show slides it in only when a chapter is
 * current and the ad is ready. WatchAd subscribes to the AdSupport show, dismiss and fail events
 * and then requests the placement. Either the dismiss or the fail handler removes all three
 * handlers, turns audio back on and hides the panel. Dismiss then fires onWatchAction, while fail
 * opens the fail popup.
 */
using UnityEngine;
using UnityEngine.UI;
using ads;

public class WatchAdPanel : MonoBehaviour
{

    public GameObject watchAdFailPopupPrefab;
    public UnityEngine.Events.UnityAction onWatchAction;

    private GameObject adFailPopup;
    public string adPlacementString;

    public void Show()
    {
        // If either condition fails, the panel and its button stay as they were.
        if(Chapter.CurrentChapter !=null && AdSupport.isAdReady(adPlacementString) ){
            GetComponentInChildren<SquishButton>().enabled = true;
            GetComponent<Animator>().SetBool("In", true);
        }
    }

    public void Hide()
    {
        GetComponentInChildren<SquishButton>().enabled = false;
        GetComponent<Animator>().SetBool("In", false);
    }

    public void WatchAd()
    {

        // Ad Events
        AdSupport.onAdDidShow += AdSupport_AdDidShow;
        // The handlers are attached before showPlacement, so events raised during the call are
        // caught.
        AdSupport.onAdDidDismiss += AdSupport_onAdDidDismiss;
        AdSupport.onAdDidFail += AdSupport_onAdDidFail;
        AdSupport.showPlacement(adPlacementString, string.Empty, false, true);  
    }

    void AdSupport_AdDidShow(string placement, string network, string eventName)
    {
        AudioManager.Instance.AudioOn = false;
    }

    void AdSupport_onAdDidDismiss(string placement, string network, string eventName)
    {
        // All three handlers come off here, so a later WatchAd starts from one subscription each.
        AdSupport.onAdDidShow -= AdSupport_AdDidShow;
        AdSupport.onAdDidDismiss -= AdSupport_onAdDidDismiss;
        AdSupport.onAdDidFail -= AdSupport_onAdDidFail;
        AudioManager.Instance.AudioOn = true;
        Hide();
        if (onWatchAction != null)
        {
            onWatchAction();
            // Clearing the action means the reward runs once for each assignment.
            onWatchAction = null;
        }
    }

    void AdSupport_onAdDidFail(string placement, string network, string eventName)
    {
        AdSupport.onAdDidShow -= AdSupport_AdDidShow;
        AdSupport.onAdDidDismiss -= AdSupport_onAdDidDismiss;
        AdSupport.onAdDidFail -= AdSupport_onAdDidFail;
        AudioManager.Instance.AudioOn = true;
        Hide();
        
        // A destroyed Unity object compares equal to null, so a new fail popup is made only when
        // no live one exists.
        if (adFailPopup == null)
        {
            adFailPopup = Instantiate(watchAdFailPopupPrefab, transform.parent, false);
        }

    }

}
