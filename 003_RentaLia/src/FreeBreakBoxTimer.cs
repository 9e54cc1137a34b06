/*
 * Runs the daily free break box. The player can claim one box per calendar day by the estimated
 * server clock. Update redraws the button each frame from the lock-out state, the server time
 * state and whether today's box is still open. A tap goes through UIOnCollect. Without the upgrade
 * item it shows an ad and finishes through the ad callbacks; with the upgrade it skips the ad.
 * Every path ends in OnCollectComplete, which stamps the claim date, plays the fly-to-inventory
 * animation and adds a common or uncommon box.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class FreeBreakBoxTimer : MonoBehaviour
{
    public GameObject LabelFreeBreakBox;
    public TMPro.TextMeshProUGUI LabelTimer;
    public TMPro.TextMeshProUGUI LabelCollectNow;
    public GameObject ImageBreakBoxIcon;
    public GameObject ImageBreakBoxIconUncommon;
    private GameObject ImageBreakBoxIconCurrent;
    public GameObject CollectingFreeBreakBoxObj;
    public GameObject LockOutGO;
    public GameObject UnLockOutGO;
    public UnityEngine.UI.Button ButtonPlayBreakBox;
    public UnityEngine.UI.Image ImagePlayBreakBox;
    public GameObject TreasureAnimImageCommon;
    public GameObject TreasureAnimImageUncommon;
    public Material GreyScaleMat;
    public GameObject NumberCounterGO;
    public UnityEngine.UI.Image RefillBar;
    /// <summary>
    /// Full width of the refill bar, saved in Start so Update can scale it. At 0.5 and a 200 wide
    /// bar the bar is 100 wide.
    /// </summary>
    int refillBarInitialSize;
    /// <summary>
    /// Server time at the moment of the tap, not when the ad ends. OnCollectComplete saves this as
    /// the claim time.
    /// </summary>
    private DateTime TimeCollectedStarted;

    public UniqueIDRef BreakBoxDataRef;
    BreakBoxData breakBoxData;
    public GameObject StarterPackInventoryItem;
    public GameObject DailyBreakBoxUpgrade;


    // Use this for initialization
    void Start()
    {
    
        // Read once, before Update resizes the bar, so it holds the bar's width as laid out.
        refillBarInitialSize = (int)RefillBar.gameObject.GetComponent<RectTransform>().sizeDelta.x;


        // The collect state is kept on the inventory item's BreakBoxData component. Claim dates
        // saved there are shared with the inventory.
        breakBoxData = PlayerInventory.Instance.FindItem(BreakBoxDataRef).ItemType.GetComponent<BreakBoxData>();
    }

    Sequence seqBreakBoxAnimation;
    /// <summary>
    /// Holds the looping shake tween so Update creates it once and kills it once, instead of
    /// starting one every frame.
    /// </summary>
    Tweener shakerTweener; //based on if you collect or can't collect it


    void buildBreakBoxAnimation()
    {
        // The common or uncommon image is picked on every claim, so an upgrade bought since the
        // sequence was built shows at once.
        if (!HasDailyBreakBoxUpgrade())
        {
            TreasureAnimImageCommon.SetActive(true);
            TreasureAnimImageUncommon.SetActive(false);
        }
        else
        {
            TreasureAnimImageCommon.SetActive(false);
            TreasureAnimImageUncommon.SetActive(true);
        }

        // The sequence is built only on the first claim. SetAutoKill(false) keeps it alive so
        // later claims can restart it.
        if (seqBreakBoxAnimation == null)
        {
            seqBreakBoxAnimation = DOTween.Sequence();
            Sequence seq = seqBreakBoxAnimation;

            // The first two steps take 0.001s. They reset the background to full size and snap the
            // box to zero scale, so a restart always begins from the same pose.
            seq.Append(CollectingFreeBreakBoxObj.transform.Find("bg").transform.DOScale(new Vector3(1,1,1), .001f)); 
            seq.Append(CollectingFreeBreakBoxObj.GetComponent<RectTransform>().DOScale(new Vector3(0,0,0), .001f)); //hide the animation
            seq.Append(CollectingFreeBreakBoxObj.GetComponent<RectTransform>().DOScale(new Vector3(1,1,1), 1).SetEase(Ease.OutElastic)); //scale up the die!
            seq.Append(CollectingFreeBreakBoxObj.transform.Find("bg").transform.DOScale(new Vector3(0,0,0), .2f)); //scale down the die bg
            // Join makes the move to the parent's anchored position and the shrink to zero run
            // together over the same second. The whole sequence lasts about 2.2s.
            seq.Append(CollectingFreeBreakBoxObj.GetComponent<RectTransform>().DOAnchorPos(this.transform.parent.GetComponent<RectTransform>().anchoredPosition, 1.0f).SetEase(Ease.InOutQuad));
            seq.Join(CollectingFreeBreakBoxObj.GetComponent<RectTransform>().DOScale(new Vector2(0, 0), 1.0f).SetEase(Ease.InExpo));

            seq.OnComplete(() =>
            {
                //hide for inventory to click on
                CollectingFreeBreakBoxObj.SetActive(false);
            });   
            
            seq.SetAutoKill(false);
        }
    }

    void ShowGotBreakBoxAnimation()
    {
        buildBreakBoxAnimation();


        // Activated before the restart because OnComplete deactivated it at the end of the last
        // run.
        CollectingFreeBreakBoxObj.SetActive(true);

        seqBreakBoxAnimation.Restart(true);
        seqBreakBoxAnimation.Play();
    }

    DateTime MyNow
    {
        get
        {
            // All day and countdown checks use the estimated server time, so changing the device
            // clock does not open a new day.
            return WCGameServer.Instance.CurentEstimatedServerTime;
        }
    }
    float PercentageToWait()
    {
        // Gives the fraction of the current day already passed: at 06:00, 6 / 24 = 0.25. TimeOfDay
        // is below 24 hours, so the clamp only guards the range.
        TimeSpan degtime = MyNow.TimeOfDay;
        var hours = (float)degtime.TotalHours;
        float percentageToWait = hours / 24f;
        if (percentageToWait < 0)
        {
            percentageToWait = 0;
        }
        else if (percentageToWait > 1)
        {
            percentageToWait = 1;
        }
        return percentageToWait;
    }

    bool CanCollect()
    {
        // The whole date is compared, so a claim on the same day of another month or year does
        // not block collecting today.
        return !(breakBoxData.StateTimeLastCollected.Date == MyNow.Date);  //if the saved date is today's date, it can't be collected
    }
    public void UIOnCollect()
    {
        // Checks run in a fixed order. Lock-out returns silently, an untrusted time shows the
        // offline popup, and an already claimed day returns.
        if (IsLockedOut)
        {
            return;
        }

        if (!WCGameServer.Instance.IsTimeStateOk)
        {
            GetComponentInParent<MenuManager>().ShowOfflinePopup();
            return;
        }

        if(!CanCollect())
        {
            return;
        }

        TimeCollectedStarted = MyNow;
        // Owning the upgrade item skips the ad and grants at once. It also makes OnCollectComplete
        // and Update use the uncommon tier.
        if (HasDailyBreakBoxUpgrade())
        {
            Debug.Log("skip showing an ad and gave reward because upgrade!");
            OnCollectComplete(true);
        }
        else
        {
            Debug.Log("AAAAAAAAAAA SHOW AD 1");
            this.GetComponentInParent<MenuManager>().BreakBoxShowAdPopup((()=> {
                Debug.Log("AAAAAAAAAAA SHOW AD 2");
                // The ad is started from the popup's callback and only if the placement is ready.
                // Otherwise nothing is granted and the box stays collectable.
                if (AdSupport.isAdReady("daily_break_box"))
                {
                    Debug.Log("AAAAAAAAAAA SHOW AD 3");
                    // The handlers are added just before the ad and removed in both dismiss and
                    // fail, so one ad does not leave them attached for the next tap.
                    AdSupport.onAdDidShow += AdSupport_AdDidShow;
                    AdSupport.onAdDidDismiss += AdSupport_onAdDidDismiss;
                    AdSupport.onAdDidFail += AdSupport_onAdDidFail;
                    AdSupport.showPlacement("daily_break_box", string.Empty, false, true);
                }
            }));
        }
    }

    private void AdSupport_AdDidShow(string placement, string network, string eventName)
    {
        Debug.Log("AAAAAAAAAAA SHOW AD 4");
        // Sound is muted while the ad plays and turned back on in both dismiss and fail.
        AudioManager.Instance.AudioOn = false;
    }

    private void AdSupport_onAdDidDismiss(string placement, string network, string eventName)
    {
        Debug.Log("AAAAAAAAAAA SHOW AD 5");
        AdSupport.onAdDidShow -= AdSupport_AdDidShow;
        AdSupport.onAdDidDismiss -= AdSupport_onAdDidDismiss;
        AdSupport.onAdDidFail -= AdSupport_onAdDidFail;
        AudioManager.Instance.AudioOn = true;
        Newtonsoft.Json.Linq.JObject p = new Newtonsoft.Json.Linq.JObject();
        using (var writer = new Newtonsoft.Json.Linq.JTokenWriter(p))
        {
            writer.WritePropertyName("placement_name");
            writer.WriteValue(placement);
            writer.WritePropertyName("network_name");
            writer.WriteValue(network);
        }
        GameMetrics.Instance.LogEvent("ad_dismiss", p);
        // Closing the ad counts as a finished view and grants the box.
        OnCollectComplete(true);
    }

    private void AdSupport_onAdDidFail(string placement, string network, string eventName)
    {
        Debug.Log("AAAAAAAAAAA SHOW AD 6");
        Newtonsoft.Json.Linq.JObject p = new Newtonsoft.Json.Linq.JObject();
        using (var writer = new Newtonsoft.Json.Linq.JTokenWriter(p))
        {
            writer.WritePropertyName("placement_name");
            writer.WriteValue(placement);
            writer.WritePropertyName("network_name");
            writer.WriteValue(network);
        }
        GameMetrics.Instance.LogEvent("ad_fail", p);
        AdSupport.onAdDidShow -= AdSupport_AdDidShow;
        AdSupport.onAdDidDismiss -= AdSupport_onAdDidDismiss;
        AdSupport.onAdDidFail -= AdSupport_onAdDidFail;
        AudioManager.Instance.AudioOn = true;
        // Passing false grants nothing, so the player may tap again the same day.
        OnCollectComplete(false);
    }

    bool HasDailyBreakBoxUpgrade()
    {
        return PlayerInventory.Instance.HasItem(DailyBreakBoxUpgrade);
    }

    public void OnCollectComplete(bool success)
    {
        // CanCollect is checked again because the day could already be claimed when a completion
        // arrives. A second completion on the same day grants nothing.
        if (success && CanCollect())
        {
            ShowGotBreakBoxAnimation();
            // Writing the date here makes CanCollect false for the rest of the day. That hides
            // Collect Now and stops the shake on the next Update.
            breakBoxData.StateTimeLastCollected = TimeCollectedStarted;
            var breakBoxType = HasDailyBreakBoxUpgrade() ? BreakBoxCurrency.RarityTier.Rarity.UNCOMMON : BreakBoxCurrency.RarityTier.Rarity.COMMON;
            Debug.Log("COLLECTED!! breakboxType="+breakBoxType);
            BreakBoxCurrency.AddAmount(1, breakBoxType);
        }
    }

    bool IsLockedOut
    {
        get
        {
            return BreakBoxLockOutChecker.IsLockedOut();
        }
    }

    void Update()
    {
        // Runs every frame. Lock-out greys the button, disables it and hides the counter before
        // any timer logic runs.
        if (IsLockedOut)
        {
            LockOutGO.SetActive(true);
            UnLockOutGO.SetActive(false);
            NumberCounterGO.SetActive(false);
            ButtonPlayBreakBox.enabled = false;
            ImagePlayBreakBox.material = GreyScaleMat;
        }
        else
        {
            NumberCounterGO.SetActive(true);
            ButtonPlayBreakBox.enabled = true;
            LockOutGO.SetActive(false);
            UnLockOutGO.SetActive(true);
            ImagePlayBreakBox.material = null;
            // The icon shown follows the upgrade. ImageBreakBoxIconCurrent records which icon the
            // shake tween is created on.
            if (!HasDailyBreakBoxUpgrade())
            {
                ImageBreakBoxIconCurrent = ImageBreakBoxIcon;
                ImageBreakBoxIcon.SetActive(true);
                ImageBreakBoxIconUncommon.SetActive(false);
            }
            else
            {
                ImageBreakBoxIconCurrent = ImageBreakBoxIconUncommon;
                ImageBreakBoxIcon.SetActive(false);
                ImageBreakBoxIconUncommon.SetActive(true);
            }
            //timer logic
            if (WCGameServer.Instance.IsTimeStateOk)
            {
                bool canCollect = CanCollect();
                LabelCollectNow.gameObject.SetActive(canCollect);
                float percentageToWait = PercentageToWait();
                percentageToWait = 0f;
                if (canCollect)
                {
                    percentageToWait = 1f;
                }
                RefillBar.gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, percentageToWait * refillBarInitialSize);
                LabelTimer.gameObject.SetActive(!canCollect);
                LabelFreeBreakBox.SetActive(!canCollect);
                if (canCollect)
                {
                    if (shakerTweener == null)
                    {
                        // Duration 0.6s, strength 4, vibrato 10, randomness 90. SetLoops(-1)
                        // repeats it until Kill.
                        shakerTweener = ImageBreakBoxIconCurrent.transform.DOShakePosition(.6f, 4, 10, 90, false, true).SetLoops(-1);
                    }
                }
                else
                {
                    if (shakerTweener != null)
                    {
                        shakerTweener.Kill();
                        shakerTweener = null;
                    }
                    // Countdown to the next server midnight. At 18:30:15 it shows 05:29:45.
                    TimeSpan timeSpanTil = new TimeSpan(24, 0, 0) - MyNow.TimeOfDay; //not negative
                    LabelTimer.text = timeSpanTil.Hours.ToString("00") + ":" + timeSpanTil.Minutes.ToString("00") + ":" + timeSpanTil.Seconds.ToString("00");
                }
            }
            else
            {
                LabelCollectNow.gameObject.SetActive(false);
                LabelTimer.gameObject.SetActive(true);
                // Without a trusted server time no countdown is shown, because the day cannot be
                // judged.
                LabelTimer.text = "-- : -- : --";
            }
        }

    }
}
