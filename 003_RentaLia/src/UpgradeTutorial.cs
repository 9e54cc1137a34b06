/*
 * Runs a three-step tutorial on the crew upgrade menu through a static instance: highlight the
 * power stat, then the upgrade button, then show a popup leading back to a level. Init registers
 * the instance, and from then on Active lets StatsPanel grant upgrades without payment. StatsPanel
 * drives the later steps through the static hooks PowerStatSelected and UpgradedPower. The state
 * only moves forward, and each step acts only in its own state.
 */
using System.Collections;
using UnityEngine;

public class UpgradeTutorial : MonoBehaviour
{
    enum TutorialState
    {
        HIGHLIGHT_POWER,
        HIGHLIGHT_BUY,
        BACK_TO_LEVEL_POPUP,
        COUNT
    }

    private static UpgradeTutorial instance;

    public LoonyToons loonyToons;
    CrewUpgrade crewUpgradeMenu;

    [UniqueIDRefFilter(typeof(LevelDataObject))]
    public UniqueIDRef levelDataRef;

    public GameObject upgradeBrakerPopup;
    public GameObject returnToLevelPopup;
    public UniqueIDRef bundleStartTimerRef;

    TutorialState tutorialState;

    /// <summary>
    /// Setting the static instance makes Active() return true for every caller from this point on.
    /// </summary>
    public void Init(CrewUpgrade menu)
    {
        instance = this;

        crewUpgradeMenu = menu;
        tutorialState = TutorialState.HIGHLIGHT_POWER;

        MenuStateMachine msm = crewUpgradeMenu.menuStateMachine;
        msm.onMenuIn += onMenuIn;

        GameMetrics.Instance.LogEvent("UpgradeTutorial", new Newtonsoft.Json.Linq.JObject());
    }

    void onMenuIn()
    {
        MenuStateMachine msm = crewUpgradeMenu.menuStateMachine;
        // Unsubscribing here makes the first step start only once per Init.
        msm.onMenuIn -= onMenuIn;

        StartCoroutine(UpgradeBraker());
    }

    IEnumerator UpgradeBraker()
    {
        if (tutorialState == TutorialState.HIGHLIGHT_POWER)
        {
            yield return null;
            Transform highlightTransform = crewUpgradeMenu.transform.Find("Crew Member Panel/Stats/Stats/Power/Button");
            loonyToons.SetHighlight(highlightTransform, 0.5f);
            // The wait matches the 0.5 highlight duration, and only then is the popup placed on
            // the button.
            yield return new WaitForSeconds(0.5f);

            upgradeBrakerPopup.transform.position = highlightTransform.position;
            upgradeBrakerPopup.SetActive(true);
            tutorialState = TutorialState.HIGHLIGHT_BUY;
        }
    }

    public static bool Active(bool allowCheatOverride = true)
    {
        return instance != null;
    }

    /// <summary>
    /// Returns true while the tutorial runs or once the given throwable has at least one power
    /// upgrade.
    /// </summary>
    public static bool userPassedTutorial(UniqueIDRef tutorialPlayerThrowable)
    {
        PlayerThrowable pt = PlayerThrowable.GetThrowable(tutorialPlayerThrowable);
        return Active() || pt.powerUpgrades > 0;
    }

    /// <summary>
    /// StatsPanel calls this on every highlight change, whichever stat it is, so only the current
    /// state decides whether the tutorial advances.
    /// </summary>
    public static void PowerStatSelected()
    {
        if (instance != null && instance.tutorialState == TutorialState.HIGHLIGHT_BUY)
        {
            Transform highlightTransform = instance.crewUpgradeMenu.transform.Find("Crew Member Panel/Description/Upgrade");
            instance.loonyToons.SetHighlight(highlightTransform, 0.5f);

            instance.upgradeBrakerPopup.GetComponent<Animator>().SetTrigger("Out");
            instance.tutorialState = TutorialState.BACK_TO_LEVEL_POPUP;
        }
    }

    public static void UpgradedPower()
    {
        if (instance != null)
        {
            instance.StartCoroutine(instance.BackToLevel());
        }
    }

    /// <summary>
    /// Acts only after the buy step: it clears the highlight, shows the return popup and starts the
    /// bundle's timer.
    /// </summary>
    IEnumerator BackToLevel()
    {
        if (tutorialState == TutorialState.BACK_TO_LEVEL_POPUP)
        {
            instance.loonyToons.SetHighlight(null, 0.5f);
            yield return new WaitForSeconds(0.5f);

            instance.returnToLevelPopup.SetActive(true);

            Bundle b = DataManager.Instance.LoadObjectSYNC<Bundle>(bundleStartTimerRef);
            b.StartTimer();
        }
    }

    /// <summary>
    /// Loads the level configured on the registered instance.
    /// </summary>
    public void ReturnPopupDismiss()
    {
        SceneLoader.Instance.LoadLevel(
            DataManager.Instance.LoadObjectSYNC<LevelDataObject>(instance.levelDataRef));
    }
}
