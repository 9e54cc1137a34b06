/*
 * Holds game settings and progress as InventorySaveable fields and migrates older values from
 * SecurePlayerPrefs. When OnInventoryItemPostLoad is called, it runs LoadFromOldMethod. For each
 * legacy key still present, that method copies the stored value into the matching field and
 * deletes the key. Because keys are deleted after reading, the migration applies once, and later
 * calls find no keys and leave fields unchanged.
 */
using SecPlayerPrefs;
using System;
using UnityEngine;


public class GameOptions : MonoBehaviour
{
    [InventorySaveable]
    public string CurrentLevel = string.Empty;

    [InventorySaveable]
    public long StarterPackAvailableTimeSpan;

    [InventorySaveable]
    public bool IntroStoryWatched;

    [InventorySaveable]
    public bool Music = true;
    [InventorySaveable]
    public bool Sound = true;

    [InventorySaveable]
    public int iap_count;

    [InventorySaveable]
    public bool HasSeenRate;

    [InventorySaveable]
    public bool EvicModeUnlocked_event;

    [InventorySaveable]
    public long Beginning_Of_Time;

    [InventorySaveable]
    public long energy_time;

    public void LoadFromOldMethod()
    {
        if (SecurePlayerPrefs.HasKey("StarterPackTime"))
        {
            // The long value is stored as a string and parsed; Int64.Parse throws on text that is
            // not a whole number, which stops the remaining keys from being read.
            StarterPackAvailableTimeSpan = Int64.Parse(SecurePlayerPrefs.GetString("StarterPackTime", "0"));
            SecurePlayerPrefs.DeleteKey("StarterPackTime");
        }
        if (SecurePlayerPrefs.HasKey("CurrentLevel"))
        {
            CurrentLevel = SecurePlayerPrefs.GetString("CurrentLevel", string.Empty);
            SecurePlayerPrefs.DeleteKey("CurrentLevel");
        }
        if (SecurePlayerPrefs.HasKey("IntroStoryWatched"))
        {
            // Any nonzero int counts as true, so 1 or 2 give true and only 0 gives false.
            IntroStoryWatched = SecurePlayerPrefs.GetInt("IntroStoryWatched", 0) != 0;
            SecurePlayerPrefs.DeleteKey("IntroStoryWatched");
        }
        if (SecurePlayerPrefs.HasKey("Music"))
        {
            // Fallback 1 matches the field's default of true.
            Music = SecurePlayerPrefs.GetInt("Music", 1) != 0;
            SecurePlayerPrefs.DeleteKey("Music");
        }
        if (SecurePlayerPrefs.HasKey("Sound"))
        {
            Sound = SecurePlayerPrefs.GetInt("Sound", 1) != 0;
            SecurePlayerPrefs.DeleteKey("Sound");
        }
        if (SecurePlayerPrefs.HasKey("iap_count"))
        {
            iap_count = SecurePlayerPrefs.GetInt("iap_count", 0);
            SecurePlayerPrefs.DeleteKey("iap_count");
        }

        if (SecurePlayerPrefs.HasKey("HasSeenRate"))
        {
            HasSeenRate = SecurePlayerPrefs.GetBool("HasSeenRate", false);
            SecurePlayerPrefs.DeleteKey("HasSeenRate");
        }

        if (SecurePlayerPrefs.HasKey("EvicModeUnlocked_event"))
        {
            EvicModeUnlocked_event = SecurePlayerPrefs.GetBool("EvicModeUnlocked_event", false);
            SecurePlayerPrefs.DeleteKey("EvicModeUnlocked_event");
        }

        // The stored key uses spaces where the field name uses underscores.
        if (SecurePlayerPrefs.HasKey("Beginning Of Time"))
        {
            Beginning_Of_Time = Int64.Parse(SecurePlayerPrefs.GetString("Beginning Of Time", "0"));
            SecurePlayerPrefs.DeleteKey("Beginning Of Time");
        }

        if (SecurePlayerPrefs.HasKey("energy time"))
        {
            energy_time = Int64.Parse(SecurePlayerPrefs.GetString("energy time", "0"));
            SecurePlayerPrefs.DeleteKey("energy time");
        }
    }

    /// <summary>
    /// Runs after the load, so any legacy pref value overwrites the field value just loaded.
    /// </summary>
    void OnInventoryItemPostLoad()
    {
        LoadFromOldMethod();
    }
}
