using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SecPlayerPrefs;
using TMPro;
using UnityEngine.SceneManagement;

public class Bootup : MonoBehaviour
{
    public static bool IsBooting = false;

    [UniqueIDRefFilter(typeof(Scene))]
    public UniqueIDRef globalScene;

    public UniqueIDRef titleScreenRef;
    public Transform canvas;
    public GameObject LoadingText;

    /// <summary>
    /// Returns true only when no request still reports keepWaiting, so an empty list counts as
    /// done. It stops at the first pending request.
    /// </summary>
    private bool isAllDone(List<DataManager.LoadAssetBundleResponse> bundlesLoading)
    {
        bool retVal = true;
        bool isDownloading = false;

        // Check all outstanding requests
        for (int index = 0; index < bundlesLoading.Count; ++index)
        {
            // Is the bundle currently downloading, or did it complete before we even asked if it was?
            if (bundlesLoading[index].isDownloading)
            {
                isDownloading = true;
            }

            // If the request is still in progress, we have to wait awhile longer.
            if (bundlesLoading[index].keepWaiting)
            {
                retVal = false;
                break;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Silent login runs only when no login data is stored locally. Server state is restored only
    /// after a successful login to an existing account. Error and cancel leave it unrestored, and
    /// the wait ends only through OnFinished.
    /// </summary>
    System.Collections.IEnumerator DoBootupLoadProfile()
    {
        bool waitingForFinish = true;
        bool needToLoadFromServer = false;

        bool hasPreviousLocalPlayerData = !(string.IsNullOrEmpty(SecurePlayerPrefs.GetString("playerLoginData", string.Empty)));

        AuthClientPlugin.OnLoginSuccessDelegate successFunc = (loginData) =>
        {
            if (!loginData.isNewAccount)
            {
                needToLoadFromServer = true;
            }
        };

        AuthClientPlugin.OnLoginErrorDelegate failFunc = (errorCode, errorMessage) =>
        {
        };
        AuthClientPlugin.OnLoginCancelledDelegate cancelFunc = () =>
        {
        };
        AuthClientPlugin.OnFinishedDelegate finishFunc = () =>
        {
            waitingForFinish = false;
        };
        if (!hasPreviousLocalPlayerData)
        {
            AuthClientPlugin.Instance.OnLoginSuccess += successFunc;
            AuthClientPlugin.Instance.OnLoginError += failFunc;
            AuthClientPlugin.Instance.OnLoginCancelled += cancelFunc;
            AuthClientPlugin.Instance.OnFinished += finishFunc;
            AuthClientPlugin.Instance.SilentLogin();
            while (waitingForFinish)
            {
                yield return null; // Wait for the login response
            }
            // The handlers are removed so a later login through the shared plugin does not call
            // back into this finished coroutine.
            AuthClientPlugin.Instance.OnLoginSuccess -= successFunc;
            AuthClientPlugin.Instance.OnLoginError -= failFunc;
            AuthClientPlugin.Instance.OnLoginCancelled -= cancelFunc;
            AuthClientPlugin.Instance.OnFinished -= finishFunc;

            if (needToLoadFromServer)
            {
                yield return StartCoroutine(WCGameServer.Instance.DoRestorePlayerState(false));
            }
        }
    }

    System.Collections.IEnumerator Start()
    {
        Application.targetFrameRate = 30;
        Input.simulateMouseWithTouches = true;
        // Set a normal scale in case we got quit while paused
        Time.timeScale = 1.0f;
        // Prevent the game server from starting up, we need controll over server initialization
        WCGameServer.AutoBeginServer = false;

        // Stays true until the whole sequence below has run, including login and server start.
        IsBooting = true;
        List<DataManager.LoadAssetBundleResponse> bundlesLoading = new List<DataManager.LoadAssetBundleResponse>();

        // Pulses alpha between full and 0.25 forever, one second each way, until the text is
        // hidden after the first bundle batch.
        LoadingText.GetComponent<TextMeshProUGUI>().DOFade(0.25f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuart);

        // Clear static data that could become stale if we're booting from live edit
        DestructibleStructure.DestructibleTowerMeshGen2.ReleaseAllStaticData();

        // Disable loading of the previously used menu since it requires non zero information we might not have
        MenuManager.loadLastMenuOnStart = false;

        {
            JObject eventData = new JObject();
            JTokenWriter writer = new JTokenWriter(eventData);
            writer.WritePropertyName("step");
            writer.WriteValue("launch_game");
            GameMetrics.Instance.LogEvent("funnel_to_gameplay", eventData);
        }

        bool enableBootupDLCCheck = true;
        if (enableBootupDLCCheck)
        {
            // Runs before any bundle is loaded, so an applied update comes before every load
            // below.
            yield return StartCoroutine(DLCChecker.DoCheckForDLC(this));
            if (DLCChecker.LastResultHasUpdate())
            {
                DLCChecker.ApplyUpdate();
            }
        }

        UnityServiceLiveTuneManager.Instance.StartExperiment("Bootup");
        float starttimer = Time.realtimeSinceStartup;
        // Waits until the experiment is ready and at least two seconds have passed. Ready at 0.5 s
        // still waits until 2 s, and ready at 3 s waits 3 s.
        while (!UnityServiceLiveTuneManager.Instance.IsReady || (Time.realtimeSinceStartup - starttimer) < 2f)
        {
            yield return null;
        }
        UnityServiceLiveTuneManager.Instance.ApplySettings();

        yield return StartCoroutine(DataManager.Instance.DownloadBootBundle());

        // This batch holds what the title screen needs, since the title screen is instantiated
        // from the title bundle once the batch finishes.
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("menucommon"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("fonts2"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("title"));
        while (!isAllDone(bundlesLoading))
        {
            yield return null;
        }
        // Cleared so the next wait checks only the new batch.
        bundlesLoading.Clear();

        LoadingText.SetActive(false);

        {
            JObject eventData = new JObject();
            JTokenWriter writer = new JTokenWriter(eventData);
            writer.WritePropertyName("step");
            writer.WriteValue("loading_screen_2");
            GameMetrics.Instance.LogEvent("funnel_to_gameplay", eventData);
        }

        // Warmup the shaders since it usually stalls here
        Shader.WarmupAllShaders();

        TitleScreen titleScreen = (Instantiate(DataManager.Instance.LoadObjectSYNC(this.titleScreenRef), this.canvas, false) as GameObject).GetComponent<TitleScreen>();
        Animator animator = titleScreen.GetComponent<Animator>();
        // Frozen so ShowLogos can drive the Title clip frame by frame through Play.
        animator.speed = 0;
        titleScreen.ShowLogos();

        // The second batch loads while the logos animate.
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("localization"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("music"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("sfx"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("effects"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("character"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("structures"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("unassigned"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("levelcommon"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("global"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("menus"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("menus_scene"));
        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("levelcommonscenes"));
        while (!isAllDone(bundlesLoading))
        {
            yield return null;
        }
        bundlesLoading.Clear();

        bundlesLoading.Add(DataManager.Instance.LoadBundleEx("inventory", true));
      
        while (!isAllDone(bundlesLoading))
        {
            yield return null;
        }
        bundlesLoading.Clear();

        // Try to get rid of any leftover native memory from loading bundles
        // https://forum.unity.com/threads/resources-unloadunusedassets-causes-memory-usage-to-increase-drastically-on-ios.395678/
        // https://forum.unity.com/threads/large-chunk-of-memory-is-suddenly-leaking-when-using-some-assetbundles.602228/
        // It's a better practice to load all asset bundles at once, we won't be using a cascading load to load all scenes.
        System.GC.Collect();
        Resources.UnloadUnusedAssets();

        // Load and run the intro
        yield return StartCoroutine(DataManager.Instance.LoadBundle("intro"));

        yield return StartCoroutine(DataManager.Instance.LoadScene(this.globalScene, true));

        // Profile restore and the chapter checks below read the inventory, so they wait for it.
        while (!PlayerInventory.Instance.IsReadyToUse)
        {
            yield return null;
        }

        // Check with the cache to see if it's corrupt. If so, clear it, and refetch the mediation data
        AdDataRequester.requestMediationData(true);

        AudioManager.Instance.LoadSettings();

        WCNotifications.Init();

        UnityServiceLiveTuneManager.Instance.EndExperiment();

        yield return null;

        // The server starts only after the profile restore, because AutoBeginServer was turned off
        // above.
        yield return StartCoroutine(DoBootupLoadProfile());

        // Run the game server
        WCGameServer.Instance.BeginServer();

        // Finish the first tutorial level if necessary
        ChapterList.CheckLevels();

        // Purchasing starts only when a handler exists in the loaded scenes.
        UnityIAP.UnityIAPHandler iapHandler = UnityEngine.Object.FindObjectOfType<UnityIAP.UnityIAPHandler>();
        if (iapHandler)
        {
            iapHandler.InitializePurchasing();
        }

        // Indicate the first booting period is done
        IsBooting = false;

        // Start the rest of the title screen coroutines
        titleScreen.Ready();
        
        BreakBoxCurrency.ResetCurrencyRefs();
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        // Unload the bundle that contains these script references
        DataManager.Instance.UnloadBundle("title");
    }
}
