/*
 * Runs the main menu scene. Start holds the scene loader, then opens the remembered previous menu
 * or startingMenu with menuParameters. It freezes the menu animator and resets those static start
 * settings so they apply to one load only. When loading completes it plays the menu music and may
 * show an interstitial ad; PostAd resumes the animator after the ad closes or fails, or at once if
 * no ad is shown. Most public methods are UI entry points that build the shared popup from
 * popupRef, fill it through InitPrefab with a content ref, and show it with Options.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;
using UnityIAP;
using ads;
using TMPro;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    public MenuStateMachine menuStateMachine;
    public LeftTabs leftTabs;
    public AudioClip menuMusic;

    /// <summary>
    /// Set by other code before this scene starts. Start hands it to the first menu and then clears
    /// it, so each value is used for one load.
    /// </summary>
    public static object[] menuParameters;
    /// <summary>
    /// When true, Start tries to reopen the menu MenuStateMachine remembered. The flag is cleared
    /// only if such a menu existed; otherwise it stays true.
    /// </summary>
    public static bool loadLastMenuOnStart = false;

    private const string DEFAULT_MENU = "Chapter Select";
    /// <summary>
    /// Menu opened by Start when no previous menu is restored. Start puts it back to DEFAULT_MENU
    /// afterwards.
    /// </summary>
    public static string startingMenu = DEFAULT_MENU;

    public SquishButton purchaseCoinsHudButton;
    public SquishButton purchaseDiamondsHudButton;

    public UniqueIDRef optionsMenuRef;
    public UniqueIDRef popupRef;
    public UniqueIDRef refillEnergyRef;
    public UniqueIDRef notEnoughRef;
    public UniqueIDRef OfflinePopupRef;
    public UniqueIDRef BigBreakBoxGetMoreShotsPopupRef;
    public UniqueIDRef BreakBoxShowAdPopupRef;
    public UniqueIDRef BreakBoxIntroPopupRef;
    public UniqueIDRef DLCUpdatePopupRef;
    public UniqueIDRef goToDiamondsRef;
    public UniqueIDRef purchaseFailedRef;
    public UniqueIDRef quitGameRef;

    // NEW UI

    public UniqueIDRef breakBoxChapterRef;
    /// <summary>
    /// Loaded once in Start. AttemptToGoToBreakBoxLevel uses it to pick a scene and as the current
    /// chapter.
    /// </summary>
    private BreakBoxChapter breakBoxChapter;

    public UniqueIDRef bigBreakBoxChapterRef;
    private BreakBoxChapter bigBreakBoxChapter;


    // new params

    [UniqueIDRefFilter(typeof(PlayerThrowable))]
    public UniqueIDRef tutorialPlayerThrowable;

    void Start()
    {
        // Puts time back to normal speed, whatever value earlier scenes left.
        Time.timeScale = 1;

        // MenuStateMachine.LoadedPrefab releases this same "Menu In" hold once the first menu is
        // instantiated, so the loader waits for a menu to exist.
        SceneLoader.Instance.HoldLoad(true, "Menu In");
        // Subscribed before the first ChangeMenu so the first finished transition already syncs
        // the left tabs.
        menuStateMachine.onMenuIn += OnMenuIn;
        // ChangeToPreviousMenu runs only when the flag is set, because of short-circuit
        // evaluation.
        if (loadLastMenuOnStart && menuStateMachine.ChangeToPreviousMenu())
        {
            loadLastMenuOnStart = false;
        }
        else
        {
            menuStateMachine.ChangeMenu(startingMenu, false, null, menuParameters);
        }

        // Freezes the menu transition animation until PostAd sets the speed back to 1 after the ad
        // step.
        menuStateMachine.GetComponent<Animator>().speed = 0;

        startingMenu = DEFAULT_MENU;
        menuParameters = null;

        breakBoxChapter = DataManager.Instance.LoadObjectSYNC<BreakBoxChapter>(breakBoxChapterRef);
        bigBreakBoxChapter = DataManager.Instance.LoadObjectSYNC<BreakBoxChapter>(bigBreakBoxChapterRef);
        
        // OnLoadingComplete runs once the scene loader reports completion.
        SceneLoader.Instance.OnLoadComplete(OnLoadingComplete);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Unity appends "(Clone)" to instantiated names, so this matches an options instance
            // under this transform only if its prefab is named Options.
            if (transform.Find("Options(Clone)"))
            {
                transform.Find("Options(Clone)").GetComponent<OptionsMenu>().Close();
            }
            else
            {
                // LoadedPrefab strips "(Clone)" from menu names, so this compares against the
                // prefab name. From a level select Escape returns to Chapter Select; from any
                // other menu it asks to quit.
                if (menuStateMachine.currentMenu.name.Contains("Level Select"))
                {
                    menuStateMachine.ChangeMenu(DEFAULT_MENU);
                }
                else
                {
                    QuitGame();
                }
            }
        }

        // Re-checked every frame, so the currency HUD buttons unlock as soon as the tutorial is
        // passed.
        var tutorialPassed = UpgradeTutorial.userPassedTutorial(tutorialPlayerThrowable);
        purchaseCoinsHudButton.enabled = tutorialPassed;
        purchaseDiamondsHudButton.enabled = tutorialPassed;
    }

    void OnLoadingComplete()
    {
        AudioManager.Instance.PlayMusic(menuMusic, 0);

        var tutorialPassed = UpgradeTutorial.userPassedTutorial(tutorialPlayerThrowable);

        // Ad priority: "menu_interstitial" needs to be both ready and loaded; "news_on_launch" is
        // tried next and needs only to be ready. Before the tutorial is passed no ad is shown.
        if (tutorialPassed && AdSupport.isAdReady("menu_interstitial") && AdSupport.isPlacementLoaded("menu_interstitial"))
        {
            // PostAd is hooked to both dismissal and failure so the animator resumes either way.
            // PostAd unhooks itself, so it runs once per ad.
            AdSupport.onAdDidDismiss += PostAd;
            AdSupport.onAdDidFail += PostAd;
            AdSupport.showPlacement("menu_interstitial");
        }
        else if (tutorialPassed && AdSupport.isAdReady("news_on_launch"))
        {
            AdSupport.onAdDidDismiss += PostAd;
            AdSupport.onAdDidFail += PostAd;
            AdSupport.showPlacement("news_on_launch");
        }
        else
        {
            // No ad shown: resume at once. PostAd ignores its arguments.
            PostAd(string.Empty, string.Empty, string.Empty);
        }
    }

    void PostAd(string placement, string network, string eventName)
    {
        // Unsubscribing here keeps later ads elsewhere from calling back into this menu.
        AdSupport.onAdDidDismiss -= PostAd;
        AdSupport.onAdDidFail -= PostAd;

        menuStateMachine.GetComponent<Animator>().speed = 1;
    }

    /// <summary>
    /// Raised by MenuStateMachine.MenuTransitionDone after each menu change.
    /// </summary>
    void OnMenuIn()
    {
        leftTabs.SyncTabs();
    }

    /// <summary>
    /// Does nothing before the tutorial is passed. If the store is already open it jumps to the
    /// coin bundles; otherwise it opens "Store" with COINS as the menu parameter.
    /// </summary>
    public void CoinsBarClick()
    {
        var tutorialPassed = UpgradeTutorial.userPassedTutorial(tutorialPlayerThrowable);
        if (!tutorialPassed) { return; }

        // Exact type comparison: a subclass of StoreMenu would take the ChangeMenu path instead.
        if (menuStateMachine.currentMenu.GetType() == typeof(StoreMenu))
        {
            ((StoreMenu)menuStateMachine.currentMenu).GoToCurrency(StoreMenu.BundleType.COINS);
        }
        else
        {
            menuStateMachine.ChangeMenu("Store", false, null, StoreMenu.BundleType.COINS);
        }
    }

    /// <summary>
    /// Same flow as CoinsBarClick, for the diamond bundles.
    /// </summary>
    public void DiamondBarClick()
    {
        var tutorialPassed = UpgradeTutorial.userPassedTutorial(tutorialPlayerThrowable);
        if (!tutorialPassed) { return; }

        if (menuStateMachine.currentMenu.GetType() == typeof(StoreMenu))
        {
            ((StoreMenu)menuStateMachine.currentMenu).GoToCurrency(StoreMenu.BundleType.DIAMONDS);
        }
        else
        {
            menuStateMachine.ChangeMenu("Store", false, null, StoreMenu.BundleType.DIAMONDS);
        }
    }

    /// <summary>
    /// Shows the offline popup when the server time state is not OK. Otherwise it shows the refill
    /// popup only when energy is below max, so at full energy the click does nothing.
    /// </summary>
    public void EnergyBarClick()
    {
        if (!WCGameServer.Instance.IsTimeStateOk)
        {
            GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
            Popup popupData = popup.GetComponent<Popup>();
            OffLinePopup offLine = popupData.InitPrefab<OffLinePopup>(OfflinePopupRef);

            popupData.popupImage.SetSprite(offLine.popupImage);
            // The content's vertical offset is added to the image's current position, not
            // assigned.
            popupData.popupImage.transform.localPosition += new Vector3(0, offLine.popupImageOffsetY, 0);

            popupData.Options(true, true);
        }
        else if (Energy.GetEnergy() < Energy.GetMaxEnergy())
        {
            GameObject instance = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
            Popup popupData = instance.GetComponent<Popup>();
            RefillEnergy refill = popupData.InitPrefab<RefillEnergy>(refillEnergyRef);
            // Watching an ad in the refill popup grants energy through OnWatchAdGetEnergy.
            refill.onWatchAd += OnWatchAdGetEnergy;

            popupData.popupImage.SetSprite(refill.popupImage);

            popupData.Options(true, true);
        }
    }

    /// <summary>
    /// Same popup as the offline branch of EnergyBarClick. There is no PopupOK check, so it can
    /// open over another popup.
    /// </summary>
    public void ShowOfflinePopup()
    {
        GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
        Popup popupData = popup.GetComponent<Popup>();
        OffLinePopup offLine = popupData.InitPrefab<OffLinePopup>(OfflinePopupRef);

        popupData.popupImage.SetSprite(offLine.popupImage);
        popupData.popupImage.transform.localPosition += new Vector3(0, offLine.popupImageOffsetY, 0);

        popupData.Options(true, true);
    }

    /// <summary>
    /// Reuses the OffLinePopup content type, with the break box intro content ref.
    /// </summary>
    public void ShowBreakBoxIntroPopup()
    {
        GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
        Popup popupData = popup.GetComponent<Popup>();
        OffLinePopup offLine = popupData.InitPrefab<OffLinePopup>(BreakBoxIntroPopupRef);

        popupData.popupImage.SetSprite(offLine.popupImage);
        popupData.popupImage.transform.localPosition += new Vector3(0, offLine.popupImageOffsetY, 0);

        popupData.Options(true, true);
    }

    public void ShowGetMoreBigBreakBoxShotsPopup()
    {
        GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
        Popup popupData = popup.GetComponent<Popup>();
        BigBreakBoxGetMoreShotsPopup noShots = popupData.InitPrefab<BigBreakBoxGetMoreShotsPopup>(BigBreakBoxGetMoreShotsPopupRef);

        popupData.popupImage.SetSprite(noShots.popupImage);

        popupData.Options(true, true);
    }

    /// <summary>
    /// Hides every existing child of the popup's inner panel and instantiates the given prefab
    /// inside it. popupData.popup is then pointed at the new instance, so later popup calls act on
    /// it.
    /// </summary>
    public void ShowPrePurchasePopup(Bundle bundle, GameObject prepurchasePopUp)
    {
        GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
        Popup popupData = popup.GetComponent<Popup>();

        for (int i = 0; i < popupData.popup.transform.childCount; i++)
        {
            popupData.popup.transform.GetChild(i).gameObject.SetActive(false);
        }

        var override_popup = Instantiate(prepurchasePopUp, popupData.popup.transform, false);
        // Reassigned only after the loop and the Instantiate, both of which need the original
        // panel's transform.
        popupData.popup = override_popup;
        override_popup.transform.localPosition = Vector3.zero;
        override_popup.transform.rotation = Quaternion.identity;
        override_popup.transform.localScale = Vector3.one;

        // Passes the bundle to any OnPrePurchaseItem method on the new root. DontRequireReceiver
        // avoids an error when none exists.
        override_popup.SendMessage("OnPrePurchaseItem", bundle, SendMessageOptions.DontRequireReceiver);

        popupData.Options(true, true);
        // Unlike the other popups here, this one is opened explicitly after Options.
        popupData.OpenPopup();
    }

    public void ShowBreakBoxPurchasePopup(Bundle bundle, GameObject breakBoxInventoryPurchase)
    {
        ShowPrePurchasePopup(bundle, breakBoxInventoryPurchase);
    }

    public void DLCUpdateShow()
    {
        GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
        Popup popupData = popup.GetComponent<Popup>();
        DLCUpdatePopup noShots = popupData.InitPrefab<DLCUpdatePopup>(DLCUpdatePopupRef);

        popupData.popupImage.SetSprite(noShots.popupImage);

        popupData.Options(true, true);
    }

    /// <summary>
    /// Grants the last entry of the current chapter's suburbEnergyCost: with costs {5, 10, 15} the
    /// player gets 15. The array must not be empty.
    /// </summary>
    void OnWatchAdGetEnergy()
    {
        Chapter chapter = Chapter.CurrentChapter;
        int adEnergy = chapter.suburbEnergyCost[chapter.suburbEnergyCost.Length - 1];
        Energy.AdjustEnergy(adEnergy);
    }

    /// <summary>
    /// True only when no active Popup and no active OptionsMenu exist in the loaded scenes.
    /// ShowOptions, NotEnoughEnergy, GoToDiamondsPopup, PurchaseFailedPopup and QuitGame use it as
    /// a guard.
    /// </summary>
    public bool PopupOK()
    {
        return (FindObjectOfType<Popup>() == null && FindObjectOfType<OptionsMenu>() == null);
    }

    public void ShowOptions()
    {
        if (PopupOK())
        {
            Instantiate(DataManager.Instance.LoadObjectSYNC(optionsMenuRef, false), transform, false);
        }
    }

    public void OnConnectionErrorIconTouch()
    {
        ShowOfflinePopup();
    }

    public void NotEnoughEnergy()
    {
        if (PopupOK())
        {
            GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
            Popup popupData = popup.GetComponent<Popup>();
            RefillEnergy refillEnergy = popupData.InitPrefab<RefillEnergy>(notEnoughRef);

            popupData.popupImage.SetSprite(refillEnergy.popupImage);

            popupData.Options(true, true);
        }
    }

    public void GoToDiamondsPopup()
    {
        if (PopupOK())
        {
            GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
            Popup popupData = popup.GetComponent<Popup>();
            GoToDiamonds goToDiamonds = popupData.InitPrefab<GoToDiamonds>(goToDiamondsRef);

            popupData.Options(true, true);
        }
    }

    public void PurchaseFailedPopup()
    {
        if (PopupOK())
        {
            GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
            Popup popupData = popup.GetComponent<Popup>();
            PurchaseFailed purchaseFailed = popupData.InitPrefab<PurchaseFailed>(purchaseFailedRef);

            popupData.Options(true, true, true);
        }
    }

    public void QuitGame()
    {
        if (PopupOK())
        {
            GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
            Popup popupData = popup.GetComponent<Popup>();
            QuitGame quitGame = popupData.InitPrefab<QuitGame>(quitGameRef);

            popupData.Options(true, true, true);
        }
    }

    public void BreakBoxShowAdPopup(UnityEngine.Events.UnityAction onConfirm)
    {
        GameObject popup = (GameObject)Instantiate(DataManager.Instance.LoadObjectSYNC(popupRef, false), transform, false);
        Popup popupData = popup.GetComponent<Popup>();
        ShowAdPopup boxPopup = popupData.InitPrefab<ShowAdPopup>(BreakBoxShowAdPopupRef);

        // The caller's action is stored on the popup content, to be invoked by ShowAdPopup on
        // confirmation.
        boxPopup.onConfirm = onConfirm;
        popupData.popupImage.SetSprite(boxPopup.popupImage);

        popupData.Options(true, true);
    }

    /// <summary>
    /// Returns without loading when the player has no break boxes. Otherwise the scene ref is
    /// chosen from the box count, and the current chapter is set before LoadLevel starts.
    /// </summary>
    public void AttemptToGoToBreakBoxLevel()
    {
        var totalBoxes = BreakBoxCurrency.GetTotalBreakBoxes();
        if (totalBoxes == 0) { return; }

        var refLevel = breakBoxChapter.GetSceneRef(totalBoxes);
        var obj = DataManager.Instance.LoadObjectSYNC<LevelDataObject>(refLevel);

        Chapter.CurrentChapter = breakBoxChapter;
        SceneLoader.Instance.LoadLevel(obj);
    }

    /// <summary>
    /// Has no count check: the level comes straight from the player's BigBreakBoxData in the
    /// inventory.
    /// </summary>
    public void AttemptToGoToBigBreakBoxLevel()
    {
        var playerBigBreakBoxData = PlayerInventory.Instance.FindItemDataByType<BigBreakBoxData>();
        var levelObj = playerBigBreakBoxData.GetCurrentLevelObject();

        Chapter.CurrentChapter = bigBreakBoxChapter;
        SceneLoader.Instance.LoadLevel(levelObj);
    }
}
