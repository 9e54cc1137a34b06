/*
 * Drives a menu panel for the big break box each frame, switching it between locked-out, completed
 * and active states based on the lockout checker, BigBreakBoxData and the server's time state.
 * Start records the starting widths of the health and refill bars, and Update then scales those
 * bars by progress and readiness, so Start must run before the first Update. The play and collect
 * buttons both go through UIOnPlayBigBreakBox. It first collects a ready daily batch, then either
 * starts the level through MenuManager or shows a popup. Countdown labels read their spans from
 * BigBreakBoxData and show dashes or hide while the server time state is not OK.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class BigBreakBoxTimer : MonoBehaviour
{

	public GameObject LabelFreeBreakBox;
	public GameObject LabelNewBreakBox;
	public TMPro.TextMeshProUGUI LabelTimer;
	public TMPro.TextMeshProUGUI LabelAltdaysLeft;
	public TMPro.TextMeshProUGUI LabelCollectNow;
	public GameObject ImageBreakBoxIcon;
	public GameObject LockOutGO;
	public GameObject UnLockOutGO;
	public UnityEngine.UI.Button ButtonPlayBreakBox;
	public UnityEngine.UI.Image ImagePlayBreakBox;
	public Material GreyScaleMat;
	public GameObject NumberCounterGO;
	public UnityEngine.UI.Image RefillBar;
	/// <summary>
	/// Starting width of the refill bar; Update later sets the bar to either this width or zero.
	/// </summary>
	int refillBarInitialSize;
    public UnityEngine.UI.Image ImageBigBreakBoxHealth;
    /// <summary>
    /// Starting width of the health bar, treated as the full-progress length that progress is
    /// scaled against.
    /// </summary>
    int ImageBigBreakBoxHealthInitialSize;

    DateTime TimeCollectedStarted;
    DateTime StateTimeLastCollected;

   public TMPro.TextMeshProUGUI LabelDaysLeft;

    public UniqueIDRef BigBreakBoxDataRef;
    BigBreakBoxData breakBoxData;

    public GameObject StarterPackInventoryItem;
    Tweener shakerTweener;
   
    // Use this for initialization
    void Start()
    {

        StateTimeLastCollected = new DateTime( 1990, 1, 1) ;
        // Unity calls Start before the first Update, so these widths are read before Update
        // resizes the bars; reading them later would capture an already scaled width.
        refillBarInitialSize = (int)RefillBar.GetComponent<RectTransform>().sizeDelta.x;
        ImageBigBreakBoxHealthInitialSize = (int)ImageBigBreakBoxHealth.GetComponent<RectTransform>().sizeDelta.x;

        // Resolves the inventory entry for the referenced id to its BigBreakBoxData component,
        // which every other method here reads.
        breakBoxData =  PlayerInventory.Instance.FindItem(BigBreakBoxDataRef).ItemType.GetComponent<BigBreakBoxData>();

    }


    DateTime MyNow {
        get {
            return DateTime.Now;
        }
    }

    float PercentageToWait()
    {
        // Clamps CurrentProgress into 0..1 so the health bar stays within its starting width; for
        // example, 1.3 gives 1 and -0.2 gives 0.
        float percentage = breakBoxData.CurrentProgress; 

        if (percentage < 0f) percentage = 0f;
        else if (percentage > 1f) percentage = 1f;

        return percentage;
    }

    
    bool CanCollect() {
        // The wait is clamped at zero once the batch is ready.
        return breakBoxData.TimeToNewDailyCharactersReady.Ticks == 0;
    }
        

    public void UIOnPlayBigBreakBox()
    {


        // Checks run in order: lockout, then server time state, then completion. Only the time
        // check gives the player feedback, through the offline popup.
        if (IsLockedOut)
            return;

        if (!WCGameServer.Instance.IsTimeStateOk)
        {
            GetComponentInParent<MenuManager>().ShowOfflinePopup();

            return;
        }


        if (breakBoxData.IsCompleted)
            return;


        // Collecting happens before the shot check so that a batch that has just become ready is
        // counted in TotalAvailableCharacters on this same tap.
        if (CanCollect())
        {
            TimeCollectedStarted = MyNow;
            OnCollectComplete(true);
        }

        //Shots available
        if (breakBoxData.TotalAvailableCharacters > 0)
        {

            breakBoxData.OnPlayBigBreakBoxLevel();

            GetComponentInParent<MenuManager>().AttemptToGoToBigBreakBoxLevel();
        }
        else
        {
            GetComponentInParent<MenuManager>().ShowGetMoreBigBreakBoxShotsPopup();
        }

    }


    public void UIOnCollect()
    {
        // The collect button takes the same path as play, so collecting also tries to start the
        // level.
        UIOnPlayBigBreakBox();
    }

    public void OnCollectComplete(bool success)
    {

        if (success)
        {
            Debug.Log("COLLECTED!!");
            // Only a successful collect grants the new daily characters.
            breakBoxData.GainNewDailyCharacters(false);
        }
    }


    bool IsLockedOut
    {
        get
        {
            return BreakBoxLockOutChecker.IsLockedOut();
        }
    }

    string DaysLeftText()
    {
        TimeSpan ts = breakBoxData.TimeLeft;
        // From two days up it shows whole days with a localized suffix; below that it drops to
        // hh:mm:ss with the hours in total, so one day and 3 hours shows as 27:00:00.
        if (ts.Days > 1)
        {
            return ts.Days + " " + I2.Loc.LocalizationManager.GetTermTranslation("BREAKBOX_DAYSLEFT");
        }
        else
        {
         
            // A span of exactly one day lands here as well, because Days must be above 1 for the
            // day format.
            return ((int)ts.TotalHours).ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
        }
    }
  
  

   
    void Update()
    {
        // Each frame starts from a default label layout that the branches below override, so
        // switching state needs no cleanup of the previous state.
        LabelNewBreakBox.SetActive(false);
        LabelAltdaysLeft.gameObject.SetActive(false);

        LabelDaysLeft.transform.parent.gameObject.SetActive(true);
        ImageBigBreakBoxHealth.transform.parent.parent.gameObject.SetActive(false);

        // Lockout overrides every other state: the panel background is hidden, the button is
        // disabled and greyed, and no timers are shown.
        if (IsLockedOut)
        {
            GetComponent<UnityEngine.UI.Image>().enabled = false;
            LockOutGO.SetActive(true);
            UnLockOutGO.SetActive(false);
            if (NumberCounterGO)
                NumberCounterGO.SetActive(false);

            ButtonPlayBreakBox.enabled = false;
            ImagePlayBreakBox.material = GreyScaleMat;

            LabelDaysLeft.transform.parent.gameObject.SetActive(false);

            return;
        }


        GetComponent<UnityEngine.UI.Image>().enabled = true;

        // A completed box shows the new box label and the days left in the alternate label, with
        // the play button greyed and disabled.
        if (breakBoxData.IsCompleted)
        {
            ButtonPlayBreakBox.enabled = false;
            LockOutGO.SetActive(false);
            UnLockOutGO.SetActive(true);
            ImagePlayBreakBox.material = GreyScaleMat;

            LabelDaysLeft.transform.parent.gameObject.SetActive(false);
            LabelCollectNow.gameObject.SetActive(false);
            LabelNewBreakBox.SetActive(true);
            LabelFreeBreakBox.SetActive(false);
            LabelTimer.gameObject.SetActive(false);
            LabelAltdaysLeft.gameObject.SetActive(true);

            LabelAltdaysLeft.text = DaysLeftText();
            return;
        }


        // In safe state
        ImageBigBreakBoxHealth.transform.parent.parent.gameObject.SetActive(true);
        RefillBar.transform.parent.parent.parent.GetComponent<UnityEngine.UI.Image>().enabled = true;

        if (NumberCounterGO)
            NumberCounterGO.SetActive(true);

        ButtonPlayBreakBox.enabled = true;
        LockOutGO.SetActive(false);
        UnLockOutGO.SetActive(true);
        // Clearing the material removes the greyscale look set by the locked or completed
        // branches.
        ImagePlayBreakBox.material = null;

        
        var percentage = PercentageToWait();

        // For example, with a starting width of 200 and a progress of 0.25, the health bar becomes
        // 50 wide.
        ImageBigBreakBoxHealth.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, percentage * ImageBigBreakBoxHealthInitialSize);

        if (WCGameServer.Instance.IsTimeStateOk)
        {
            bool canCollect = CanCollect();

            LabelCollectNow.gameObject.SetActive(canCollect);

            float scaleFactor = 0f;
            if (canCollect )
            {
                scaleFactor = 1f;

            }
            // The refill bar is all or nothing: full width when the batch is ready, zero
            // otherwise.
            RefillBar.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scaleFactor * refillBarInitialSize);

            LabelTimer.gameObject.SetActive(!canCollect);
            LabelFreeBreakBox.SetActive(!canCollect);
            if (!canCollect)
            {
                TimeSpan rt = breakBoxData.TimeToNewDailyCharactersReady;
                // Formats the wait as hh:mm:ss from the span's Hours, Minutes and Seconds
                // components.
                LabelTimer.text = rt.Hours.ToString("00") + ":" + rt.Minutes.ToString("00") + ":" + rt.Seconds.ToString("00");
            }

            LabelDaysLeft.gameObject.SetActive(true);
            LabelDaysLeft.text = DaysLeftText();

        }
		else {
            //status then is offline
			LabelCollectNow.gameObject.SetActive(false);
			// Dashes replace the countdown and the days-left label is hidden while the server time
			// state is not OK.
			LabelTimer.gameObject.SetActive(true);
			LabelTimer.text = "-- : -- : --";
            LabelDaysLeft.gameObject.SetActive(false);
		}

    }

}
