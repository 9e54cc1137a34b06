/*
 * A debug and cheat panel whose public methods are UI callbacks. It stores toggle states as 0/1
 * ints in SecurePlayerPrefs, which the static IsDebugUI reads back without needing an instance. It
 * sets coins, diamonds and energy to typed totals by adjusting each by the difference from the
 * current value. It opens upgrade menus in "cheat" mode, skips or wins levels, shifts the global
 * timer, and forwards save, restore and server calls to WCGameServer. The only state kept between
 * calls is the press counter used by ClearSaveData.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SecPlayerPrefs;

public class DebugMenu : MonoBehaviour
{
    public GameObject crewUpgradesPrefab;
    public GameObject boxUpgradesPrefab;

    public Toggle infinitBalls;
    public Toggle infinitEnergy;
    public Toggle quickEnergy;
    public Toggle allLevels;
    public Toggle debugUI;
    public Toggle AntiWooble;
    public Toggle ServerFeature;
    public InputField coinsText;
    public InputField diamondsText;
    public InputField energyText;
    public InputField timeAddText;

    private bool forceFlag = false;

    private int clearSaveDataFlag = 0;

    void OnEnable()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Each toggle is written as 1 or 0 under its own key, then flushed with Save. The AntiWooble
    /// key is written only when that toggle is assigned, and nothing is written while forceFlag is
    /// true.
    /// </summary>
    public void SaveSettings()
    {
        if (!forceFlag)
        {
            SecurePlayerPrefs.SetInt("EndlessAllBalls", (infinitBalls.isOn) ? 1 : 0);
            SecurePlayerPrefs.SetInt("EndlessEnergy", (infinitEnergy.isOn) ? 1 : 0);
            SecurePlayerPrefs.SetInt("QuickEnergy", (quickEnergy.isOn) ? 1 : 0);
            SecurePlayerPrefs.SetInt("AllLevels", (allLevels.isOn) ? 1 : 0);
            SecurePlayerPrefs.SetInt("DebugUI", (debugUI.isOn) ? 1 : 0);

            if (AntiWooble != null)
            {
                SecurePlayerPrefs.SetInt("AntiWooble", (AntiWooble.isOn) ? 1 : 0);
            }

            SecurePlayerPrefs.Save();
        }
    }

    public void ShowCrewUpgrades()
    {
        // The menu is instantiated under this panel's parent, so it appears beside the debug menu
        // rather than inside it.
        CrewUpgrade c = Instantiate(crewUpgradesPrefab, transform.parent).GetComponent<CrewUpgrade>();
        c.Init(null, false, "cheat");
    }

    public void ShowBoxUpgrades()
    {
        EnvironmentMenu em = Instantiate(boxUpgradesPrefab, transform.parent).GetComponent<EnvironmentMenu>();
        em.Init(null, false, "cheat");
    }

    /// <summary>
    /// Nothing happens until the counter passes 5, so the sixth press is the first that wipes data.
    /// It then clears secure prefs, the server save and Unity's asset cache before reloading
    /// "bootup". The counter is never reset here, so every later press wipes again.
    /// </summary>
    public void ClearSaveData()
    {
        clearSaveDataFlag += 1;
        if (clearSaveDataFlag > 5)
        {
            SecurePlayerPrefs.DeleteAll();
            WCGameServer.Instance.ClearSaveData();
            Caching.ClearCache();

            SceneManager.LoadScene("bootup");
        }
    }

    /// <summary>
    /// The typed total becomes a delta for AdjustCoins. With 120 coins and "200" typed, it adjusts
    /// by +80; typing "50" adjusts by -70. int.Parse throws on empty or non-numeric text, and then
    /// nothing is adjusted.
    /// </summary>
    public void CoinsChanged()
    {
        int current = Coins.GetCoins();

        int newAmount = int.Parse(coinsText.text);

        Coins.AdjustCoins(newAmount - current);
    }

    /// <summary>
    /// Uses the same delta approach as CoinsChanged, applied to diamonds.
    /// </summary>
    public void DiamondsChanged()
    {
        int current = Diamonds.GetDiamonds();

        int newAmount = int.Parse(diamondsText.text);

        Diamonds.AdjustDiamonds(newAmount - current);
    }

    /// <summary>
    /// Uses the same delta approach as CoinsChanged, applied to energy.
    /// </summary>
    public void EnergyChanged()
    {
        int current = Energy.GetEnergy();

        int newAmount = int.Parse(energyText.text);

        Energy.AdjustEnergy(newAmount - current);
    }

    /// <summary>
    /// Reads the flag that SaveSettings stores; a missing key defaults to 0, meaning off.
    /// </summary>
    public static bool IsDebugUI()
    {
        return SecurePlayerPrefs.GetInt("DebugUI", 0) != 0;
    }

    /// <summary>
    /// When the current level is the last in its chapter, this moves to the next chapter, grants it
    /// if it is not owned, and loads that chapter's first level ref synchronously. If there is no
    /// next chapter either, next stays null and no level change happens.
    /// </summary>
    public void SkipLevel()
    {
        LevelDataObject next = Manager.Instance.levelData.levelDataObject.GetNextLevel();

        if (next == null)
        {
            // try to go to the next chapter
            Chapter nextChapter = Chapter.CurrentChapter.GetNextChapter();
            if (nextChapter != null)
            {
                if (!PlayerInventory.Instance.HasItem(nextChapter))
                {
                    PlayerInventory.Instance.AddItem(nextChapter.gameObject, 1);
                }

                Chapter.CurrentChapter = nextChapter; 
                next = DataManager.Instance.LoadObjectSYNC<LevelDataObject>(nextChapter.levelRefs[0]);
            }
        }

        if (next != null)
        {
            // The level item is granted before NextLevel, so the player owns the level being
            // entered.
            if (!PlayerInventory.Instance.HasItem(next))
            {
                PlayerInventory.Instance.AddItem(next.gameObject, 1);
            }
            Manager.Instance.NextLevel(next);
        }
    }

    public void UIButtonRestorePlayerState()
    {
        WCGameServer.Instance.RestorePlayerState();
    }

    public void UIButtonSavePlayerState()
    {
        // The inventory is serialized into one string, and that string is what the server stores.
        StringBuilder sb = new StringBuilder();
        PlayerInventory.Instance.SaveInventory(sb);

        WCGameServer.Instance.SavePlayerState(sb.ToString());
    }

    public void UIButtonCheckDLC()
    {
        StartCoroutine(ForceDLCNow());
    }

    IEnumerator ForceDLCNow()
    {
        // Waiting for the check coroutine to finish ensures LastResultHasUpdate reflects this
        // check.
        yield return StartCoroutine(DLCChecker.DoCheckForDLC(this));

        if (DLCChecker.LastResultHasUpdate())
        {
            DLCChecker.ApplyUpdate();
        }
    }

    /// <summary>
    /// The offset on GlobalTimer accumulates across calls, but DebugAddTime keeps only the latest
    /// amount. The same amount is then added to every timed inventory item. Non-numeric text makes
    /// Parse throw before anything changes.
    /// </summary>
    public void UIOnTimeAdded()
    {
        int ms = System.Int32.Parse(timeAddText.text);
        Debug.Log("add time amt=" + ms);

        GlobalTimer.DebugTimeOffset += ms;
        SecurePlayerPrefs.SetInt("DebugAddTime", ms);

        List<PlayerInventoryTimedItem> timedItems = new List<PlayerInventoryTimedItem>();
        PlayerInventory.Instance.FindItemsByType(timedItems);

        foreach (PlayerInventoryTimedItem timedItem in timedItems)
        {
            timedItem.AddTimeFromCheat(ms);
        }
    }

    public void UIOnServerFeatureChanged()
    {
        WCGameServer.Instance.ServerEnabled = ServerFeature.isOn;
    }

    public void UIGiveAllItems()
    {
        PlayerInventory.Instance.CheatGiveEveryItemEver();
    }

    public void UIWinLevel()
    {
        // The level is exploded first, and then the enclosing Pause menu is closed.
        Manager.Instance.CheatExplodeLevel();
        transform.GetComponentInParent<Pause>().Close();
    }
}
